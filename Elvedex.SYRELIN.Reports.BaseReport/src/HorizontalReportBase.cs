/*
 * Builds a one-sheet Excel workbook and saves it to a file. The layout runs top to bottom:
 * optional info lines, a two-row column header, then one worksheet row per data row. A subclass
 * supplies Description and, in PrepareData, fills _columns, _rows, _infoStrings and the freeze and
 * filter flags. Report runs DoReport through a ProgressReporter, which calls PrepareData and then
 * fills the sheet in a fixed order before saving. GetHeaderStartRow and GetDataStartRow derive
 * every row offset from the number of info strings, so the header, data and filter code agree on
 * where each part sits. Dispatcher must be set before Report; the InvokeLoodsman helpers run
 * delegates on it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using ClosedXML.Excel;
using XLCellValues = ClosedXML.Excel.XLDataType;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.WpfTools.ReportServices;

namespace Elvedex.SYRELIN.Reports.BaseReport
{
	public abstract class HorizontalReportBase : IReport
	{
		/// <summary>
		/// Column tree that PrepareData sets; top-level columns are laid out on the first header
		/// row and their Children on the second. InsertGeneralInfo and PostProcessing take their
		/// width from the count of top-level columns only.
		/// </summary>
		protected IEnumerable<ReportSheetColumn> _columns;
		/// <summary>
		/// Data rows that PrepareData sets; each one is written to the next sheet row, starting at
		/// GetDataStartRow.
		/// </summary>
		protected IEnumerable<ReportSheetRow> _rows;
		/// <summary>
		/// Lines written above the header, one per sheet row from row 1; their count shifts the
		/// header and data down by that many rows. Null means no lines.
		/// </summary>
		protected IEnumerable<string> _infoStrings;
		protected bool _isHeaderFreeze;
		protected bool _showAutoFilter;
		/// <summary>
		/// The header always takes two sheet rows, even when no column has children.
		/// </summary>
		private const int HeaderHeight = 2;
		public abstract string Description { get; }
		public abstract object ReportView { get; }
		public Dispatcher Dispatcher { get; set; }

		protected abstract void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart, int progressEnd);

		/// <summary>
		/// Errors are examined only after Start returns. An IOException is reported with its own
		/// message only, while any other error is reported together with the report description.
		/// The file is opened through the shell, so with the OS default application, only when
		/// there were no errors, the run was not cancelled and showWhenDone is set.
		/// </summary>
		public void Report(OutputPluginType outputPluginType, string fileName, bool showWhenDone)
		{
			if (Dispatcher == null)
			{
				throw new System.NullReferenceException("Не присвоено значение HorizontalReportBase.Dispatcher");
			}
			var progressReporter = new ProgressReporter();
			progressReporter.Start((reporter, info) => DoReport(reporter, info, fileName));
			if (progressReporter.HasErrors)
			{
				foreach (var exception in progressReporter.Errors)
				{
					if (exception is IOException)
					{
						ErrorHandler.HandleError(new System.ApplicationException(exception.Message));
					}
					else
					{
						ErrorHandler.HandleError("Ошибка при формировании отчета \"" + Description + "\"", exception);
					}
				}
			}
			else if (!progressReporter.IsCancel && showWhenDone)
				Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
		}

		public virtual Task PrepareReportData()
		{
			return Task.Run(() =>
			{
			});
		}

		public virtual void AddData(params object[] objects)
		{
		}

		/// <summary>
		/// Header cell of the added sheet reports: bold, centred, 15 high, typed as text; font,
		/// colours and vertical alignment keep ReportSheetCellOptions' defaults (8-pt Calibri on
		/// white, centred). Copy it for each column.
		/// </summary>
		protected static ReportSheetCellOptions HeaderCellOptions()
		{
			return new ReportSheetCellOptions
			{
				HorizontalAlign = ReportSheetCellHorizontalAlign.Center,
				IsBold = true,
				CellType = XLCellValues.Text,
				Height = 15
			};
		}

		/// <summary>
		/// Dispatcher.Invoke is synchronous, so the action has finished on the dispatcher thread by
		/// the time this returns.
		/// </summary>
		protected void InvokeLoodsman(System.Action action)
		{
			Dispatcher.Invoke(DispatcherPriority.Normal, action);
		}

		/// <summary>
		/// Dispatcher.Invoke here takes an Action that returns nothing, so the result is passed out
		/// through the captured local.
		/// </summary>
		protected T InvokeLoodsman<T>(System.Func<T> func)
		{
			var result = default(T);
			Dispatcher.Invoke(DispatcherPriority.Normal,
				new System.Action(() => { result = func.Invoke(); }));
			return result;
		}

		/// <summary>
		/// Progress moves through 0, 5, 90 and 95, and PrepareData is handed the 5 to 90 band for
		/// its own reports. Cancellation is checked after each stage; a cancelled run returns
		/// before SaveAs, so no file is written. PrepareData must run before the sheet is built,
		/// because InsertGeneralInfo, MakeHeader and InsertData all read the fields it fills.
		/// </summary>
		private void DoReport(IProgressReporter progressReporter, IReportInfo reportInfo, string fileName)
		{
			try
			{
				reportInfo.ReportProgress(0, "Инициализация отчета \"" + Description + "\"");
				var doc = new XLWorkbook();
				var worksheet = doc.AddWorksheet(Description);
				if (progressReporter.IsCancel)
				{
					return;
				}
				reportInfo.ReportProgress(5, "Получение данных для отчета \"" + Description + "\"");
				PrepareData(progressReporter, reportInfo, 5, 90);
				if (progressReporter.IsCancel)
				{
					return;
				}
				reportInfo.ReportProgress(90, "Формирование отчета \"" + Description + "\"");
				InsertGeneralInfo(worksheet);
				MakeHeader(worksheet);
				InsertData(worksheet);
				PostProcessing(worksheet);
				if (progressReporter.IsCancel)
				{
					return;
				}
				reportInfo.ReportProgress(95, "Сохранение отчета \"" + Description + "\"");
				doc.SaveAs(fileName);
			}
			catch (System.Exception)
			{
				throw;
			}
		}

		private void InsertGeneralInfo(IXLWorksheet worksheet)
		{
			if (_infoStrings == null)
			{
				return;
			}
			var rowIndex = 1;
			foreach (var s in _infoStrings)
			{
				var cell = worksheet.Cell(rowIndex, 1);
				cell.Value = s;
				// The merge spans as many cells as there are top-level columns. With three
				// columns, row 1 covers A1:C1; with one column, CellRight(0) is the same cell, so
				// the range is a single cell.
				var range = worksheet.Range(cell, cell.CellRight(_columns.Count() - 1));
				range.Merge();
				rowIndex++;
			}
		}

		protected virtual void PostProcessing(IXLWorksheet worksheet)
		{
			if (_showAutoFilter)
			{
				// The filter starts on the second header row, which is the row just above the
				// data. Example: with two info strings the header is rows 3–4 and data starts at
				// row 5, so ten data rows give a filter over rows 4 to 14.
				var fromRow = GetDataStartRow() - 1;
				var toRow = GetDataStartRow() - 1 + _rows.Count();
				var range = worksheet.Range(fromRow, 1, toRow, _columns.Count());
				range.SetAutoFilter();
			}
		}

		private void MakeHeader(IXLWorksheet worksheet)
		{
			MakeHeader(worksheet, 1, _columns);
		}

		private void MakeHeader(IXLWorksheet worksheet, int level, IEnumerable<ReportSheetColumn> columns)
		{
			// Level 1 is written on the first header row and level 2 on the row below it. Each
			// call freezes the top cellY + 1 rows, and a nested call for child columns runs after
			// its parent's call and so sets its own value.
			var cellY = GetHeaderStartRow() + (level - 1);
			if (_isHeaderFreeze)
			{
				worksheet.SheetView.FreezeRows(cellY + 1);
			}
			foreach (var column in columns.OrderBy(x => x.Position))
			{
				var colSpan = 1;
				var rowSpan = 1;
				var startCell = worksheet.Cell(cellY, column.Position);
				if (column.ColSpan > 0)
				{
					colSpan = column.ColSpan;
				}
				// A group column spans one cell per child, and its children are written one row
				// lower, starting at their own Positions.
				if (column.Children != null && column.Children.Any())
				{
					colSpan = column.Children.Count();
					MakeHeader(worksheet, level + 1, column.Children);
				}
				// A top-level column with no children fills both header rows. Example: Position 2
				// with two info strings becomes the merged range B3:B4.
				if (level == 1 && column.Children == null)
				{
					rowSpan = HeaderHeight;
				}
				var range = worksheet.Range(startCell, startCell);
				// A column marked Merged is covered by an earlier column's ColSpan, so it is not
				// merged again; only its own single cell gets styled.
				if (!column.Merged)
				{
					var endCell = startCell;
					if (colSpan > 1)
					{
						endCell = endCell.CellRight(colSpan - 1);
					}
					if (rowSpan > 1)
					{
						endCell = endCell.CellBelow(rowSpan - 1);
					}
					// A 1×1 span is left unmerged.
					if (!Equals(endCell, startCell))
					{
						range = worksheet.Range(startCell, endCell);
						range.Merge();
					}
				}
				if (column.CellOptions.Rotation == ReportSheetCellRotation.Degree90)
				{
					range.Style.Alignment.TextRotation = 90;
				}

				switch (column.CellOptions.HorizontalAlign)
				{
					case ReportSheetCellHorizontalAlign.Left:
						range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
						break;
					case ReportSheetCellHorizontalAlign.Center:
						range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
						break;
					case ReportSheetCellHorizontalAlign.Right:
						range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
						break;
					case ReportSheetCellHorizontalAlign.Justify:
						range.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Justify;
						break;
					default:
						throw new System.ArgumentOutOfRangeException();
				}
				switch (column.CellOptions.VerticalAlign)
				{
					case ReportSheetCellVerticalAlign.Top:
						range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
						break;
					case ReportSheetCellVerticalAlign.Center:
						range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
						break;
					case ReportSheetCellVerticalAlign.Bottom:
						range.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
						break;
					default:
						throw new System.ArgumentOutOfRangeException();
				}

				range.DataType = XLCellValues.Text;
				range.Value = column.Title;
				range.Style.Font.Bold = column.CellOptions.IsBold;
				range.Style.Font.FontSize = column.CellOptions.FontSize;
				range.Style.Font.FontName = column.CellOptions.FontName;
				range.Style.Font.FontColor = column.CellOptions.FontColor;
				range.Style.Fill.BackgroundColor = column.CellOptions.BackgroundColor;
				range.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
				range.Style.Border.OutsideBorderColor = XLColor.Black;
				range.Style.Alignment.WrapText = true;
				if (!double.IsNaN(column.CellOptions.Height))
				{
					// The last column styled on a header row sets that row's height. With a frozen
					// header the row below gets the same height as well.
					worksheet.Row(cellY).Height = column.CellOptions.Height;
					if (_isHeaderFreeze)
					{
						worksheet.Row(cellY + 1).Height = column.CellOptions.Height;
					}
				}
				if (!double.IsNaN(column.CellOptions.Width))
				{
					worksheet.Column(column.Position).Width = column.CellOptions.Width;
				}
				if (column.IsFreeze)
				{
					// Freezes every column up to and including this one; when several columns have
					// IsFreeze, the last one processed sets the value.
					worksheet.SheetView.FreezeColumns(column.Position);
				}

				if (column.IsTotal)
				{
					range.Style.Fill.BackgroundColor = XLColor.LightGray;
				}
			}
		}


		private void InsertData(IXLWorksheet worksheet)
		{
			// Flatten puts child columns and top-level columns in one list, so a data key can name
			// a column at either level.
			var columns = _columns.Flatten().ToArray();
			var rowIndex = GetDataStartRow();
			foreach (var row in _rows)
			{
				foreach (var sid in row.Data.Keys)
				{
					// Data keys that match no column are skipped. Columns must have unique Sids,
					// since SingleOrDefault throws when two of them match.
					var column = columns.SingleOrDefault(x => string.Equals(x.Sid, sid));
					if (column == null)
					{
						continue;
					}
					var cell = worksheet.Cell(rowIndex, column.Position);
					if (column.IsTotal)
					{
						cell.Style.Fill.BackgroundColor = XLColor.LightGray;
					}
					// A cell is styled and given a value only when the row also has options for
					// that Sid. Without options, a data entry gets at most the grey total fill.
					if (row.Options != null && row.Options.ContainsKey(sid))
					{
						var cellOptions = row.Options[sid];
						if (cellOptions.Rotation == ReportSheetCellRotation.Degree90)
						{
							cell.Style.Alignment.TextRotation = 90;
						}

						switch (cellOptions.HorizontalAlign)
						{
							case ReportSheetCellHorizontalAlign.Left:
								cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left;
								break;
							case ReportSheetCellHorizontalAlign.Center:
								cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
								break;
							case ReportSheetCellHorizontalAlign.Right:
								cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
								break;
							case ReportSheetCellHorizontalAlign.Justify:
								cell.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Justify;
								break;
							default:
								throw new System.ArgumentOutOfRangeException();
						}

						switch (cellOptions.VerticalAlign)
						{
							case ReportSheetCellVerticalAlign.Top:
								cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Top;
								break;
							case ReportSheetCellVerticalAlign.Center:
								cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
								break;
							case ReportSheetCellVerticalAlign.Bottom:
								cell.Style.Alignment.Vertical = XLAlignmentVerticalValues.Bottom;
								break;
							default:
								throw new System.ArgumentOutOfRangeException();
						}

						cell.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
						cell.Style.Border.OutsideBorderColor = XLColor.Black;
						cell.Style.Alignment.WrapText = true;
						cell.Style.Font.Bold = cellOptions.IsBold;
						cell.Style.Font.FontSize = cellOptions.FontSize;
						cell.Style.Font.FontName = cellOptions.FontName;
						cell.Style.Fill.BackgroundColor = cellOptions.BackgroundColor;
						// Formula values are written as A1 formulas, such as "=SUM(B5:B10)", and
						// their CellType is ignored.
						if (row.Data[sid] is ReportSheetCellSimpleFunction)
						{
							cell.FormulaA1 = row.Data[sid].ToString();
						}
						else
						{
							// A null value leaves the cell typed but empty.
							cell.DataType = cellOptions.CellType;
							if (row.Data[sid] != null)
							{
								switch (cellOptions.CellType)
								{
									case XLCellValues.Text:
										// The "@" format keeps Excel from reinterpreting the text
										// as a number or a date.
										cell.Style.NumberFormat.Format = "@";
										cell.SetValue(row.Data[sid].ToString());
										break;
									case XLCellValues.Number:
										cell.Style.NumberFormat.Format = row.Options[sid].NumberFormat;
										// With an empty NumberFormat the value is stored as a
										// whole number via Convert.ToInt64, and otherwise as a
										// double. The default "#,##0" therefore takes the double
										// path.
										cell.SetValue(string.IsNullOrEmpty(row.Options[sid].NumberFormat) ? System.Convert.ToInt64(row.Data[sid]) : System.Convert.ToDouble(row.Data[sid]));
										break;
									case XLCellValues.Boolean:
										cell.SetValue(System.Convert.ToBoolean(row.Data[sid]));
										break;
									case XLCellValues.DateTime:
										cell.SetValue(System.Convert.ToDateTime(row.Data[sid]));
										break;
									case XLCellValues.TimeSpan:
										cell.SetValue(row.Data[sid]);
										break;
									default:
										throw new System.ArgumentOutOfRangeException();
								}
							}
						}
					}
				}
				rowIndex++;
			}
		}

		private int GetHeaderStartRow()
		{
			var infoStringsCount = _infoStrings?.Count() ?? 0;
			// Row 1 is the first sheet row, and the header comes straight after the info lines.
			// With two info strings it starts at row 3.
			var rowIndex = 0 + 1 + infoStringsCount;
			return rowIndex;
		}

		private int GetDataStartRow()
		{
			return GetHeaderStartRow() + HeaderHeight;
		}
	}
}
