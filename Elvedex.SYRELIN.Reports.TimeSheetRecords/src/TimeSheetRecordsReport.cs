/*
 * Builds the timesheet-records sheet in two steps. PrepareReportData asynchronously loads the
 * journal records of the ticked resources between StartTime and EndTime into _records. PrepareData
 * then builds a fixed nine-column header and one row per record that passes FilterRecords.
 * FilterRecords groups records by ticked resource in list order and sorts each group by date. It
 * pairs each record with the entry in Plans whose Id equals the record's plan id as a string and
 * drops records with no such entry. PrepareData works on whatever _records the last
 * PrepareReportData left, so the load must be run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.BaseReport;
using Localization = Ru.SYRELIN.Localization;
using PlanInfo = Elvedex.SYRELIN.Data.Models.PlanInfo;
using XLCellValues = ClosedXML.Excel.XLDataType;

namespace Elvedex.SYRELIN.Reports.TimeSheetRecords
{
    /// <summary>
    /// Exported through MEF as an IReport; the plans and projects come from the container. One sheet
    /// row per timesheet record of the ticked resources in the period, for the chosen plans.
    /// </summary>
    [Export(typeof(IReport))]
    public class TimeSheetRecordsReport : HorizontalReportBase
    {
        /// <summary>
        /// Plans from the container, passed to the settings view model together with the projects.
        /// </summary>
        private readonly List<PlanInfo> _plans;
        /// <summary>
        /// Used by GenerateRows to look up each plan's project by ProjectId.
        /// </summary>
        private readonly List<ProjectViewModel> _projects;
        /// <summary>
        /// Starts empty, so running PrepareData before any load yields a header with no rows.
        /// </summary>
        private List<TaskJournalRecord> _records = new List<TaskJournalRecord>();
        private UserControl _reportView;

        [ImportingConstructor]
        public TimeSheetRecordsReport([Import(typeof(List<PlanInfo>))] List<PlanInfo> plans,
            [Import(typeof(List<ProjectViewModel>))] List<ProjectViewModel> projects)
        {
            _plans = plans;
            _projects = projects;
        }

        public override string Description => Localization.Properties.Resources.EmployeesTimeSheets;

        /// <summary>
        /// Created once; the resource list offered is the employees the current user may see.
        /// </summary>
        public override object ReportView => _reportView ?? (_reportView = new ReportView(
            new ReportViewModel(this, ResourceCache.AllowedResourcesList.Where(x => x.IsEmployee), _plans, _projects)));

        /// <summary>
        /// Null or with nothing ticked, no records are read and the sheet has no rows.
        /// </summary>
        public IEnumerable<SelectableResource> Resources { get; set; }

        /// <summary>
        /// The plan choice of the view model: the ticked plans, or every plan when none is ticked.
        /// </summary>
        public ObservableCollection<PlanInfoViewModel> Plans { get; set; }

        /// <summary>
        /// Passed as given to the record service, together with EndTime, as the bounds of the
        /// period.
        /// </summary>
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// Reads the records of the ticked resources in the period; with none ticked there is nothing
        /// to read.
        /// </summary>
        public override async Task PrepareReportData()
        {
            var resourceIds = GetSelectedResources().Select(x => x.ResourceId).ToList();
            // Returning early skips the service call. Resetting _records keeps rows from an
            // earlier run out of the next sheet.
            if (resourceIds.Count == 0)
            {
                _records = new List<TaskJournalRecord>();
                return;
            }
            // The record service is resolved from ResourceCache.Services on each load.
            var taskRecordService = (ITaskRecordService)ResourceCache.Services.GetService(typeof(ITaskRecordService));
            // Replaces the previous records as a whole; filtering by plan happens later, in
            // FilterRecords.
            _records = await taskRecordService.GetJournalRecordsForDate(StartTime, EndTime, resourceIds);
        }

        protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart, int progressEnd)
        {
            _isHeaderFreeze = true;
            _showAutoFilter = true;
            _columns = GenerateColumns();
            // Rows come from _records, so they reflect the last PrepareReportData call.
            _rows = GenerateRows();
        }

        private List<Resource> GetSelectedResources()
        {
            // The list order of Resources is kept; FilterRecords relies on it to order the groups.
            return (Resources ?? Enumerable.Empty<SelectableResource>()).Where(x => x.IsSelected).Select(x => x.Resource).ToList();
        }

        /// <summary>
        /// Records of the chosen plans, by resource in list order, then by date.
        /// </summary>
        public IEnumerable<KeyValuePair<PlanInfo, TaskJournalRecord>> FilterRecords()
        {
            // A null Plans collection becomes an empty list, so no record finds a plan and the
            // sheet has no rows.
            var plans = (Plans ?? new ObservableCollection<PlanInfoViewModel>()).Select(x => x.Model).ToList();
            var resources = GetSelectedResources();
            // Each ticked resource takes the records whose creator counts as the same employee,
            // sorted by RecordDate. A record that matches two ticked resources is listed under
            // each. The plan match compares Id with the record's plan id as a string, so plan id
            // 42 matches Id "42"; pairs with no matching plan are dropped.
            return resources.SelectMany(resource => _records
                    .Where(record => ResourceCache.IsSameEmployee(resource.ResourceId, record.RecordCreatorId))
                    .OrderBy(record => record.RecordDate))
                .Select(record => new KeyValuePair<PlanInfo, TaskJournalRecord>(
                    plans.FirstOrDefault(plan => plan.Id == record.PlanId.Value.ToString()), record))
                .Where(pair => pair.Key != null);
        }

        private IEnumerable<ReportSheetColumn> GenerateColumns()
        {
            var builder = new ReportSheetHeaderBuilder();
            var styleOptions = HeaderCellOptions();
            // These calls set the column order; the keys must match the Data keys used in
            // GenerateRows.
            builder.AddColumn(Localization.Properties.Resources.Num, "HEADER_NUMBER", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.ExecutorHeader, "HEADER_RESOURCE", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.Department1, "HEADER_DEPARTMENT", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.ProjectHeader, "HEADER_PROJECT", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.PlanHeader, "HEADER_PLAN", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.RecordDate, "HEADER_RECORD_DATE", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.ActualEffortHeader + ",\r\n" + Localization.Properties.Resources.Hours, "HEADER_HOURS", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.CompleteHeader2, "HEADER_COMPLITE_PERCENT", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.DescriptionHeader1, "HEADER_DESCRIPTION", styleOptions.Copy());

            builder["HEADER_NUMBER"].CellOptions.Width = 6.14;
            builder["HEADER_RESOURCE"].CellOptions.Width = 26.14;
            builder["HEADER_DEPARTMENT"].CellOptions.Width = 26.14;
            builder["HEADER_PROJECT"].CellOptions.Width = 20.14;
            builder["HEADER_PLAN"].CellOptions.Width = 20.14;
            builder["HEADER_RECORD_DATE"].CellOptions.Width = 11.57;
            builder["HEADER_HOURS"].CellOptions.Width = 10.57;
            builder["HEADER_COMPLITE_PERCENT"].CellOptions.Width = 11.57;
            builder["HEADER_DESCRIPTION"].CellOptions.Width = 40.14;
            return builder.GetResult();
        }

        private IEnumerable<ReportSheetRow> GenerateRows()
        {
            // The filtered pairs are evaluated once into a list, so index i can number the rows
            // from 1 and each lookup runs a single time.
            var records = FilterRecords().ToList();
            var rows = new ObservableCollection<ReportSheetRow>();
            for (var i = 0; i < records.Count; i++)
            {
                var plan = records[i].Key;
                var record = records[i].Value;
                // The creator is looked up in the cache; if it is not found, the name and
                // department cells are empty.
                var resource = ResourceCache.GetResourceById(record.RecordCreatorId);
                // A plan with no matching project shows the localized "without project" text
                // instead.
                var project = _projects.FirstOrDefault(x => x.Id == plan.ProjectId);
                var reportRow = new ReportSheetRow
                {
                    Data = new Dictionary<string, object>
                    {
                        { "HEADER_NUMBER", i + 1 },
                        { "HEADER_RESOURCE", resource?.Name ?? string.Empty },
                        { "HEADER_DEPARTMENT", resource?.Department ?? string.Empty },
                        { "HEADER_PROJECT", project?.FullName ?? Localization.Properties.Resources.WithoutProject },
                        { "HEADER_PLAN", plan.Name ?? string.Empty },
                        { "HEADER_RECORD_DATE", record.RecordDate },
                        { "HEADER_HOURS", record.RealEffortHours },
                        { "HEADER_COMPLITE_PERCENT", record.ComplitePercent },
                        { "HEADER_DESCRIPTION", record.Description ?? string.Empty }
                    },
                    Options = new Dictionary<string, ReportSheetCellOptions>()
                };
                // Styling runs after Data is filled, because options are created per Data key.
                SetReportSheetRowStyle(reportRow);
                rows.Add(reportRow);
            }
            return rows;
        }

        private void SetReportSheetRowStyle(ReportSheetRow reportRow)
        {
            // Every cell defaults to text; the number, record date, hours (two decimals) and
            // percent cells are then switched to their own types.
            var styleOptions = new ReportSheetCellOptions { CellType = XLCellValues.Text };
            foreach (var sid in reportRow.Data.Keys)
            {
                reportRow.Options.Add(sid, styleOptions.Copy());
            }
            reportRow.Options["HEADER_NUMBER"].CellType = XLCellValues.Number;
            reportRow.Options["HEADER_RECORD_DATE"].CellType = XLCellValues.DateTime;
            reportRow.Options["HEADER_HOURS"].CellType = XLCellValues.Number;
            reportRow.Options["HEADER_HOURS"].NumberFormat = "#,##0.00";
            reportRow.Options["HEADER_COMPLITE_PERCENT"].CellType = XLCellValues.Number;
        }
    }
}
