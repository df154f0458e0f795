/*
 * Prints the sheet, row and column counts of the workbook named by the first argument, echoes the
 * first sheet's cells tab-separated and keeps the cells that parse as doubles. The kept numbers go
 * to a locally raised event as the parameters of a call named SUM, and its handler adds them up.
 * The numbers and their sum are then written, under a title and a header, into a new workbook
 * saved under the second argument.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Free;
using Free.ExpressionEvaluation;

/// <summary>
/// Reads a workbook through XlsUtils, hands the numbers of its first sheet to a custom function as
/// an expression evaluator would, and writes them with their sum into a new workbook.
/// </summary>
class Example
{
    static event EventHandler<AdditionalFunctionEventArgs> FunctionFound;

    static void Main(string[] args)
    {
        string input = args[0], output = args[1];
        int sheets = XlsUtils.Sheet_Count(input);
        Console.WriteLine("Sheets: " + sheets);
        for (int sheet = 1; sheet <= sheets; sheet++)
            Console.WriteLine("Sheet " + sheet + ": " + XlsUtils.Rows_Count(input, sheet) + " rows, " + XlsUtils.Columns_Count(input, sheet) + " columns");

        // Counting sheet 1 again chooses it for the short Read_Cell.
        int rows = XlsUtils.Rows_Count(input, 1), columns = XlsUtils.Columns_Count(input, 1);
        List<object> numbers = new List<object>();
        for (int row = 1; row <= rows; row++)
        {
            string[] cells = new string[columns];
            for (int column = 1; column <= columns; column++)
            {
                cells[column - 1] = XlsUtils.Read_Cell(row, column);
                // TryParse follows the current culture, so that culture decides whether text such
                // as 1,5 counts as a number.
                if (double.TryParse(cells[column - 1], out double number))
                    numbers.Add(number);
            }
            Console.WriteLine(string.Join("\t", cells));
        }
        XlsUtils.Close_If_Open();

        // The cast to double holds because only parsed doubles were added above; with no numbers
        // the sum is 0.
        FunctionFound += (sender, e) => e.ReturnValue = e.GetParameters().Sum(parameter => (double)parameter);
        AdditionalFunctionEventArgs call = new AdditionalFunctionEventArgs("SUM", numbers.ToArray());
        FunctionFound(null, call);
        Console.WriteLine(call.Name + " = " + call.ReturnValue);

        XlsUtils.Write_Cell_By_Cell(2, 1, new[] { "Number", call.Name }, Color.White, Color.DarkBlue, font_bold: true);
        XlsUtils.Write_Cells(XlsUtils.Xls_Sheet, 1, 1, 2, 1, "Numbers of " + input, Color.Black, Color.LightGray, font_size: 14);
        // Rows 1 and 2 hold the title and the header, so the numbers start at row 3 and the sum
        // sits beside the first of them.
        for (int i = 0; i < numbers.Count; i++)
            XlsUtils.Write_Cell_By_Cell(XlsUtils.Xls_Sheet, 3 + i, 1, numbers[i].ToString());
        XlsUtils.Write_Cell_By_Cell(XlsUtils.Xls_Sheet, 3, 2, call.ReturnValue.ToString());
        XlsUtils.Save_As(output);
        XlsUtils.Close_If_Open();
        Console.WriteLine("Written: " + output);
    }
}
