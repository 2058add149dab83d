/*
 * Exports a MEF report that writes the plan list to a spreadsheet sheet, built from the columns
 * left checked in the report view. PrepareData turns on a frozen header and auto-filter, then
 * builds the header from checked columns and one row per imported plan. Each row gets a style and
 * a value per column entry, both keyed by the column's Guid string. Reads of WPF column objects go
 * through InvokeMethod, which runs them synchronously on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ClosedXML.Excel;
using XLCellValues = ClosedXML.Excel.XLDataType;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Reports.BaseReport;
using Ru.SYRELIN.Localization.Properties;
using MelleRa.Windows.Controls.FlexyGantt;

namespace Elvedex.SYRELIN.Reports.PlanList
{
	[Export(typeof(IReport))]
	public class PLanListReport : HorizontalReportBase
	{
		/// <summary>
		/// Created on first access of ReportView and reused after that.
		/// </summary>
		private ReportView _reportView;
		/// <summary>
		/// Shared by the view and by report generation, so the checkboxes set in the view decide
		/// which header columns the export contains.
		/// </summary>
		private readonly ReportViewModel _reportViewModel;
		/// <summary>
		/// Source of the column list and, through its DataContext, of the custom-field definitions.
		/// </summary>
		private readonly FlexyTable _flexyTable;		 
		/// <summary>
		/// One sheet row is produced per item, in enumeration order.
		/// </summary>
		private readonly IEnumerable<ShortPlanViewModel> _plans;
	   
		/// <summary>
		/// The column view model is built here from the table's current columns, once, so later
		/// changes to the table's column set are not picked up.
		/// </summary>
		[ImportingConstructor]
		public PLanListReport(FlexyTable flexyTable, [Import(typeof (IEnumerable<ShortPlanViewModel>))] IEnumerable<ShortPlanViewModel> plans)
		{
			_flexyTable = flexyTable;
			_plans = plans;
			_reportViewModel = new ReportViewModel(_flexyTable);
		}

		/// <summary>
		/// ResourceHelper.PlanToProject chooses between the two localized strings.
		/// </summary>
		public override string Description => ResourceHelper.PlanToProject(Resources.PlansReport, Resources.PlansReportNetwork);

		public override object ReportView => _reportView ?? (_reportView = new ReportView(_reportViewModel));

		/// <summary>
		/// Sets the base-class fields that drive sheet output; columns are built before rows, and
		/// both read the same checkbox state.
		/// </summary>
		protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart, int progressEnd)
		{
			_isHeaderFreeze = true;
			_showAutoFilter = true;
			_columns = GenerateColumns();
			_rows = GenerateRows();
		}

		/// <summary>
		/// Bold 8pt Calibri centred on white; the cell type defaults to text unless the caller
		/// passes another. A new object is returned on each call.
		/// </summary>
		private ReportSheetCellOptions GetHeaderStyleOptions(XLCellValues cellType = XLCellValues.Text)
		{
			return new ReportSheetCellOptions
			{
				HorizontalAlign = ReportSheetCellHorizontalAlign.Center,
				VerticalAlign = ReportSheetCellVerticalAlign.Center,
				Rotation = ReportSheetCellRotation.None,
				IsBold = true,
				FontSize = 8,
				FontName = "Calibri",
				BackgroundColor = XLColor.White,
				CellType = cellType
			};
		}

		/// <summary>
		/// Plain 8pt Calibri, left-aligned, with no cell type; SetReportSheetRowStyle derives a
		/// right-aligned variant from it for numeric, date and custom-field columns.
		/// </summary>
		private ReportSheetCellOptions GetRowStyleOptions()
		{
			return new ReportSheetCellOptions
			{
				HorizontalAlign = ReportSheetCellHorizontalAlign.Left,
				VerticalAlign = ReportSheetCellVerticalAlign.Center,
				Rotation = ReportSheetCellRotation.None,
				IsBold = false,
				FontSize = 8,
				FontName = "Calibri",
				BackgroundColor = XLColor.White
			};
		}

		/// <summary>
		/// Adds one header column for a checked entry, keyed by its Guid string, then sets a width
		/// by column type; types not listed keep whatever width the builder gives.
		/// </summary>
		private void GenerateColumn(ReportSheetHeaderBuilder headerBuilder, CheckableColumn column)
		{
			if (!column.IsChecked)
				return;

			// These properties read the WPF DataGridColumn, so they are fetched on the dispatcher
			// thread.
			var columnId = InvokeMethod(() => column.PlanListColumnGuid.ToString());
			var columnType = InvokeMethod(() => column.PlanListColumnType);
			var columnName = InvokeMethod(() => column.Name);

			headerBuilder.AddColumn(columnName, columnId, GetHeaderStyleOptions());
			// For example, Priority gets 8.14, names and people 26.57, dates, durations and money
			// 11.57, custom fields 16.57.
			switch (columnType)
			{
				case PlanListColumnType.Priority:
					headerBuilder[columnId].CellOptions.Width = 8.14;
					break;
				case PlanListColumnType.BaseStartTime:
				case PlanListColumnType.BaseEndTime:
				case PlanListColumnType.DurationPlaned:
				case PlanListColumnType.TasksStartTime:
				case PlanListColumnType.TasksEndTime:
				case PlanListColumnType.TasksDuration:
				case PlanListColumnType.ComplitePercent:
				case PlanListColumnType.ProjectRealStartTime:
				case PlanListColumnType.ProjectRealEndTime:
				case PlanListColumnType.BaseEffort:
					headerBuilder[columnId].CellOptions.Width = 11.57;
					break;
				case PlanListColumnType.PlanName:
				case PlanListColumnType.Project:
				case PlanListColumnType.Author:
				case PlanListColumnType.Responsible:
					headerBuilder[columnId].CellOptions.Width = 26.57;
					break;
				case PlanListColumnType.PlannedCost:
				case PlanListColumnType.PaidCost:
				case PlanListColumnType.Budget:
				case PlanListColumnType.PlannedValue:
				case PlanListColumnType.ActualCost:
				case PlanListColumnType.EarnedValue:
				case PlanListColumnType.CostVariance:
				case PlanListColumnType.CostPerformance:
				case PlanListColumnType.ScheduleVariance:
				case PlanListColumnType.SchedulePerformanceIndex:
					headerBuilder[columnId].CellOptions.Width = 11.57;
					break;
				case PlanListColumnType.CustomFields:
					headerBuilder[columnId].CellOptions.Width = 16.57;
					break;
			}
		}

		/// <summary>
		/// Header order follows CheckableColumns, which is the table's column order without icon
		/// columns.
		/// </summary>
		private IEnumerable<ReportSheetColumn> GenerateColumns()
		{
			var headerBuilder = new ReportSheetHeaderBuilder();
			foreach (var column in _reportViewModel.CheckableColumns)
			{
				GenerateColumn(headerBuilder, column);
			}
			return headerBuilder.GetResult();
		}

		/// <summary>
		/// Each row is built entirely inside one dispatcher call, because both the style and value
		/// steps read column properties.
		/// </summary>
		private IEnumerable<ReportSheetRow> GenerateRows()
		{
			var reportRows = new List<ReportSheetRow>();
			foreach (var plan in _plans)
			{
				var reportRow = InvokeMethod(() =>
				{
					// Both dictionaries must start empty: the helpers fill them with Add, which
					// throws on a duplicate key, so two columns sharing one Guid would fail here.
					var row = new ReportSheetRow{Data = new Dictionary<string, object>(), Options = new Dictionary<string, ReportSheetCellOptions>()};
					SetReportSheetRowStyle(row); 
					SetReportSheetRowValue(row, plan);
					return row;
				});
				reportRows.Add(reportRow);
			}
			return reportRows;
		}

		/// <summary>
		/// Fills Options for every entry in CheckableColumns in two passes: first a base style by
		/// alignment, then a cell type and number format.
		/// </summary>
		private void SetReportSheetRowStyle(ReportSheetRow reportRow)
		{
			// Each column receives its own Copy of these templates, so the per-column CellType and
			// NumberFormat changes below do not leak into other columns.
			var defaultStyleOptions = GetRowStyleOptions();
			var numberCellStyleOptions = GetRowStyleOptions();
			numberCellStyleOptions.HorizontalAlign = ReportSheetCellHorizontalAlign.Right;
			// Null when the table's DataContext is not a PlanListViewModel.
			var customFields = (_flexyTable.DataContext as PlanListViewModel)?.PlanCustomFields;

			foreach (var column in _reportViewModel.CheckableColumns)
			{
				var columnId = InvokeMethod(() => column.PlanListColumnGuid.ToString());
				var columnType = InvokeMethod(() => column.PlanListColumnType);

				// The second switch reads Options by indexer, so every type it handles must first
				// be added here; both switches list the same types.
				switch (columnType)
				{
					case PlanListColumnType.CostVariance:
					case PlanListColumnType.Priority:
					case PlanListColumnType.SchedulePerformanceIndex:
					case PlanListColumnType.BaseEffort:
					case PlanListColumnType.ScheduleVariance:
					case PlanListColumnType.CostPerformance:
					case PlanListColumnType.DurationPlaned:
					case PlanListColumnType.ComplitePercent:
					case PlanListColumnType.BaseStartTime:
					case PlanListColumnType.BaseEndTime:
					case PlanListColumnType.TasksStartTime:
					case PlanListColumnType.TasksEndTime:
					case PlanListColumnType.TasksDuration:
					case PlanListColumnType.PlannedValue:
					case PlanListColumnType.PlannedCost:
					case PlanListColumnType.PaidCost:
					case PlanListColumnType.ActualCost:
					case PlanListColumnType.EarnedValue:
					case PlanListColumnType.Budget:
					case PlanListColumnType.ProjectRealStartTime:
					case PlanListColumnType.ProjectRealEndTime:
					case PlanListColumnType.CustomFields:
						reportRow.Options.Add(columnId, numberCellStyleOptions.Copy());
						break;
					case PlanListColumnType.PlanName:
					case PlanListColumnType.Author:
					case PlanListColumnType.Project:
					case PlanListColumnType.Responsible:
						reportRow.Options.Add(columnId, defaultStyleOptions.Copy());
						break;
				}

				switch (columnType)
				{
					case PlanListColumnType.Priority:
					case PlanListColumnType.DurationPlaned:
					case PlanListColumnType.TasksDuration:
					case PlanListColumnType.ComplitePercent:
						// Whole-number display: a value of 3.5 shows as 4.
						reportRow.Options[columnId].CellType = XLCellValues.Number;
						reportRow.Options[columnId].NumberFormat = "0";
						break;
					case PlanListColumnType.CostVariance:
					case PlanListColumnType.BaseEffort:
					case PlanListColumnType.SchedulePerformanceIndex:
					case PlanListColumnType.ScheduleVariance:
					case PlanListColumnType.CostPerformance:
					case PlanListColumnType.PlannedValue:
					case PlanListColumnType.PlannedCost:
					case PlanListColumnType.PaidCost:
					case PlanListColumnType.ActualCost:
					case PlanListColumnType.EarnedValue:
					case PlanListColumnType.Budget:
						reportRow.Options[columnId].CellType = XLCellValues.Number;
						// Two decimals with thousands separators: 1234.5 shows as 1,234.50.
						reportRow.Options[columnId].NumberFormat = "#,##0.00";
						break;
					case PlanListColumnType.BaseStartTime:
					case PlanListColumnType.BaseEndTime:
					case PlanListColumnType.TasksStartTime:
					case PlanListColumnType.TasksEndTime:
					case PlanListColumnType.ProjectRealStartTime:
					case PlanListColumnType.ProjectRealEndTime:
						// Only the cell type is set; no date format is applied here.
						reportRow.Options[columnId].CellType = XLCellValues.DateTime;
						break;
					case PlanListColumnType.PlanName:
					case PlanListColumnType.Author:
					case PlanListColumnType.Project:
					case PlanListColumnType.Responsible:
						reportRow.Options[columnId].CellType = XLCellValues.Text;
						break;
					// A custom field becomes numeric only when its definition is found by Guid and
					// is of type Double; otherwise it keeps no cell type. Text is forced only when
					// no definitions are available.
					case PlanListColumnType.CustomFields:
						if (customFields != null)
						{
							var customField = customFields.FirstOrDefault(c => c.Guid.ToString() == columnId);
							if (customField != null && customField.Type == CustomFieldType.Double)
							{
								reportRow.Options[columnId].CellType = XLCellValues.Number;
								reportRow.Options[columnId].NumberFormat = "#,##0.00";
							}
						}
						else
						{
							reportRow.Options[columnId].CellType = XLCellValues.Text;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Adds one value per column into Data, keyed like Options. Dates lose their time of day,
		/// durations become fractional days, and missing money and performance figures become 0,
		/// while missing dates and durations stay null.
		/// </summary>
		private void SetReportSheetRowValue(ReportSheetRow reportRow, ShortPlanViewModel plan)
		{
			foreach (var column in _reportViewModel.CheckableColumns)
			{
				var columnId = InvokeMethod(() => column.PlanListColumnGuid.ToString());
				var columnType = InvokeMethod(() => column.PlanListColumnType);
				switch (columnType)
				{
					case PlanListColumnType.PlanName:
						reportRow.Data.Add(columnId, plan.PlanName);
						break;
					case PlanListColumnType.Priority:
						reportRow.Data.Add(columnId, plan.Priority);
						break;
					case PlanListColumnType.BaseStartTime:
						// ?.Date keeps null for a missing date.
						reportRow.Data.Add(columnId, plan.BaseStartTime?.Date);
						break;
					case PlanListColumnType.BaseEndTime:
						reportRow.Data.Add(columnId, plan.BaseEndTime?.Date);
						break;
					case PlanListColumnType.DurationPlaned:
						// TotalDays is fractional: 36 hours gives 1.5, which the "0" format shows
						// as 2.
						reportRow.Data.Add(columnId, plan.BaseDuration?.TotalDays);
						break;
					case PlanListColumnType.TasksStartTime:
						reportRow.Data.Add(columnId, plan.TasksStartTime?.Date);
						break;
					case PlanListColumnType.TasksEndTime:
						reportRow.Data.Add(columnId, plan.TasksEndTime?.Date);
						break;
					case PlanListColumnType.TasksDuration:
						reportRow.Data.Add(columnId, plan.TasksDuration?.TotalDays);
						break;
					case PlanListColumnType.Project:
						reportRow.Data.Add(columnId, plan.ProjectShowabeName);
						break;
					case PlanListColumnType.Author:
						// A missing author gives an empty string, not a null cell.
						reportRow.Data.Add(columnId, plan.Autor?.Name ?? string.Empty);
						break;
					case PlanListColumnType.Responsible:
						reportRow.Data.Add(columnId, DisplayResource(plan.Responsible));
						break;
					case PlanListColumnType.ComplitePercent:
						reportRow.Data.Add(columnId, plan.ComplitePercent);
						break;
					case PlanListColumnType.ProjectRealStartTime:
						reportRow.Data.Add(columnId, plan.ProjectRealStartTime?.Date);
						break;
					case PlanListColumnType.ProjectRealEndTime:
						reportRow.Data.Add(columnId, plan.ProjectRealEndTime?.Date);
						break;
					case PlanListColumnType.BaseEffort:
						reportRow.Data.Add(columnId, plan.BaseEffort);
						break;
					case PlanListColumnType.CustomFields:
						// Looked up by the column's Guid string, the same key
						// SetReportSheetRowStyle uses to find the field's definition.
						reportRow.Data.Add(columnId, plan.CustomFieldsDictionary[columnId].Model.Value);
						break;
					case PlanListColumnType.PlannedCost:
						// A missing figure is written as 0, not as an empty cell.
						reportRow.Data.Add(columnId, plan.PlannedCost ?? 0);
						break;
					case PlanListColumnType.PaidCost:
						reportRow.Data.Add(columnId, plan.PaidCost ?? 0);
						break;
					case PlanListColumnType.Budget:
						reportRow.Data.Add(columnId, plan.Budget ?? 0);
						break;
					case PlanListColumnType.PlannedValue:
						reportRow.Data.Add(columnId, plan.PlannedValue ?? 0);
						break;
					case PlanListColumnType.ActualCost:
						reportRow.Data.Add(columnId, plan.ActualCost ?? 0);
						break;
					case PlanListColumnType.EarnedValue:
						reportRow.Data.Add(columnId, plan.EarnedValue ?? 0);
						break;
					case PlanListColumnType.CostVariance:
						reportRow.Data.Add(columnId, plan.CostVariance ?? 0);
						break;
					case PlanListColumnType.CostPerformance:
						reportRow.Data.Add(columnId, plan.CostPerformance ?? 0);
						break;
					case PlanListColumnType.ScheduleVariance:
						reportRow.Data.Add(columnId, plan.ScheduleVariance ?? 0);
						break;
					case PlanListColumnType.SchedulePerformanceIndex:
						reportRow.Data.Add(columnId, plan.SchedulePerformanceIndex ?? 0);
						break;
					// These produce no cell value; icon columns are also excluded from the
					// checkable list.
					case PlanListColumnType.None:
					case PlanListColumnType.Icon:
						break;
					default:
						// Any type not handled above stops the report, so a new column type must
						// be added to this switch.
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		/// <summary>
		/// Gives an empty string when there is no resource.
		/// </summary>
		private static string DisplayResource(Resource resource)
		{
			return resource?.Name ?? string.Empty;
		}

		/// <summary>
		/// Runs func synchronously on the Dispatcher at normal priority and returns its value; an
		/// exception from func reaches the caller through Dispatcher.Invoke.
		/// </summary>
		protected T InvokeMethod<T>(Func<T> func)
		{
			// The lambda writes into this local, which is read after Invoke returns.
			var result = default(T);
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				result = func();
			}));
			return result;
		}
	}
}
