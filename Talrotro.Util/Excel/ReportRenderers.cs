using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Office.Interop.Excel;
using NLog;
using Talrotro.Util.Report;

namespace Talrotro.Util.Excel
{
	/// <summary>
	/// Writes reports into the workbooks of a spreadsheet application: a layout's values from its
	/// address on, and the number formats installed for the suggested formats. An address names
	/// its workbook and sheet, or means the active ones.
	/// </summary>
	public class ReportRendererExcel : IReportRenderer
	{
		public const int MaxRows = 1048576;
		public const int MaxColumns = 16384;

		/// <summary>The report doesn't fit on the sheet.</summary>
		public class OutOfBoundsException : System.Exception
		{
			public OutOfBoundsException(string message) : base(message)
			{
			}
		}

		protected readonly Application App;
		private readonly Dictionary<ReportDataFormat, string> _formats = new Dictionary<ReportDataFormat, string>();
		private Worksheet _currentSheet;

		public ReportRendererExcel(Application app)
		{
			App = app;
		}

		public void InstallFormat(ReportDataFormat format, string numberFormat)
		{
			_formats[format] = numberFormat;
		}

		public void OnSuggestedFormat(ExcelAddress address, ReportDataFormat format)
		{
			string numberFormat;
			if (_formats.TryGetValue(format, out numberFormat))
				Call(() => Cells(address).NumberFormat = numberFormat);
		}

		public void OnReportLayout(ExcelAddress address, IReportLayout reportLayout)
		{
			IReportData data = reportLayout.Data;
			if (data.Rows == 0 || data.Columns == 0)
				return;
			if (address.Row + data.Rows - 1 > MaxRows || address.ColumnNum + data.Columns - 1 > MaxColumns)
				throw new OutOfBoundsException(string.Format("{0} rows and {1} columns don't fit from {2}", data.Rows, data.Columns, address));
			object[,] values = new object[data.Rows, data.Columns];
			for (int row = 0; row < data.Rows; row++)
				for (int column = 0; column < data.Columns; column++)
					values[row, column] = data[column, row];
			ExcelAddress range = new ExcelAddress(address.Book, address.Sheet, ExcelAddress.ColNumToDisplay(address.ColumnNum), address.Row,
				ExcelAddress.ColNumToDisplay(address.ColumnNum + data.Columns - 1), address.Row + data.Rows - 1);
			Call(() => Cells(range).Value2 = values);
		}

		public virtual void GotoNewSheet(string name, bool createNewBook)
		{
			Call(() =>
			{
				Workbook book = createNewBook || App.ActiveWorkbook == null ? App.Workbooks.Add() : App.ActiveWorkbook;
				_currentSheet = book.Worksheets.Add();
				_currentSheet.Name = name;
			});
		}

		/// <summary>Names the used part of the sheet last gone to.</summary>
		public virtual void NameCurrentSheetRange(string name)
		{
			Call(() =>
			{
				Worksheet sheet = _currentSheet ?? App.ActiveWorkbook.ActiveSheet;
				App.ActiveWorkbook.Names[name] = sheet.Cells(1, 1, MaxRows, MaxColumns);
			});
		}

		/// <summary>Runs a call to the application; a renderer may retry it.</summary>
		protected virtual void Call(System.Action call)
		{
			call();
		}

		private Range Cells(ExcelAddress address)
		{
			Workbook book = App.ActiveWorkbook;
			foreach (Workbook candidate in App.Workbooks)
			{
				if (address.Book.Length > 0 && string.Equals(candidate.Name, address.Book, StringComparison.OrdinalIgnoreCase))
					book = candidate;
			}
			if (book == null)
				throw new InvalidOperationException("No workbook is open for " + address);
			Worksheet sheet = book.ActiveSheet;
			foreach (Worksheet candidate in book.Worksheets)
			{
				if (address.Sheet.Length > 0 && string.Equals(candidate.Name, address.Sheet, StringComparison.OrdinalIgnoreCase))
					sheet = candidate;
			}
			return sheet.Cells(address.Row, address.ColumnNum, address.Row2, address.ColumnNum2);
		}
	}

	/// <summary>
	/// A renderer that names no ranges, and retries a call that the application refuses because it
	/// is busy, up to a number of times with a pause between.
	/// </summary>
	public class ReportRendererExcelNoRanges : ReportRendererExcel
	{
		private readonly int _retryLimit;
		private readonly int _retryInterval;

		public ReportRendererExcelNoRanges(Application app, int retryLimit, int retryInterval) : base(app)
		{
			_retryLimit = retryLimit;
			_retryInterval = retryInterval;
		}

		public override void NameCurrentSheetRange(string name)
		{
		}

		protected override void Call(System.Action call)
		{
			new CommandVBA(delegate { call(); }).ExecuteCommandRepeat(_retryLimit, _retryInterval);
		}
	}

	/// <summary>
	/// A renderer for the spreadsheet instance that registered itself in the running object table
	/// under a display name holding its cookie. The instance is looked up on the first report, and
	/// the renderer made for it is used from then on; where it can't be found, each report fails.
	/// </summary>
	public class ReportRendererExcelRot : IReportRenderer, IDisposable
	{
		private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

		public delegate IReportRenderer CreateUnderlyingMethod(Application excelApplication);

		private readonly string _instanceCookie;
		private readonly CreateUnderlyingMethod _createUnderlying;
		private IReportRenderer _underlying;
		private Application _application;

		public ReportRendererExcelRot(string instanceCookie, CreateUnderlyingMethod createUnderlying)
		{
			_instanceCookie = instanceCookie;
			_createUnderlying = createUnderlying;
		}

		private IReportRenderer Underlying
		{
			get
			{
				lock (this)
				{
					if (_underlying == null)
					{
						_application = RunningTableUtil.Find(name => name.Contains(_instanceCookie));
						if (_application == null)
							throw new InvalidOperationException("No spreadsheet instance is registered for " + _instanceCookie);
						_underlying = _createUnderlying(_application);
					}
					return _underlying;
				}
			}
		}

		public void OnSuggestedFormat(ExcelAddress address, ReportDataFormat format)
		{
			Underlying.OnSuggestedFormat(address, format);
		}

		public void OnReportLayout(ExcelAddress address, IReportLayout reportLayout)
		{
			Underlying.OnReportLayout(address, reportLayout);
		}

		public void GotoNewSheet(string name, bool createNewBook)
		{
			Underlying.GotoNewSheet(name, createNewBook);
		}

		public void NameCurrentSheetRange(string name)
		{
			Underlying.NameCurrentSheetRange(name);
		}

		public void Dispose()
		{
			lock (this)
			{
				if (_application != null && Marshal.IsComObject(_application))
					Marshal.ReleaseComObject(_application);
				_application = null;
				_underlying = null;
			}
			LOGGER.Trace("renderer for {0} released", _instanceCookie);
		}
	}
}
