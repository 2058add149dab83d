/*
 * Builds an on-date work report. MEF creates it with the plan, and it keeps a snapshot of the
 * plan's task items. ReportViewModel sets Date. When the base class calls PrepareData, the report
 * builds 18 styled header columns and one row for each work that overlaps the day around Date.
 * Rows are ordered by SortOrder and numbered from 1. Header columns, row values and row styles are
 * all keyed by the same HEADER_* strings, so a column added or renamed in GenerateColumns must
 * also be changed in SetReportSheetRowValue and SetReportSheetRowStyle.
 */
#region namespaces
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ClosedXML.Excel;
using XLCellValues = ClosedXML.Excel.XLDataType;
using Elvedex.Common.Collection;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.Reports.BaseReport;
using Ru.SYRELIN.Localization.Properties;
#endregion

namespace Elvedex.SYRELIN.Reports.DateTasks
{
	/// <summary>
	/// MEF exports the report as IReport and builds it through the importing constructor, which
	/// receives the plan.
	/// </summary>
	[Export(typeof(IReport))]
	public class DateTasksReport : HorizontalReportBase
	{
		#region private fields

		/// <summary>
		/// Snapshot of the plan's work items, taken once in the constructor and filtered each time
		/// rows are generated.
		/// </summary>
		private List<WorkViewModel> _works;

		#endregion

		#region constructor

		[ImportingConstructor]
		public DateTasksReport([Import] PlanViewModel plan)
		{
			// ToList copies the sequence here, so works added to or removed from plan.TaskItems
			// afterwards do not show up in this report instance.
			_works = plan.TaskItems.ToList();
		}

		#endregion

		#region public properties

		/// <summary>
		/// Written by ReportViewModel when a date is chosen; stays DateTime.MinValue until then.
		/// GenerateRows reads only this value to choose works.
		/// </summary>
		public DateTime Date { get; set; }

		#endregion


		#region public methods
		/// <summary>
		/// Описание
		/// </summary>
		public override string Description { get { return Resources.OnDateWorks; } }
		/// <summary>
		/// Cached view, created on first access to ReportView.
		/// </summary>
		private object _view;
		public override object ReportView
		{
			get
			{
				// Lazy creation means every later read returns the same view and view model, so
				// the chosen date survives repeated reads.
				if (_view == null)
				{
					_view = new ReportView { DataContext = new ReportViewModel(this) };
				}
				return _view;
			}
		}

		/// <summary>
		///   Подготовка данных
		/// </summary>
		/// <param name="progressReporter"></param>
		/// <param name="reportInfo"></param>
		/// <param name="progressStart"></param>
		/// <param name="progressEnd"></param>
		protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart
			, int progressEnd)
		{
			// Base-class fields that ask for a frozen header row and an autofilter on the sheet;
			// _columns and _rows receive the header and data built below.
			_isHeaderFreeze = true;
			_showAutoFilter = true;
			_columns = GenerateColumns();
			_rows = GenerateRows();
		}
		#endregion

		#region private methods
		/// <summary>
		///   Стиль верхнего заголовка
		/// </summary>
		/// <param name="cellType"></param>
		private ReportSheetCellOptions GetHeaderStyleOptions(
			XLCellValues cellType = XLCellValues.Text)
		{
			var result = new ReportSheetCellOptions
			{
				HorizontalAlign = ReportSheetCellHorizontalAlign.Center,
				VerticalAlign = ReportSheetCellVerticalAlign.Center,
				Rotation = ReportSheetCellRotation.None,
				IsBold = true,
				FontSize = 8,
				FontName = "Calibri",
				BackgroundColor = XLColor.White,
				CellType = cellType,
				Height = 15
			};
			return result;
		}

