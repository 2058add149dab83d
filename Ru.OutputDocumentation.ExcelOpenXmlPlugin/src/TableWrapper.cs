/*
 * Wraps one table definition on a worksheet and edits the sheet rows inside the table's reference
 * range. GetRows slices SheetData by that reference into TableRow objects numbered from 0 at the
 * table's first row. ExpandExternal grows a template row carrying a [D] tag: it shifts the rows
 * below down, clones the template once per extra record with an indexed tag, and extends the
 * reference. Fill then swaps indexed tags for values, and the SpanRows overloads measure vertical
 * extents from cell borders. The reference string is the shared state: each added row rewrites its
 * end, and later calls read it again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;

using ExcelOpenXmlPlugin.Extensions;

using Elvedex.Common.ReportServices;

namespace ExcelOpenXmlPlugin
{
	/// <summary>
	/// Wrap xml table
	/// </summary>
	public class TableWrapper
	{
		private readonly Table _table;

		private readonly Workbook _workbook;

		private readonly Worksheet _worksheet;
		private readonly CellHelper _cellHelper;
		private readonly SheetData _sheetData;

		public TableWrapper(Workbook workbook, Worksheet worksheet, Table table)
		{
			_workbook = workbook;
			_worksheet = worksheet;
			_table = table;
			_cellHelper = new CellHelper(_workbook);
			_sheetData = _worksheet.GetFirstChild<SheetData>();
		}

		/// <summary>
		/// Get table cells
		/// </summary>
		/// <returns></returns>
		public TableRow[] GetRows()
		{
			// Every row in the range needs at least one cell inside the column span, because
			// First() supplies its Row. The index counts only the rows returned, so it equals a
			// worksheet offset only when no row in the range is missing.
			return _sheetData.GetRange(FirstCellReference, LastCellReference)
							 .Select((cells, index) => new TableRow(cells.First().GetRow(), cells, index))
							 .ToArray();
		}

		private string FirstCellReference
		{
			get { return _table.Reference.Value.Split(':')[0]; }
		}

		private string LastCellReference
		{
			get { return _table.Reference.Value.Split(':')[1]; }
			// Rewrites the end cell in the reference text, e.g. A1:D5 set to D8 gives A1:D8.
			set { _table.Reference.Value = _table.Reference.Value.Replace(LastCellReference, value); }
		}

		public string Name
		{
			get { return _table.Name; }
		}

		/// <summary>
		/// Expands the external.
		/// </summary>
		/// <param name="countFunc">The count func.</param>
		public void ExpandExternal(Func<string, int, int> countFunc, IReportInfo reportInfo)
		{
			if (countFunc == null) { throw new ArgumentNullException("countFunc"); }

			var expandTagRegex = TagsHelper.ExpandDownTag;
			var dictionary = FindRows(expandTagRegex);
			if (dictionary.Count == 0)
			{
				return;
			}

			// The callback gets the name of the first match in the first entry, e.g. ITEMS from
			// #{ITEMS[D]}, with 0 as its second argument.
			string dependTag = TagsHelper.TagName.Match(dictionary.First().Value.First().Value).Value;
			var rowCount = countFunc.Invoke(dependTag, 0);
			// A zero or negative count leaves the table and its template row untouched.
			if (rowCount <= 0)
			{
				return;
			}

			var tagIndex = dictionary.Keys.First();
			var rows = GetRows();
			var rowSource = rows[tagIndex];
			// Room for rowCount-1 clones is opened below the source row first, so AddRow meets
			// target rows with no table cells.
			MoveRows(rowSource, rowCount - 1, reportInfo);

			// Example: a rowCount of 3 fills table rows tagIndex+1 and tagIndex+2 with tag indices
			// 1 and 2, and progress runs from 50 to 100 after MoveRows has covered 0 to 50.
			for (int i = 1; i < rowCount && !reportInfo.IsCancel; i++)
			{
				reportInfo.ReportProgress((int)(((double)i / rowCount) * 50) + 50);
				AddRow(rowSource, tagIndex + i, i);
			}

			// The template is tagged last because the clones copy its cells. SetCellTagIndex only
			// rewrites shared-string cells, and this call turns them into inline strings. This
			// step and the final progress report run even after a cancel.
			AddIndexTagToRow(rowSource, 0);
			reportInfo.ReportProgress(100);
		}

		/// <summary>
		/// Keys are table row positions from GetRows; rows without a match are left out.
		/// </summary>
		private Dictionary<int, Dictionary<int, string>> FindRows(Regex regex)
		{
			var res = new Dictionary<int, Dictionary<int, string>>();
			var rows = GetRows();

			for (int i = 0; i < rows.Length; i++)
			{
				var row = rows[i];
				var matchs = FindCells(regex, row);

				if (matchs.Count > 0)
				{
					res.Add(i, matchs);
				}
			}

			return res;
		}

		/// <summary>
		/// Find regex matches in row cells
		/// </summary>
		/// <param name="regex"></param>
		/// <param name="row"></param>
		/// <returns></returns>
		public Dictionary<int, string> FindCells(Regex regex, TableRow row)
		{
			// Keys are positions within the TableRow, not column numbers, and each cell adds only
			// its first match.
			var res = new Dictionary<int, string>();

			for (int i = 0; i < row.Count; i++)
			{
				var cell = row[i];
				string text = _cellHelper.GetCellText(cell);
				Match match = regex.Match(text);
				if (match.Success)
				{
					res.Add(i, match.Value);
				}
			}

			return res;
		}

		/// <summary>
		/// Counts how many rows, starting at rowIndex, the cell at position cellIndex covers in one
		/// direction, treating a border as the end. A missing neighbour cell gives 0 and the table
		/// edge gives 1. Example going down: no border between rows 0 and 1, then a top border on
		/// row 2, gives 1 + 1 = 2.
		/// </summary>
		private int SpanRows(int rowIndex, int cellIndex, bool up)
		{
			int nextRowIndex = rowIndex + (up ? -1 : 1);
			var rows = GetRows();
			if (nextRowIndex < 0 || nextRowIndex >= rows.Length)
			{
				return 1;
			}
			var row = rows[rowIndex];
			var nextRow = rows[nextRowIndex];

			if (nextRow.Count <= cellIndex)
			{
				return 0;
			}

			var cellBorderStyle = _cellHelper.GetCellBorderStyle(row[cellIndex]);
			var nextCellBorderStyle = _cellHelper.GetCellBorderStyle(nextRow[cellIndex]);

			if (nextRow.Count > cellIndex)
			{
				// Going up, the neighbour's facing edge is its bottom; going down, it is its top.
				if (!string.IsNullOrEmpty(nextCellBorderStyle[up ? Border.Bottom : Border.Top]))
				{
					return 1;
				}
			} 

			// Recursion continues only while neither facing edge has a style. cellIndex is a
			// position, so it lines up only across rows that have the same cells present.
			return 1 + (string.IsNullOrEmpty(cellBorderStyle[up ? Border.Top: Border.Bottom]) ? SpanRows(nextRowIndex, cellIndex, up) : 0);
		}

		public int SpanRows(int sheetIndex, int rowIndex)
		{
			// The first argument is used as the table row position and the second as the cell
			// position. The start row is counted in both directions, hence the -1: up 2 and down 3
			// give 4.
			int result = SpanRows(sheetIndex, rowIndex, true) + SpanRows(sheetIndex, rowIndex, false) - 1;

			return result;
		}

		/// <summary>
		/// Add new row based on sourceRow to the dest index
		/// </summary>
		/// <param name="sourceRow"></param>
		/// <param name="destRowIndex"></param>
		/// <param name="tagIndex"></param>
		public void AddRow(TableRow sourceRow, int destRowIndex, int tagIndex)
		{
			var destWorksheetRowIndex = ToWorksheetRowIndex(destRowIndex);
			var destWorksheetRow = _sheetData.GetRowByIndex(destWorksheetRowIndex);
			if (destWorksheetRow == null)
			{
				// The shallow clone keeps the row's attributes but no cells, and it goes after the
				// last lower row, so a row above the target must exist, as the source row does
				// here.
				destWorksheetRow = (Row)sourceRow.WorksheetRow.CloneNode(false);
				destWorksheetRow.RowIndex.Value = (uint)destWorksheetRowIndex;
				_sheetData.InsertAfter(destWorksheetRow, _sheetData.Elements<Row>().Last(x => x.RowIndex.Value < destWorksheetRowIndex));
			}

			// Deep clones leave the template's cells intact; each clone keeps its column at the
			// new row, e.g. B4 becomes B6.
			foreach (var cell in sourceRow.Select(cell => (Cell)cell.CloneNode(true)))
			{
				cell.CellReference = cell.GetColumn() + destWorksheetRowIndex;
				SetCellTagIndex(cell, tagIndex);
				destWorksheetRow.InsertCell(cell);
			}

			// Each added row moves the table reference's end down by one.
			++EndRowIndex;
		}

		protected int EndRowIndex
		{
			get { return CellHelper.GetRowIndex(LastCellReference); }
			// Keeps the end column, e.g. A1:D5 with the value 6 becomes A1:D6.
			set { LastCellReference = CellHelper.GetColumnName(LastCellReference) + value; }
		}

		public void AddIndexTagToRow(TableRow cells, int index)
		{
			foreach (Cell cell in cells)
			{
				SetCellTagIndex(cell, index);
			}
		}

		private int ToWorksheetRowIndex(int rowIndex)
		{
			// Example: a table starting at A3 maps position 2 to worksheet row 5.
			return CellHelper.GetRowIndex(FirstCellReference) + rowIndex;
		}

		/// <summary>
		/// Move rows after 'afterRow'
		/// </summary>
		/// <param name="afterRow"></param>
		/// <param name="delta"></param>
		private void MoveRows(TableRow afterRow, int delta, IReportInfo reportInfo)
		{
			// Takes every sheet row below the source that has a cell within the table columns,
			// including rows past the table's end, so content under the table moves too.
			var rows = _sheetData.Elements<Row>()
				.Where(row => row.RowIndex.Value > afterRow.WorksheetRow.RowIndex.Value && row.Elements<Cell>().Any(InTableRange))
				.ToArray();

			// Rows move bottom-up so each target is already empty. With a delta of 1, moving row 5
			// first would push its cells into row 6, which would then carry both rows to 7.
			for (int i = rows.Length - 1; i >= 0 && !reportInfo.IsCancel; i--)
			{
				var row = rows[i];
				reportInfo.ReportProgress((int)(((double)(rows.Length - i) / rows.Length) * 50));
				MoveRow(row, (int)(row.RowIndex.Value + delta));
			}
		}

		private bool InTableRange(Cell cell)
		{
			//Just only for columns, because the rows is moved, not copied.
			return CellHelper.CompareColumn(cell.GetColumn(), CellHelper.GetColumnName(FirstCellReference)) >= 0
				&& CellHelper.CompareColumn(cell.GetColumn(), CellHelper.GetColumnName(LastCellReference)) <= 0;
		}

		private void MoveRow(Row row, int rowIndex)
		{
			Row renameRow = _sheetData.GetRowByIndex(rowIndex);
			//new row is inserted to sheet data in proper place
			if (renameRow == null)
			{
				renameRow = (Row)row.CloneNode(false);
				renameRow.RowIndex.Value = (uint)rowIndex;
				((SheetData)row.Parent).InsertRow(renameRow);
			}

			// A copy of the child list is walked because cells are removed during the loop; cells
			// outside the table columns stay behind.
			foreach (Cell cell in row.ToArray())
			{
				var column = cell.GetColumn();

				if (CellHelper.CompareColumn(column, CellHelper.GetColumnName(FirstCellReference)) >= 0
					&& CellHelper.CompareColumn(column, CellHelper.GetColumnName(LastCellReference)) <= 0)
				{
					cell.CellReference.Value = column + (string)renameRow.RowIndex;
					row.RemoveChild(cell);
					renameRow.InsertCell(cell);
				}
			}

			// An emptied source row is removed, freeing its index for AddRow.
			if (!row.Any()) { row.Remove(); }
		}

		private void SetCellTagIndex(Cell cell, int rowIndex)
		{
			// The new text goes into an inline string on this cell, so the shared string, which
			// other cells may also use, stays as it is.
			if (cell.CellValue == null || cell.DataType == null || cell.DataType.Value != CellValues.SharedString)
			{
				return;
			}

			int value = int.Parse(cell.CellValue.Text);
			var sst = _workbook.WorkbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(value);
			string newTagName = TagsHelper.TagFull.Match(sst.InnerText).Value;
			if (newTagName.Length > 0)
			{
				cell.DataType = CellValues.InlineString;
				// Only the first bracket of the first tag gets the index, e.g. #{ITEMS[D]} with 2
				// becomes #{ITEMS[2]}, and a :N2 suffix is kept.
				newTagName = TagsHelper.TagNameShort.Replace(newTagName, "$1[" + rowIndex + "]$3");
				cell.InlineString = new InlineString() { Text = new Text(TagsHelper.TagFull.Replace(sst.InnerText, newTagName)) };
			}
		}

		public int SpanRows(int rowIndex, bool up)
		{
			// Takes the largest span of any cell in the row in that direction, never below 1.
			int value = 1;
			var row =  GetRows().ElementAt(rowIndex);
			for (int i = 0; i < row.Count(); i++)
			{
				int tmp = SpanRows(rowIndex, i, up);
				value = value < tmp ? tmp : value;
			}

			return value;
		}

		public void Fill(Dictionary<string, object> tags)
		{
			var rows = GetRows();
			foreach(var row in rows)
			{
				// Only inline-string cells are read, which is the form SetCellTagIndex gives
				// tagged cells; keys in tags are full indexed names such as PRICE[1].
				foreach (Cell cell in row.Where(cell => cell.DataType != null && cell.DataType.Value == CellValues.InlineString))
				{
					string tag = cell.InlineString.Text.Text;
					MatchCollection mathCollection = TagsHelper.TagFull.Matches(tag);

					if (mathCollection.Count == 0) continue;

					foreach (Match simpleMatch in mathCollection)
					{
						// For #{PRICE[1]:N2} the name is PRICE[1], without the suffix.
						string name = TagsHelper.TagNameFull.Match(simpleMatch.Value).Value;

						if (string.IsNullOrEmpty(name) || !tags.ContainsKey(name)) continue;

						object newValue = tags[name];
						string result = tag.Replace(simpleMatch.Value, newValue.ToString());
						double doubleResult;
						// Parsing uses the current culture and the stored number uses the
						// invariant one, e.g. 12.5. The CellValue written here is the one that
						// converted shared-string cells still carry.
						if (double.TryParse(result, out doubleResult))
						{
							cell.InlineString = null;
							cell.DataType.Value = CellValues.Number;
							cell.CellValue.Text = doubleResult.ToString(CultureInfo.InvariantCulture);
						}
						else
						{
							cell.InlineString.Text.Text = result;
							// The text result feeds the next match, so several tags in one cell
							// are replaced in turn, e.g. Total: #{SUM[0]} becomes Total: 7.
							tag = result;
						}
					}
				}
			}
		}
	}
}
