using System;
using System.Collections.Generic;
using System.Threading;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// A first-in first-out queue between threads: Dequeue waits for an item. A bounded queue
	/// refuses items when full (Enqueue) or makes room by dropping its oldest (EnqueueUnconditional).
	/// Dispose wakes every waiter; a disposed queue throws ObjectDisposedException from Dequeue and
	/// hands its remaining items to the dispose callback.
	/// </summary>
	public class BlockingQueue<T> : IDisposable
	{
		/// <summary>
		/// Called for each item the queue drops or still holds when it is disposed.
		/// </summary>
		public delegate void DisposeItem(T item);

		private readonly Queue<T> _items = new Queue<T>();
		private readonly int _maxCount;
		private readonly DisposeItem _disposeItem;
		private bool _disposed;

		public BlockingQueue() : this(int.MaxValue, null)
		{
		}

		public BlockingQueue(uint maxCount, DisposeItem disposeItem) : this((int)Math.Min(maxCount, int.MaxValue), disposeItem)
		{
		}

		public BlockingQueue(int maxCount, DisposeItem disposeItem)
		{
			_maxCount = maxCount;
			_disposeItem = disposeItem;
		}

		public int Count
		{
			get { lock (_items) { return _items.Count; } }
		}

		/// <summary>
		/// Adds an item; false when the queue is full or disposed.
		/// </summary>
		public bool Enqueue(T item)
		{
			lock (_items)
			{
				if (_disposed || _items.Count >= _maxCount)
					return false;
				_items.Enqueue(item);
				Monitor.Pulse(_items);
				return true;
			}
		}

		/// <summary>
		/// Adds an item, dropping the oldest one when the queue is full; returns the dropped item,
		/// or the default value when none was dropped.
		/// </summary>
		public T EnqueueUnconditional(T item)
		{
			T dropped = default(T);
			lock (_items)
			{
				if (_disposed)
					return item;
				if (_items.Count >= _maxCount)
					dropped = _items.Dequeue();
				_items.Enqueue(item);
				Monitor.Pulse(_items);
			}
			return dropped;
		}

		/// <summary>
		/// Takes the oldest item, waiting until there is one.
		/// </summary>
		public T Dequeue()
		{
			lock (_items)
			{
				while (_items.Count == 0)
				{
					if (_disposed)
						throw new ObjectDisposedException(GetType().Name);
					Monitor.Wait(_items);
				}
				return _items.Dequeue();
			}
		}

		/// <summary>
		/// Takes the oldest item, waiting at most the given time (Timeout.Infinite waits for
		/// ever); the default value when none came.
		/// </summary>
		public T Dequeue(int timeoutMilliseconds)
		{
			DateTime deadline = DateTime.UtcNow.AddMilliseconds(Math.Max(timeoutMilliseconds, 0));
			lock (_items)
			{
				while (_items.Count == 0)
				{
					if (_disposed)
						throw new ObjectDisposedException(GetType().Name);
					if (timeoutMilliseconds == Timeout.Infinite)
					{
						Monitor.Wait(_items);
						continue;
					}
					int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
					if (left <= 0 || !Monitor.Wait(_items, left) && _items.Count == 0)
						return default(T);
				}
				return _items.Dequeue();
			}
		}

		public void Clear()
		{
			T[] removed;
			lock (_items)
			{
				removed = _items.ToArray();
				_items.Clear();
			}
			DisposeAll(removed);
		}

		public void Dispose()
		{
			T[] removed;
			lock (_items)
			{
				if (_disposed)
					return;
				_disposed = true;
				removed = _items.ToArray();
				_items.Clear();
				Monitor.PulseAll(_items);
			}
			DisposeAll(removed);
		}

		private void DisposeAll(T[] items)
		{
			if (_disposeItem == null)
				return;
			foreach (T item in items)
				_disposeItem(item);
		}
	}

	/// <summary>
	/// A queue of objects between threads.
	/// </summary>
	public class BlockingQueue : BlockingQueue<object>
	{
	}
}
