using System;
using System.Data;

namespace Talrotro.Util.Report
{
	/// <summary>
	/// A table of values, addressed by column and row from 0.
	/// </summary>
	public interface IReportData
	{
		object this[int column, int row] { get; }

		int Columns { get; }

		int Rows { get; }
	}

	/// <summary>
	/// A table laid out for a renderer.
	/// </summary>
	public interface IReportLayout
	{
		IReportData Data { get; }
	}

	/// <summary>
	/// The formats a renderer is asked to give cells.
	/// </summary>
	public enum ReportDataFormat
	{
		Date,
		DateTime,
		Double,
		Time,
		Table,
		StringFormat
	}

	/// <summary>
	/// Writes tables into a workbook.
	/// </summary>
	public interface IReportRenderer
	{
		void OnSuggestedFormat(ExcelAddress address, ReportDataFormat format);

		void OnReportLayout(ExcelAddress address, IReportLayout reportLayout);

		void GotoNewSheet(string name, bool createNewBook);

		void NameCurrentSheetRange(string name);
	}

	/// <summary>
	/// A renderer that writes nothing.
	/// </summary>
	public class ReportRendererNull : IReportRenderer
	{
		public void OnSuggestedFormat(ExcelAddress address, ReportDataFormat format)
		{
		}

		public void OnReportLayout(ExcelAddress address, IReportLayout reportLayout)
		{
		}

		public void GotoNewSheet(string name, bool createNewBook)
		{
		}

		public void NameCurrentSheetRange(string name)
		{
		}
	}

	public class ReportLayoutAdaptor : IReportLayout
	{
		private readonly IReportData _data;

		public ReportLayoutAdaptor(IReportData data)
		{
			_data = data;
		}

		public IReportData Data
		{
			get { return _data; }
		}
	}

	/// <summary>
	/// An array as a table: a two-dimensional array indexed [row, column], or a list of values
	/// laid out in one row (horizontal) or one column.
	/// </summary>
	public class ReportDataAdaptor : IReportData
	{
		private readonly object[,] _values;

		public ReportDataAdaptor(object[,] rowMajor)
		{
			_values = rowMajor;
		}

		public ReportDataAdaptor(object[] values, bool horizontal)
		{
			_values = horizontal ? new object[1, values.Length] : new object[values.Length, 1];
			for (int i = 0; i < values.Length; i++)
			{
				if (horizontal)
					_values[0, i] = values[i];
				else
					_values[i, 0] = values[i];
			}
		}

		public object this[int column, int row]
		{
			get { return _values[row, column]; }
		}

		public int Columns
		{
			get { return _values.GetLength(1); }
		}

		public int Rows
		{
			get { return _values.GetLength(0); }
		}
	}

	/// <summary>
	/// The rows of a data table; a database null reads as null.
	/// </summary>
	public class ReportDataTable : IReportData
	{
		private readonly DataTable _table;

		public ReportDataTable(DataTable table)
		{
			_table = table;
		}

		public object this[int column, int row]
		{
			get
			{
				object value = _table.Rows[row][column];
				return value == DBNull.Value ? null : value;
			}
		}

		public int Columns
		{
			get { return _table.Columns.Count; }
		}

		public int Rows
		{
			get { return _table.Rows.Count; }
		}
	}

	/// <summary>
	/// Base of the tables that change another table.
	/// </summary>
	public abstract class ReportDataDecorator : IReportData
	{
		protected readonly IReportData Data;

		protected ReportDataDecorator(IReportData data)
		{
			Data = data;
		}

		public virtual object this[int column, int row]
		{
			get { return Data[column, row]; }
		}

		public virtual int Columns
		{
			get { return Data.Columns; }
		}

		public virtual int Rows
		{
			get { return Data.Rows; }
		}
	}

	/// <summary>
	/// Only the given columns, in the given order.
	/// </summary>
	public class ReportDataSelectedColumns : ReportDataDecorator
	{
		private readonly int[] _columns;

		public ReportDataSelectedColumns(IReportData data, int[] columns) : base(data)
		{
			_columns = columns;
		}

		public override object this[int column, int row]
		{
			get { return Data[_columns[column], row]; }
		}

		public override int Columns
		{
			get { return _columns.Length; }
		}
	}

	/// <summary>
	/// The columns from one on.
	/// </summary>
	public class ReportDataColumnSubset : ReportDataDecorator
	{
		private readonly int _start;

		public ReportDataColumnSubset(IReportData data, int start) : base(data)
		{
			_start = start;
		}

		public override object this[int column, int row]
		{
			get { return Data[_start + column, row]; }
		}

		public override int Columns
		{
			get { return Math.Max(0, Data.Columns - _start); }
		}
	}

	/// <summary>
	/// Empty cells read as a given value.
	/// </summary>
	public class ReportDataNullValue : ReportDataDecorator
	{
		private readonly object _nullValue;

		public ReportDataNullValue(IReportData data, object nullValue) : base(data)
		{
			_nullValue = nullValue;
		}

		public override object this[int column, int row]
		{
			get { return Data[column, row] ?? _nullValue; }
		}
	}

	/// <summary>
	/// Columns as rows and rows as columns.
	/// </summary>
	public class ReportDataInverted : ReportDataDecorator
	{
		public ReportDataInverted(IReportData data) : base(data)
		{
		}

		public override object this[int column, int row]
		{
			get { return Data[row, column]; }
		}

		public override int Columns
		{
			get { return Data.Rows; }
		}

		public override int Rows
		{
			get { return Data.Columns; }
		}
	}

	/// <summary>
	/// A cell of one column that the test picks reads as the cell of a fallback column in its row.
	/// </summary>
	public class ReportDataColumnFallback : ReportDataDecorator
	{
		private readonly Predicate<object> _useFallback;
		private readonly int _column;
		private readonly int _fallbackColumn;

		public ReportDataColumnFallback(IReportData data, Predicate<object> useFallback, int column, int fallbackColumn) : base(data)
		{
			_useFallback = useFallback;
			_column = column;
			_fallbackColumn = fallbackColumn;
		}

		public override object this[int column, int row]
		{
			get
			{
				object value = Data[column, row];
				return column == _column && _useFallback(value) ? Data[_fallbackColumn, row] : value;
			}
		}
	}

	/// <summary>
	/// One cell replaced by a value.
	/// </summary>
	public class ReportDataSubstitute : ReportDataDecorator
	{
		private readonly int _column;
		private readonly int _row;
		private readonly object _value;

		public ReportDataSubstitute(IReportData data, int column, int row, object value) : base(data)
		{
			_column = column;
			_row = row;
			_value = value;
		}

		public override object this[int column, int row]
		{
			get { return column == _column && row == _row ? _value : Data[column, row]; }
		}
	}

	/// <summary>
	/// At least a number of columns and rows: the cells past the table read as a fill value.
	/// </summary>
	public class ReportDataFillExtra : ReportDataDecorator
	{
		private readonly int _columns;
		private readonly int _rows;
		private readonly object _fill;

		public ReportDataFillExtra(IReportData data, int columns, int rows, object fill) : base(data)
		{
			_columns = columns;
			_rows = rows;
			_fill = fill;
		}

		public override object this[int column, int row]
		{
			get { return column < Data.Columns && row < Data.Rows ? Data[column, row] : _fill; }
		}

		public override int Columns
		{
			get { return Math.Max(Data.Columns, _columns); }
		}

		public override int Rows
		{
			get { return Math.Max(Data.Rows, _rows); }
		}
	}
}
