/*
 * Adds cell shortcuts: the parent Row, or null when the parent is not a Row, and the column name
 * taken through CellHelper.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin.Extensions
{
    public static class CellExtensions
    {
        public static Row GetRow(this Cell cell)
        {
            return cell.Parent as Row;
        }

        public static String GetColumn(this Cell cell)
        {
            return CellHelper.GetColumnName(cell);
        }
    }
}
