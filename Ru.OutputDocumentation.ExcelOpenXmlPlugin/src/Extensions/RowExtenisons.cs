/*
 * Inserts a cell before the first cell whose column compares greater, keeping column order; a cell
 * whose column equals an existing one goes after it.
 */
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin.Extensions
{
    public static class RowExtenisons
    {
	    public static void InsertCell(this Row row, Cell cell)
		{
			Cell refCell = row.Elements<Cell>().FirstOrDefault(x => CellHelper.CompareColumn(x.CellReference, cell.CellReference) > 0);
			if (refCell != null)
			{
				row.InsertBefore(cell, refCell);
			}
			else
			{
				row.AppendChild(cell);
			}
		}
    }
}