		/// <summary>
		///   Генерация столбцов
		/// </summary>
		private IEnumerable<ReportSheetColumn> GenerateColumns()
		{
			var builder = new ReportSheetHeaderBuilder();
			// Each column gets its own Copy of the shared header style, so the per-column widths
			// set below change only that column.
			var headerCommonOptions = GetHeaderStyleOptions();
			builder.AddColumn(Resources.NumberHeader, "HEADER_NUMBER",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.WBS, "HEADER_WBS",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.ActivityLevel, "HEADER_ACTIVITY_LEVEL",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.SummaryWork, "HEADER_IS_SUMMARY_TASK",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.WorkHeader, "HEADER_TASK_NAME",
				headerCommonOptions.Copy());
			// The "\r\n" splits the header into two lines, with the unit (hours or days) on the
			// second.
			builder.AddColumn(Resources.EffortHeader + ",\r\n" + Resources.Hours, "HEADER_EFFORT",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.StartHeader, "HEADER_START_TIME",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.EndHeader, "HEADER_END_TIME",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.DurationHeader + ",\r\n" + Resources.Days, "HEADER_DURATION",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.CompleteHeader2, "HEADER_COMPLITE_PERCENT",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.InitiatorHeader, "HEADER_INICIATOR",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.ResourceHeader, "HEADER_RESOURCES",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.CostHeader, "HEADER_COST",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.PredecessorsHeader, "HEADER_PREDECESSORS",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.ActualStartHeader, "HEADER_REAL_START_TIME",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.ActualEndHeader, "HEADER_REAL_END_TIME",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.ActualEffortHeader + ",\r\n" + Resources.Hours, "HEADER_REAL_EFFORT",
				headerCommonOptions.Copy());
			builder.AddColumn(Resources.RealCostHeader2, "HEADER_REAL_COST", headerCommonOptions.Copy());
			// Widths are set after all columns exist, looking each column up by its key through
			// the builder indexer.
			builder["HEADER_NUMBER"].CellOptions.Width = 6.14;
			builder["HEADER_WBS"].CellOptions.Width = 9.57;
			builder["HEADER_ACTIVITY_LEVEL"].CellOptions.Width = 8.14;
			builder["HEADER_IS_SUMMARY_TASK"].CellOptions.Width = 8.14;
			builder["HEADER_TASK_NAME"].CellOptions.Width = 26.14;
			builder["HEADER_EFFORT"].CellOptions.Width = 10.57;
			builder["HEADER_START_TIME"].CellOptions.Width = 11.57;
			builder["HEADER_END_TIME"].CellOptions.Width = 11.57;
			builder["HEADER_DURATION"].CellOptions.Width = 11.57;
			builder["HEADER_COMPLITE_PERCENT"].CellOptions.Width = 11.57;
			builder["HEADER_INICIATOR"].CellOptions.Width = 26.14;
			builder["HEADER_RESOURCES"].CellOptions.Width = 26.14;
			builder["HEADER_COST"].CellOptions.Width = 10.57;
			builder["HEADER_PREDECESSORS"].CellOptions.Width = 14.14;
			builder["HEADER_REAL_START_TIME"].CellOptions.Width = 11.57;
			builder["HEADER_REAL_END_TIME"].CellOptions.Width = 11.57;
			builder["HEADER_REAL_EFFORT"].CellOptions.Width = 10.57;
			builder["HEADER_REAL_COST"].CellOptions.Width = 10.57;
			return builder.GetResult();
		}

		/// <summary>
		///   Стиль строки
		/// </summary>
		private ReportSheetCellOptions GetRowStyleOptions()
		{
			// Row base style leaves CellType unset; SetReportSheetRowStyle sets it for each key.
			var result = new ReportSheetCellOptions
			{
				HorizontalAlign = ReportSheetCellHorizontalAlign.Left,
				VerticalAlign = ReportSheetCellVerticalAlign.Center,
				Rotation = ReportSheetCellRotation.None,
				IsBold = false,
				FontSize = 8,
				FontName = "Calibri",
				BackgroundColor = XLColor.White
			};
			return result;
		}

		/// <summary>
		///   Подготовка строк для отчета
		/// </summary>
		private IEnumerable<ReportSheetRow> GenerateRows()
		{
			// The window starts at midnight of Date and ends one day after Date. For a Date at
			// midnight of day D this is D 00:00 through D+1 00:00, with both ends inclusive.
			var startTime = Date.Date;
			var endTime = Date.AddDays(1);
			// A work overlaps the window when it ends at or after the start and begins at or
			// before the end, so a work ending exactly at the window start is kept. Project-level
			// activities are excluded, and ordering by SortOrder makes the numbering follow plan
			// order.
			var works =
				_works.Where(
					x => x.EndTime >= startTime && x.StartTime <= endTime && !x.IsProjectActivity)
					.OrderBy(x => x.SortOrder).ToList();
			// With no matching works the loop does not run and the report gets only its header.
			var resultCollection = new ObservableCollection<ReportSheetRow>();
			for (var i = 0; i < works.Count; i++)
			{
				var newRow = new ReportSheetRow
				{
					Data = new Dictionary<string, object>(),
					Options = new Dictionary<string, ReportSheetCellOptions>()
				};
				SetReportSheetRowStyle(newRow, works[i]);
				// i + 1 gives the 1-based number shown in the first column.
				SetReportSheetRowValue(newRow, works[i], i + 1);
				resultCollection.Add(newRow);
			}
			return resultCollection;
		}

		/// <summary>
		///   Эффорт работы в часах
		/// </summary>
		/// <param name="effort"> </param>
		protected static double DisplayEffort(TimeSpan? effort)
		{
			// A missing effort is shown as 0 rather than an empty cell; for example, 1 day and 2
			// hours becomes 26.
			if (!effort.HasValue)
				return 0;
			return effort.Value.TotalHours;
		}

