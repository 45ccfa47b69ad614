using System;
using System.Collections;
using System.Collections.Generic;

namespace Talrotro.Api.DataTypes
{
	/// <summary>
	/// An ordered list of <see cref="Field"/>s, as requests take them and replies hand them back.
	/// </summary>
	[Serializable]
	public class FieldCollection : IFieldList, IEnumerable
	{
		private readonly List<Field> _fields;
		private readonly bool _readOnly;
		private readonly object _syncRoot = new object();

		public FieldCollection()
		{
			_fields = new List<Field>();
		}

		public FieldCollection(Field[] fields)
		{
			_fields = new List<Field>(fields);
		}

		private FieldCollection(List<Field> fields, bool readOnly)
		{
			_fields = fields;
			_readOnly = readOnly;
		}

		/// <summary>
		/// A read-only view of the collection; later changes to it show through the view.
		/// </summary>
		public static FieldCollection ReadOnly(FieldCollection fields)
		{
			if (fields == null)
				throw new ArgumentNullException("fields");
			return new FieldCollection(fields._fields, true);
		}

		public int Count
		{
			get { return _fields.Count; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return _syncRoot; }
		}

		public bool IsFixedSize
		{
			get { return _readOnly; }
		}

		public bool IsReadOnly
		{
			get { return _readOnly; }
		}

		public Field this[int index]
		{
			get { return _fields[index]; }
			set { CheckWritable(); _fields[index] = value; }
		}

		public int Add(Field value)
		{
			CheckWritable();
			_fields.Add(value);
			return _fields.Count - 1;
		}

		public void AddRange(FieldCollection fields)
		{
			CheckWritable();
			_fields.AddRange(fields._fields);
		}

		public void AddRange(Field[] fields)
		{
			CheckWritable();
			_fields.AddRange(fields);
		}

		public void Clear()
		{
			CheckWritable();
			_fields.Clear();
		}

		public bool Contains(Field value)
		{
			return _fields.Contains(value);
		}

		public int IndexOf(Field value)
		{
			return _fields.IndexOf(value);
		}

		public void Insert(int index, Field value)
		{
			CheckWritable();
			_fields.Insert(index, value);
		}

		public void Remove(Field value)
		{
			CheckWritable();
			_fields.Remove(value);
		}

		public void RemoveAt(int index)
		{
			CheckWritable();
			_fields.RemoveAt(index);
		}

		public void CopyTo(Field[] array, int arrayIndex)
		{
			_fields.CopyTo(array, arrayIndex);
		}

		public Field[] ToArray()
		{
			return _fields.ToArray();
		}

		public FieldCollection GetRange(int arrayIndex, int arrayCount)
		{
			return new FieldCollection(_fields.GetRange(arrayIndex, arrayCount), false);
		}

		public IFieldEnumerator GetEnumerator()
		{
			return new Enumerator(_fields);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _fields.GetEnumerator();
		}

		private void CheckWritable()
		{
			if (_readOnly)
				throw new NotSupportedException("The field collection is read-only.");
		}

		private sealed class Enumerator : IFieldEnumerator
		{
			private readonly List<Field> _fields;
			private int _index = -1;

			public Enumerator(List<Field> fields)
			{
				_fields = fields;
			}

			public Field Current
			{
				get { return _fields[_index]; }
			}

			public bool MoveNext()
			{
				return ++_index < _fields.Count;
			}

			public void Reset()
			{
				_index = -1;
			}
		}
	}
}
