using System;

namespace Talrotro.Util.Collections
{
	/// <summary>
	/// A named value, such as an option "Name=Value" of a spreadsheet function.
	/// </summary>
	public class KeyValue
	{
		public readonly string Key;
		public readonly string Value;

		public KeyValue(string key, string value)
		{
			Key = key;
			Value = value;
		}
	}

	/// <summary>
	/// Reads named values one after another.
	/// </summary>
	public interface IKeyValueReader
	{
		bool MoveNext();

		KeyValue Current { get; }
	}

	/// <summary>
	/// Reads the items "Name=Value" of a list; an empty or null item is skipped, and one without
	/// "=" or without a name throws <see cref="KeyValueReaderException"/>.
	/// </summary>
	public class NamedParamsReader : IKeyValueReader
	{
		private readonly IStringList _list;
		private int _index = -1;
		private KeyValue _current;

		public NamedParamsReader(IStringList list)
		{
			_list = list;
		}

		public bool MoveNext()
		{
			while (++_index < _list.Count)
			{
				string item = _list[_index];
				if (string.IsNullOrEmpty(item))
					continue;
				int equals = item.IndexOf('=');
				if (equals <= 0)
					throw new KeyValueReaderException("Expected Name=Value but found \"" + item + "\"");
				_current = new KeyValue(item.Substring(0, equals), item.Substring(equals + 1));
				return true;
			}
			_current = null;
			return false;
		}

		public KeyValue Current
		{
			get { return _current; }
		}
	}

	/// <summary>
	/// The named values of another reader, with the blanks around names and values removed.
	/// </summary>
	public class KeyValueReaderTrim : IKeyValueReader
	{
		private readonly IKeyValueReader _reader;

		public KeyValueReaderTrim(IKeyValueReader reader)
		{
			_reader = reader;
		}

		public bool MoveNext()
		{
			return _reader.MoveNext();
		}

		public KeyValue Current
		{
			get
			{
				KeyValue current = _reader.Current;
				return current == null ? null : new KeyValue(current.Key.Trim(), current.Value.Trim());
			}
		}
	}
}
