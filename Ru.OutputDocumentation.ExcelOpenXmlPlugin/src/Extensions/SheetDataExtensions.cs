/*
 * Adds range slicing and ordered row insertion to a worksheet's SheetData, splitting references
 * into row number and column name through CellHelper. GetRange returns one inner array per
 * existing row in the row span, holding only the cells present inside the column span, so missing
 * rows and cells are simply absent. InsertRow keeps rows sorted by RowIndex the same way
 * RowExtenisons keeps cells sorted by column. Every row is expected to carry a RowIndex.
 */
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

namespace ExcelOpenXmlPlugin.Extensions
{
	public static class SheetDataExtensions
	{
		public static Cell[][] GetRange(this SheetData sheetData, string cellReference1, string cellReference2)
		{
			int firstRow = CellHelper.GetRowIndex(cellReference1);
			int lastRow = CellHelper.GetRowIndex(cellReference2);
			string firstColumn = CellHelper.GetColumnName(cellReference1);
			string lastColumn = CellHelper.GetColumnName(cellReference2);

			var result = new List<List<Cell>>();
			var rows = sheetData.Descendants<Row>().Where(r => r.RowIndex.Value >= firstRow && r.RowIndex.Value <= lastRow).ToArray();

			foreach (var row in rows)
			{
				//iterate over cells inside the row..
				
				var cells = new List<Cell>();

				foreach (Cell cell in row)
				{
					var column = CellHelper.GetColumnName(cell.CellReference.Value);

					// Both bounds are inclusive: for B2:D5 a cell in column C passes, while A and
					// E do not.
					if (CellHelper.CompareColumn(column, firstColumn) >= 0 && CellHelper.CompareColumn(column, lastColumn) <= 0)
					{
						cells.Add(cell);
					}
				}

				result.Add(cells);
			}

			return result.Select(x => x.ToArray()).ToArray();
		}

		/// <summary>
		/// Returns null when no row has that index.
		/// </summary>
		public static Row GetRowByIndex(this SheetData sheetData, int rowIndex)
		{
			return sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex.Value == rowIndex);
		}

		/// <summary>
		/// A row with an index equal to an existing one is placed after it, not merged.
		/// </summary>
		public static void InsertRow(this SheetData sheetData, Row row)
		{
			var refRow = sheetData.Elements<Row>().FirstOrDefault(x => x.RowIndex.Value > row.RowIndex.Value);
			if (refRow != null)
			{
				sheetData.InsertBefore(row, refRow);
			}
			else
			{
				sheetData.AppendChild(row);
			}
		}
	}
}
