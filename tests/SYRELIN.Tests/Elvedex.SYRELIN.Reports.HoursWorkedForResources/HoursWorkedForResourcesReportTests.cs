/*
 * Builds the hours-worked report over three in-memory plans and reads the written workbook. Only
 * the ticked employee gets a row, and only the first two ticked plans get a column, followed by a
 * total. Each plan cell sums the employee's actual hours on the leaf works he is assigned to. The
 * resource cache is loaded from the user-service double, and the plans are wrapped by
 * ShortPlanViewModel without services.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.HoursWorkedForResources;
using SYRELIN.Tests.DatabaseCache;
using Xunit;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// Hours worked: one row per ticked employee, the actual hours of the leaf works he is
    /// assigned to in each chosen plan, and their total.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class HoursWorkedForResourcesReportTests
    {
        [Fact]
        public async Task TheTickedEmployeesHoursAreSummedPerTickedPlan()
        {
            await UserServiceDouble.LoadAsync();
            Resource ivanov = UserServiceDouble.Employee;
            // A second resource, id 3, is offered in the list but never ticked, so it gets no row.
            Resource petrov = ResourceExtensions.GetFakeResource(new ResourceId(3, ResourceRole.Resource), "Петров", ResourceRole.Resource);
            // Comma-joined serialized ids assign one work to both people.
            string both = ivanov.ResourceId.Serialize() + "," + petrov.ResourceId.Serialize();
            Work child = NewWork("Опоры", ivanov.ResourceId.Serialize(), 6);
            // The summary's 100 hours must not count: only its child's 6 hours reach the
            // employee's sum.
            Work summary = NewWork("Мост целиком", ivanov.ResourceId.Serialize(), 100);
            summary.ChildTasks = new List<Work> { child };
            // Мост gives 6 (Опоры) + 4 (Экспертиза) = 10, and Тоннель gives 2. Склад's 5 hours
            // fall away because that plan is not ticked, so the total is 10 + 2 = 12.
            var plans = new List<ShortPlanViewModel>
            {
                await PlanAsync("Мост", summary, child, NewWork("Экспертиза", both, 4), NewWork("Смета", petrov.ResourceId.Serialize(), 3)),
                await PlanAsync("Тоннель", NewWork("Портал", ivanov.ResourceId.Serialize(), 2)),
                await PlanAsync("Склад", NewWork("Фундамент", ivanov.ResourceId.Serialize(), 5)),
            };
            var report = new HoursWorkedForResourcesReport(plans);
            var model = new ReportViewModel(report, new[] { ivanov, petrov }, plans);
            // Ticking is done on the view model's item wrappers after construction; the report's
            // output follows these selections.
            model.AllResources.First().IsSelected = true;
            // Take(2) ticks the first two plans in list order, leaving Склад out.
            model.AllPlans.Take(2).ToList().ForEach(plan => plan.IsSelected = true);
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            HorizontalReportRunner.Run(report, file);

            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(Resources.EmployeesLoad);
                Assert.Equal(Resources.ExecutorHeader, sheet.Cell(1, 2).GetString());
                // A plan header is the plan name, a comma, a line break and the localized hours
                // word.
                Assert.Equal("Мост,\n" + Resources.Hours, sheet.Cell(1, 4).GetString());
                Assert.Equal("Тоннель,\n" + Resources.Hours, sheet.Cell(1, 5).GetString());
                Assert.Equal(Resources.Total + ",\n" + Resources.Hours, sheet.Cell(1, 6).GetString());
                // the summary work's own hours are left out; a work shared with Petrov counts in full
                Assert.Equal(new object[] { 1.0, "Иванов", 10.0, 2.0, 12.0 },
                    new[] { 1, 2, 4, 5, 6 }.Select(c => sheet.Cell(3, c).Value).ToArray());
                // Hour cells carry a two-decimal number format with thousands separators.
                Assert.Equal("#,##0.00", sheet.Cell(3, 4).Style.NumberFormat.Format);
                // There is only one data row: the unticked second employee is not listed.
                Assert.True(sheet.Cell(4, 1).IsEmpty());
            }
        }

        private static async Task<ShortPlanViewModel> PlanAsync(string name, params Work[] works)
        {
            var plan = new Plan { SaveId = Guid.NewGuid().ToString(), ProjectName = name };
            foreach (Work work in works)
            {
                plan.TaskItems.Add(work);
            }
            return await ShortPlanViewModel.CreateAsync(plan, null);
        }

        private static Work NewWork(string name, string resources, double hours)
        {
            // Only name, resources and actual effort are set, since the asserted sums come from
            // RealEffort alone.
            return new Work { TaskName = name, Resources = resources, RealEffort = TimeSpan.FromHours(hours) };
        }
    }
}
