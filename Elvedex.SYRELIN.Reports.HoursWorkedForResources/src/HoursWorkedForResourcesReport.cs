/*
 * Builds the employees-load sheet. PrepareData takes the chosen plans, builds a header with one
 * hours column per plan keyed by that plan's index, then adds one row per ticked resource whose
 * plan cells and total come from GetHoursWorked. The Resources and Plans lists are assigned by the
 * view model created in ReportView, so ticks made in the settings view are read when PrepareData
 * runs. Column keys and row keys are both derived from the same plan list in the same order, which
 * keeps each row's cells under the matching header.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.BaseReport;
using Localization = Ru.SYRELIN.Localization;
using XLCellValues = ClosedXML.Excel.XLDataType;

namespace Elvedex.SYRELIN.Reports.HoursWorkedForResources
{
    /// <summary>
    /// Exported through MEF as an IReport; the actual plans come from the container. One sheet row
    /// per ticked resource, one column of hours worked per chosen plan, and their total.
    /// </summary>
    [Export(typeof(IReport))]
    public class HoursWorkedForResourcesReport : HorizontalReportBase
    {
        /// <summary>
        /// Plans supplied by the container; both the settings view's plan list and GetChosenPlans
        /// draw from this list.
        /// </summary>
        private readonly List<ShortPlanViewModel> _plans;
        private UserControl _reportView;

        [ImportingConstructor]
        public HoursWorkedForResourcesReport([Import(typeof(List<ShortPlanViewModel>))] List<ShortPlanViewModel> plans)
        {
            _plans = plans;
        }

        public override string Description => Localization.Properties.Resources.EmployeesLoad;

        /// <summary>
        /// Created once; the resource list offered is the employees the current user may see.
        /// </summary>
        public override object ReportView => _reportView ?? (_reportView = new ReportView(
            new ReportViewModel(this, ResourceCache.AllowedResourcesList.Where(x => x.IsEmployee), _plans)));

        /// <summary>
        /// Stays null until the settings view is first built; GenerateRows treats null as no
        /// resources, which gives a sheet with a header and no rows.
        /// </summary>
        public IEnumerable<SelectableResource> Resources { get; set; }

        /// <summary>
        /// Null until the settings view is built; GetChosenPlans treats null as nothing ticked and
        /// so reports every plan.
        /// </summary>
        public IEnumerable<PlanInfoViewModel> Plans { get; set; }

        protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart, int progressEnd)
        {
            var plans = GetChosenPlans();
            _isHeaderFreeze = true;
            _showAutoFilter = true;
            // Columns and rows are built from the same plans list, so the key "PLAN_" plus an
            // index names the same plan in the header and in every row.
            _columns = GenerateColumns(plans);
            _rows = GenerateRows(plans);
        }

        /// <summary>
        /// The ticked plans; with none ticked every plan is reported, as the siblings' plan choice
        /// does.
        /// </summary>
        public List<Plan> GetChosenPlans()
        {
            // A plan is ticked when its view model's Model is found among the PlanInfo values of
            // the container's plans.
            var chosen = (Plans ?? Enumerable.Empty<PlanInfoViewModel>()).Where(x => x.IsSelected).Select(x => x.Model).ToList();
            var plans = _plans.Select(x => x.Model);
            // With plans A, B and C and only B ticked, the result is [B]; with nothing ticked it
            // is [A, B, C]. An empty container list gives no plan columns, leaving only the fixed
            // columns and the total.
            return (chosen.Any() ? plans.Where(x => chosen.Contains(x.PlanInfo)) : plans).ToList();
        }

        /// <summary>
        /// Actual hours of the plan's works (summary works left out) that the resource's employee is
        /// assigned to.
        /// </summary>
        public static double GetHoursWorked(Resource resource, Plan plan)
        {
            // Summary works are skipped. A work counts when any resource id in its usage list is
            // the same employee as the given resource, by ResourceCache.IsSameEmployee. Works
            // without RealEffort add 0, so two matching works of 8 h and 4.5 h give 12.5.
            return plan.TaskItems
                .Where(work => !work.IsParent && work.Resources.ResourcesUsageList().Keys.Any(id => ResourceCache.IsSameEmployee(resource.ResourceId, id)))
                .Sum(work => work.RealEffort?.TotalHours ?? 0);
        }

        private IEnumerable<ReportSheetColumn> GenerateColumns(IList<Plan> plans)
        {
            var builder = new ReportSheetHeaderBuilder();
            var styleOptions = HeaderCellOptions();
            // The order of these AddColumn calls sets the sheet order: number, executor,
            // department, one column per plan, then the total.
            builder.AddColumn(Localization.Properties.Resources.Num, "HEADER_NUMBER", styleOptions.Copy());
            builder.AddColumn(Localization.Properties.Resources.ExecutorHeader, "HEADER_RESOURCE", styleOptions.Copy(), true);
            builder.AddColumn(Localization.Properties.Resources.Department1, "HEADER_DEPARTMENT", styleOptions.Copy());
            for (var i = 0; i < plans.Count; i++)
            {
                // The header text is the project name, a line break, then the hours label. The key
                // "PLAN_" plus i must match the key that GenerateRows uses for the same plan.
                builder.AddColumn(plans[i].ProjectName + ",\r\n" + Localization.Properties.Resources.Hours, "PLAN_" + i, styleOptions.Copy());
                builder["PLAN_" + i].CellOptions.Width = 14.14;
            }
            builder.AddColumn(Localization.Properties.Resources.Total + ",\r\n" + Localization.Properties.Resources.Hours, "HEADER_TOTAL", styleOptions.Copy());

            builder["HEADER_NUMBER"].CellOptions.Width = 6.14;
            builder["HEADER_RESOURCE"].CellOptions.Width = 26.14;
            builder["HEADER_DEPARTMENT"].CellOptions.Width = 26.14;
            builder["HEADER_TOTAL"].CellOptions.Width = 10.57;
            builder["HEADER_TOTAL"].IsTotal = true;
            return builder.GetResult();
        }

        private IEnumerable<ReportSheetRow> GenerateRows(IList<Plan> plans)
        {
            // Ticked resources keep their list order, and that order sets both the row order and
            // the numbering.
            var resources = (Resources ?? Enumerable.Empty<SelectableResource>()).Where(x => x.IsSelected).Select(x => x.Resource).ToList();
            var rows = new ObservableCollection<ReportSheetRow>();
            for (var i = 0; i < resources.Count; i++)
            {
                var reportRow = new ReportSheetRow
                {
                    Data = new Dictionary<string, object>(),
                    Options = new Dictionary<string, ReportSheetCellOptions>()
                };
                // One value per plan, in the same order as the plan columns, so hours[j] belongs
                // under "PLAN_" plus j.
                var hours = plans.Select(plan => GetHoursWorked(resources[i], plan)).ToList();
                // Rows are numbered from 1.
                reportRow.Data.Add("HEADER_NUMBER", i + 1);
                reportRow.Data.Add("HEADER_RESOURCE", resources[i].Name ?? string.Empty);
                reportRow.Data.Add("HEADER_DEPARTMENT", resources[i].Department ?? string.Empty);
                for (var j = 0; j < hours.Count; j++)
                {
                    reportRow.Data.Add("PLAN_" + j, hours[j]);
                }
                // The total is the sum of this row's plan cells, so 12.5 and 3 give 15.5; with no
                // plans it is 0.
                reportRow.Data.Add("HEADER_TOTAL", hours.Sum());
                // Styling runs after every Data key is added, because SetReportSheetRowStyle
                // creates one option entry per Data key.
                SetReportSheetRowStyle(reportRow);
                rows.Add(reportRow);
            }
            return rows;
        }

        private void SetReportSheetRowStyle(ReportSheetRow reportRow)
        {
            // Every cell starts as a number with two decimals; the lines below override the row
            // number and the two name columns.
            var styleOptions = new ReportSheetCellOptions { CellType = XLCellValues.Number, NumberFormat = "#,##0.00" };
            foreach (var sid in reportRow.Data.Keys)
            {
                reportRow.Options.Add(sid, styleOptions.Copy());
            }
            // The row number is shown without decimals.
            reportRow.Options["HEADER_NUMBER"].NumberFormat = "#,##0";
            reportRow.Options["HEADER_RESOURCE"].CellType = XLCellValues.Text;
            reportRow.Options["HEADER_DEPARTMENT"].CellType = XLCellValues.Text;
        }
    }
}
