using System;
using System.Text.RegularExpressions;

namespace Talrotro.Util
{
	/// <summary>
	/// A cell or a range of a workbook's sheet, such as "[Book1]Sheet1!$A$1" or "'[Book 1]My
	/// sheet'!B2:D5". It doesn't change: OffsetBy and ExpandBy give new addresses. Columns and rows
	/// count from 1.
	/// </summary>
	public class ExcelAddress
	{
		private static readonly Regex Pattern = new Regex(
			@"^(?:'?(?:\[(?<book>[^\]]*)\])?(?<sheet>[^!']*)'?!)?\$?(?<col>[A-Za-z]{1,3})\$?(?<row>\d+)(?::\$?(?<col2>[A-Za-z]{1,3})\$?(?<row2>\d+))?$");

		public readonly string Book;
		public readonly string Sheet;
		public readonly int ColumnNum;
		public readonly int Row;
		public readonly int ColumnNum2;
		public readonly int Row2;

		public ExcelAddress(string a1Address)
		{
			Match match = Pattern.Match((a1Address ?? string.Empty).Trim());
			if (!match.Success)
				throw new FormatException("Not a cell address: " + a1Address);
			Book = match.Groups["book"].Value;
			Sheet = match.Groups["sheet"].Value;
			ColumnNum = ColDisplayToNum(match.Groups["col"].Value);
			Row = int.Parse(match.Groups["row"].Value);
			ColumnNum2 = match.Groups["col2"].Success ? ColDisplayToNum(match.Groups["col2"].Value) : ColumnNum;
			Row2 = match.Groups["row2"].Success ? int.Parse(match.Groups["row2"].Value) : Row;
		}

		public ExcelAddress(string book, string sheet, string column, int row, string column2, int row2)
			: this(book, sheet, ColDisplayToNum(column), row, ColDisplayToNum(column2), row2)
		{
		}

		private ExcelAddress(string book, string sheet, int column, int row, int column2, int row2)
		{
			Book = book ?? string.Empty;
			Sheet = sheet ?? string.Empty;
			ColumnNum = column;
			Row = row;
			ColumnNum2 = column2;
			Row2 = row2;
		}

		/// <summary>The letters of a column: 1 is A, 27 is AA.</summary>
		public static string ColNumToDisplay(int column)
		{
			string letters = string.Empty;
			for (; column > 0; column = (column - 1) / 26)
				letters = (char)('A' + (column - 1) % 26) + letters;
			return letters;
		}

		private static int ColDisplayToNum(string letters)
		{
			int column = 0;
			foreach (char c in letters.ToUpperInvariant())
				column = column * 26 + (c - 'A' + 1);
			return column;
		}

		/// <summary>The same size, moved by columns and rows.</summary>
		public ExcelAddress OffsetBy(int columns, int rows)
		{
			return new ExcelAddress(Book, Sheet, ColumnNum + columns, Row + rows, ColumnNum2 + columns, Row2 + rows);
		}

		/// <summary>The same top left cell, the bottom right one moved by columns and rows.</summary>
		public ExcelAddress ExpandBy(int columns, int rows)
		{
			return new ExcelAddress(Book, Sheet, ColumnNum, Row, ColumnNum2 + columns, Row2 + rows);
		}

		public override string ToString()
		{
			string cells = ColNumToDisplay(ColumnNum) + Row;
			if (ColumnNum2 != ColumnNum || Row2 != Row)
				cells += ":" + ColNumToDisplay(ColumnNum2) + Row2;
			if (Book.Length == 0 && Sheet.Length == 0)
				return cells;
			string sheet = (Book.Length > 0 ? "[" + Book + "]" : string.Empty) + Sheet;
			return (Regex.IsMatch(sheet, @"^[\w\[\]\.]+$") ? sheet : "'" + sheet + "'") + "!" + cells;
		}
	}
}
