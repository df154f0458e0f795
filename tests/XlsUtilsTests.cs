using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace Free.Tests {
   /// <summary>
   /// XlsUtils keeps one shared workbook, so its tests stay in this one class, which runs them one
   /// at a time.
   /// </summary>
   public class XlsUtilsTests : IDisposable {

      /// <summary>
      /// xUnit makes a new instance for every test, so each test gets a folder of its own.
      /// </summary>
      private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

      public void Dispose() {
         XlsUtils.Close_If_Open();
         Directory.Delete(_folder, true);
      }

      /// <summary>
      /// Makes a workbook of the given number of sheets; the first holds B2:C4, numbers and text.
      /// </summary>
      private string Workbook(string name, int sheets) {
         string file = Path.Combine(_folder, name);
         using( XLWorkbook book = new XLWorkbook() ) {
            // A new XLWorkbook has no sheets, so the loop leaves exactly the number asked for.
            for( int i = 0; i < sheets; i++ ) {
               book.AddWorksheet();
            }
            IXLWorksheet sheet = book.Worksheet(1);
            sheet.Cell("B2").Value = "name";
            sheet.Cell("C2").Value = "value";
            sheet.Cell("B3").Value = "one";
            sheet.Cell("C3").Value = 1;
            sheet.Cell("B4").Value = "yes";
            sheet.Cell("C4").Value = true;
            book.SaveAs(file);
         }
         return file;
      }

      [Fact]
      public void OpensAndCounts() {
         string file = Workbook("two.xlsx", 2);
         Assert.Equal(2, XlsUtils.Sheet_Count(file));
         // The used range is B2:C4, which gives 3 rows and 2 columns; a third sheet of a two-sheet
         // workbook counts 0.
         Assert.Equal(3, XlsUtils.Rows_Count(file, 1));
         Assert.Equal(2, XlsUtils.Columns_Count(file, 1));
         Assert.Equal(0, XlsUtils.Rows_Count(file, 3));

         XlsUtils.Close_If_Open();
         Assert.Equal(3, XlsUtils.Sheet_Count(Workbook("three.xlsx", 3)));

         XlsUtils.Close_If_Open();
         string missing = Path.Combine(_folder, "missing.xlsx");
         Assert.Equal("File " + missing + " is not found!", Assert.Throws<Exception>(() => XlsUtils.Sheet_Count(missing)).Message);
         string text = Path.Combine(_folder, "text.xlsx");
         File.WriteAllText(text, "no workbook");
         // A file that is not a workbook counts 0 sheets instead of throwing, as the missing file
         // does.
         Assert.Equal(0, XlsUtils.Sheet_Count(text));

         // Opening again releases the instance that the last open left.
         Excel.Application first = XlsUtils.Open_Excel_File(file);
         XlsUtils.Open_Excel_File(text);
         Assert.Equal(0, first.Workbooks.Count);
         Assert.Equal(0, XlsUtils.Sheet_Count(text));
      }

      [Fact]
      public void Reads() {
         Assert.Equal("", XlsUtils.Read_Cell(1, 1));
         string file = Workbook("read.xlsx", 1);
         // Indexes count from the used range's top left, B2, not from A1: row 2 is sheet row 3, so
         // its first cell is B3, and row 2 column 2 on the next line is C3, which holds 1.
         Assert.Equal("one", XlsUtils.Read_Row(file, 1, 2).Cells[1, 1].Value2);
         Assert.Equal(1.0, XlsUtils.Read_Cell(file, 1, 2, 2).Value2);
         Assert.Null(XlsUtils.Read_Cell(file, 1, 4, 1));

         // Reads without a file use the workbook and sheet that the previous call opened; row 3 is
         // sheet row 4, and row 4 lies past the used range, so it gives null.
         Assert.Equal(true, XlsUtils.Read_Row(3).Cells[1, 2].Value2);
         Assert.Null(XlsUtils.Read_Row(4));
         Assert.Equal("value", XlsUtils.Read_Cell(1, 2));
         // The short Read_Cell gives text, "1" for the number and "True" for the boolean, whereas
         // Value2 above gave 1.0 and true.
         Assert.Equal("1", XlsUtils.Read_Cell(2, 2));
         Assert.Equal("True", XlsUtils.Read_Cell(3, 2));
         Assert.Null(XlsUtils.Read_Cell(1, 3));
      }

      [Fact]
      public void WritesAndSaves() {
         // Nothing is open here, yet the writes build a workbook that Save_As then stores.
         XlsUtils.Write_Cell_By_Cell(1, 1, new[] { "name", "value" }, Color.White, Color.Navy, font_bold: true);
         XlsUtils.Write_Cell_By_Cell(2, 1, "one", Color.Black, Color.White);
         XlsUtils.Write_Cell_By_Cell(XlsUtils.Xls_Sheet, 2, 2, new[] { "1" }, Color.Black, Color.White, font_italic: true);
         XlsUtils.Write_Cells(XlsUtils.Xls_Sheet, 3, 1, 2, 2, "total", Color.Red, Color.Yellow, column_width: 20);
         XlsUtils.Merge_Cells(XlsUtils.Xls_Sheet, 1, 4, 1, 3);
         string file = Path.Combine(_folder, "written.xlsx");
         XlsUtils.Save_As(file);
         XlsUtils.Close_If_Open();

         using( XLWorkbook book = new XLWorkbook(file) ) {
            IXLWorksheet sheet = book.Worksheet(1);
            Assert.Equal("value", sheet.Cell("B1").GetString());
            Assert.Equal("1", sheet.Cell("B2").GetString());
            Assert.Equal("total", sheet.Cell("A3").GetString());
            Assert.True(sheet.Cell("B1").Style.Font.Bold);
            Assert.True(sheet.Cell("B2").Style.Font.Italic);
            Assert.Equal(XLColor.FromColor(Color.Navy), sheet.Cell("A1").Style.Fill.BackgroundColor);
            Assert.Equal(XLAlignmentHorizontalValues.Center, sheet.Cell("A1").Style.Alignment.Horizontal);
            Assert.Equal(XLBorderStyleValues.Hair, sheet.Cell("B1").Style.Border.BottomBorder);
            Assert.Equal(20, sheet.Column(2).Width);
            // Write_Cells from row 3 column 1 with a 2 by 2 block merged A3:B4, and Merge_Cells
            // from row 1 column 4 merged D1:D3.
            Assert.Equal(new[] { "A3:B4", "D1:D3" }, sheet.MergedRanges.Select(r => r.RangeAddress.ToString()).OrderBy(a => a));
         }
         Assert.Equal("one", XlsUtils.Read_Cell(file, 1, 2, 1).Value2);
      }

      [Fact]
      public void NamesColumns() {
         // Letters run in base 26 with no zero digit: 27 is 26 + 1, giving AA; 52 is 26 + 26,
         // giving AZ; 703 is 676 + 26 + 1, giving AAA.
         Assert.Equal("A", XlsUtils.From_Cell_To_Name(1));
         Assert.Equal("Z", XlsUtils.From_Cell_To_Name(26));
         Assert.Equal("AA", XlsUtils.From_Cell_To_Name(27));
         Assert.Equal("AZ", XlsUtils.From_Cell_To_Name(52));
         Assert.Equal("AAA", XlsUtils.From_Cell_To_Name(703));
         Assert.Equal("", XlsUtils.From_Cell_To_Name(0));
         // With a row, the row is appended to the name: column 28 is 26 + 2, giving AB, so row 3
         // gives AB3.
         Assert.Equal("AB3", XlsUtils.From_Cell_To_Name(3, 28));
      }

   }
}
