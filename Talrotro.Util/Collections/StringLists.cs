using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Talrotro.Util.Collections
{
	/// <summary>
	/// A read-only list of strings, such as the arguments of a spreadsheet function.
	/// </summary>
	public interface IStringList
	{
		string this[int index] { get; }

		int Count { get; }
	}

	/// <summary>
	/// A string array seen as a string list.
	/// </summary>
	public class StringListAdapter : IStringList
	{
		private readonly string[] _items;

		public StringListAdapter(string[] items)
		{
			_items = items;
		}

		public string this[int index]
		{
			get { return _items[index]; }
		}

		public int Count
		{
			get { return _items.Length; }
		}
	}

	/// <summary>
	/// The items of a list from one index on.
	/// </summary>
	public class StringListSubset : IStringList
	{
		private readonly IStringList _list;
		private readonly int _start;

		public StringListSubset(IStringList list, int start)
		{
			_list = list;
			_start = start;
		}

		public string this[int index]
		{
			get { return _list[_start + index]; }
		}

		public int Count
		{
			get { return Math.Max(0, _list.Count - _start); }
		}
	}

	/// <summary>
	/// The items of a list without the one at an index.
	/// </summary>
	public class StringListExclude : IStringList
	{
		private readonly IStringList _list;
		private readonly int _excluded;

		public StringListExclude(IStringList list, int excluded)
		{
			_list = list;
			_excluded = excluded;
		}

		public string this[int index]
		{
			get { return _list[index < _excluded ? index : index + 1]; }
		}

		public int Count
		{
			get { return _list.Count - 1; }
		}
	}

	/// <summary>
	/// A list that holds at least a number of items: those past the end of the list read as null.
	/// </summary>
	public class StringListSafe : IStringList
	{
		private readonly IStringList _list;
		private readonly int _minCount;

		public StringListSafe(IStringList list, int minCount)
		{
			_list = list;
			_minCount = minCount;
		}

		public string this[int index]
		{
			get { return index < _list.Count ? _list[index] : null; }
		}

		public int Count
		{
			get { return Math.Max(_list.Count, _minCount); }
		}
	}

	/// <summary>
	/// Joins the arguments that were split into packets because the spreadsheet limits the length
	/// of one argument. From the start index on, an item that begins with a marker that the
	/// pattern matches is the first of as many packets as the marker's first group gives, and the
	/// packets are joined: "{#3}abc", "def", "ghi", "x" gives "abcdefghi", "x". The items before the
	/// start index are kept as they are.
	/// </summary>
	public class StringListPacketAssembler : IStringList
	{
		private readonly List<string> _items = new List<string>();

		public StringListPacketAssembler(IStringList list, int start, Regex packetMarker)
		{
			for (int index = 0; index < list.Count; index++)
			{
				string item = list[index];
				Match match = item == null || index < start ? Match.Empty : packetMarker.Match(item);
				if (match.Success && match.Index == 0)
				{
					StringBuilder joined = new StringBuilder(item.Substring(match.Length));
					int packets = int.Parse(match.Groups[1].Value);
					for (int packet = 1; packet < packets && index + 1 < list.Count; packet++)
					{
						joined.Append(list[++index]);
					}
					item = joined.ToString();
				}
				_items.Add(item);
			}
		}

		public string this[int index]
		{
			get { return _items[index]; }
		}

		public int Count
		{
			get { return _items.Count; }
		}
	}
}
