/*
 * Checks how the financial report splits costs by month, without building the sheet. A subclass
 * exposes CreateOutputDictionary so the ProjectUsage rows can be asserted directly. A plan's
 * planned cost is spread evenly over the working days between its base start and end, and each
 * month of the report period collects its share. Plans with no cost, no dates or lying wholly
 * outside the period give no row. The view-model test covers how moving one end of the period past
 * the other resets both ends to a whole month.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.Reports.Financial;
using Xunit;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// The sheet itself (GenerateExcelDocument) sizes its header row with AdjustToContents, which measures
    /// text through GDI+ and so runs only on Windows; these tests read the rows the report builds for it.
    /// </summary>
    public class FinancialReportTests
    {
        [Fact]
        public void EachCostedPlanInThePeriodGetsItsCostPerMonthAndTotal()
        {
            // 20 working days (8 Jan - 2 Feb 2024, Mon-Fri) for 1000: 50 a day, 18 days in January and 2 in February
            var plans = new[]
            {
                NewPlan("Plan A", 1000, new DateTime(2024, 1, 8), new DateTime(2024, 2, 2)),
                NewPlan("No cost", 0, new DateTime(2024, 1, 8), new DateTime(2024, 2, 2)),
                NewPlan("Earlier", 500, new DateTime(2023, 1, 2), new DateTime(2023, 3, 31)),
                NewPlan("No dates", 500, null, null),
            };
            // The period 1 January to 29 February covers all of Plan A, so both its months appear
            // and none of its cost is clipped.
            var report = new UsageReport(plans, new DateTime(2024, 1, 1), new DateTime(2024, 2, 29));

            var usage = report.Usages();

            // Exactly one row is expected, because the zero-cost plan, the 2023 plan and the
            // undated plan are all dropped.
            var plan = Assert.Single(usage);
            Assert.Equal("Plan A", plan.Name);
            Assert.Equal(new[] { new DateTime(2024, 1, 1), new DateTime(2024, 2, 1) }, plan.Usage.Keys);
            // 18 January working days at 50 each give 900; the precision of 6 decimals absorbs
            // floating-point division.
            Assert.Equal(900, plan.GetCostInMonth(new DateTime(2024, 1, 1)), 6);
            Assert.Equal(100, plan.GetCostInMonth(new DateTime(2024, 2, 1)), 6);
            // A month outside the usage keys yields 0 instead of throwing.
            Assert.Equal(0, plan.GetCostInMonth(new DateTime(2024, 3, 1)));
            Assert.Equal(1000, plan.Total, 6);
        }

        [Fact]
        public void ThePeriodClipsTheTotalAtTheWholePlanDailyRate()
        {
            var plans = new[] { NewPlan("Plan A", 1000, new DateTime(2024, 1, 8), new DateTime(2024, 2, 2)) };
            // Only February is in the period, yet the daily rate stays the whole plan's 1000 / 20
            // = 50, so the 2 February days give 100.
            var report = new UsageReport(plans, new DateTime(2024, 2, 1), new DateTime(2024, 2, 29));

            var plan = report.Usages().Single();

            Assert.Equal(new[] { new DateTime(2024, 2, 1) }, plan.Usage.Keys);
            Assert.Equal(100, plan.Total, 6);
        }

        [Fact]
        public void APeriodStartingOnThe31stGetsAColumnForFebruary()
        {
            var plans = new[] { NewPlan("Plan A", 1000, new DateTime(2024, 1, 8), new DateTime(2024, 3, 29)) };
            // Starting on 31 January, the month walk must still give keys in months 1, 2 and 3.
            // Plan A lies wholly inside the period, so the three months sum to its full 1000.
            var report = new UsageReport(plans, new DateTime(2024, 1, 31), new DateTime(2024, 3, 31));

            var plan = report.Usages().Single();

            Assert.Equal(new[] { 1, 2, 3 }, plan.Usage.Keys.Select(key => key.Month));
            Assert.Equal(1000, plan.Usage.Values.Sum(), 6);
        }

        [Fact]
        public void MovingTheStartPastTheFinishKeepsWholeMonths()
        {
            var report = new UsageReport(new Plan[0], new DateTime(2024, 1, 1), new DateTime(2024, 12, 31));
            var viewModel = new ReportViewModel(report);

            // A start past the finish moves both ends to the start's whole month: 15 March 2025
            // gives 1 to 31 March.
            viewModel.StartDate = new DateTime(2025, 3, 15);
            Assert.Equal(new DateTime(2025, 3, 1), report.StartDate);
            Assert.Equal(new DateTime(2025, 3, 31), report.FinishDate);

            // A finish before the start moves both ends to the finish's whole month: 10 January
            // 2025 gives 1 to 31 January.
            viewModel.FinishDate = new DateTime(2025, 1, 10);
            Assert.Equal(new DateTime(2025, 1, 1), report.StartDate);
            Assert.Equal(new DateTime(2025, 1, 31), report.FinishDate);
        }

        [Fact]
        public void WithNoPlansThereAreNoRows()
        {
            // An empty plan list yields an empty list of rows, not null.
            var report = new UsageReport(new Plan[0], new DateTime(2024, 1, 1), new DateTime(2024, 3, 31));

            Assert.Empty(report.Usages());
        }

        /// <summary>
        /// Uses the default working week as the calendar, so the working-day counts above hold;
        /// nullable dates allow a plan without base dates.
        /// </summary>
        private static Plan NewPlan(string name, double cost, DateTime? start, DateTime? end)
        {
            return new Plan
            {
                ProjectName = name,
                PlannedCost = cost,
                BaseStartTime = start,
                BaseEndTime = end,
                Calendar = new PlanShedule { IsDefaultShedule = false, WorkingDays = WorkingDay.CreateDefaultWorkingWeek() }
            };
        }

        /// <summary>
        /// The period comes in as the host passes it: the dates import, first and last.
        /// </summary>
        private class UsageReport : FinancialReport
        {
            private readonly IEnumerable<Plan> _plans;

            public UsageReport(IEnumerable<Plan> plans, DateTime start, DateTime finish)
                : base(plans, new[] { start, finish })
            {
                // Kept so Usages can hand the same sequence to CreateOutputDictionary.
                _plans = plans;
            }

            /// <summary>
            /// Returns the rows the report would write: one ProjectUsage for each plan that has
            /// cost in the period.
            /// </summary>
            public List<ProjectUsage> Usages() => CreateOutputDictionary(_plans);
        }
    }
}
