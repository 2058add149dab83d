/*
 * Builds a spreadsheet of works per resource over a chosen period. PrepareData turns on header
 * freezing and the auto-filter, then builds the columns and then the rows. GenerateRows takes the
 * resource and work pairs from FilterTasks, which first applies TimeFilter to the injected works
 * and then either keeps the unassigned works or matches each ticked resource to its works. Each
 * row's data keys are the column ids from GenerateColumns. SetReportSheetRowStyle then gives each
 * cell its type and number format. Resources, StartTime, EndTime and IsEmptyResourceOnly must be
 * set before PrepareData runs, because they are read only then.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.BaseReport;
using Localization = Ru.SYRELIN.Localization;
using XLCellValues = ClosedXML.Excel.XLDataType;

namespace Elvedex.SYRELIN.Reports.AllTasksForResources
{
    /// <summary>
    /// Exported through MEF as an IReport; the works of all plans come from the container, and the
    /// resources, period and empty-resource choice from the settings view model.
    /// </summary>
    [Export(typeof(IReport))]
    public class AllTasksForResoucesReport : HorizontalReportBase
    {
        /// <summary>
        /// This list is only read here. Each report run filters it into a new list and never
        /// changes the injected list itself.
        /// </summary>
        private readonly List<Work> _works;
        private UserControl _reportView;

        [ImportingConstructor]
        public AllTasksForResoucesReport([Import(typeof(List<Work>))] List<Work> works)
        {
            _works = works;
        }

        public override string Description => Localization.Properties.Resources.AllWorksForSelectedResources;

        /// <summary>
        /// Created once; the resource list offered is the employees the current user may see.
        /// </summary>
        public override object ReportView => _reportView ?? (_reportView = new ReportView(
            new ReportViewModel(this, ResourceCache.AllowedResourcesList.Where(x => x.IsEmployee))));

        /// <summary>
        /// The filtered list of the view model; only the ticked resources are reported.
        /// </summary>
        public IEnumerable<SelectableResource> Resources { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Lists only the works that have no resource assigned, instead of those of the ticked
        /// resources.
        /// </summary>
        public bool IsEmptyResourceOnly { get; set; }

        /// <summary>
        /// The progress arguments are not used. The columns are built before the rows, and each
        /// row's data keys must match the column ids added in GenerateColumns.
        /// </summary>
        protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart, int progressEnd)
        {
            _isHeaderFreeze = true;
            _showAutoFilter = true;
            _columns = GenerateColumns();
            _rows = GenerateRows();
        }

        /// <summary>
        /// Pairs of resource and work in the period: one pair per ticked resource and each of its
        /// works, or, for the empty-resource choice, a null resource with each unassigned work.
        /// </summary>
        public IEnumerable<KeyValuePair<Resource, Work>> FilterTasks()
        {
            // TimeFilter returns a finished list, so the per-resource query below can go over it
            // again for each resource without filtering by date again.
            var works = TimeFilter(_works);
            if (IsEmptyResourceOnly)
            {
                // Because of All, a work whose usage list is empty also counts as having no
                // resource and appears here.
                return works.Where(IsWithoutResource)
                            .OrderBy(x => x.StartTime)
                            .Select(x => new KeyValuePair<Resource, Work>(null, x));
            }

            // A null Resources list is treated as nothing ticked, which gives an empty report.
            var resources = (Resources ?? Enumerable.Empty<SelectableResource>()).Where(x => x.IsSelected).Select(x => x.Resource).ToList();
            // The pairs are grouped by resource in list order, and each group is sorted by start
            // time. A work shared by two ticked resources therefore appears twice, once under each
            // resource.
            return resources.SelectMany(resource => works
                .Where(work => work.Resources.ResourcesUsageList().Keys.Any(id => ResourceCache.IsSameEmployee(resource.ResourceId, id)))
                .OrderBy(work => work.StartTime)
                .Select(work => new KeyValuePair<Resource, Work>(resource, work)));
        }

        private static bool IsWithoutResource(Work work)
        {
            // A usage entry keyed by ResourceId.Empty or by ResourceId.EmptyResource does not
            // count as an assignment.
            return work.Resources.ResourcesUsageList().Keys.All(id => id == ResourceId.Empty || id == ResourceId.EmptyResource);
        }

        /// <summary>
        /// Overlap test as in the siblings' reports: a work is kept when it ends on or after the start
        /// and starts on or before the end; a missing bound is left open.
        /// </summary>
        private IEnumerable<Work> TimeFilter(IEnumerable<Work> works)
        {
            // Example: for a period from 1 March to 31 March, a work from 25 February to 2 March
            // is kept, because it overlaps the period. A work from 1 April to 5 April is dropped,
            // because it starts after EndTime.
            return works.Where(x => (StartTime == null || x.EndTime >= StartTime) && (EndTime == null || x.StartTime <= EndTime)).ToList();
        }

        private IEnumerable<ReportSheetColumn> GenerateColumns()
        {
            var builder = new ReportSheetHeaderBuilder();
            var styleOptions = HeaderCellOptions();
            builder.AddColumn(Localization.Properties.Resources.Num, "HEADER_NUMBER", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.ExecutorHeader, "HEADER_RESOURCE", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.Department1, "HEADER_DEPARTMENT", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.ProjectHeader, "HEADER_PROJECT", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.PlanHeader, "HEADER_PLAN", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.WorkHeader, "HEADER_TASK_NAME", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.StartHeader, "HEADER_START_TIME", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.EndHeader, "HEADER_END_TIME", styleOptions.Copy());
            // The CRLF between the label and the unit splits this header over two lines, and the
            // same holds for the actual-effort header below.
            builder.AddColumn(Localization.Properties.Resources.EffortHeader + ",\r\n" + Localization.Properties.Resources.Hours, "HEADER_EFFORT", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.CompleteHeader2, "HEADER_COMPLITE_PERCENT", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.ActualEffortHeader + ",\r\n" + Localization.Properties.Resources.Hours, "HEADER_REAL_EFFORT", styleOptions.Copy());

            // Widths are set by column id, so each id used here must be one of the ids added
            // above.
            builder["HEADER_NUMBER"].CellOptions.Width = 6.14;
            builder["HEADER_RESOURCE"].CellOptions.Width = 26.14;
            builder["HEADER_DEPARTMENT"].CellOptions.Width = 26.14;
            builder["HEADER_PROJECT"].CellOptions.Width = 20.14;
            builder["HEADER_PLAN"].CellOptions.Width = 20.14;
            builder["HEADER_TASK_NAME"].CellOptions.Width = 26.14;
            builder["HEADER_START_TIME"].CellOptions.Width = 11.57;
            builder["HEADER_END_TIME"].CellOptions.Width = 11.57;
            builder["HEADER_EFFORT"].CellOptions.Width = 10.57;
            builder["HEADER_COMPLITE_PERCENT"].CellOptions.Width = 11.57;
            builder["HEADER_REAL_EFFORT"].CellOptions.Width = 10.57;
            return builder.GetResult();
        }

        private IEnumerable<ReportSheetRow> GenerateRows()
        {
            // The pairs are turned into a list once, so the count and the row numbers starting
            // from 1 come from a single run of the filter.
            var records = FilterTasks().ToList();
            var rows = new ObservableCollection<ReportSheetRow>();
            for (var i = 0; i < records.Count; i++)
            {
                // In the empty-resource mode the key is null, so the executor and department cells
                // are left blank.
                var resource = records[i].Key;
                var work = records[i].Value;
                // The int cast drops any fraction of the percent, so 99.7 shows as 99. A missing
                // actual effort shows as 0 hours, and an actual effort of 1 day 6 hours shows as
                // 30.
                var reportRow = new ReportSheetRow
                {
                    Data = new Dictionary<string, object>
                    {
                        { "HEADER_NUMBER", i + 1 },
                        { "HEADER_RESOURCE", resource?.Name ?? string.Empty },
                        { "HEADER_DEPARTMENT", resource?.Department ?? string.Empty },
                        { "HEADER_PROJECT", work.ProjectName ?? string.Empty },
                        { "HEADER_PLAN", work.PlanName ?? string.Empty },
                        { "HEADER_TASK_NAME", work.TaskName },
                        { "HEADER_START_TIME", work.StartTime },
                        { "HEADER_END_TIME", work.EndTime },
                        { "HEADER_EFFORT", work.Effort },
                        { "HEADER_COMPLITE_PERCENT", (int)work.ComplitePercent },
                        { "HEADER_REAL_EFFORT", work.RealEffort?.TotalHours ?? 0 }
                    },
                    Options = new Dictionary<string, ReportSheetCellOptions>()
                };
                // The style is applied after the data is filled in, because the cell options are
                // created from the row's data keys.
                SetReportSheetRowStyle(reportRow);
                rows.Add(reportRow);
            }
            return rows;
        }

        /// <summary>
        /// Every cell takes ReportSheetCellOptions' defaults (8-pt Calibri on white, left-aligned)
        /// as text; dates, numbers and hours are retyped.
        /// </summary>
        private static void SetReportSheetRowStyle(ReportSheetRow reportRow)
        {
            // Each data key first gets a Text option, so that the lookups below by column id find
            // an entry to change.
            foreach (var sid in reportRow.Data.Keys)
            {
                reportRow.Options.Add(sid, new ReportSheetCellOptions { CellType = XLCellValues.Text });
            }
            reportRow.Options["HEADER_START_TIME"].CellType = XLCellValues.DateTime;
            reportRow.Options["HEADER_END_TIME"].CellType = XLCellValues.DateTime;
            reportRow.Options["HEADER_NUMBER"].CellType = XLCellValues.Number;
            reportRow.Options["HEADER_COMPLITE_PERCENT"].CellType = XLCellValues.Number;
            reportRow.Options["HEADER_EFFORT"].CellType = XLCellValues.Number;
            // This format uses thousands grouping and two decimals, so 1234.5 hours shows as
            // 1,234.50.
            reportRow.Options["HEADER_EFFORT"].NumberFormat = "#,##0.00";
            reportRow.Options["HEADER_REAL_EFFORT"].CellType = XLCellValues.Number;
            reportRow.Options["HEADER_REAL_EFFORT"].NumberFormat = "#,##0.00";
        }
    }
}
