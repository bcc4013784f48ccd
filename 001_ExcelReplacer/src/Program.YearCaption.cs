using Microsoft.Office.Interop.Excel;
using System.Text.RegularExpressions;

namespace ExcelReplacer
{
    partial class Program
    {
        static void ReplaceCaptionWithYear(Worksheet sheet)
        {
            foreach (Range item in sheet.UsedRange.Cells)
            {
                var val = item.Value;
                // Only a cell whose whole text is a column year caption, such as "2017 год", gets the
                // year caption marker. Numbers, formulas and any other text stay as they are.
                if (val != null && val is string && !item.HasFormula)
                {
                    var match = Regex.Match((string)val, @"\A([0-9]{4}) год\z");
                    if (match.Success)
                    {
                        item.Value = "~ObasExportHelper.GetYearCaption(" + match.Groups[1].Value + ")";
                    }
                }
            }
        }
    }
}