		/// <summary>
		/// Возвращает имя указанного ресурса
		/// </summary>
		/// <param name="resource"></param>
		/// <returns></returns>
		private static string GetResourseName(Resource resource)
		{
			// Gives an empty string when the resource or its name is null.
			return resource?.Name ?? string.Empty;
		}

		/// <summary>
		/// Возвращает строковое описание списка ресурсов работы для отображения
		/// </summary>
		/// <returns></returns>
		private static string GetResourcesDescription(IEnumerable<Resource> resources, Work task)
		{
			// Each usage entry's Key is matched against the given resources with
			// ResourceCache.IsSameEmployee, and the first match's name is taken. Keys with no
			// match are skipped. Names are joined with a trailing space, so two matches give "A B
			// ".
			var performersIds = task.Resources.ResourcesUsageList();
			var result = string.Empty;
			foreach (var id in performersIds)
			{
				var performer = resources.FirstOrDefault(x => ResourceCache.IsSameEmployee(x.ResourceId, id.Key));
				if (performer != null)
					result += performer.Name + " ";
			}
			return result;
		}

		/// <summary>
		/// Форматит дату для отображения
		/// </summary>
		/// <param name="dateTime"></param>
		/// <returns> </returns>
		protected static string DisplayDateTime(DateTime dateTime)
		{
			// Two-digit day, month and year separated by dots.
			return dateTime.ToString("dd.MM.yy");
		}

		/// <summary>
		/// Перегрузка работы с nullable DataTime объектом
		/// </summary>
		/// <param name="dateTime"></param>
		/// <returns> </returns>
		protected static string DisplayDateTime(DateTime? dateTime)
		{
			// A missing date becomes an empty string, which is why SetReportSheetRowStyle switches
			// the real start and end cells to Text in that case.
			return !dateTime.HasValue ? string.Empty : DisplayDateTime(dateTime.Value);
		}

		/// <summary>
		///   Продолжительность работы
		/// </summary>
		/// <param name="record"> </param>
		protected static double Duration(WorkViewModel record)
		{
			// Stays 0 for a summary work that has neither kind of activity.
			double result = 0;
			if (record.IsParent)
			{
				// For a summary work, the effort is computed from the plan activity up to its end
				// and converted using the record's StartTime and Calendare.
				var typedPlanActivity = record.PlanActivity;
				if (typedPlanActivity != null)
					result = typedPlanActivity.Model.ComputeEffort(typedPlanActivity, typedPlanActivity.End)
						.ConvertToFractialWithoutDays(record.StartTime, record.Calendare, true);
				// This check runs second, so when the record also has a Gantt BaseActivity, its
				// result replaces the one from PlanActivity.
				var ganttPlanActivity = record.Activity as MelleRa.Windows.Controls.Gantt.Model.BaseActivity;
				if (ganttPlanActivity != null)
					result = ganttPlanActivity.Model.ComputeEffort(ganttPlanActivity, ganttPlanActivity.EndTime)
						.ConvertToFractialWithoutDays(record.StartTime, record.Calendare, true);
			}
			else
				result = record.Duration.ConvertToFractialWithoutDays(record.StartTime, record.Calendare, record.IsParent);
			return result;
		}

		/// <summary>
		///   Установка значений для строки
		/// </summary>
		/// <param name="reportRow"> </param>
		/// <param name="record"> </param>
		/// <param name="row"></param>
		private void SetReportSheetRowValue(ReportSheetRow reportRow, WorkViewModel record, int row)
		{
			// Dictionary.Add throws on a repeated key, so each key is added once here.
			// PlanActivity is read without a null check, so every listed work needs one.
			reportRow.Data.Add("HEADER_NUMBER", row);
			reportRow.Data.Add("HEADER_WBS", record.PlanActivity.Wbsid ?? string.Empty);
			reportRow.Data.Add("HEADER_ACTIVITY_LEVEL", record.PlanActivity.IndentLevel);
			reportRow.Data.Add("HEADER_TASK_NAME", record.TaskName);
			reportRow.Data.Add("HEADER_EFFORT", DisplayEffort(record.CumulativeEffort));
			reportRow.Data.Add("HEADER_START_TIME", DisplayDateTime(record.StartTime));
			reportRow.Data.Add("HEADER_END_TIME", DisplayDateTime(record.EndTime));
			reportRow.Data.Add("HEADER_DURATION", Duration(record));
			// The cast drops the fraction, so 99.9 percent is shown as 99.
			reportRow.Data.Add("HEADER_COMPLITE_PERCENT", (int)record.ComplitePercent);
			reportRow.Data.Add("HEADER_INICIATOR", GetResourseName(record.Iniciator));
			// Performers are resolved against the whole resource cache, not only this plan's
			// resources.
			reportRow.Data.Add("HEADER_RESOURCES", GetResourcesDescription(ResourceCache.AllResourcesList, record.Model));
			reportRow.Data.Add("HEADER_COST", record.Cost);
			reportRow.Data.Add("HEADER_PREDECESSORS", record.PredecessorIndices ?? string.Empty);
			reportRow.Data.Add("HEADER_REAL_START_TIME", DisplayDateTime(record.RealStartTime));
			reportRow.Data.Add("HEADER_REAL_END_TIME", DisplayDateTime(record.RealEndTime));
			reportRow.Data.Add("HEADER_REAL_EFFORT", DisplayEffort(record.RealEffort));
			reportRow.Data.Add("HEADER_REAL_COST", record.RealCost);
			// Summary works get the localized "Yes"; all other works get an empty cell.
			reportRow.Data.Add("HEADER_IS_SUMMARY_TASK", record.IsParent ? Resources.Yes : string.Empty);
		}

