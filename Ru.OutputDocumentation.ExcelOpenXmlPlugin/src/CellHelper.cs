/*
 * Reads cell values and border styles from an Open XML workbook. It also turns A1-style references
 * into column letters, row numbers and 1-based column numbers. The instance members use the shared
 * string table and styles part captured once in the constructor, while the static helpers work on
 * reference strings alone. Column comparison orders names by length first, then by letters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using System.Text.RegularExpressions;

using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;

namespace ExcelOpenXmlPlugin
{
    public class CellHelper
    {
        private readonly Workbook _workbook;

        private SharedStringTable _stringTable;

        private WorkbookStylesPart _stylePart;

        /// <summary>
        /// Reads SharedStringTablePart directly, so construction fails on a workbook that has no
        /// shared string part.
        /// </summary>
        public CellHelper(Workbook workbook)
        {
            _workbook = workbook;
            _stringTable = _workbook.WorkbookPart.SharedStringTablePart.SharedStringTable;
            _stylePart = workbook.WorkbookPart.WorkbookStylesPart;
        }

        /// <summary>
        /// Takes the cell's StyleIndex as a position in CellFormats and reads that format's
        /// BorderId. That id is then a position in Borders. Each side maps to its style name, or to
        /// an empty string when the side has no style. A cell without a StyleIndex fails at the
        /// first step.
        /// </summary>
        public Dictionary<Border, string> GetCellBorderStyle(Cell cell)
        {
            var result = new Dictionary<Border, string>();

            int style;
            // Throws a plain Exception when the index text does not parse as an int.
            if (!int.TryParse(cell.StyleIndex.Value.ToString(), out style))
            {
                throw new Exception();
            }

            int borderAddr;
            if (!int.TryParse(((CellFormat)_stylePart.Stylesheet.WorkbookStylesPart.Stylesheet.CellFormats.ElementAt(style)).BorderId.ToString(), out borderAddr))
            {
                throw new Exception();
            }

            var borderFormat = _stylePart.Stylesheet.Borders.ElementAt(borderAddr);

            var left = borderFormat.GetFirstChild<LeftBorder>();
            var right = borderFormat.GetFirstChild<RightBorder>();
            var top = borderFormat.GetFirstChild<TopBorder>();
            var bottom = borderFormat.GetFirstChild<BottomBorder>();
            
            result.Add(Border.Left, (left.Style != null ? left.Style.ToString() : string.Empty).ToString());
            result.Add(Border.Right, (right.Style != null ? right.Style.ToString() : string.Empty).ToString());
            result.Add(Border.Bottom, (bottom.Style != null ? bottom.Style.ToString() : string.Empty).ToString());
            result.Add(Border.Top, (top.Style != null ? top.Style.ToString() : string.Empty).ToString());
            return result;
        }

        /// <summary>
        /// Untyped cells return their raw value, or an empty string when there is none. A
        /// shared-string cell holds an index, so a value of "3" returns the InnerText of the fourth
        /// SharedStringItem. Every other type returns the raw value text.
        /// </summary>
        public string GetCellText(Cell cell)
        {
            if (cell.DataType == null)
            {
                if (cell.CellValue == null)
                    return string.Empty;

                return cell.CellValue.Text;
            }
            if (cell.DataType.Value == CellValues.SharedString)
            {
                int index = int.Parse(cell.CellValue.Text);
                return _stringTable.Elements<SharedStringItem>().ElementAt(index).InnerText ?? string.Empty;
            }

            return cell.CellValue.Text;
        }

        /// <summary>
        /// sheetIndex is the zero-based position of the worksheet part. The match compares the cell
        /// reference case-insensitively with columnName plus rowIndex, so ("b", 5) finds "B5". It
        /// returns null when either the row or the cell is absent.
        /// </summary>
        public Cell GetCell(int sheetIndex, string columnName, uint rowIndex)
        {
            var rows = _workbook.WorkbookPart.WorksheetParts.ElementAt(sheetIndex).Worksheet
                .GetFirstChild<SheetData>()
                .Elements<Row>().Where(r => (uint)r.RowIndex == rowIndex);

            if (rows.Count() == 0)
                return null;

            var cells = rows.First().Elements<Cell>().Where(c => string.Compare(c.CellReference.Value, columnName + rowIndex, true) == 0);
            if (cells.Count() == 0)
                return null;

            return cells.First();
        }

        /// <summary>
        /// Returns the first run of letters, so "AB12" gives "AB".
        /// </summary>
        public static string GetColumnName(string cellName)
        {
            var regex = new Regex("[A-Za-z]+");
            return regex.Match(cellName).Value;
        }

        /// <summary>
        /// Parses the first run of digits, so "AB12" gives 12. A name with no digits gives an empty
        /// match, and int.Parse then throws FormatException.
        /// </summary>
        public static int GetRowIndex(string cellName)
        {
            var regex = new Regex(@"\d+");
            return int.Parse(regex.Match(cellName).Value);
        }

        public static string GetColumnName(Cell cell)
        {
            return GetColumnName((string)cell.CellReference);
        }

        /// <summary>
        /// Reads the letters right to left in base 26 with A as 1. For "AB12", B adds 2×1 and A
        /// adds 1×26, giving 28. Letters are measured from 'A', so upper-case input is expected.
        /// </summary>
        public static int GetCellColIndex(StringValue cellReference)
        {
            var columnName = GetColumnName((string)cellReference);

            int alphabetLength = 26;
            int pow = 1;
            int res = 0;

            for (int i = columnName.Length - 1; i >= 0; i--)
            {
                res += (columnName[i] - 'A' + 1) * pow;
                pow *= alphabetLength;
            }

            return res;
        }

        /// <summary>
        /// Same digit-run parse as the string overload, reading the reference's Value.
        /// </summary>
        public static int GetRowIndex(StringValue cellReference)
        {
            var regexRow = new Regex(@"[0-9]+", RegexOptions.Compiled);
            return int.Parse(regexRow.Match(cellReference.Value).Value);
        }

        public static int GetRowIndex(Cell cell)
        {
            return GetRowIndex(cell.CellReference);
        }

        /// <summary>
        /// Upper-cases and reverses the name, then maps each letter by its code minus 64 (A becomes
        /// 1) and weights it by 26 to the power of its position. For "ab" this gives 2 + 1×26 = 28.
        /// This is the same result as GetCellColIndex, but it takes a bare column name in any case.
        /// </summary>
        public static int GetColumnIndex(string columnName)
        {
            var columnIndex =
                columnName.ToUpperInvariant()
                    .ToCharArray()
                    .Reverse()
                    .ToArray() 
                    .Select(t => t - 64)
                    .Select((c, index) => index == 0 ? c : c * (int)Math.Pow(26, index))
                    .Sum();
            return columnIndex;
        }

        /// <summary>
        /// Shorter names sort first, so "Z" comes before "AA" and the result is -1. Names of equal
        /// length compare ordinally, ignoring case.
        /// </summary>
        public static int CompareColumn(string column1, string column2)
        {
            if (column1.Length > column2.Length) return 1;
            if (column1.Length < column2.Length) return -1;
            return string.Compare(column1, column2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
