// Stand-in for the spreadsheet's interop assembly (Microsoft.Office.Interop.Excel), which NuGet
// doesn't serve and which needs the spreadsheet program itself. It holds only the members that the
// project calls, over workbooks kept in memory: an application with its workbooks, their sheets,
// and ranges whose values and number formats can be read and written. Of the add-in's macros it
// keeps only the smart-tag recognize flag (SetSTRecognize stores it, GetSTRecognize returns it;
// recognized until told otherwise); every other macro does nothing.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; private set; }

        public Workbook ActiveWorkbook
        {
            get { return Workbooks.Active; }
        }

        private bool smartTagsRecognized = true;

        /// <summary>Runs a macro of an open workbook; only the smart-tag recognize flag is kept.</summary>
        public object Run(object macro, params object[] args)
        {
            if ("SetSTRecognize".Equals(macro))
                smartTagsRecognized = Convert.ToBoolean(args[0]);
            else if ("GetSTRecognize".Equals(macro))
                return smartTagsRecognized;
            return null;
        }
    }

    public class Workbooks : List<Workbook>
    {
        internal Workbook Active;

        public Workbook Add()
        {
            Workbook book = new Workbook("Book" + (Count + 1));
            base.Add(book);
            Active = book;
            return book;
        }
    }

    public class Workbook
    {
        public Workbook(string name)
        {
            Name = name;
            Worksheets = new Sheets();
            Names = new Dictionary<string, Range>();
            Worksheets.Add();
        }

        public string Name { get; private set; }

        public Sheets Worksheets { get; private set; }

        public Worksheet ActiveSheet
        {
            get { return Worksheets.Active; }
        }

        public Dictionary<string, Range> Names { get; private set; }
    }

    public class Sheets : List<Worksheet>
    {
        internal Worksheet Active;

        public Worksheet Add()
        {
            Worksheet sheet = new Worksheet("Sheet" + (Count + 1));
            base.Add(sheet);
            Active = sheet;
            return sheet;
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<long, object> Values = new Dictionary<long, object>();
        internal readonly Dictionary<long, string> Formats = new Dictionary<long, string>();

        public Worksheet(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>The cells from row, column to row2, column2, counting from 1.</summary>
        public Range Cells(int row, int column, int row2, int column2)
        {
            return new Range(this, row, column, row2, column2);
        }
    }

    public class Range
    {
        private readonly Worksheet _sheet;
        private readonly int _row, _column, _row2, _column2;

        internal Range(Worksheet sheet, int row, int column, int row2, int column2)
        {
            _sheet = sheet;
            _row = row;
            _column = column;
            _row2 = row2;
            _column2 = column2;
        }

        private static long Key(int row, int column)
        {
            return ((long)row << 20) | (uint)column;
        }

        /// <summary>The values, as a [row, column] array counting from 0.</summary>
        public object Value2
        {
            get
            {
                object[,] values = new object[_row2 - _row + 1, _column2 - _column + 1];
                for (int r = _row; r <= _row2; r++)
                    for (int c = _column; c <= _column2; c++)
                    {
                        object value;
                        _sheet.Values.TryGetValue(Key(r, c), out value);
                        values[r - _row, c - _column] = value;
                    }
                return values;
            }
            set
            {
                object[,] values = value as object[,];
                for (int r = _row; r <= _row2; r++)
                    for (int c = _column; c <= _column2; c++)
                        _sheet.Values[Key(r, c)] = values == null ? value : values[r - _row, c - _column];
            }
        }

        public string NumberFormat
        {
            get
            {
                string format;
                return _sheet.Formats.TryGetValue(Key(_row, _column), out format) ? format : "General";
            }
            set
            {
                for (int r = _row; r <= _row2; r++)
                    for (int c = _column; c <= _column2; c++)
                        _sheet.Formats[Key(r, c)] = value;
            }
        }
    }
}
