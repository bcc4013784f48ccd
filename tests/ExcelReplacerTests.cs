/*
 * Tests the ExcelReplacer program on real .xls workbooks. WriteXls builds the input files, Run
 * calls a private static method, and ReadXls returns the first row of each sheet. ReadXls gives a
 * formula cell as "=" plus its formula text, so a test can tell whether a formula was kept or
 * replaced by a value. Numbers come back as doubles and text as strings, so each expected array
 * compares types as well as values.
 */
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace Tests
{
    public class ExcelReplacerTests : Workspace
    {
        // Writes a workbook with one sheet for each array, its values in the first row: a string is a
        // text cell, one that starts with "=" a formula, and a double a number.
        private static void WriteXls(string path, params object[][] sheets)
        {
            var book = new HSSFWorkbook();
            foreach (var values in sheets)
            {
                var row = book.CreateSheet().CreateRow(0);
                for (int i = 0; i < values.Length; i++)
                {
                    // Any value that is not a double is cast to string, so another type throws.
                    if (values[i] is double number)
                    {
                        row.CreateCell(i).SetCellValue(number);
                    }
                    else if (((string)values[i]).StartsWith("="))
                    {
                        // NPOI takes formula text without its leading "=", so it is cut off here.
                        row.CreateCell(i).SetCellFormula(((string)values[i]).Substring(1));
                    }
                    else
                    {
                        row.CreateCell(i).SetCellValue((string)values[i]);
                    }
                }
            }
            // Stores each formula's cached result, which is what the program reads as the cell's
            // value.
            HSSFFormulaEvaluator.EvaluateAllFormulaCells(book);
            using (var stream = File.Create(path))
            {
                book.Write(stream);
            }
        }

        private static object[][] ReadXls(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                var book = new HSSFWorkbook(stream);
                return Enumerable.Range(0, book.NumberOfSheets).Select(i => book.GetSheetAt(i).GetRow(0).Cells.Select(cell => cell.CellType == CellType.Numeric ? (object)cell.NumericCellValue : cell.CellType == CellType.Formula ? "=" + cell.CellFormula : cell.StringCellValue).ToArray()).ToArray();
            }
        }

        [Fact]
        public void MainTrimsTextCellsOfEveryTemplate()
        {
            var dir = Directory.CreateDirectory(@"C:\Source\Outlays\Outlays\Outlays\bin\Templates\xls").FullName;
            // The formula yields " ab ", with spaces at both ends, yet its expected form stays
            // unchanged: only plain text cells are trimmed, and numbers are never touched.
            WriteXls(Path.Combine(dir, "a.xls"), new object[] { "  padded \t", 5.0, "=\" a\"&\"b \"" }, new object[] { " second sheet " });
            WriteXls(Path.Combine(dir, "b.xls"), new object[] { " b" });
            var output = new StringWriter();
            System.Console.SetOut(output);

            Run("ExcelReplacer", "Main", (object)new string[0]);

            Assert.Equal(new[] { new object[] { "padded", 5.0, "=\" a\"&\"b \"" }, new object[] { "second sheet" } }, ReadXls(Path.Combine(dir, "a.xls")));
            Assert.Equal(new[] { new object[] { "b" } }, ReadXls(Path.Combine(dir, "b.xls")));
            // Each processed file is printed as its folder and name joined by "/", in name order,
            // then one "Done!!" line.
            Assert.Equal($"processed: {dir}/a.xls\nprocessed: {dir}/b.xls\nDone!!\n", output.ToString());
        }

        [Fact]
        public void ReplaceMarksRewritesMarkersAndYearCaptions()
        {
            var file = Directory.CreateDirectory(@"C:\Users\administrator\Source\Repos\EvtavanTS\Evtavan2016\Templates\xls").FullName + "/a.xls";
            WriteXls(file, new object[] { "~GetShortDate", "Sum ~gettotalvalueforexport_offset(1)", "<$*>GetStrNumber", "2017 год", "за 2017 год", 2017.0, "plain", "=2016+1&\" год\"" });

            Run("ExcelReplacer", "ReplaceMarks");

            // Traced per cell: the lowercase total marker still matches and takes the new casing;
            // "2017 год" becomes a year caption, but "за 2017 год" does not, because the whole
            // text must match; the number and the formula whose result is "2017 год" stay as
            // written.
            var expected = new object[] { "~ObasExportHelper.GetShortDate", "Sum ~%Doc%.CommonRules.GetTotalValueForExport(1)", "<$*>ObasExportHelper.GetStringNumber", "~ObasExportHelper.GetYearCaption(2017)", "за 2017 год", 2017.0, "plain", "=2016+1&\" год\"" };
            Assert.Equal(new[] { expected }, ReadXls(file));
        }
    }
}
