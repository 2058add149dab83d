/*
 * Builds a spreadsheet report that lists every activity of the current plan's Gantt model, one row
 * per activity, ordered by SortOrder. PrepareData sets the freeze and auto-filter flags and fills
 * the _columns and _rows fields. GenerateColumns defines the 18 column keys, header texts and
 * widths. GenerateRows reads the activities through the dispatcher. For each activity it builds a
 * ReportSheetRow whose Options and Data dictionaries use those same keys, filled by
 * SetReportSheetRowStyle and then SetReportSheetRowValue. InvokeMethod is the single route to the
 * dispatcher, and it blocks until the delegate has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Threading;
using MelleRa.Windows.Controls.Gantt.Model;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.Reports.BaseReport;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.Reports.AllTasks
{
    /// <summary>
    /// The MEF export under IReport lets a composition container find this report alongside other
    /// IReport parts.
    /// </summary>
    [Export(typeof(IReport))]
    public class AllTasksReport : HorizontalReportBase
    {
        /// <summary>
        /// Source of the Gantt model whose activities become the report rows; it is injected once
        /// through the constructor and only read afterwards.
        /// </summary>
        private readonly PlanViewModel _planViewModel;



        /// <summary>
        /// MEF calls this constructor and supplies the PlanViewModel export from the container.
        /// </summary>
        [ImportingConstructor]
        public AllTasksReport([Import(typeof(PlanViewModel))] PlanViewModel planViewModel)
        {
            _planViewModel = planViewModel;
        }

        /// <summary>
        /// Localized report title taken from the shared resource strings.
        /// </summary>
        public override string Description
        {
            get { return Ru.SYRELIN.Localization.Properties.Resources.AllWorks; }
        }

        public override object ReportView
        {
            get { return null; }
        }

        /// <summary>
        /// The progress and report-info parameters are not consulted here. Columns and rows are
        /// built in one pass into the inherited fields. The column keys created by GenerateColumns
        /// must match the dictionary keys each row is given.
        /// </summary>
        protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart,
            int progressEnd)
        {
            _isHeaderFreeze = true;
            _showAutoFilter = true;
            _columns = GenerateColumns();
            _rows = GenerateRows();
        }

        /// <summary>
        /// Returns a new options object on every call, so callers can change the result without
        /// affecting other headers. The cell type defaults to Text when no argument is given.
        /// </summary>
        private ReportSheetCellOptions GetHeaderStyleOptions(ClosedXML.Excel.XLDataType cellType = ClosedXML.Excel.XLDataType.Text)
        {
            return new ReportSheetCellOptions
            {
                HorizontalAlign = ReportSheetCellHorizontalAlign.Center,
                VerticalAlign = ReportSheetCellVerticalAlign.Center,
                Rotation = ReportSheetCellRotation.None,
                IsBold = true,
                FontSize = 8,
                FontName = "Calibri",
                BackgroundColor = ClosedXML.Excel.XLColor.White,
                CellType = cellType
            };
        }

        /// <summary>
        /// Shares font, size and background with the header style but is left-aligned and not bold,
        /// and sets no CellType. SetReportSheetRowStyle assigns the cell type per column
        /// afterwards.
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
                BackgroundColor = ClosedXML.Excel.XLColor.White,
            };
        }

        /// <summary>
        /// Every column is registered under a string key and then looked up again through the
        /// builder's indexer by that key to set its width. Renaming a key means changing it here,
        /// in SetReportSheetRowStyle and in SetReportSheetRowValue.
        /// </summary>
        private IEnumerable<ReportSheetColumn> GenerateColumns()
        {
            var builder = new ReportSheetHeaderBuilder();
            var styleOptions = GetHeaderStyleOptions();
            // Each column is passed its own Copy() of the header style, so the width assignments
            // below are made on per-column options rather than on one shared instance.
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.NumberHeader, "Num", styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.WBS, "Wbs", styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ActivityLevel, "ActivityLevel",
                styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.SummaryWork, "SummaryActivity",
                styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.WorkHeader, "Activity", styleOptions.Copy());
            // The ",\r\n" join places the unit label on a second line of the header, under the
            // column name.
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.EffortHeader + ",\r\n" + Ru.SYRELIN.Localization.Properties.Resources.Hours, "Effort", styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.StartHeader, "Start", styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.EndHeader, "End", styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.DurationHeader + ",\r\n" + Ru.SYRELIN.Localization.Properties.Resources.Days, "Duration", styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ProgressHeader, "Progress",
                styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.InitiatorHeader, "Initiator",
                styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ResourceHeader, "Resource", styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.Cost, "BaseCost", styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.PredecessorsHeader, "Predecessors",
                styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ActualStartHeader, "ActualStart",
                styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ActualEndHeader, "ActualEnd",
                styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.ActualEffortHeader + ",\r\n" + Ru.SYRELIN.Localization.Properties.Resources.Hours, "ActualEffort",
                styleOptions.Copy());
            builder.AddColumn(Ru.SYRELIN.Localization.Properties.Resources.RealCostHeader2, "ActualCost",
                styleOptions.Copy());
            // Keeps the numbering column visible while the sheet scrolls horizontally; the header
            // row is frozen separately through _isHeaderFreeze.
            builder["Num"].IsFreeze = true;
            builder["Num"].CellOptions.Width = 6.14;
            builder["Wbs"].CellOptions.Width = 9.57;
            builder["ActivityLevel"].CellOptions.Width = 8.14;
            builder["SummaryActivity"].CellOptions.Width = 8.14;
            builder["Activity"].CellOptions.Width = 26.14;
            builder["Effort"].CellOptions.Width = 10.57;
            builder["Start"].CellOptions.Width = 11.57;
            builder["End"].CellOptions.Width = 11.57;
            builder["Duration"].CellOptions.Width = 11.57;
            builder["Progress"].CellOptions.Width = 11.57;
            builder["Initiator"].CellOptions.Width = 26.14;
            builder["Resource"].CellOptions.Width = 26.14;
            builder["BaseCost"].CellOptions.Width = 10.57;
            builder["Predecessors"].CellOptions.Width = 14.14;
            builder["ActualStart"].CellOptions.Width = 11.57;
            builder["ActualEnd"].CellOptions.Width = 11.57;
            builder["ActualEffort"].CellOptions.Width = 10.57;
            builder["ActualCost"].CellOptions.Width = 10.57;
            
            return builder.GetResult();
        }

        private IEnumerable<ReportSheetRow> GenerateRows()
        {
            var rows = new List<ReportSheetRow>();
            // Only reading AllActivities runs on the dispatcher thread. OrderBy and ToList then
            // run on the calling thread over the returned collection. The cast assumes the plan's
            // Gantt model is a BasePlanGantt.
            foreach (var activity in InvokeMethod(() => ((BasePlanGantt)_planViewModel.GC.GanttModel).AllActivities).OrderBy(x => x.SortOrder).ToList())
            {
                // The data source is passed on as the WorkViewModel that supplies effort, cost,
                // actual dates and duration for the row.
                var data = activity.GetDataSource();
                // The row is built inside the dispatcher call, so every property read by the style
                // and value methods happens on the dispatcher thread.
                var reportRow = InvokeMethod(() =>
                {
                    var row = new ReportSheetRow
                    {
                        Data = new Dictionary<string, object>(),
                        Options = new Dictionary<string, ReportSheetCellOptions>()
                    };
                    // Both methods fill the row dictionaries with Dictionary.Add, so each key can
                    // be written only once per row; running either method twice on the same row
                    // would throw.
                    SetReportSheetRowStyle(row, activity, data);
                    SetReportSheetRowValue(row, activity, data);
                    return row;
                });
                rows.Add(reportRow);
            }
            return rows;
        }

        /// <summary>
        /// Converts an effort span to hours for a numeric cell, with no effort shown as 0. For
        /// example, one day and two hours becomes 26.
        /// </summary>
        protected static double DisplayEffort(TimeSpan? effort)
        {
            if (effort == null)
                return 0;
            return effort.Value.TotalHours;
        }

        /// <summary>
        /// For a parent record, the duration comes from the model's effort computed up to the
        /// summary's end, converted with the record's start and calendar. When both PlanActivity
        /// and a BaseActivity are present, the second result overwrites the first. A parent with
        /// neither source stays 0. A leaf record converts its own Duration instead.
        /// </summary>
        protected static double Duration(WorkViewModel record)
        {
            double duration = 0;
            if (record.IsParent)
            {
                var workSummary = record.PlanActivity;
                if (workSummary != null)
                    duration = workSummary.Model.ComputeEffort(workSummary, workSummary.End).ConvertToFractialWithoutDays(record.StartTime, record.Calendare, true);

                var workSummaryTelerik = record.Activity as BaseActivity;
                if (workSummaryTelerik != null)
                    duration = workSummaryTelerik.Model.ComputeEffort(workSummaryTelerik, workSummaryTelerik.EndTime).ConvertToFractialWithoutDays(record.StartTime, record.Calendare, true);
            }
            else
            {
                duration = record.Duration.ConvertToFractialWithoutDays(record.StartTime, record.Calendare, record.IsParent);
            }
            return duration;
        }

        /// <summary>
        /// Writes one value per column key, replacing null text with an empty string. The date
        /// columns hold midnight values from DateFormat.
        /// </summary>
        private void SetReportSheetRowValue(ReportSheetRow reportRow, IPlanActivity activity, WorkViewModel workViewModel)
        {
            reportRow.Data.Add("Num", activity.SortOrder);
            reportRow.Data.Add("Wbs", activity.Wbsid ?? string.Empty);
            reportRow.Data.Add("ActivityLevel", activity.IndentLevel);
            // A summary activity shows the localized "yes" in lower case, and any other activity
            // leaves the cell blank.
            reportRow.Data.Add("SummaryActivity", activity.IsSummary ? Ru.SYRELIN.Localization.Properties.Resources.Yes.ToLower() : string.Empty);
            reportRow.Data.Add("Activity", activity.Title ?? string.Empty);
            reportRow.Data.Add("Effort", DisplayEffort(workViewModel.CumulativeEffort));
            reportRow.Data.Add("Start", DateFormat(activity.Start));
            reportRow.Data.Add("End", DateFormat(activity.End));
            reportRow.Data.Add("Duration", Duration(workViewModel));
            // Math.Round with no mode rounds halves to even, so 12.5 shows as 12 and 13.5 as 14.
            reportRow.Data.Add("Progress", Math.Round(workViewModel.ComplitePercent));
            reportRow.Data.Add("Initiator", workViewModel.IniciatorName ?? string.Empty);
            reportRow.Data.Add("Resource", workViewModel.ResourceName ?? string.Empty);
            reportRow.Data.Add("BaseCost", workViewModel.Cost);
            reportRow.Data.Add("Predecessors", activity.PredecessorIndexString ?? string.Empty);
            // A missing actual date is written as an empty string rather than null, which matches
            // the Text cell type chosen for that case in SetReportSheetRowStyle.
            if (workViewModel.RealStartTime != null)
                reportRow.Data.Add("ActualStart", DateFormat(workViewModel.RealStartTime));
            else
                reportRow.Data.Add("ActualStart", string.Empty);
            if (workViewModel.RealEndTime != null)
                reportRow.Data.Add("ActualEnd", DateFormat(workViewModel.RealEndTime));
            else
                reportRow.Data.Add("ActualEnd", string.Empty);
            reportRow.Data.Add("ActualEffort", DisplayEffort(workViewModel.RealEffort));
            reportRow.Data.Add("ActualCost", workViewModel.RealCost);
        }

        /// <summary>
        /// Builds separate style variants from fresh row styles, then hands each column a Copy() of
        /// the variant that fits its content. Right alignment is used for numbers and dates,
        /// centring for the yes/blank column, and bold for summary rows.
        /// </summary>
        private void SetReportSheetRowStyle(ReportSheetRow reportRow, IPlanActivity activity, WorkViewModel workViewModel)
        {
            var styleOptions = GetRowStyleOptions();
            var styleOptionsNum = GetRowStyleOptions();
            styleOptionsNum.HorizontalAlign = ReportSheetCellHorizontalAlign.Right;

            var styleOptionsYesOrNo = GetRowStyleOptions();
            styleOptionsYesOrNo.HorizontalAlign = ReportSheetCellHorizontalAlign.Center;

            var styleOptionsBold = GetRowStyleOptions();
            styleOptionsBold.IsBold = true;

            var styleOptionsBoldYesOrNo = GetRowStyleOptions();
            styleOptionsBoldYesOrNo.IsBold = true;
            styleOptionsBoldYesOrNo.HorizontalAlign = ReportSheetCellHorizontalAlign.Center;
            // A row whose Wbsid is exactly "0" gets a light gray background on the variants set
            // below.
            if (activity.Wbsid == "0")
            {
                styleOptions.BackgroundColor = ClosedXML.Excel.XLColor.LightGray;
                styleOptionsNum.BackgroundColor = ClosedXML.Excel.XLColor.LightGray;
                styleOptionsBold.BackgroundColor = ClosedXML.Excel.XLColor.LightGray;
                styleOptionsBoldYesOrNo.BackgroundColor = ClosedXML.Excel.XLColor.LightGray;
            }

            // Here the call already runs on the dispatcher thread when it comes from GenerateRows;
            // Dispatcher.Invoke from its own thread runs the delegate directly.
            var isSummary = InvokeMethod(() => activity.IsSummary);

            // Derived from the right-aligned variant, so numeric cells stay right-aligned and show
            // a thousands separator with two decimals, for example 1234.5 as 1,234.50.
            var styleOptionsNumber = styleOptionsNum.Copy();
            styleOptionsNumber.NumberFormat = "#,##0.00";

            reportRow.Options.Add("Num", styleOptionsNum.Copy());
            reportRow.Options.Add("Wbs", styleOptions.Copy());
            reportRow.Options.Add("ActivityLevel", styleOptionsNum.Copy());
            reportRow.Options.Add("SummaryActivity", isSummary ? styleOptionsBoldYesOrNo.Copy() : styleOptionsYesOrNo.Copy());
            reportRow.Options.Add("Activity", isSummary ? styleOptionsBold.Copy() : styleOptions.Copy());
            reportRow.Options.Add("Effort", styleOptionsNumber.Copy());
            reportRow.Options.Add("Start", styleOptionsNum.Copy());
            reportRow.Options.Add("End", styleOptionsNum.Copy());
            reportRow.Options.Add("Duration", styleOptionsNumber.Copy());
            reportRow.Options.Add("Progress", styleOptionsNum.Copy());
            reportRow.Options.Add("Initiator", styleOptions.Copy());
            reportRow.Options.Add("Resource", styleOptions.Copy());
            reportRow.Options.Add("BaseCost", styleOptionsNumber.Copy());
            reportRow.Options.Add("Predecessors", styleOptionsNum.Copy());
            reportRow.Options.Add("ActualStart", styleOptionsNum.Copy());
            reportRow.Options.Add("ActualEnd", styleOptionsNum.Copy());
            reportRow.Options.Add("ActualEffort", styleOptionsNumber.Copy());
            reportRow.Options.Add("ActualCost", styleOptionsNumber.Copy());



            // Cell types are set after the options are added, on each column's own copy, so the
            // shared variants above are left untouched.
            reportRow.Options["Num"].CellType = ClosedXML.Excel.XLDataType.Number;
            reportRow.Options["Wbs"].CellType = ClosedXML.Excel.XLDataType.Text;
            reportRow.Options["ActivityLevel"].CellType = ClosedXML.Excel.XLDataType.Number;
            reportRow.Options["SummaryActivity"].CellType = ClosedXML.Excel.XLDataType.Text;
            reportRow.Options["Activity"].CellType = ClosedXML.Excel.XLDataType.Text;
            reportRow.Options["Effort"].CellType = ClosedXML.Excel.XLDataType.Number;
            reportRow.Options["Start"].CellType = ClosedXML.Excel.XLDataType.DateTime;
            reportRow.Options["End"].CellType = ClosedXML.Excel.XLDataType.DateTime;
            reportRow.Options["Duration"].CellType = ClosedXML.Excel.XLDataType.Number;
            reportRow.Options["Progress"].CellType = ClosedXML.Excel.XLDataType.Number;
            reportRow.Options["Initiator"].CellType = ClosedXML.Excel.XLDataType.Text;
            reportRow.Options["Resource"].CellType = ClosedXML.Excel.XLDataType.Text;
            reportRow.Options["BaseCost"].CellType = ClosedXML.Excel.XLDataType.Number;
            reportRow.Options["Predecessors"].CellType = ClosedXML.Excel.XLDataType.Text;
            // The DateTime type is used only when an actual date exists; otherwise the Text type
            // matches the empty string written in SetReportSheetRowValue.
            reportRow.Options["ActualStart"].CellType = (workViewModel.RealStartTime != null) ? ClosedXML.Excel.XLDataType.DateTime : ClosedXML.Excel.XLDataType.Text;
            reportRow.Options["ActualEnd"].CellType = (workViewModel.RealEndTime != null) ? ClosedXML.Excel.XLDataType.DateTime : ClosedXML.Excel.XLDataType.Text;
            reportRow.Options["ActualEffort"].CellType = ClosedXML.Excel.XLDataType.Number;
            reportRow.Options["ActualCost"].CellType = ClosedXML.Excel.XLDataType.Number;
        }


        /// <summary>
        /// Drops the time of day but keeps null, so a value at 14:30 becomes midnight of the same
        /// day. The result has DateTimeKind.Unspecified.
        /// </summary>
        private DateTime? DateFormat(DateTime? date)
        {
            if (date == null)
                return null;
            return new DateTime(date.Value.Year, date.Value.Month, date.Value.Day);
        }

        /// <summary>
        /// Runs func synchronously through the instance's Dispatcher at Normal priority and blocks
        /// the caller until it finishes. The result is captured by the closure and returned, and it
        /// stays default(T) only if func never assigns it.
        /// </summary>
        protected T InvokeMethod<T>(Func<T> func)
        {
            T result = default(T);
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => result = func()));
            return result;
        }
    }

}
