/*
 * Builds a MEF-exported report listing the works of one chosen resource as spreadsheet rows. The
 * settings view, created lazily through ReportView, writes Resource, StartTime and EndTime into
 * this object through ReportViewModel. PrepareData then runs GenerateColumns and GenerateRows.
 * GenerateRows filters the captured works through FilterTasks and TimeFilter, sorts them by
 * SortOrder and fills each row's values and per-cell styles. Rows use the same string keys as the
 * header columns, so those keys must match across GenerateColumns, SetReportSheetRowValue and
 * SetReportSheetRowStyle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using ClosedXML.Excel;
using XLCellValues = ClosedXML.Excel.XLDataType;
using MelleRa.Windows.Controls.Gantt.Model;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.BaseReport;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Reports.ResourceTasks
{
    /// <summary>
    /// Exported as IReport so the MEF container can discover it; its constructor arguments come
    /// from the container through the imports below.
    /// </summary>
    [Export(typeof(IReport))]
    public class ResourceTasksReport : HorizontalReportBase
    {
        /// <summary>
        /// Candidate resources, passed on to the view model for the resource picker.
        /// </summary>
        private readonly IEnumerable<Resource> _resources;
        /// <summary>
        /// Cached settings view, built on the first read of ReportView.
        /// </summary>
        private UserControl _reportView;
        /// <summary>
        /// Works taken once from the plan when the report is constructed.
        /// </summary>
        private List<WorkViewModel> _works;

        [ImportingConstructor]
        public ResourceTasksReport([Import(typeof(PlanViewModel))]PlanViewModel plan, [Import(typeof(IEnumerable<Resource>))]IEnumerable<Resource> resources)
        {
            // ToList copies the plan's task items into a new list, so works added to the plan
            // later are not seen by this report instance.
            _works = plan.TaskItems.ToList();
            _resources = resources;
        }

        public override string Description
        {
            get { return Resources.WorksForResource; }
        }

        public override object ReportView
        {
            get
            {
                // The view and its view model are built once and reused; the view model writes
                // straight into this report's Resource, StartTime and EndTime.
                return _reportView ?? (_reportView = new ReportView
                {
                    DataContext = new ReportViewModel(this, _resources)
                });
            }
        }

        public Resource Resource { set; get; }

        public DateTime? StartTime { set; get; }

        public DateTime? EndTime { set; get; }

        /// <summary>
        /// Returns the works to report on for the current Resource, or an empty array when none is
        /// chosen.
        /// </summary>
        public IEnumerable<WorkViewModel> FilterTasks(IEnumerable<WorkViewModel> tasks)
        {
            if (Resource != null)
            {
                // Collects the resources linked to the chosen resource's employee, so works
                // assigned through any of them also count.
                var currentEmployeeResources = ResourceCache.GetAllEmployeeResources(Resource.ResourceId);
                // A work is kept when it is not a project activity and at least one resource id in
                // its usage list matches one of those employee resources.
                var currentresTasks =
                    tasks.Where(
                        x => !x.IsProjectActivity && ResourceExtensions.ResourcesUsageList(x.Resources).Keys.Any(res => currentEmployeeResources.Select(x1 => x1.ResourceId).Contains(res)));
                return TimeFilter(currentresTasks);
            }
            // No resource chosen yields no rows at all, not every work.
            return new WorkViewModel[0];
        }

        /// <summary>
        /// Keeps works whose span overlaps the window, with inclusive bounds; a missing bound
        /// leaves that side open.
        /// </summary>
        private IEnumerable<WorkViewModel> TimeFilter(IEnumerable<WorkViewModel> tasks)
        {
            if (StartTime == null && EndTime == null)
            {
                return tasks;
            }
            if (StartTime != null && EndTime == null)
            {
                // Only the start bound is set: a work is kept if it has not ended before
                // StartTime. A work ending at 08:00 is dropped for a 09:00 start, while one ending
                // exactly at 09:00 stays.
                return tasks.Where(x => x.EndTime >= StartTime);
            }
            if (StartTime == null && EndTime != null)
            {
                // Only the end bound is set: a work is kept if it starts no later than EndTime.
                return tasks.Where(x => x.StartTime <= EndTime);
            }
            // Both bounds: the work must end at or after the start and begin at or before the end,
            // so partial overlaps on either side are included.
            return tasks.Where(x => x.EndTime >= StartTime && x.StartTime <= EndTime);
        }

        /// <summary>
        /// Fills the inherited sheet settings: frozen header row, auto filter, columns and rows.
        /// Columns come first, and rows are keyed by the same header keys.
        /// </summary>
        protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart, int progressEnd)
        {
            _isHeaderFreeze = true;
            _showAutoFilter = true;
            _columns = GenerateColumns();
            _rows = GenerateRows();
        }

        /// <summary>
        /// Header style shared by all columns: bold, centred, 8-point Calibri on white, 15 high.
        /// The cell type defaults to text.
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
                CellType = cellType,
                Height = 15
            };
        }

        /// <summary>
        /// Declares the eighteen columns in display order, each with a localized caption and a
        /// fixed key. The rows later fill their cells by that key.
        /// </summary>
        private IEnumerable<ReportSheetColumn> GenerateColumns()
        {
            var builder = new ReportSheetHeaderBuilder();
            var styleOptions = GetHeaderStyleOptions();
            // Each column receives the result of its own Copy call on the header style, and the
            // widths below are set per column through the builder's key indexer.
            builder.AddColumn(Resources.NumberHeader, "HEADER_NUMBER", styleOptions.Copy());
            builder.AddColumn(Resources.WBS, "HEADER_WBS", styleOptions.Copy());
            builder.AddColumn(Resources.ActivityLevel, "HEADER_ACTIVITY_LEVEL", styleOptions.Copy());
            builder.AddColumn(Resources.SummaryWork, "HEADER_IS_SUMMARY_TASK", styleOptions.Copy());
            builder.AddColumn(Resources.WorkHeader, "HEADER_TASK_NAME", styleOptions.Copy());
            // The CR LF pair splits the caption over two lines, putting the unit (hours) under the
            // column name.
            builder.AddColumn(Resources.EffortHeader + ",\r\n" + Resources.Hours, "HEADER_EFFORT", styleOptions.Copy());
            builder.AddColumn(Resources.StartHeader, "HEADER_START_TIME", styleOptions.Copy());
            builder.AddColumn(Resources.EndHeader, "HEADER_END_TIME", styleOptions.Copy());
            builder.AddColumn(Resources.DurationHeader + ",\r\n" + Resources.Days, "HEADER_DURATION", styleOptions.Copy());
            builder.AddColumn(Resources.CompleteHeader2, "HEADER_COMPLITE_PERCENT", styleOptions.Copy());
            builder.AddColumn(Resources.InitiatorHeader, "HEADER_INICIATOR", styleOptions.Copy());
            builder.AddColumn(Resources.ResourceHeader, "HEADER_RESOURCES", styleOptions.Copy());
            builder.AddColumn(Resources.CostHeader, "HEADER_COST", styleOptions.Copy());
            builder.AddColumn(Resources.PredecessorsHeader, "HEADER_PREDECESSORS", styleOptions.Copy());
            builder.AddColumn(Resources.ActualStartHeader, "HEADER_REAL_START_TIME", styleOptions.Copy());
            builder.AddColumn(Resources.ActualEndHeader, "HEADER_REAL_END_TIME", styleOptions.Copy());
            builder.AddColumn(Resources.ActualEffortHeader + ",\r\n" + Resources.Hours, "HEADER_REAL_EFFORT", styleOptions.Copy());
            builder.AddColumn(Resources.RealCostHeader, "HEADER_REAL_COST", styleOptions.Copy());

            // Widths are looked up by key, so every key here must already have been added above.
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
        /// Base style for data cells: left-aligned, vertically centred, regular 8-point Calibri on
        /// white. No cell type is set; SetReportSheetRowStyle assigns one per column.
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
        /// Produces one row per filtered work, ordered by the work's SortOrder.
        /// </summary>
        private IEnumerable<ReportSheetRow> GenerateRows()
        {
            // Filtering happens before sorting and numbering, so the number column counts only the
            // works that passed.
            var works = FilterTasks(_works).OrderBy(x=>x.SortOrder).ToList();
            var rows = new ObservableCollection<ReportSheetRow>();
            for (int i = 0; i < works.Count; i++)
            {
                var reportRow = new ReportSheetRow
                {
                    Data = new Dictionary<string, object>(),
                    Options = new Dictionary<string, ReportSheetCellOptions>()
                };
                // Styles are added before values; both use the same keys, so each cell gets a
                // matching style and value.
                SetReportSheetRowStyle(reportRow, works[i]);
                // Row numbers start at 1: the first sorted work gets 1, the second 2, and so on.
                SetReportSheetRowValue(reportRow, works[i], i + 1);
                rows.Add(reportRow);
            }
            return rows;
        }
        #region Static methods
        protected static double DisplayEffort(TimeSpan? effort)
        {
            // A missing effort shows as 0; otherwise the total hours, so one day and six hours
            // gives 30.
            return effort == null ? 0 : effort.Value.TotalHours;
        }
        private static string GetResourseName(Resource resource)
        {
            // Returns an empty string when there is no resource or it has no name.
            return resource?.Name ?? string.Empty;
        }
        /// <summary>
        /// Joins the names of the task's resources, each followed by a space, into one string.
        /// </summary>
        private static string GetResourcesDescription(IEnumerable<Resource> resources, Work task)
        {
            var dic = task.Resources.ResourcesUsageList();
            var result = string.Empty;
            foreach (var id in dic)
            {
                // Matching goes by employee through ResourceCache.IsSameEmployee, not by raw id.
                // An id with no matching resource adds nothing, and the result is empty when
                // nothing matches.
                var resource = resources.FirstOrDefault(x => ResourceCache.IsSameEmployee(x.ResourceId, id.Key));
                result += ((resource != null) ? resource.Name + " " : string.Empty);
            }
            return result;
        } 
        #endregion
        #region Methods
        protected static string DisplayDateTime(DateTime dateTime)
        {
            // Two-digit day, month and year, separated by literal dots.
            return dateTime.ToString("dd.MM.yy");
        }
        protected static string DisplayDateTime(DateTime? dateTime)
        {
            // A missing date becomes an empty string.
            return dateTime == null ? string.Empty : DisplayDateTime(dateTime.Value);
        }
        /// <summary>
        /// Duration in fractional units from ConvertToFractialWithoutDays, using the work's start
        /// time and calendar. It is 0 for a summary work that has neither a plan activity nor a
        /// BaseActivity.
        /// </summary>
        protected static double Duration(WorkViewModel record)
        {
            var duration = 0.0;
            // Summary works get their duration from the model's effort computation up to the
            // activity's end, not from their own Duration value.
            if (record.IsParent)
            {
                var planCpmActivity = record.PlanActivity;
                if (planCpmActivity != null)
                {
                    duration = planCpmActivity.Model
                        .ComputeEffort(planCpmActivity, planCpmActivity.End)
                        .ConvertToFractialWithoutDays(record.StartTime, record.Calendare, true);
                }
                // When the work's Activity is a BaseActivity, this result replaces the one
                // computed from PlanActivity above.
                var taskSummary = record.Activity as BaseActivity;
                if (taskSummary != null)
                {
                    duration = taskSummary.Model
                        .ComputeEffort(taskSummary, taskSummary.EndTime)
                        .ConvertToFractialWithoutDays(record.StartTime, record.Calendare, true);
                }
            }
            else
            {
                // A leaf work converts its own Duration; IsParent is false on this branch.
                duration = record.Duration.ConvertToFractialWithoutDays(record.StartTime, record.Calendare, record.IsParent);
            }
            return duration;
        }
        /// <summary>
        /// Fills every column key with this work's value; row is the 1-based display number.
        /// </summary>
        private void SetReportSheetRowValue(ReportSheetRow reportRow, WorkViewModel record, int row)
        {
            reportRow.Data.Add("HEADER_NUMBER", row);
            // PlanActivity is dereferenced without a check here and in the next line; only a
            // missing Wbsid is replaced by an empty string.
            reportRow.Data.Add("HEADER_WBS", record.PlanActivity.Wbsid ?? string.Empty);
            reportRow.Data.Add("HEADER_ACTIVITY_LEVEL", record.PlanActivity.IndentLevel);
            reportRow.Data.Add("HEADER_TASK_NAME", record.TaskName);
            reportRow.Data.Add("HEADER_EFFORT", DisplayEffort(record.CumulativeEffort));
            reportRow.Data.Add("HEADER_START_TIME", DisplayDateTime(record.StartTime));
            reportRow.Data.Add("HEADER_END_TIME", DisplayDateTime(record.EndTime));
            reportRow.Data.Add("HEADER_DURATION", Duration(record));
            // The cast to int drops the fractional part, so 99.9 is shown as 99.
            reportRow.Data.Add("HEADER_COMPLITE_PERCENT", (int)record.ComplitePercent);
            reportRow.Data.Add("HEADER_INICIATOR", GetResourseName(record.Iniciator));
            // The resource column is built from the full cached resource list, not from the
            // resources passed to this report.
            reportRow.Data.Add("HEADER_RESOURCES", GetResourcesDescription(ResourceCache.AllResourcesList, record.Model));
            reportRow.Data.Add("HEADER_COST", record.Cost);
            reportRow.Data.Add("HEADER_PREDECESSORS", record.PredecessorIndices ?? string.Empty);
            reportRow.Data.Add("HEADER_REAL_START_TIME", DisplayDateTime(record.RealStartTime));
            reportRow.Data.Add("HEADER_REAL_END_TIME", DisplayDateTime(record.RealEndTime));
            reportRow.Data.Add("HEADER_REAL_EFFORT", DisplayEffort(record.RealEffort));
            reportRow.Data.Add("HEADER_REAL_COST", record.RealCost);
            // Summary works show the localized Yes; other works leave the cell empty.
            reportRow.Data.Add("HEADER_IS_SUMMARY_TASK", (record.IsParent ? Resources.Yes : string.Empty));
        }
        /// <summary>
        /// Gives every cell of the row its style: numeric columns use a two-decimal,
        /// thousands-grouped format, then each cell gets a cell type.
        /// </summary>
        private void SetReportSheetRowStyle(ReportSheetRow reportRow, WorkViewModel work)
        {
            var styleOptions = GetRowStyleOptions();
            var doubleStyleOptions = styleOptions.Copy();
            // Copied from the base style, then given the number format. It is used for effort,
            // duration, cost and real effort and cost.
            doubleStyleOptions.NumberFormat = "#,##0.00";

            // Each key gets the result of its own Copy call, and the cell types are then set per
            // key through the dictionary indexer below.
            reportRow.Options.Add("HEADER_NUMBER", styleOptions.Copy());
            reportRow.Options.Add("HEADER_WBS", styleOptions.Copy());
            reportRow.Options.Add("HEADER_ACTIVITY_LEVEL", styleOptions.Copy());
            reportRow.Options.Add("HEADER_TASK_NAME", styleOptions.Copy());
            reportRow.Options.Add("HEADER_EFFORT", doubleStyleOptions.Copy());
            reportRow.Options.Add("HEADER_START_TIME", styleOptions.Copy());
            reportRow.Options.Add("HEADER_END_TIME", styleOptions.Copy());
            reportRow.Options.Add("HEADER_DURATION", doubleStyleOptions.Copy());
            reportRow.Options.Add("HEADER_COMPLITE_PERCENT", styleOptions.Copy());
            reportRow.Options.Add("HEADER_INICIATOR", styleOptions.Copy());
            reportRow.Options.Add("HEADER_RESOURCES", styleOptions.Copy());
            reportRow.Options.Add("HEADER_COST", doubleStyleOptions.Copy());
            reportRow.Options.Add("HEADER_PREDECESSORS", styleOptions.Copy());
            reportRow.Options.Add("HEADER_REAL_START_TIME", styleOptions.Copy());
            reportRow.Options.Add("HEADER_REAL_END_TIME", styleOptions.Copy());
            reportRow.Options.Add("HEADER_REAL_EFFORT", doubleStyleOptions.Copy());
            reportRow.Options.Add("HEADER_REAL_COST", doubleStyleOptions.Copy());
            reportRow.Options.Add("HEADER_IS_SUMMARY_TASK", styleOptions.Copy());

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
            // With no real start, the cell holds the empty string from DisplayDateTime, so it is
            // typed as text; the real end below follows the same rule.
            reportRow.Options["HEADER_REAL_START_TIME"].CellType = work.RealStartTime == null ? XLCellValues.Text : XLCellValues.DateTime;
            reportRow.Options["HEADER_REAL_END_TIME"].CellType = work.RealEndTime == null ? XLCellValues.Text : XLCellValues.DateTime;
            reportRow.Options["HEADER_REAL_EFFORT"].CellType = XLCellValues.Number;
            reportRow.Options["HEADER_REAL_COST"].CellType = XLCellValues.Number;
            reportRow.Options["HEADER_IS_SUMMARY_TASK"].CellType = XLCellValues.Text;
        }
        #endregion
    }
}
