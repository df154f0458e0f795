/*
 * Drives Excel through COM interop from a static class whose fields hold one application, its
 * workbook collection, one workbook, its sheets, one worksheet and one used range, all shared by
 * every method. Read methods open the named file only when no sheets are held. Each read call that
 * takes a sheet number then makes that sheet current and replaces the stored used range, which the
 * overloads taking only row and column numbers read afterwards. Write overloads without a
 * worksheet reuse or start the application, pick its first workbook and active sheet, and hand
 * over to the worksheet overloads that write and format cells. Close_If_Open ends the session and
 * clears every field, and Save_As writes the held workbook.
 */
using System;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Free
{
    public static class XlsUtils
    {
        /// <summary>
        /// Holds the running application. Open_Excel_File replaces it, the write overloads that
        /// take no worksheet reuse it when it is set, and Close_If_Open quits it and sets it back
        /// to null.
        /// </summary>
        private static Excel.Application _Xls_App;
        private static Excel.Workbooks _Xls_Books;
        private static Excel.Workbook _Xls_Book;
        /// <summary>
        /// A null value here is how the read methods tell that no file is open, so they call
        /// Open_Excel_File only in that case.
        /// </summary>
        private static Excel.Sheets _Xls_Sheets;
        private static Excel.Worksheet _Xls_Sheet;
        /// <summary>
        /// Holds the used range of the current sheet, so row and column numbers given to the read
        /// methods count from its top-left corner. If the used range is C3:E10, row 1 is sheet row
        /// 3 and column 1 is column C.
        /// </summary>
        private static Excel.Range _Xls_Range;
        /// <summary>
        /// These properties return the shared COM objects themselves, so they must not be used
        /// after Close_If_Open, which releases them and sets the fields to null.
        /// </summary>
        public static Excel.Workbooks Xls_Books
        {
            get { return _Xls_Books; }
        }
        public static Excel.Workbook Xls_Book
        {
            get { return _Xls_Book; }
        }
        public static Excel.Worksheet Xls_Sheet
        {
            get { return _Xls_Sheet; }
        }
        /// <summary>
        /// The path check throws before any COM state changes. Failures in the Open step are
        /// caught, so the method still returns the application while _Xls_Sheets stays null, and
        /// the read methods below then return 0 or null.
        /// </summary>
        public static Excel.Application Open_Excel_File(string file_name, bool show_excel_app = false)
        {
            if (string.IsNullOrEmpty(file_name) || !File.Exists(file_name))
                throw new Exception("File " + file_name + " is not found!");

            // Releases whatever an earlier call left open, then starts a new instance of the
            // application. The instance is stored in a static field and must be released by
            // Close_If_Open, or the process keeps running.
            Close_If_Open();
            _Xls_App = new Excel.Application();
            if (_Xls_App == null)
                throw new Exception("Excel is not properly installed!");

            // The default of false keeps the new instance hidden while it works.
            _Xls_App.Visible = show_excel_app;
            _Xls_Books = _Xls_App.Workbooks;
            if (_Xls_Books == null)
                throw new Exception("Excel is not properly installed! Workbooks is null");
            try
            {
                // Type.Missing fills all 14 optional parameters of Workbooks.Open so Excel uses
                // its own defaults for them.
                _Xls_Book = _Xls_Books.Open(file_name, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                // An exception thrown here is caught by the empty catch below, so its only effect
                // is that _Xls_Sheets is not assigned.
                if (_Xls_Book == null || _Xls_Book.Sheets == null || _Xls_Book.Sheets.Count <= 0)
                    throw new Exception("Can not open excel file");
                _Xls_Sheets = _Xls_Book.Sheets;
            }
            catch { }

            return _Xls_App;            
        }
        /// <summary>
        /// file_name is used only when no sheets are held. Once a file is open, the count is for
        /// that file whatever name is passed, until Close_If_Open clears the state.
        /// </summary>
        public static int Sheet_Count(string file_name, bool show_excel_app = false)
        {
            if(_Xls_Sheets == null)
                Open_Excel_File(file_name, show_excel_app);
            if (_Xls_Sheets == null)
                return 0;
            return _Xls_Sheets.Count;
        }
        /// <summary>
        /// Only sheet numbers above the count are rejected. Sheet numbers are 1-based, so the first
        /// sheet is 1. The call also makes that sheet current for the overloads that take only row
        /// and column numbers.
        /// </summary>
        public static int Rows_Count(string file_name, int sheet_number, bool show_excel_app = false)
        {
            if (_Xls_Sheets == null)
                Open_Excel_File(file_name, show_excel_app);
            if (_Xls_Sheets == null || _Xls_Sheets.Count < sheet_number)
                return 0;
            _Xls_Sheet = _Xls_Book.Sheets[sheet_number];
            _Xls_Range = _Xls_Sheet.UsedRange;
            // Counts rows in the used range, not up to the last sheet row. A used range of B3:D10
            // gives 8.
            return _Xls_Range.Rows.Count;
        }
        /// <summary>
        /// Works like Rows_Count but counts columns, so the used range B3:D10 gives 3. It also
        /// replaces the current sheet and range.
        /// </summary>
        public static int Columns_Count(string file_name, int sheet_number, bool show_excel_app = false)
        {
            if (_Xls_Sheets == null)
                Open_Excel_File(file_name, show_excel_app);
            if (_Xls_Sheets == null || _Xls_Sheets.Count < sheet_number)
                return 0;

            _Xls_Sheet = _Xls_Book.Sheets[sheet_number];
            _Xls_Range = _Xls_Sheet.UsedRange;
            return _Xls_Range.Columns.Count;
        }
        /// <summary>
        /// Returns the row as a Range of the whole used-range width. It returns null when the sheet
        /// or the row number is past the end. row_number counts from the first row of the used
        /// range.
        /// </summary>
        public static Excel.Range Read_Row(string file_name, int sheet_number, int row_number, bool show_excel_app = false)
        {
            if (_Xls_Sheets == null)
                Open_Excel_File(file_name, show_excel_app);
            if (_Xls_Sheets == null || _Xls_Sheets.Count < sheet_number)
                return null;
            _Xls_Sheet = _Xls_Book.Sheets[sheet_number];
            _Xls_Range = _Xls_Sheet.UsedRange;
            if (row_number > _Xls_Range.Rows.Count)
                return null;
            return _Xls_Range.Rows[row_number];
        }
        /// <summary>
        /// Reads from whichever sheet the last call with a sheet number made current. It returns
        /// null before any such call or after Close_If_Open.
        /// </summary>
        public static Excel.Range Read_Row(int row_number)
        {
            if (_Xls_Sheet == null || _Xls_Range == null)
                return null;
            if (row_number > _Xls_Range.Rows.Count)
                return null;

            return _Xls_Range.Rows[row_number];
        }
        /// <summary>
        /// Returns the cell's Range object rather than its value. Both numbers count from the used
        /// range's top-left corner, and a value past either count gives null.
        /// </summary>
        public static Excel.Range Read_Cell(string file_name, int sheet_number, int row_number, int colum_number, bool show_excel_app = false)
        {
            if (_Xls_Sheets == null)
                Open_Excel_File(file_name, show_excel_app);
            if (_Xls_Sheets == null || _Xls_Sheets.Count < sheet_number)
                return null;
            _Xls_Sheet = _Xls_Book.Sheets[sheet_number];
            _Xls_Range = _Xls_Sheet.UsedRange;
            if (row_number > _Xls_Range.Rows.Count || colum_number > _Xls_Range.Columns.Count)
                return null;
            return _Xls_Range.Cells[row_number, colum_number];
        }
        /// <summary>
        /// The result depends on the case. With no current sheet it returns an empty string, and a
        /// row or column past the used range gives null. An empty cell gives an empty string, and
        /// any other cell gives Value2 as text, so a date comes back as its serial number.
        /// </summary>
        public static string Read_Cell(int row_number, int colum_number)
        {
            if (_Xls_Sheet == null || _Xls_Range == null)
                return "";

            if (row_number > _Xls_Range.Rows.Count || colum_number > _Xls_Range.Columns.Count)
                return null;
            // Declaring the cell as dynamic lets Value2 be read late-bound on the object the Cells
            // indexer returns.
            dynamic cell = _Xls_Range.Cells[row_number, colum_number];
            if (cell == null || cell.Value2 == null)
                return "";
            return cell.Value2.ToString();
        }
        /// <summary>
        /// Puts the column letters before the row number, so row 5 and column 28 give "AB5", the
        /// form that get_Range takes in the write methods.
        /// </summary>
        public static string From_Cell_To_Name(int row, int column)
        {
            return From_Cell_To_Name(column) + row.ToString();
        }
        public static string From_Cell_To_Name(int col_number)
        {
            // Builds the letter name of a 1-based column from the character codes 'A' (65) through
            // 'Z' (90). For example, 28 gives letter 1 ('B') and rest (28-1)/26 = 1, then letter 0
            // ('A'), so the result is "AB". Column 26 gives "Z", and zero or a negative number
            // gives an empty string.
            int col_start = 'A';
            // The alphabet holds 26 letters, which serve as the base of the column numbering.
            int col_all = 'Z' - col_start + 1;
            int rest = col_number;
            string name = string.Empty;
            while (rest > 0)
            {
                int letter = (rest - 1) % col_all;
                name = Convert.ToChar(col_start + letter).ToString() + name;
                // Subtracting letter before dividing handles the lack of a zero digit in column
                // letters, so 26 stays "Z" rather than becoming "AZ".
                rest = (rest - letter) / col_all;
            }
            return name;
        }

        /// <summary>
        /// Writes the string to Value2 and applies no formatting. A null worksheet, or a cell that
        /// cannot be cast to a Range, leaves the sheet unchanged.
        /// </summary>
        public static void Write_Cell_By_Cell(Excel.Worksheet worksheet, int row, int column, string data)
        {
            if (worksheet == null)
                return;
            Excel.Range xlsCell = worksheet.Cells[row, column] as Excel.Range;
            if (xlsCell != null)
                xlsCell.Value2 = data;
        }

        /// <summary>
        /// Can be called when nothing is open, because every step checks for null. Open_Excel_File
        /// calls it first, so each new open releases the earlier session.
        /// </summary>
        public static void Close_If_Open()
        {
            // Closes the workbook without saving, so no unseen save prompt waits. If Close or Quit
            // throws, the return in the catch still lets the finally block release every COM object
            // and clear the fields.
            try
            {
                if (_Xls_Book != null)
                    _Xls_Book.Close(false, Type.Missing, Type.Missing);

                if (_Xls_App != null)
                    _Xls_App.Quit();
            }
            catch (Exception)
            { return; }
            finally
            {
                // Releases objects from the innermost range out to the application. The Excel
                // process can end only after every reference to it has been released.
                if (_Xls_Range != null && Marshal.IsComObject(_Xls_Range))
                    Marshal.ReleaseComObject(_Xls_Range);
                if (_Xls_Sheet != null && Marshal.IsComObject(_Xls_Sheet))
                    Marshal.ReleaseComObject(_Xls_Sheet);
                if (_Xls_Sheets != null && Marshal.IsComObject(_Xls_Sheets))
                    Marshal.ReleaseComObject(_Xls_Sheets);
                if (_Xls_Book != null && Marshal.IsComObject(_Xls_Book))
                    Marshal.ReleaseComObject(_Xls_Book);
                if (_Xls_Books != null && Marshal.IsComObject(_Xls_Books))
                    Marshal.ReleaseComObject(_Xls_Books);
                if (_Xls_App != null && Marshal.IsComObject(_Xls_App))
                    Marshal.ReleaseComObject(_Xls_App);

                // Setting the fields to null makes the next read call open a file again, and makes
                // the write overloads start a new application.
                _Xls_Range = null;
                _Xls_Sheet = null;
                _Xls_Sheets = null;
                _Xls_Book = null;
                _Xls_Books = null;
                _Xls_App = null;
            }
        }
        /// <summary>
        /// Does nothing when no workbook is held. Because Close_If_Open closes without saving,
        /// Save_As must come before it. xlNoChange keeps the workbook's access mode as it is.
        /// </summary>
        public static void Save_As(string file_name)
        {
            if (_Xls_Book != null)
                _Xls_Book.SaveAs(file_name, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }
        /// <summary>
        /// Sets up a session if needed: it reuses the application or starts one, takes workbook 1
        /// or adds one when none is open, and takes the active sheet or adds one. It then writes
        /// the fields through the worksheet overload. After Open_Excel_File, workbook 1 is the
        /// opened file, so the write goes into it.
        /// </summary>
        public static void Write_Cell_By_Cell(int row, int start_column, string[] fields, Color fore_color, Color back_color, Excel.XlHAlign h_alignment = Excel.XlHAlign.xlHAlignCenter,
                                                                                                    Excel.XlVAlign v_alignment = Excel.XlVAlign.xlVAlignTop,
                                                                                                    int font_size = 11,
                                                                                                    bool font_italic = false,
                                                                                                    bool font_bold = false,
                                                                                                    bool wrap_text = true,
                                                                                                    int column_width = 10)
        {
            if (_Xls_App == null)
                _Xls_App = new Excel.Application();
            if (_Xls_App == null)
                throw new Exception("Excel is not properly installed!!");

            _Xls_Books = _Xls_App.Workbooks;
            if (_Xls_Books == null)
                throw new Exception("Excel is not properly installed! Cannot add Xls books");

            // Workbook indexes are 1-based, so [1] is the first open workbook.
            if (_Xls_Books.Count <= 0)
                _Xls_Book = _Xls_Books.Add(Type.Missing);
            else
                _Xls_Book = _Xls_Books[1];
            if (_Xls_Book == null)
                throw new Exception("Excel is not properly installed! Cannot add Xls book");

            _Xls_Sheets = _Xls_Book.Worksheets;
            if (_Xls_Sheets.Count <= 0)
                _Xls_Sheet = _Xls_Book.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing); 
            else 
                _Xls_Sheet = _Xls_Book.ActiveSheet;
            if (_Xls_Sheet == null)
                throw new Exception("Excel is not properly installed! Cannot add Xls sheet");

            // This replaces the stored used range, so later two-argument Read_Cell and
            // one-argument Read_Row calls work on this sheet.
            _Xls_Range = _Xls_Sheet.UsedRange;
            if (_Xls_Range == null)
                throw new Exception("Excel is not properly installed! Cannot add Xls range");

            Write_Cell_By_Cell(_Xls_Sheet, row, start_column, fields, fore_color, back_color, h_alignment, v_alignment, font_size,
                                                                                                        font_italic, font_bold,
                                                                                                        wrap_text, column_width);       
        }
        /// <summary>
        /// Runs the same session setup as the array overload, then writes and formats one cell.
        /// </summary>
        public static void Write_Cell_By_Cell(int row, int start_column, string field, Color fore_color, Color back_color, Excel.XlHAlign h_alignment = Excel.XlHAlign.xlHAlignCenter,
                                                                                                    Excel.XlVAlign v_alignment = Excel.XlVAlign.xlVAlignTop,
                                                                                                    int font_size = 11,
                                                                                                    bool font_italic = false,
                                                                                                    bool font_bold = false,
                                                                                                    bool wrap_text = true,
                                                                                                    int column_width = 10)
        {
            if (_Xls_App == null)
                _Xls_App = new Excel.Application();
            if (_Xls_App == null)
                throw new Exception("Excel is not properly installed!!");

            _Xls_Books = _Xls_App.Workbooks;
            if (_Xls_Books == null)
                throw new Exception("Excel is not properly installed! Cannot add Xls books");

            if (_Xls_Books.Count <= 0)
                _Xls_Book = _Xls_Books.Add(Type.Missing);
            else
                _Xls_Book = _Xls_Books[1];
            if (_Xls_Book == null)
                throw new Exception("Excel is not properly installed! Cannot add Xls book");

            _Xls_Sheets = _Xls_Book.Worksheets;
            if (_Xls_Sheets.Count <= 0)
                _Xls_Sheet = _Xls_Book.Sheets.Add(Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            else
                _Xls_Sheet = _Xls_Book.ActiveSheet;
            if (_Xls_Sheet == null)
                throw new Exception("Excel is not properly installed! Cannot add Xls sheet");

            _Xls_Range = _Xls_Sheet.UsedRange;
            if (_Xls_Range == null)
                throw new Exception("Excel is not properly installed! Cannot add Xls range");

            Write_Cell_By_Cell(_Xls_Sheet, row, start_column, field, fore_color, back_color, h_alignment, v_alignment, font_size,
                                                                                                        font_italic, font_bold,
                                                                                                        wrap_text, column_width);
        }
        /// <summary>
        /// Writes one field per column from start_column onward, then formats the whole row block
        /// in a single range. Row 2, start column 3 and three fields give C2:E2, and each cell gets
        /// a thin continuous border.
        /// </summary>
        public static void Write_Cell_By_Cell(Excel.Worksheet worksheet, int row, int start_column, string[] fields, Color fore_color, Color back_color, Excel.XlHAlign h_alignment = Excel.XlHAlign.xlHAlignCenter,
                                                                                                    Excel.XlVAlign v_alignment = Excel.XlVAlign.xlVAlignTop,
                                                                                                    int font_size = 11,
                                                                                                    bool font_italic = false,
                                                                                                    bool font_bold = false,
                                                                                                    bool wrap_text = true,
                                                                                                    int column_width = 10)
        {
            if (fields == null || worksheet == null)
                return;

            int col = start_column;
            // A null element is written as null, which leaves that cell empty, and the column
            // still advances.
            foreach (string item in fields)
            {
                Write_Cell_By_Cell(worksheet, row, col, item);
                col++;
            }
            string rangeStart = From_Cell_To_Name(row, start_column);
            // Math.Max keeps the end at the start column when the array is empty, so the start
            // cell is still formatted.
            string rangeEnd = From_Cell_To_Name(row, start_column + Math.Max(fields.Length - 1, 0));
            Excel.Range range = worksheet.get_Range(rangeStart, rangeEnd);
            range.HorizontalAlignment = h_alignment;
            range.VerticalAlignment = v_alignment;
            range.Font.Italic = font_italic;
            range.Font.Bold = font_bold;
            range.Font.Size = font_size;
            range.Font.Color = fore_color;
            range.Interior.Color = back_color;
            range.WrapText = wrap_text;
            // ColumnWidth is set on each column the block covers, which changes the whole sheet
            // column and not only this row.
            range.ColumnWidth = column_width;
            range.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            range.Borders.Weight = 1;
        }
        /// <summary>
        /// Formats one cell in the same way as the array overload. The start and end names match,
        /// so the range is that single cell.
        /// </summary>
        public static void Write_Cell_By_Cell(Excel.Worksheet worksheet, int row, int start_column, string field, Color fore_color, Color back_color, Excel.XlHAlign h_alignment = Excel.XlHAlign.xlHAlignCenter,
                                                                                                    Excel.XlVAlign v_alignment = Excel.XlVAlign.xlVAlignTop,
                                                                                                    int font_size = 11,
                                                                                                    bool font_italic = false,
                                                                                                    bool font_bold = false,
                                                                                                    bool wrap_text = true,
                                                                                                    int column_width = 10)
        {
            if (worksheet == null)
                return;

            Write_Cell_By_Cell(worksheet, row, start_column, field);

            string rangeStart = From_Cell_To_Name(row, start_column);
            string rangeEnd = From_Cell_To_Name(row, start_column);
            Excel.Range range = worksheet.get_Range(rangeStart, rangeEnd);
            range.HorizontalAlignment = h_alignment;
            range.VerticalAlignment = v_alignment;
            range.Font.Italic = font_italic;
            range.Font.Bold = font_bold;
            range.Font.Size = font_size;
            range.Font.Color = fore_color;
            range.Interior.Color = back_color;
            range.WrapText = wrap_text;
            range.ColumnWidth = column_width;
            range.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
            range.Borders.Weight = 1;
        }
        /// <summary>
        /// Writes data into the top-left cell only, then formats the block of row_count rows and
        /// column_count columns. Row 1, column 2, column_count 3 and row_count 2 give B1:D2. Unlike
        /// the Write_Cell_By_Cell overloads, it sets no borders.
        /// </summary>
        public static void Write_Cells(Excel.Worksheet worksheet, int row, int column, int column_count, int row_count, string data, Color fore_color, Color back_color, Excel.XlHAlign h_alignment = Excel.XlHAlign.xlHAlignCenter,
                                                                                                    Excel.XlVAlign v_alignment = Excel.XlVAlign.xlVAlignTop,
                                                                                                    int font_size = 11,
                                                                                                    bool font_italic = false,
                                                                                                    bool font_bold = false,
                                                                                                    bool wrap_text = true,
                                                                                                    int column_width = 10)
        {
            if (worksheet == null)
                return;

            Write_Cell_By_Cell(worksheet, row, column, data);

            string rangeStart = From_Cell_To_Name(row, column);
            string rangeEnd = From_Cell_To_Name(row + row_count - 1, column + column_count - 1);
            Excel.Range range = worksheet.get_Range(rangeStart, rangeEnd);
            // A 1x1 block is left unmerged. Merge(false) merges the whole block into one cell.
            if (column_count > 1 || row_count > 1)
                range.Merge(false);
            range.HorizontalAlignment = h_alignment;
            range.VerticalAlignment = v_alignment;
            range.Font.Italic = font_italic;
            range.Font.Bold = font_bold;
            range.Font.Size = font_size;
            range.Font.Color = fore_color;
            range.Interior.Color = back_color;
            range.WrapText = wrap_text;
            range.ColumnWidth = column_width;
        }
        /// <summary>
        /// Uses the same block arithmetic as Write_Cells but writes and formats nothing. A 1x1
        /// block is left as it is.
        /// </summary>
        public static void Merge_Cells(Excel.Worksheet worksheet, int row, int column, int column_count, int row_count)
        {
            if (worksheet == null)
                return;

            string rangeStart = From_Cell_To_Name(row, column);
            string rangeEnd = From_Cell_To_Name(row + row_count - 1, column + column_count - 1);
            Excel.Range range = worksheet.get_Range(rangeStart, rangeEnd);
            if (range != null)
            {
                if (column_count > 1 || row_count > 1)
                    range.Merge(false);
            }
        }
    }
}
