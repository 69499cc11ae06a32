// Stand-in for Microsoft.Office.Interop.Excel (Excel's COM interop; Excel is a host program that cannot
// run here): the members CYNOVIK.Core.IO's ExcelFileReader calls, reading and writing the workbook file
// through ClosedXML. Excel's indexed properties (Worksheet.Range[a, b], Range.Value[type]) are
// plain C# properties returning an object with an indexer; indexes are 1-based as in Excel.
using System;
using System.Collections.Generic;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlRangeValueDataType
    {
        xlRangeValueDefault = 10
    }

    public class Application
    {
        private readonly List<Workbook> open = new List<Workbook>();

        public Application()
        {
            SheetsInNewWorkbook = 1;
            Workbooks = new Workbooks(this);
        }

        public Workbooks Workbooks { get; private set; }

        public int SheetsInNewWorkbook { get; set; }

        internal Workbook Opened(XLWorkbook book)
        {
            Workbook wb = new Workbook(book);
            open.Add(wb);
            return wb;
        }

        public void Quit()
        {
            foreach (Workbook wb in open)
                wb.Close(false, null);
            open.Clear();
        }
    }

    public class Workbooks
    {
        private readonly Application app;

        internal Workbooks(Application app)
        {
            this.app = app;
        }

        public Workbook Open(string Filename)
        {
            return app.Opened(new XLWorkbook(Filename));
        }

        public Workbook Add()
        {
            XLWorkbook book = new XLWorkbook();
            for (int i = 1; i <= app.SheetsInNewWorkbook; i++)
                book.Worksheets.Add("Sheet" + i);
            return app.Opened(book);
        }
    }

    public class Workbook
    {
        private XLWorkbook book;

        internal Workbook(XLWorkbook book)
        {
            this.book = book;
            Sheets = new Sheets(book);
        }

        public Sheets Sheets { get; private set; }

        public Sheets Worksheets { get { return Sheets; } }

        public void SaveAs(object Filename)
        {
            book.SaveAs((string)Filename);
        }

        /// <summary>
        /// SaveChanges and Filename are ignored and nothing is written, whereas Excel saves the
        /// workbook first when SaveChanges is true.
        /// </summary>
        public void Close(object SaveChanges, object Filename)
        {
            if (book == null)
                return;
            book.Dispose();
            book = null;
        }
    }

    public class Sheets
    {
        private readonly XLWorkbook book;

        internal Sheets(XLWorkbook book)
        {
            this.book = book;
        }

        /// <summary>The sheet at a 1-based position.</summary>
        public object this[object Index]
        {
            // Only a numeric index works, since a sheet name makes Convert.ToInt32 throw, whereas
            // Excel's Sheets also accepts names.
            get { return new Worksheet(book.Worksheet(Convert.ToInt32(Index))); }
        }
    }

    public class Worksheet
    {
        private readonly IXLWorksheet sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            this.sheet = sheet;
            Range = new RangeAccessor(sheet);
        }

        /// <summary>The cells from the first to the last one in use (A1 alone on an empty sheet).</summary>
        public Range UsedRange
        {
            get
            {
                IXLRange used = sheet.RangeUsed();
                if (used == null)
                    return new Range(sheet, 1, 1, 1, 1);
                return new Range(sheet, used.FirstRow().RowNumber(), used.FirstColumn().ColumnNumber(),
                    used.LastRow().RowNumber(), used.LastColumn().ColumnNumber());
            }
        }

        /// <summary>Excel's indexed property Range[Cell1, Cell2], e.g. Range["A1", "C4"].</summary>
        public RangeAccessor Range { get; private set; }

        public class RangeAccessor
        {
            private readonly IXLWorksheet sheet;

            internal RangeAccessor(IXLWorksheet sheet)
            {
                this.sheet = sheet;
            }

            public Range this[object Cell1, object Cell2]
            {
                get
                {
                    IXLRange r = sheet.Range((string)Cell1 + ":" + (string)(Cell2 ?? Cell1));
                    return new Range(sheet, r.FirstRow().RowNumber(), r.FirstColumn().ColumnNumber(),
                        r.LastRow().RowNumber(), r.LastColumn().ColumnNumber());
                }
            }
        }
    }

    public class Range
    {
        private readonly IXLWorksheet sheet;
        private readonly int row1, col1, row2, col2;

        internal Range(IXLWorksheet sheet, int row1, int col1, int row2, int col2)
        {
            this.sheet = sheet;
            this.row1 = row1;
            this.col1 = col1;
            this.row2 = row2;
            this.col2 = col2;
            Value = new ValueAccessor(this);
        }

        /// <summary>Number of cells.</summary>
        public int Count { get { return (row2 - row1 + 1) * (col2 - col1 + 1); } }

        public Range Rows { get { return new Range(sheet, row1, col1, row2, col1); } }

        public Range Columns { get { return new Range(sheet, row1, col1, row1, col2); } }

        /// <summary>Sets the cell at a 1-based row and column of this range.</summary>
        public object this[object RowIndex, object ColumnIndex]
        {
            set
            {
                IXLCell cell = sheet.Cell(row1 + Convert.ToInt32(RowIndex) - 1, col1 + Convert.ToInt32(ColumnIndex) - 1);
                cell.Value = XLCellValue.FromObject(value);
            }
        }

        /// <summary>Excel's indexed property Value[type]: a scalar for one cell, else a 1-based object[,].</summary>
        public ValueAccessor Value { get; private set; }

        public class ValueAccessor
        {
            private readonly Range range;

            internal ValueAccessor(Range range)
            {
                this.range = range;
            }

            public object this[XlRangeValueDataType RangeValueDataType]
            {
                get
                {
                    Range r = range;
                    if (r.Count == 1)
                        return CellValue(r.sheet.Cell(r.row1, r.col1));
                    object[,] values = (object[,])Array.CreateInstance(typeof(object),
                        new[] { r.row2 - r.row1 + 1, r.col2 - r.col1 + 1 }, new[] { 1, 1 });
                    for (int i = r.row1; i <= r.row2; i++)
                        for (int j = r.col1; j <= r.col2; j++)
                            values[i - r.row1 + 1, j - r.col1 + 1] = CellValue(r.sheet.Cell(i, j));
                    return values;
                }
            }

            private static object CellValue(IXLCell cell)
            {
                XLCellValue v = cell.Value;
                if (v.IsBlank)
                    return null;
                if (v.IsNumber)
                    return v.GetNumber();
                if (v.IsText)
                    return v.GetText();
                if (v.IsBoolean)
                    return v.GetBoolean();
                if (v.IsDateTime)
                    return v.GetDateTime();
                // Error values and any other kinds fall back to their text, whereas Excel reports
                // a cell error as an Int32 error code.
                return v.ToString();
            }
        }
    }
}
