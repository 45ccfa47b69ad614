using System;
using System.Collections.Generic;
using System.Text;

namespace Talrotro.Util
{
	/// <summary>
	/// A function call of a cell, such as =BEQS("Screen","Group",TRUE,"cols=3;rows=11"). Params
	/// gives the arguments, strings without their quotes; the changes give new formulas, and
	/// ToString the formula's text.
	/// </summary>
	public class ExcelFormula
	{
		private readonly string _name;
		private readonly string[] _texts;

		public ExcelFormula(string formula)
		{
			string text = (formula ?? string.Empty).Trim().TrimStart('=');
			int open = text.IndexOf('(');
			if (open <= 0 || !text.EndsWith(")"))
				throw new FormatException("Not a function call: " + formula);
			_name = text.Substring(0, open).Trim();
			_texts = SplitArguments(text.Substring(open + 1, text.Length - open - 2));
		}

		private ExcelFormula(string name, string[] texts)
		{
			_name = name;
			_texts = texts;
		}

		public string Name
		{
			get { return _name; }
		}

		public string[] Params
		{
			get { return Array.ConvertAll(_texts, Unquote); }
		}

		public ExcelFormula RemoveParam(int index)
		{
			List<string> texts = new List<string>(_texts);
			texts.RemoveAt(index);
			return new ExcelFormula(_name, texts.ToArray());
		}

		public ExcelFormula ReplaceStringParam(int index, string value)
		{
			string[] texts = (string[])_texts.Clone();
			texts[index] = Quote(value);
			return new ExcelFormula(_name, texts);
		}

		public ExcelFormula AddStringParams(string[] values)
		{
			List<string> texts = new List<string>(_texts);
			texts.AddRange(Array.ConvertAll(values, Quote));
			return new ExcelFormula(_name, texts.ToArray());
		}

		public override string ToString()
		{
			return "=" + _name + "(" + string.Join(",", _texts) + ")";
		}

		private static string Quote(string value)
		{
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		private static string Unquote(string text)
		{
			string trimmed = text.Trim();
			if (trimmed.Length >= 2 && trimmed[0] == '"' && trimmed[trimmed.Length - 1] == '"')
				return trimmed.Substring(1, trimmed.Length - 2).Replace("\"\"", "\"");
			return trimmed;
		}

		/// <summary>Splits at the commas outside strings and brackets.</summary>
		private static string[] SplitArguments(string arguments)
		{
			List<string> result = new List<string>();
			if (arguments.Trim().Length == 0)
				return result.ToArray();
			StringBuilder current = new StringBuilder();
			bool inString = false;
			int depth = 0;
			foreach (char c in arguments)
			{
				if (c == '"')
					inString = !inString;
				else if (!inString && (c == '(' || c == '{'))
					depth++;
				else if (!inString && (c == ')' || c == '}'))
					depth--;
				else if (!inString && depth == 0 && c == ',')
				{
					result.Add(current.ToString());
					current.Length = 0;
					continue;
				}
				current.Append(c);
			}
			result.Add(current.ToString());
			return result.ToArray();
		}
	}
}
