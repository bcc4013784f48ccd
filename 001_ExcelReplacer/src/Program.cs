/*
 * Opens each .xls workbook in a fixed folder through one hidden Excel instance, rewrites cell text
 * in place and saves every file over itself. Two driver methods each create the shared static
 * Excel application, pass every file path to a per-file worker, and then quit the application. One
 * worker replaces marker substrings across each sheet's used range using a table of search and
 * replacement pairs. The other trims whitespace from plain string cells. Main runs only the
 * trimming pass.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.IO;

namespace ExcelReplacer
{
    /// <summary>
    /// Holds one search text and the literal text that replaces it. The search side goes to Excel's
    /// Replace, so a "~" in it acts as Excel's escape for "~", "*" and "?".
    /// </summary>
    class Pair
    {
        public string Replace { get; set; }
        public string Replacement { get; set; }

        public Pair(string replace, string replacement)
        {
            Replace = replace;
            Replacement = replacement;
        }
    }

    partial class Program
    {
        /// <summary>
        /// Shared by both workers. A driver method must create it before any worker call, or the
        /// Workbooks access throws.
        /// </summary>
        static Microsoft.Office.Interop.Excel.Application _myApp;
        static void ReplaceTextInExcelFile(string filename, Pair[] pairs)
        {
            object oMissing = System.Reflection.Missing.Value;
            // The third argument false opens the workbook writable, so Save can write back to the
            // same path. The remaining options are Missing, so Excel uses its defaults.
            Workbook wb = _myApp.Workbooks.Open(
            filename,
            oMissing, false, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing);

            // COM sheet collections are 1-based, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= wb.Sheets.Count; i++)
            {
                Worksheet sheet = wb.Sheets[i];

                Range Rng = sheet.UsedRange;
                for (int j = 0; j < pairs.Length; j++)
                {
                    var pair = pairs[j];
                    // xlPart matches the search text anywhere inside a cell, ignoring case, so
                    // pair order matters when one search text contains another.
                    Rng.Replace(pair.Replace, pair.Replacement, XlLookAt.xlPart, XlSearchOrder.xlByRows, false, false, oMissing, oMissing);
                }

                // Runs only after every pair has been applied to this sheet.
                ReplaceCaptionWithYear(sheet);
            }
            wb.Save();
            wb.Close(true, filename);
        }

        static void ReplaceMarks()
        {
            _myApp = new Microsoft.Office.Interop.Excel.Application();
            _myApp.Visible = false;
            // Suppresses Excel dialogs, such as overwrite or format prompts, so Save and Close
            // finish without user input.
            _myApp.DisplayAlerts = false;

            var dir = new DirectoryInfo(@"C:\Users\administrator\Source\Repos\EvtavanTS\Evtavan2016\Templates\xls");
            // On Windows, a three-letter extension pattern such as *.xls also matches longer
            // extensions like .xlsx.
            var files = dir.GetFiles("*.xls");

            // A search such as "~~GetShortDate" finds the literal "~GetShortDate", because Excel
            // reads "~~" as one escaped tilde; likewise "<$~*>" finds "<$*>". The _Offset pair
            // must stay before the plain GetTotalValueForExport pair. If the shorter one ran
            // first, "~GetTotalValueForExport_Offset" would become
            // "~%Doc%.CommonRules.GetTotalValueForExport_Offset", and the longer search would no
            // longer match.
            Pair[] pairs = {
                new Pair("~~GetSecurityClassification", "~%Doc%.CommonRules.GetSecurityClassification"),
                new Pair("~~GetCopyNumber", "~ObasExportHelper.GetCopyNumber"),
                new Pair("~~GetShortDate", "~ObasExportHelper.GetShortDate"),
                new Pair("~~GetFoivCode", "~%Doc%.CommonRules.GetFoivCode"),
                new Pair("~~GetFCRCode", "~%Doc%.CommonRules.GetFCRCode"),
                new Pair("~~GetSubFCRCode", "~%Doc%.CommonRules.GetSubFCRCode"),
                new Pair("~~GetCSRCode", "~%Doc%.CommonRules.GetCSRCode"),
                new Pair("~~GetVRCode", "~%Doc%.CommonRules.GetVRCode"),
                new Pair("~~GetActionCode", "~%Doc%.CommonRules.GetActionCode"),
                new Pair("~~GetTypeCode", "~%Doc%.CommonRules.GetTypeCode"),
                new Pair("~~GetAttachName", "~%Doc%.CommonRules.GetAttachName"),

                new Pair("~~GetLongDate", "~ObasExportHelper.GetLongDate"),
                new Pair("~~GetFoivName", "~%Doc%.CommonRules.GetFoivName"),
                new Pair("~~GetFCRName", "~%Doc%.CommonRules.GetFCRName"),
                new Pair("~~GetSubFCRName", "~%Doc%.CommonRules.GetSubFCRName"),
                new Pair("~~GetCSRName", "~%Doc%.CommonRules.GetCSRName"),
                new Pair("~~GetVRName", "~%Doc%.CommonRules.GetVRName"),
                new Pair("~~GetActionName", "~%Doc%.CommonRules.GetActionName"),
                new Pair("~~GetTypeName", "~%Doc%.CommonRules.GetTypeName"),

                new Pair("~~GetValueForExport", "~%Doc%.CommonRules.GetValueForExport"),
                new Pair("~~GetTotalValueForExport_Offset", "~%Doc%.CommonRules.GetTotalValueForExport"),
                new Pair("~~GetTotalValueForExport", "~%Doc%.CommonRules.GetTotalValueForExport"),

                new Pair("~~GetBossPost", "~ObasExportHelper.GetBossPost"),
                new Pair("~~GetBossName", "~ObasExportHelper.GetBossName"),
                new Pair("~~GetPerfPost", "~ObasExportHelper.GetPerfPost"),
                new Pair("~~GetPerfName", "~ObasExportHelper.GetPerfName"),
                new Pair("~~GetPerfPNumber", "~ObasExportHelper.GetPerfPNumber"),

                new Pair("~~GetMiddleDate", "~ObasExportHelper.GetMiddleDate"),

                new Pair("<$~*>GetStrNumber", "<$*>ObasExportHelper.GetStringNumber"),
                new Pair("~~GetColumnYearCaption", "~ObasExportHelper.GetYearCaption"),
                new Pair("~~GetValueBykeys_Common", "~%Doc%.CommonRules.GetTableValue"),
                new Pair("~~GetSumFromSheets", "~%Doc%.CommonRules.GetSumForExport")
            };
            // Files are processed one at a time with the same pairs. An exception on any file ends
            // the loop before Quit runs.
            foreach (var file in files)
            {
                ReplaceTextInExcelFile(file.FullName, pairs);
                Console.WriteLine("processed: " + file.FullName);
            }
            // Quit ends the hidden Excel instance. Clearing the field means any later worker call
            // needs a new driver call first.
            _myApp.Quit();
            _myApp = null;
            Console.WriteLine("Done!!");
        }

        static void TrimTextInExcelFile(string filename)
        {
            object oMissing = System.Reflection.Missing.Value;
            Workbook wb = _myApp.Workbooks.Open(
            filename,
            oMissing, false, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing);

            foreach (Worksheet sheet in wb.Sheets)
            {
                // Visits every cell of the used range one at a time, with one COM read per cell.
                foreach (Range item in sheet.UsedRange.Cells)
                {
                    var val = item.Value;
                    // Only string values are trimmed. Numbers, dates, empty cells and formulas keep
                    // their original value and type.
                    if (val != null && val is string && !item.HasFormula)
                    {
                        string str = val;
                        item.Value = str.Trim();
                    }
                }
            }
            wb.Save();
            // The third argument false keeps the workbook from being routed when it closes.
            wb.Close(true, filename, false);
        }

        static void TrimMarks()
        {
            _myApp = new Microsoft.Office.Interop.Excel.Application();
            _myApp.Visible = false;
            _myApp.DisplayAlerts = false;

            var dir = new DirectoryInfo(@"C:\Source\Outlays\Outlays\Outlays\bin\Templates\xls");
            var files = dir.GetFiles("*.xls");


            foreach (var file in files)
            {
                TrimTextInExcelFile(file.FullName);
                Console.WriteLine("processed: " + file.FullName);
            }
            _myApp.Quit();
            _myApp = null;
            Console.WriteLine("Done!!");
        }

        static void Main(string[] args)
        {
            // Only the trimming pass runs; the pair replacement pass is not started from here.
            TrimMarks();
        }
    }
}
