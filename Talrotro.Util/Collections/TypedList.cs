using System;
using System.Collections;
using System.Collections.Generic;

namespace Talrotro.Util.Collections
{
	/// <summary>
	/// The list behind the typed collections that the API hands to callers (the members their
	/// I...List interfaces name). A read-only list refuses changes with NotSupportedException.
	/// </summary>
	[Serializable]
	public abstract class TypedList<T> : ICollection
	{
		private readonly List<T> _items;
		private readonly bool _readOnly;
		[NonSerialized]
		private object _syncRoot;

		protected TypedList()
		{
			_items = new List<T>();
		}

		protected TypedList(int capacity)
		{
			_items = new List<T>(capacity);
		}

		protected TypedList(IEnumerable<T> items)
		{
			_items = new List<T>(items);
		}

		/// <summary>
		/// A view of another list's items; changes to that list show through it.
		/// </summary>
		protected TypedList(TypedList<T> items, bool readOnly)
		{
			_items = items._items;
			_readOnly = readOnly;
		}

		protected List<T> Items
		{
			get { return _items; }
		}

		public int Count
		{
			get { return _items.Count; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get
			{
				if (_syncRoot == null)
					System.Threading.Interlocked.CompareExchange(ref _syncRoot, new object(), null);
				return _syncRoot;
			}
		}

		public bool IsFixedSize
		{
			get { return _readOnly; }
		}

		public bool IsReadOnly
		{
			get { return _readOnly; }
		}

		public T this[int index]
		{
			get { return _items[index]; }
			set { CheckWritable(); CheckItem(value); _items[index] = value; }
		}

		public virtual int Add(T value)
		{
			CheckWritable();
			CheckItem(value);
			_items.Add(value);
			return _items.Count - 1;
		}

		public void AddRange(IEnumerable<T> values)
		{
			foreach (T value in values)
				Add(value);
		}

		public void Clear()
		{
			CheckWritable();
			_items.Clear();
		}

		public bool Contains(T value)
		{
			return _items.Contains(value);
		}

		public int IndexOf(T value)
		{
			return _items.IndexOf(value);
		}

		public void Insert(int index, T value)
		{
			CheckWritable();
			CheckItem(value);
			_items.Insert(index, value);
		}

		public void Remove(T value)
		{
			CheckWritable();
			_items.Remove(value);
		}

		public void RemoveAt(int index)
		{
			CheckWritable();
			_items.RemoveAt(index);
		}

		public void RemoveRange(int index, int count)
		{
			CheckWritable();
			_items.RemoveRange(index, count);
		}

		public void Reverse()
		{
			CheckWritable();
			_items.Reverse();
		}

		public void Sort(IComparer comparer)
		{
			CheckWritable();
			_items.Sort((a, b) => comparer.Compare(a, b));
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			_items.CopyTo(array, arrayIndex);
		}

		public void CopyTo(T[] array)
		{
			_items.CopyTo(array);
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)_items).CopyTo(array, index);
		}

		public T[] ToArray()
		{
			return _items.ToArray();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		/// <summary>
		/// Lets a list refuse items that don't belong in it; the default takes any.
		/// </summary>
		protected virtual void CheckItem(T value)
		{
		}

		private void CheckWritable()
		{
			if (_readOnly)
				throw new NotSupportedException("The collection is read-only.");
		}

		/// <summary>
		/// Walks a list's items; the typed enumerators of the collections derive from it.
		/// </summary>
		public abstract class Enumerator
		{
			private readonly List<T> _items;
			private int _index = -1;

			protected Enumerator(TypedList<T> list)
			{
				_items = list._items;
			}

			public T Current
			{
				get { return _items[_index]; }
			}

			public bool MoveNext()
			{
				return ++_index < _items.Count;
			}

			public void Reset()
			{
				_index = -1;
			}
		}
	}
}