		/// <summary>
		///   Установка стиля для строки
		/// </summary>
		/// <param name="reportRow"> </param>
		/// <param name="work"> </param>
		private void SetReportSheetRowStyle(ReportSheetRow reportRow, WorkViewModel work)
		{
			// Number format with thousands grouping and two decimals, so 1234.5 shows as 1,234.50.
			// It is used for effort, duration, cost, real effort and real cost.
			var styleDefaultOptions = GetRowStyleOptions();
			var doubleStyleOptions = styleDefaultOptions.Copy();
			doubleStyleOptions.NumberFormat = "#,##0.00";
			reportRow.Options.Add("HEADER_NUMBER", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_WBS", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_ACTIVITY_LEVEL", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_TASK_NAME", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_EFFORT", doubleStyleOptions.Copy());
			reportRow.Options.Add("HEADER_START_TIME", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_END_TIME", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_DURATION", doubleStyleOptions.Copy());
			reportRow.Options.Add("HEADER_COMPLITE_PERCENT", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_INICIATOR", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_RESOURCES", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_COST", doubleStyleOptions.Copy());
			reportRow.Options.Add("HEADER_PREDECESSORS", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_REAL_START_TIME", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_REAL_END_TIME", styleDefaultOptions.Copy());
			reportRow.Options.Add("HEADER_REAL_EFFORT", doubleStyleOptions.Copy());
			reportRow.Options.Add("HEADER_REAL_COST", doubleStyleOptions.Copy());
			reportRow.Options.Add("HEADER_IS_SUMMARY_TASK", styleDefaultOptions.Copy());

			// Cell types are set on each key's own copy after all options are added, so changing
			// one does not affect the others.
			reportRow.Options["HEADER_NUMBER"].CellType = XLCellValues.Number;
			reportRow.Options["HEADER_WBS"].CellType = XLCellValues.Text;
			reportRow.Options["HEADER_ACTIVITY_LEVEL"].CellType = XLCellValues.Number;
			reportRow.Options["HEADER_TASK_NAME"].CellType = XLCellValues.Text;
			reportRow.Options["HEADER_EFFORT"].CellType = XLCellValues.Number;
			reportRow.Options["HEADER_START_TIME"].CellType = XLCellValues.DateTime;
			reportRow.Options["HEADER_END_TIME"].CellType = XLCellValues.DateTime;
			reportRow.Options["HEADER_DURATION"].CellType = XLCellValues.Number;
			reportRow.Options["HEADER_COMPLITE_PERCENT"].CellType = XLCellValues.Number;
			reportRow.Options["HEADER_INICIATOR"].CellType = XLCellValues.Text;
			reportRow.Options["HEADER_RESOURCES"].CellType = XLCellValues.Text;
			reportRow.Options["HEADER_COST"].CellType = XLCellValues.Number;
			reportRow.Options["HEADER_PREDECESSORS"].CellType = XLCellValues.Text;
			// Real start and end cells are Text when the date is missing, matching the empty
			// string DisplayDateTime returns.
			reportRow.Options["HEADER_REAL_START_TIME"].CellType = (work.RealStartTime != null
				? XLCellValues.DateTime
				: XLCellValues.Text);
			reportRow.Options["HEADER_REAL_END_TIME"].CellType = (work.RealEndTime != null
				? XLCellValues.DateTime
				: XLCellValues.Text);
			reportRow.Options["HEADER_REAL_EFFORT"].CellType = XLCellValues.Number;
			reportRow.Options["HEADER_REAL_COST"].CellType = XLCellValues.Number;
			reportRow.Options["HEADER_IS_SUMMARY_TASK"].CellType = XLCellValues.Text;
		}

		#endregion
	}
}
