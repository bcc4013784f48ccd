// Stand-in for Excel's interop API (Microsoft.Office.Interop.Excel), which needs Excel itself through
// COM. It holds only the members ExcelReplacer calls and reads and writes real .xls workbooks through
// NPOI instead. It is not Excel: no alerts, no window, no formulas recalculated.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlLookAt { xlPart = 2 }

    public enum XlSearchOrder { xlByRows = 1 }

    public class Application
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        // The other arguments of Excel's Open (update links, read-only and so on) change nothing here.
        public Workbook Open(string filename, params object[] options)
        {
            using (var stream = File.OpenRead(filename))
            {
                return new Workbook(filename, new HSSFWorkbook(stream));
            }
        }
    }

    public class Workbook
    {
        private readonly string _filename;
        private readonly HSSFWorkbook _book;

        public Workbook(string filename, HSSFWorkbook book)
        {
            _filename = filename;
            _book = book;
            Sheets = new Sheets(book);
        }

        public Sheets Sheets { get; }

        public void Save()
        {
            Write(_filename);
        }

        public void Close(bool saveChanges, string filename, bool routeWorkbook = false)
        {
            if (saveChanges)
            {
                Write(filename);
            }
        }

        private void Write(string filename)
        {
            using (var stream = File.Create(filename))
            {
                _book.Write(stream);
            }
        }
    }

    public class Sheets : IEnumerable<Worksheet>
    {
        private readonly HSSFWorkbook _book;

        public Sheets(HSSFWorkbook book)
        {
            _book = book;
        }

        public int Count => _book.NumberOfSheets;

        // Numbered from 1, as in Excel.
        public Worksheet this[int index] => new Worksheet(_book.GetSheetAt(index - 1));

        public IEnumerator<Worksheet> GetEnumerator()
        {
            for (int i = 1; i <= Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Worksheet
    {
        private readonly ISheet _sheet;

        public Worksheet(ISheet sheet)
        {
            _sheet = sheet;
        }

        // The cells the sheet holds, row by row; a cell it does not hold is empty and is left out.
        public Range UsedRange => new Range(_sheet.Cast<IRow>().SelectMany(row => row.Cells));
    }

    public class Range : IEnumerable<Range>
    {
        private readonly List<ICell> _cells;

        public Range(IEnumerable<ICell> cells)
        {
            _cells = cells.ToList();
        }

        public Range Cells => this;

        // The value of the first cell: string, double, bool, or null when empty.
        public dynamic Value
        {
            get
            {
                var cell = _cells[0];
                var type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                switch (type)
                {
                    case CellType.String: return cell.StringCellValue;
                    case CellType.Numeric: return cell.NumericCellValue;
                    case CellType.Boolean: return cell.BooleanCellValue;
                    default: return null;
                }
            }
            // As in Excel, a value put in a formula cell takes the formula's place.
            set
            {
                _cells[0].SetCellType(CellType.Blank);
                _cells[0].SetCellValue((string)value);
            }
        }

        public bool HasFormula => _cells[0].CellType == CellType.Formula;

        // Excel's find syntax: "*" is any run of characters, "?" one character, and "~" makes the next
        // character literal. The replacement is literal. Each match inside a text cell is replaced.
        public void Replace(string what, string replacement, XlLookAt lookAt, XlSearchOrder searchOrder, bool matchCase, bool matchByte, object searchFormat, object replaceFormat)
        {
            var pattern = new StringBuilder();
            for (int i = 0; i < what.Length; i++)
            {
                if (what[i] == '~' && i + 1 < what.Length)
                {
                    pattern.Append(Regex.Escape(what[++i].ToString()));
                }
                else
                {
                    pattern.Append(what[i] == '*' ? ".*" : what[i] == '?' ? "." : Regex.Escape(what[i].ToString()));
                }
            }

            var options = RegexOptions.Singleline | RegexOptions.CultureInvariant | (matchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
            var regex = new Regex(pattern.ToString(), options);
            foreach (var cell in _cells.Where(cell => cell.CellType == CellType.String))
            {
                var text = cell.StringCellValue;
                var result = regex.Replace(text, match => replacement);
                if (result != text)
                {
                    cell.SetCellValue(result);
                }
            }
        }

        public IEnumerator<Range> GetEnumerator() => _cells.Select(cell => new Range(new[] { cell })).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
