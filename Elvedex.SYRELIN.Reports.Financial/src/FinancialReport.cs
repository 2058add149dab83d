/*
 * Builds an Excel report that spreads each plan's planned cost over the months of a chosen period.
 * The constructor takes the plans and a date sequence whose first and last items become the period
 * bounds. StartDate and FinishDate can then be changed, which ReportViewModel does behind the
 * lazily created view. On export, DoReport turns the plans into ProjectUsage rows through
 * CreateOutputDictionary, lays them out in a DataTable and hands that to GenerateExcelDocument. A
 * plan's cost per working day is taken over its whole base span on its calendar. That rate is then
 * multiplied by the working days in each month, and by those inside the period for the total.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Settings;
using Elvedex.SYRELIN.Reports.BaseReport;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Reports.Financial
{
    /// <summary>
    /// Exported under the IReport contract so the MEF container can discover it, and the container
    /// supplies both constructor arguments.
    /// </summary>
    [Export(typeof (IReport))]
    public class FinancialReport : ReportBase
    {
        private readonly IEnumerable<Plan> _plans;
        private DateTime _startDate;
        private DateTime _finishDate;

        [ImportingConstructor]
        public FinancialReport(
            [Import(typeof (IEnumerable<Plan>))] IEnumerable<Plan> plans,
            [Import(typeof(IEnumerable<DateTime>))] IEnumerable<DateTime> dates
            )
        {
            _plans = plans;
            // The dates are materialized once so that FirstOrDefault and LastOrDefault do not
            // enumerate the source twice. The order of the sequence decides the bounds, not its
            // minimum or maximum. An empty sequence leaves both bounds at DateTime's default
            // value.
            var projectsDates = dates as IList<DateTime> ?? dates.ToList();
            _startDate = projectsDates.FirstOrDefault();
            _finishDate = projectsDates.LastOrDefault();
        }

        private UserControl _reportView;

        public override object ReportView
        {
            get
            {
                // The view is built on first access and reused, so every later access shares one
                // view model bound to this report's dates.
                return _reportView ?? (_reportView = new ReportView(new ReportViewModel(this)));
            }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime FinishDate
        {
            get { return _finishDate; }
            set { _finishDate = value; }
        }

        public override string Description
        {
            get { return Resources.FinancialReport; }
        }

        protected override void DoReport(OutputPluginType outputPluginType, string fileName, bool showWhenDone)
        {
            // The file is written before it is opened. With showWhenDone set, the shell opens it
            // in whatever application is associated with its extension.
            GenerateExcelDocument.CreateDocument(CreateDataTable(), fileName);
            if (showWhenDone)
            {
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
            }
        }

        private DataTable CreateDataTable()
        {
            var dataTable = new DataTable();
            var models = CreateOutputDictionary(_plans);
            var firstModel = models.FirstOrDefault();
            dataTable.Columns.Add(ResourceHelper.PlanToProject(Resources.PlanNameHeader, Resources.PlanNameHeaderNetwork), typeof(string));
            // Month columns come from the first model only. Every ProjectUsage gets its Usage from
            // the same StartDate..FinishDate loop in GetUsages, so all models carry the same month
            // keys. With no models, the table has just the name and total columns and no rows.
            if (firstModel != null)
            {
                foreach (var usage in firstModel.Usage)
                {
                    dataTable.Columns.Add(usage.Key.ToShortDateString(), typeof(double));
                }
            }
            dataTable.Columns.Add(Resources.TotalCost, typeof (double));

            foreach (var model in models)
            {
                // The row length equals the column count: one name, one value per month and one
                // total. For example, a January–March period gives 5 cells.
                var row = new object[dataTable.Columns.Count];
                int i = 0;
                row[i] = model.Name;
                foreach ( var usage in model.Usage)
                {
                    i++;
                    row[i] = model.GetCostInMonth(usage.Key);
                }
                i++;
                row[i] = model.Total;
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }

        protected List<ProjectUsage> CreateOutputDictionary(IEnumerable<Plan> plans)
        {
            var result = new List<ProjectUsage>();
            foreach (var plan in plans)
            {
                // Plans whose planned cost is within 0.00001 of zero are dropped, using a
                // tolerance rather than exact equality on the double.
                if (Math.Abs(plan.PlannedCost) < 0.00001)
                {
                    continue;
                }
                // A plan needs both base dates to be spread over days. The next two checks then
                // drop plans whose base span lies wholly after FinishDate or wholly before
                // StartDate.
                if (plan.BaseStartTime == null)
                {
                    continue;
                }
                if (plan.BaseEndTime == null)
                {
                    continue;
                }
                if (plan.BaseStartTime.Value > FinishDate)
                {
                    continue;
                }
                if (StartDate > plan.BaseEndTime.Value)
                {
                    continue;
                }
                var projectUsage = new ProjectUsage
                {
                    Name = plan.ProjectName,
                    Usage = GetUsages(plan),
                    Total = GetTotalCost(plan)
                };
                result.Add(projectUsage);
            }
            return result;
        }

        /// <summary>
        /// Keys start at StartDate's day of the month. Each value counts working days over the
        /// whole calendar month of its key, not clipped to the period bounds.
        /// </summary>
        private Dictionary<DateTime, double> GetUsages(Plan plan)
        {
            var result = new Dictionary<DateTime, double>();
            var costPerDay = CostPerDay(plan);
            // The loop steps one calendar month at a time, so no month is skipped; a day past a
            // short month's end becomes its last day (31 Jan, 29 Feb, 29 Mar). For example,
            // starting 1 Jan it visits 1 Feb and then 1 Mar. It stops after
            // FinishDate's month.
            for (var month = StartDate; month.Year < FinishDate.Year || (month.Month <= FinishDate.Month && month.Year == FinishDate.Year); month = month.AddMonths(1))
            {
                // For example, with PlannedCost 2000 over 20 working days, costPerDay is 100, and
                // a month holding 8 of those days gets 800. Months outside the base span get 0.
                var cost = GetWorkDaysInMonth(plan, month) * costPerDay;
                result.Add(month, cost);
            }
            return result;
        }

        /// <summary>
        /// This is the rate over the plan's entire base span, not just the period. A span with no
        /// working days gives 0 instead of dividing by zero. The MinValue fallbacks never drive a
        /// count, because GetWorkDays returns 0 when either base date is missing.
        /// </summary>
        private double CostPerDay(Plan plan)
        {
            DateTime startTime = plan.BaseStartTime ?? DateTime.MinValue;
            DateTime finishTime = plan.BaseEndTime ?? DateTime.MinValue;
            var workDays = GetWorkDays(plan, startTime, finishTime);
            return workDays <= 0 ? 0.0 : plan.PlannedCost/workDays;
        }

        /// <summary>
        /// The total counts only days where the base span overlaps StartDate..FinishDate, while the
        /// monthly cells count whole months. The two agree when the bounds sit on the first and
        /// last days of months, as ReportViewModel sets them.
        /// </summary>
        private double GetTotalCost(Plan plan)
        {
            var startTime = plan.BaseStartTime ?? DateTime.MinValue;
            var finishTime = plan.BaseEndTime ?? DateTime.MinValue;
            var costPerDay = CostPerDay(plan);
            if (startTime < StartDate)
            {
                startTime = StartDate;
            }
            if (finishTime > FinishDate)
            {
                finishTime = FinishDate;
            }
            return GetWorkDays(plan, startTime, finishTime) * costPerDay;
        }

        /// <summary>
        /// Counts days from startTime to finishTime inclusive, stepping one day at a time. A day is
        /// counted when it lies inside the base span and has positive work hours on the plan's
        /// calendar, or on GlobalSettings.DefaultPlanShedule when the plan has none. Comparisons
        /// include the time of day.
        /// </summary>
        private int GetWorkDays(Plan plan, DateTime startTime, DateTime finishTime)
        {
            var workDaysCount = 0;

            if (!plan.BaseStartTime.HasValue || !plan.BaseEndTime.HasValue)
            {
                return workDaysCount;
            }
            for (var date = startTime; date <= finishTime; date = date.Add(TimeSpan.FromDays(1)))
            {
                if (plan.BaseStartTime.Value > date)
                {
                    continue;
                }
                if (plan.BaseEndTime.Value < date)
                {
                    continue;
                }
                workDaysCount += (plan.Calendar ?? GlobalSettings.DefaultPlanShedule).GetWorkHours(date) > 0
                    ? 1
                    : 0;
            }
            return workDaysCount;
        }

        private int GetWorkDaysInMonth(Plan plan, DateTime date)
        {
            // Any day within a month maps to the whole month, so a key of 15 March counts all of
            // March.
            var monthStart = new DateTime(date.Year, date.Month, 1);
            var monthEnd = new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
            return GetWorkDays(plan, monthStart, monthEnd);
        }
    }

    /// <summary>
    /// One report row: the plan name, its cost per month keyed by the dates from GetUsages, and its
    /// total for the period.
    /// </summary>
    public class ProjectUsage
    {
        public string Name { get; set; }

        public Dictionary<DateTime, double> Usage { get; set; }

        public double Total { get; set; }
        
        /// <summary>
        /// A month missing from Usage yields 0 instead of throwing.
        /// </summary>
        public double GetCostInMonth(DateTime date)
        {
            if (Usage.ContainsKey(date))
            {
                return Usage[date];
            }
            return 0.0;
        }
    }
}
