/*
 * A list of one table row's cells that keeps the worksheet Row they belong to and a settable row
 * index.
 */
using System.Collections.Generic;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin
{
    public class TableRow : List<Cell>
    {
        public TableRow(Row worksheetRow, IEnumerable<Cell> cells, int rowIndex)
            : base(cells)
        {
            this.WorksheetRow = worksheetRow;
            this.RowIndex = rowIndex;
        }
        public int RowIndex { get; set; }
        public Row WorksheetRow { get; private set; }
    }
}
