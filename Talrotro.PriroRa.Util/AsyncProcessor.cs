using System;
using System.Collections.Generic;
using System.Threading;

namespace Talrotro.PriroRa.Util
{
	/// <summary>
	/// Runs queued items one at a time on a worker thread of its own. Items queued before Start
	/// wait for it; Dispose stops the worker after the item in hand, leaving the rest unsent.
	/// </summary>
	public abstract class AsyncProcessor : IDisposable
	{
		/// <summary>Handles one item on the worker thread.</summary>
		public delegate void ItemHandler(object item);

		/// <summary>Non-zero once the processor is stopping.</summary>
		protected int _fStop;

		private readonly Queue<object> _items = new Queue<object>();
		private readonly int _maxQueueSize;
		private Thread _thread;
		private ItemHandler _handler;

		protected AsyncProcessor() : this(int.MaxValue)
		{
		}

		/// <param name="maxQueueSize">The most items the queue holds; zero or less is no limit.</param>
		protected AsyncProcessor(int maxQueueSize)
		{
			_maxQueueSize = maxQueueSize > 0 ? maxQueueSize : int.MaxValue;
		}

		/// <summary>
		/// Starts the worker, which hands each queued item to the handler in order.
		/// </summary>
		public void Start(ItemHandler handler)
		{
			lock (_items)
			{
				if (_thread != null)
					return;
				_handler = handler;
				_thread = new Thread(Run);
				_thread.IsBackground = true;
				_thread.Name = GetType().Name;
				_thread.Start();
			}
		}

		public bool IsStarted()
		{
			lock (_items) { return _thread != null; }
		}

		/// <summary>
		/// Queues an item; false when the queue is full or the processor is stopping.
		/// </summary>
		public bool Enqueue(object item)
		{
			lock (_items)
			{
				if (_fStop != 0 || _items.Count >= _maxQueueSize)
					return false;
				_items.Enqueue(item);
				Monitor.Pulse(_items);
				return true;
			}
		}

		/// <summary>
		/// The items still waiting in the queue.
		/// </summary>
		public object[] GetUnsentEnqueuedItems()
		{
			lock (_items) { return _items.ToArray(); }
		}

		public virtual void Dispose()
		{
			Thread thread;
			lock (_items)
			{
				_fStop = 1;
				Monitor.PulseAll(_items);
				thread = _thread;
			}
			if (thread != null && thread != Thread.CurrentThread)
				thread.Join(5000);
		}

		private void Run()
		{
			while (true)
			{
				object item;
				lock (_items)
				{
					while (_items.Count == 0 && _fStop == 0)
						Monitor.Wait(_items);
					if (_fStop != 0)
						return;
					item = _items.Dequeue();
				}
				try
				{
					_handler(item);
				}
				catch (Exception ex)
				{
					Logger.WriteLineIf(System.Diagnostics.TraceLevel.Error, "{0}: {1}", GetType().Name, ex.ToString());
				}
			}
		}
	}
}
