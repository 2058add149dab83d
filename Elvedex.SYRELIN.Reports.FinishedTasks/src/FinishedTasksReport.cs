/*
 * Builds a spreadsheet report of finished plan work items, one row per item. The constructor takes
 * a snapshot of the plan's task list. PrepareData turns on a frozen header and an auto filter,
 * then fills _columns from GenerateColumns and _rows from GenerateRows. Columns and rows are
 * linked only by string keys such as "HEADER_WBS": each row holds a Data dictionary (filled by
 * SetReportSheetRowValue) and an Options dictionary (filled by SetReportSheetRowStyle), so a
 * column added or renamed must use the same key in all three methods. The helper methods turn
 * efforts, dates, durations and resource lists into cell values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ClosedXML.Excel;
using XLCellValues = ClosedXML.Excel.XLDataType;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.BaseReport;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;

namespace Elvedex.SYRELIN.Reports.FinishedTasks
{
    /// <summary>
    /// The MEF Export attribute registers this class under the IReport contract, so it is found
    /// through composition and not created directly.
    /// </summary>
    [Export(typeof(IReport))]
    public class FinishedTasksReport : HorizontalReportBase
    {
        /// <summary>
        /// Stays null until ReportView is first read, and is then reused on every later read.
        /// </summary>
        private UserControl _defaultReportView;
        /// <summary>
        /// A list of its own taken at construction. Items added to the plan's TaskItems afterwards
        /// do not reach the report, but the view models in it are the same instances.
        /// </summary>
        private readonly List<WorkViewModel> _works;

        /// <summary>
        /// MEF calls this constructor and supplies the exported PlanViewModel as plan.
        /// </summary>
        [ImportingConstructor]
        public FinishedTasksReport([Import(typeof(PlanViewModel))] PlanViewModel plan)
        {
            // ToList enumerates TaskItems once, here, so the report always works from the items
            // present when the report object was composed.
            _works = plan.TaskItems.ToList();
        }

        /// <summary>
        /// Built on first access and cached in _defaultReportView. The report needs no settings, so
        /// the view holds only a centred text block saying so.
        /// </summary>
        public override object ReportView => _defaultReportView ?? (_defaultReportView = new UserControl
        {
            Content = new TextBlock
            {
                Text = Ru.SYRELIN.Localization.Properties.Resources.SettingsAreNotRequired,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        });

        public override string Description => Ru.SYRELIN.Localization.Properties.Resources.FinishedWorks;

        /// <summary>
        /// Only sets the inherited fields that describe the sheet. Columns and rows are rebuilt on
        /// every call, from the _works snapshot.
        /// </summary>
        protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo,
            int progressStart, int progressEnd)
        {
            _isHeaderFreeze = true;
            _showAutoFilter = true;
            _columns = GenerateColumns();
            _rows = GenerateRows();
        }

        #region Excel Report

        /// <summary>
        /// Shared header look: bold, centred, 8-point Calibri on white, 15 high. The cell type
        /// defaults to Text.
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
                Height = 15,
            };
        }

        /// <summary>
        /// Adds columns in the order they appear here and gives each one a key. The row methods
        /// must use the same keys. Multi-line captions put ",\r\n" between the label and its unit.
        /// </summary>
        private IEnumerable<ReportSheetColumn> GenerateColumns()
        {
            var headerBuilder = new ReportSheetHeaderBuilder();
            var headerStyle = GetHeaderStyleOptions();
            // Each column gets headerStyle.Copy() and not headerStyle itself, because the widths
            // below are set separately on each column's CellOptions.
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.NumberHeader, "HEADER_NUMBER", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.WBS, "HEADER_WBS", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ActivityLevel, "HEADER_ACTIVITY_LEVEL", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.SummaryWork, "HEADER_IS_SUMMARY_TASK", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.WorkHeader, "HEADER_TASK_NAME", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.EffortHeader + ",\r\n" + Ru.SYRELIN.Localization.Properties.Resources.Hours, "HEADER_EFFORT", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.StartHeader, "HEADER_START_TIME", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.EndHeader, "HEADER_END_TIME", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.DurationHeader + ",\r\n" + Ru.SYRELIN.Localization.Properties.Resources.Days, "HEADER_DURATION", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.CompleteHeader2, "HEADER_COMPLITE_PERCENT", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.InitiatorHeader, "HEADER_INICIATOR", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ResourceHeader, "HEADER_RESOURCES", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.CostHeader, "HEADER_COST", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.PredecessorsHeader, "HEADER_PREDECESSORS", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ActualStartHeader, "HEADER_REAL_START_TIME", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ActualEndHeader, "HEADER_REAL_END_TIME", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ActualEffortHeader + ",\r\n" + Ru.SYRELIN.Localization.Properties.Resources.Hours, "HEADER_REAL_EFFORT", headerStyle.Copy(), false);
            headerBuilder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.RealCostHeader, "HEADER_REAL_COST", headerStyle.Copy(), false);

            // Widths are set after every column exists and are looked up by the same keys passed
            // to AddColumn.
            headerBuilder["HEADER_NUMBER"].CellOptions.Width = 6.14;
            headerBuilder["HEADER_WBS"].CellOptions.Width = 9.57;
            headerBuilder["HEADER_ACTIVITY_LEVEL"].CellOptions.Width = 8.14;
            headerBuilder["HEADER_IS_SUMMARY_TASK"].CellOptions.Width = 8.14;
            headerBuilder["HEADER_TASK_NAME"].CellOptions.Width = 26.14;
            headerBuilder["HEADER_EFFORT"].CellOptions.Width = 10.57;
            headerBuilder["HEADER_START_TIME"].CellOptions.Width = 11.57;
            headerBuilder["HEADER_END_TIME"].CellOptions.Width = 11.57;
            headerBuilder["HEADER_DURATION"].CellOptions.Width = 11.57;
            headerBuilder["HEADER_COMPLITE_PERCENT"].CellOptions.Width = 11.57;
            headerBuilder["HEADER_INICIATOR"].CellOptions.Width = 26.14;
            headerBuilder["HEADER_RESOURCES"].CellOptions.Width = 26.14;
            headerBuilder["HEADER_COST"].CellOptions.Width = 10.57;
            headerBuilder["HEADER_PREDECESSORS"].CellOptions.Width = 14.14;
            headerBuilder["HEADER_REAL_START_TIME"].CellOptions.Width = 11.57;
            headerBuilder["HEADER_REAL_END_TIME"].CellOptions.Width = 11.57;
            headerBuilder["HEADER_REAL_EFFORT"].CellOptions.Width = 10.57;
            headerBuilder["HEADER_REAL_COST"].CellOptions.Width = 10.57;

            return headerBuilder.GetResult();
        }

        /// <summary>
        /// Base look for data cells: left-aligned, not bold, 8-point Calibri. No cell type is set
        /// here; SetReportSheetRowStyle assigns one per key.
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
        /// Picks the finished items, orders them and builds one row for each. Style options are
        /// added before values, but they go into separate dictionaries, so the order only matters
        /// for readability.
        /// </summary>
        private IEnumerable<ReportSheetRow> GenerateRows()
        {
            // An item is kept when its status is Break or Finish, whatever its percent, or when
            // its status is None and ComplitePercent is at least 100. Project activities are
            // always left out. Example: None at 100 is kept, None at 99.5 is dropped, Finish at 40
            // is kept. OrderBy keeps ties in list order.
            var works = _works.Where(x => (x.Status == TaskStatus.Break ||
                                           x.Status == TaskStatus.Finish ||
                                           (x.ComplitePercent >= 100.0f &&
                                            x.Status == TaskStatus.None)) && !x.IsProjectActivity).OrderBy(x => x.SortOrder).ToList();
            var rows = new System.Collections.ObjectModel.ObservableCollection<ReportSheetRow>();
            // i + 1 becomes the 1-based value of the HEADER_NUMBER cell, so numbering follows the
            // SortOrder order and not the items' own indices.
            for (var i = 0; i < works.Count; i++)
            {
                var reportRow = new ReportSheetRow
                {
                    Data = new Dictionary<string, object>(),
                    Options = new Dictionary<string, ReportSheetCellOptions>()
                };
                SetReportSheetRowStyle(reportRow, works[i]);
                SetReportSheetRowValue(reportRow, works[i], i + 1);
                rows.Add(reportRow);
            }
            return rows;
        }

        /// <summary>
        /// Turns a nullable effort into hours for a number cell: null gives 0.0, and one day and
        /// six hours gives 30.0.
        /// </summary>
        protected static double DisplayEffort(TimeSpan? effort)
        {
            if (!effort.HasValue)
                return 0.0;
            return effort.Value.TotalHours;
        }

        /// <summary>
        /// A missing initiator becomes an empty cell.
        /// </summary>
        private static string GetResourseName(Resource resource)
        {
            return resource?.Name ?? string.Empty;
        }

        /// <summary>
        /// For each key in the task's resource usage list, finds the first entry of resources that
        /// ResourceCache.IsSameEmployee matches and appends its name and a space. Keys with no
        /// match are skipped, so two matches named A and B give "A B " with a trailing space, and
        /// no matches give an empty string.
        /// </summary>
        private static string GetResourcesDescription(IEnumerable<Resource> resources, Work task)
        {
            var usageList = task.Resources.ResourcesUsageList();
            var resourcesDescription = string.Empty;
            foreach (var id in usageList)
            {
                var resource =
                    resources.FirstOrDefault(
                        x =>
                            ResourceCache.IsSameEmployee(x.ResourceId, id.Key));
                if (resource != null)
                {
                    resourcesDescription += resource.Name + " ";
                }
            }

            return resourcesDescription;
        }

        /// <summary>
        /// Formats a date as two-digit day, month and year separated by dots, with no time part.
        /// </summary>
        protected static string DisplayDateTime(DateTime dateTime)
        {
            return dateTime.ToString("dd.MM.yy");
        }

        /// <summary>
        /// A missing date becomes an empty string, so the cell stays blank.
        /// </summary>
        protected static string DisplayDateTime(DateTime? dateTime)
        {
            if (!dateTime.HasValue)
                return string.Empty;
            return DisplayDateTime(dateTime.Value);
        }
        /// <summary>
        /// Gets a duration as a fraction through ConvertToFractialWithoutDays, using the record's
        /// start time and calendar. A summary item gets its value from the effort computed up to
        /// its activity's end. A plain item uses its own Duration. A summary item with neither
        /// activity returns 0.0.
        /// </summary>
        protected static double Duration(WorkViewModel record)
        {
            var duration = 0.0;
            // For summary items the third argument is true. The else branch passes
            // record.IsParent, which is false there.
            if (record.IsParent)
            {
                var activity = record.PlanActivity;
                if (activity != null)
                {
                    duration = activity.Model.ComputeEffort(activity, activity.End).ConvertToFractialWithoutDays(
                        record.StartTime, record.Calendare, true);
                }
                // When record.Activity is a Gantt BaseActivity, this result replaces the
                // PlanActivity result above, so the Gantt value wins when both exist.
                var ganttActivity = record.Activity as MelleRa.Windows.Controls.Gantt.Model.BaseActivity;
                if (ganttActivity != null)
                {
                    duration = ganttActivity.Model.ComputeEffort(ganttActivity, ganttActivity.EndTime).ConvertToFractialWithoutDays(
                        record.StartTime, record.Calendare, true);
                }
            }
            else
            {
                duration = record.Duration.ConvertToFractialWithoutDays(record.StartTime, record.Calendare, record.IsParent);
            }
            return duration;
        }
        /// <summary>
        /// Fills one row's values under the same keys GenerateColumns defined. row is the 1-based
        /// position. Dictionary.Add throws if a key is added twice. record.PlanActivity is
        /// dereferenced directly, so it must be set for every item that passes the filter.
        /// </summary>
        private void SetReportSheetRowValue(ReportSheetRow reportRow, WorkViewModel record, int row)
        {
            reportRow.Data.Add("HEADER_NUMBER", row);
            reportRow.Data.Add("HEADER_WBS", record.PlanActivity.Wbsid ?? string.Empty);
            reportRow.Data.Add("HEADER_ACTIVITY_LEVEL", record.PlanActivity.IndentLevel);
            reportRow.Data.Add("HEADER_TASK_NAME", record.TaskName);
            reportRow.Data.Add("HEADER_EFFORT", DisplayEffort(record.CumulativeEffort));
            reportRow.Data.Add("HEADER_START_TIME", DisplayDateTime(record.StartTime));
            reportRow.Data.Add("HEADER_END_TIME", DisplayDateTime(record.EndTime));
            reportRow.Data.Add("HEADER_DURATION", Duration(record));
            // The cast truncates, not rounds: 99.9 percent is written as 99.
            reportRow.Data.Add("HEADER_COMPLITE_PERCENT", (int)record.ComplitePercent);
            reportRow.Data.Add("HEADER_INICIATOR", GetResourseName(record.Iniciator));
            // Resource names are looked up in the whole ResourceCache.AllResourcesList, using the
            // usage list of the underlying Work model.
            reportRow.Data.Add("HEADER_RESOURCES", GetResourcesDescription(ResourceCache.AllResourcesList, record.Model));
            reportRow.Data.Add("HEADER_COST", record.Cost);
            reportRow.Data.Add("HEADER_PREDECESSORS", record.PredecessorIndices ?? string.Empty);
            reportRow.Data.Add("HEADER_REAL_START_TIME", DisplayDateTime(record.RealStartTime));
            reportRow.Data.Add("HEADER_REAL_END_TIME", DisplayDateTime(record.RealEndTime));
            reportRow.Data.Add("HEADER_REAL_EFFORT", DisplayEffort(record.RealEffort));
            reportRow.Data.Add("HEADER_REAL_COST", record.RealCost);
            // Summary items show the localised Yes text. Other items get an empty cell.
            reportRow.Data.Add("HEADER_IS_SUMMARY_TASK", record.IsParent ? Ru.SYRELIN.Localization.Properties.Resources.Yes : string.Empty);
        }

        /// <summary>
        /// Gives every cell of the row its own options object from one base style. Effort, duration
        /// and cost cells use a copy with the number format "#,##0.00", so 1234.5 shows as
        /// 1,234.50. After that, each key gets a cell type that matches the kind of value
        /// SetReportSheetRowValue puts there.
        /// </summary>
        private void SetReportSheetRowStyle(ReportSheetRow reportRow, WorkViewModel work)
        {
            var cellStyle = GetRowStyleOptions();
            var doubleCellStyle = cellStyle.Copy();
            doubleCellStyle.NumberFormat = "#,##0.00";
            reportRow.Options.Add("HEADER_NUMBER", cellStyle.Copy());
            reportRow.Options.Add("HEADER_WBS", cellStyle.Copy());
            reportRow.Options.Add("HEADER_ACTIVITY_LEVEL", cellStyle.Copy());
            reportRow.Options.Add("HEADER_TASK_NAME", cellStyle.Copy());
            reportRow.Options.Add("HEADER_EFFORT", doubleCellStyle.Copy());
            reportRow.Options.Add("HEADER_START_TIME", cellStyle.Copy());
            reportRow.Options.Add("HEADER_END_TIME", cellStyle.Copy());
            reportRow.Options.Add("HEADER_DURATION", doubleCellStyle.Copy());
            reportRow.Options.Add("HEADER_COMPLITE_PERCENT", cellStyle.Copy());
            reportRow.Options.Add("HEADER_INICIATOR", cellStyle.Copy());
            reportRow.Options.Add("HEADER_RESOURCES", cellStyle.Copy());
            reportRow.Options.Add("HEADER_COST", doubleCellStyle.Copy());
            reportRow.Options.Add("HEADER_PREDECESSORS", cellStyle.Copy());
            reportRow.Options.Add("HEADER_REAL_START_TIME", cellStyle.Copy());
            reportRow.Options.Add("HEADER_REAL_END_TIME", cellStyle.Copy());
            reportRow.Options.Add("HEADER_REAL_EFFORT", doubleCellStyle.Copy());
            reportRow.Options.Add("HEADER_REAL_COST", doubleCellStyle.Copy());
            reportRow.Options.Add("HEADER_IS_SUMMARY_TASK", cellStyle.Copy());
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
            // The actual start and end cells are typed DateTime only when the item has that date.
            // Otherwise they hold the empty string from DisplayDateTime and are typed Text.
            reportRow.Options["HEADER_REAL_START_TIME"].CellType = work.RealStartTime.HasValue ? XLCellValues.DateTime : XLCellValues.Text;
            reportRow.Options["HEADER_REAL_END_TIME"].CellType = work.RealEndTime.HasValue ? XLCellValues.DateTime : XLCellValues.Text;
            reportRow.Options["HEADER_REAL_EFFORT"].CellType = XLCellValues.Number;
            reportRow.Options["HEADER_REAL_COST"].CellType = XLCellValues.Number;
            reportRow.Options["HEADER_IS_SUMMARY_TASK"].CellType = XLCellValues.Text;
        }

        #endregion //Excel Report
    }
}
