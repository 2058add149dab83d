/*
 * Writes a DataTable into a new one-sheet Excel workbook with ClosedXML, replacing any file
 * already at the path. State lives in static fields. DataTableToWorkSheet fills the sheet and
 * records the last used row and the column count. CreateDocument then uses those values to draw
 * borders, apply a ruble number format and fit the header row. Because the fields are static, each
 * call overwrites what the previous one left.
 */
using System;
using System.Data;
using System.IO;
using ClosedXML.Excel;
using Elvedex.SYRELIN.Common;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Reports.Financial
{
    public static class GenerateExcelDocument
    {
        private static IXLWorksheet _ws;
        private static int _totalColumns;
        /// <summary>
        /// Reset to 1 at each fill, it ends on the last data row, so the ranges below reach the
        /// final plan.
        /// </summary>
        private static int _row = 1;

        public static void CreateDocument(DataTable table, string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
                var wb = new XLWorkbook();
                _ws = wb.Worksheets.Add("Sheet1");

                _ws.PageSetup.PageOrientation = XLPageOrientation.Landscape;
                DataTableToWorkSheet(table);

                // Borders cover the header and the data. For example, 3 plans and 5 columns give
                // rows 1 to 4 and columns 1 to 5.
                var rangeWithData = _ws.Range(1, 1, _row, _totalColumns);
                rangeWithData.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
                rangeWithData.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;

                // Starting at row 2, column 2 skips the header row and the name column, so only
                // month costs and totals get the currency format.
                var range = _ws.Range(2, 2, _row, _totalColumns);
                range.Style.NumberFormat.SetFormat("#,##0.00 \"₽\"");

                _ws.Row(1).AdjustToContents(1, _totalColumns);
                wb.SaveAs(fileName);
            }
            catch (Exception ex)
            {
                // Any failure, including a file that cannot be deleted, reaches ErrorHandler with
                // only its message and is not rethrown, so the caller carries on.
                ErrorHandler.HandleError(new ApplicationException(ex.Message));
            }
        }

        private static void DataTableToWorkSheet(DataTable table)
        {
            _row = 1;
            int col = 1;
            // The name column is centered, wrapped and given width 30, while the value columns get
            // width 16.
            _ws.Cell(_row, col).Value = table.Columns[0].ColumnName;
            _ws.Column(col).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            _ws.Column(col).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            _ws.Column(col).Style.Alignment.WrapText = true;
            _ws.Column(col).Width = 30;

            int i = 1;
            for (i = 1; i < table.Columns.Count; i++)
            {
                _ws.Cell(_row, i + 1).Value = table.Columns[i].ColumnName;
                _ws.Cell(_row, i + 1).Style.DateFormat.SetFormat("MMMM yyyy");
                _ws.Column(i + 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
                _ws.Column(i + 1).Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
                _ws.Column(i + 1).Width = 16;
            }

            foreach (DataRow dr in table.Rows)
            {
                _row++;
                for (int j = 0; j < table.Columns.Count; j++)
                {
                    // Cells take the DataRow values unchanged, so costs stay numeric and the
                    // number format applies to them.
                    _ws.Cell(_row, j + 1).Value = dr[j];
                    _ws.Cell(_row, j + 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
                }
            }
            _totalColumns = table.Columns.Count;
        }
    }
}
