/*
 * Moves a worksheet row to another row number and rewrites every cell reference to match, keeping
 * the column letters. SetRowIndex(row, 7) turns B3 into B7. IncreaseRowIndex(row, 2) turns B3 into
 * B5.
 */
using System;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin
{
    public static class RowHelper
    {
        public static void SetRowIndex(Row row, int index)
        {
            row.RowIndex.Value = (uint)index;
            ForEachCell(row, (cell) =>
            {
                cell.CellReference.Value = CellHelper.GetColumnName(cell.CellReference) + index;
            });
        }
        public static void IncreaseRowIndex(Row row, uint delta)
        {
            row.RowIndex.Value += delta;
            ForEachCell(row, (cell) =>
            {
                cell.CellReference.Value = CellHelper.GetColumnName(cell.CellReference) + (CellHelper.GetRowIndex(cell.CellReference) + delta);
            });
        }

        private static void ForEachCell(Row row, Action<Cell> action)
        {
            foreach (var cell in row.Elements<Cell>())
            {
                action(cell);
            }
        }
    }
}
