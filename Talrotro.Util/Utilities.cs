using System;

namespace Talrotro.Util
{
	/// <summary>
	/// A named value that can't be read.
	/// </summary>
	public class KeyValueReaderException : System.Exception
	{
		public KeyValueReaderException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Splits a text at separators, trims each part and drops the empty ones.
	/// </summary>
	public class StringSplitter
	{
		private readonly string[] _data;

		public StringSplitter(string text, char[] separators)
		{
			string[] parts = (text ?? string.Empty).Split(separators);
			int count = 0;
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i].Trim();
				if (part.Length > 0)
					parts[count++] = part;
			}
			Array.Resize(ref parts, count);
			_data = parts;
		}

		public string[] Data
		{
			get { return _data; }
		}
	}

	/// <summary>
	/// Frees what the session held: collects garbage and runs the finalizers, which release the
	/// COM objects of the spreadsheet that are still referenced.
	/// </summary>
	public static class MemoryManager
	{
		public static void Collect()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}
	}
}
