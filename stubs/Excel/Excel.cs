// A stand-in for Microsoft Excel and its COM interop assembly, which this machine lacks. It holds
// only what XlsUtils calls, as plain classes, and keeps the workbooks for real as .xlsx files
// through ClosedXML.
using System.Collections.Generic;
using System.Drawing;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlHAlign { xlHAlignCenter = -4108 }
    public enum XlVAlign { xlVAlignTop = -4160 }
    public enum XlLineStyle { xlContinuous = 1 }
    public enum XlSaveAsAccessMode { xlNoChange = 1 }

    public class Application
    {
        public bool Visible { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// Closes and disposes every open workbook without saving or asking, whereas Excel's Quit
        /// may prompt to save changed workbooks.
        /// </summary>
        public void Quit()
        {
            foreach (Workbook book in Workbooks.Books.ToArray())
                book.Close(null, null, null);
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Books = new List<Workbook>();

        public int Count
        {
            get { return Books.Count; }
        }
        public Workbook this[int index]
        {
            get { return Books[index - 1]; }
        }
        /// <summary>
        /// The template argument is ignored and each call gives a workbook of one blank sheet,
        /// whereas Excel would base the workbook on the given template.
        /// </summary>
        public Workbook Add(object template)
        {
            XLWorkbook book = new XLWorkbook();
            book.AddWorksheet();
            return Keep(book);
        }
        /// <summary>
        /// Only the file name is used; read-only, passwords and the other options have no effect
        /// here, unlike in Excel.
        /// </summary>
        public Workbook Open(string fileName, object updateLinks, object readOnly, object format, object password, object writeResPassword,
                             object ignoreReadOnlyRecommended, object origin, object delimiter, object editable, object notify,
                             object converter, object addToMru, object local, object corruptLoad)
        {
            return Keep(new XLWorkbook(fileName));
        }
        private Workbook Keep(XLWorkbook book)
        {
            Workbook workbook = new Workbook(this, book);
            Books.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
        private readonly Workbooks _owner;
        private readonly XLWorkbook _book;

        internal Workbook(Workbooks owner, XLWorkbook book)
        {
            _owner = owner;
            _book = book;
            Sheets = new Sheets(book);
        }
        public Sheets Sheets { get; }
        public Sheets Worksheets
        {
            get { return Sheets; }
        }
        public Worksheet ActiveSheet
        {
            get
            {
                foreach (IXLWorksheet sheet in _book.Worksheets)
                    if (sheet.TabActive)
                        return new Worksheet(sheet);
                return Sheets[1];
            }
        }
        /// <summary>
        /// saveChanges is ignored and nothing is written, whereas Excel saves first when it is
        /// true.
        /// </summary>
        public void Close(object saveChanges, object fileName, object routeWorkbook)
        {
            _owner.Books.Remove(this);
            _book.Dispose();
        }
        public void SaveAs(string fileName, object fileFormat, object password, object writeResPassword, object readOnlyRecommended,
                           object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution, object addToMru,
                           object textCodepage, object textVisualLayout, object local)
        {
            _book.SaveAs(fileName);
        }
    }

    public class Sheets
    {
        private readonly XLWorkbook _book;

        internal Sheets(XLWorkbook book)
        {
            _book = book;
        }
        public int Count
        {
            get { return _book.Worksheets.Count; }
        }
        public Worksheet this[int index]
        {
            get { return new Worksheet(_book.Worksheet(index)); }
        }
        /// <summary>
        /// The position and count arguments are ignored and one sheet is appended at the end,
        /// whereas Excel inserts before the active sheet by default.
        /// </summary>
        public Worksheet Add(object before, object after, object count, object type)
        {
            return new Worksheet(_book.AddWorksheet());
        }
    }

    public class Worksheet
    {
        private readonly IXLWorksheet _sheet;

        internal Worksheet(IXLWorksheet sheet)
        {
            _sheet = sheet;
        }
        /// <summary>
        /// From the first to the last cell that holds a value, or A1 on an empty sheet.
        /// </summary>
        public Range UsedRange
        {
            get { return new Range(_sheet.RangeUsed() ?? _sheet.Range("A1")); }
        }
        public Range Cells
        {
            get { return new Range(_sheet.AsRange()); }
        }
        public Range get_Range(string cell1, string cell2)
        {
            return new Range(_sheet.Range(cell1 + ":" + cell2));
        }
    }

    public class Range
    {
        internal enum Kind { Cells, Rows, Columns }

        private readonly IXLRange _range;
        private readonly Kind _kind;

        internal Range(IXLRange range, Kind kind = Kind.Cells)
        {
            _range = range;
            _kind = kind;
        }
        public Range Rows
        {
            get { return new Range(_range, Kind.Rows); }
        }
        public Range Columns
        {
            get { return new Range(_range, Kind.Columns); }
        }
        public Range Cells
        {
            get { return new Range(_range); }
        }
        public int Count
        {
            get
            {
                if (_kind == Kind.Rows)
                    return _range.RowCount();
                if (_kind == Kind.Columns)
                    return _range.ColumnCount();
                return _range.RowCount() * _range.ColumnCount();
            }
        }
        /// <summary>
        /// One index picks a row of Rows or a column of Columns; two pick a cell, counted from the
        /// range's top left. Both are 1-based.
        /// </summary>
        public Range this[int row, int column = 0]
        {
            get
            {
                if (column > 0)
                    return new Range(_range.Cell(row, column).AsRange());
                if (_kind == Kind.Columns)
                    return new Range(_range.Column(row).AsRange());
                return new Range(_range.Row(row).AsRange());
            }
        }
        /// <summary>
        /// Reads the top left cell: null when empty, a double for a number, a bool, else the text.
        /// </summary>
        public object Value2
        {
            // Only the top left cell is read, whereas Excel gives a two-dimensional array for a
            // range of several cells; a date also comes back as text here, not as Excel's serial
            // number.
            get
            {
                XLCellValue value = _range.FirstCell().Value;
                if (value.IsBlank)
                    return null;
                if (value.IsNumber)
                    return value.GetNumber();
                if (value.IsBoolean)
                    return value.GetBoolean();
                return value.ToString();
            }
            set { _range.Value = XLCellValue.FromObject(value); }
        }
        public XlHAlign HorizontalAlignment
        {
            set { _range.Style.Alignment.Horizontal = value == XlHAlign.xlHAlignCenter ? XLAlignmentHorizontalValues.Center : XLAlignmentHorizontalValues.General; }
        }
        public XlVAlign VerticalAlignment
        {
            set { _range.Style.Alignment.Vertical = value == XlVAlign.xlVAlignTop ? XLAlignmentVerticalValues.Top : XLAlignmentVerticalValues.Bottom; }
        }
        public Font Font
        {
            get { return new Font(_range.Style.Font); }
        }
        public Interior Interior
        {
            get { return new Interior(_range.Style.Fill); }
        }
        public bool WrapText
        {
            set { _range.Style.Alignment.WrapText = value; }
        }
        public double ColumnWidth
        {
            set
            {
                foreach (IXLRangeColumn column in _range.Columns())
                    column.WorksheetColumn().Width = value;
            }
        }
        public Borders Borders
        {
            get { return new Borders(_range.Style.Border); }
        }
        /// <summary>
        /// Merges the range into one cell, or each of its rows on its own when across is true.
        /// </summary>
        public void Merge(bool across)
        {
            if (!across)
                _range.Merge();
            else if (_range.ColumnCount() > 1)
                foreach (IXLRangeRow row in _range.Rows())
                    row.AsRange().Merge();
        }
    }

    public class Font
    {
        private readonly IXLFont _font;

        internal Font(IXLFont font)
        {
            _font = font;
        }
        public bool Italic
        {
            set { _font.Italic = value; }
        }
        public bool Bold
        {
            set { _font.Bold = value; }
        }
        public double Size
        {
            set { _font.FontSize = value; }
        }
        public Color Color
        {
            set { _font.FontColor = XLColor.FromColor(value); }
        }
    }

    public class Interior
    {
        private readonly IXLFill _fill;

        internal Interior(IXLFill fill)
        {
            _fill = fill;
        }
        public Color Color
        {
            set { _fill.BackgroundColor = XLColor.FromColor(value); }
        }
    }

    /// <summary>
    /// Every edge of the range, inside ones included. Weight 1 is a hairline.
    /// </summary>
    public class Borders
    {
        private readonly IXLBorder _border;

        internal Borders(IXLBorder border)
        {
            _border = border;
        }
        public XlLineStyle LineStyle
        {
            // The given value is ignored and every edge becomes thin, whereas Excel applies the
            // style it is given.
            set { Draw(XLBorderStyleValues.Thin); }
        }
        public int Weight
        {
            // Any weight other than 1 draws thin, whereas Excel also draws medium and thick lines.
            set { Draw(value == 1 ? XLBorderStyleValues.Hair : XLBorderStyleValues.Thin); }
        }
        private void Draw(XLBorderStyleValues style)
        {
            _border.OutsideBorder = style;
            _border.InsideBorder = style;
        }
    }
}
