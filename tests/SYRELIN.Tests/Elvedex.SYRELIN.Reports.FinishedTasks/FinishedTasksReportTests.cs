/*
 * Runs the finished-works report over a plan opened through PlanEditor and checks which works it
 * lists. Listed are a work closed by its actual dates, one whose task is revoked, and one without
 * a task at 100 percent. A work that is only started and a half-done work without a task are
 * excluded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.FinishedTasks;
using Xunit;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// In the ResourceCache collection because PlanEditor fills and clears the static resource
    /// cache.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class FinishedTasksReportTests : PlanEditor
    {
        [Fact]
        public async Task FinishedAndRevokedWorksAndFullyDoneWorksWithoutATaskAreListed()
        {
            var monday = new DateTime(2024, 3, 4, 8, 0, 0);
            // closed by its actual dates: the task status is Finish
            var survey = Work(1, "Изыскания", monday, 8, Ivanov);
            survey.TaskInfo = new TaskInfo();
            survey.RealStartTime = monday;
            // Nine hours from 8:00 reach 17:00 on the same Monday, so both actual dates in row 3
            // are 4 March.
            survey.RealEndTime = monday.AddHours(9);
            survey.RealEffort = TimeSpan.FromHours(8);
            survey.Cost = 800;
            var revoked = Work(2, "Экспертиза", monday.AddDays(1), 8, Petrov);
            // The Break state alone, with no actual dates, puts the work on the list.
            revoked.TaskInfo = new TaskInfo { State = TaskStatus.Break };
            var started = Work(3, "Смета", monday.AddDays(1), 8, Petrov);
            started.TaskInfo = new TaskInfo();
            started.RealStartTime = monday.AddDays(1);
            // This work has no TaskInfo, so its complete percent of 100 is what lists it; the work
            // below at 50 is left out.
            var untracked = Work(4, "Опоры", monday.AddDays(2), 8);
            untracked.ComplitePercent = 100;
            var halfDone = Work(5, "Пролёт", monday.AddDays(2), 8);
            halfDone.ComplitePercent = 50;
            var plan = await OpenAsync(survey, revoked, started, untracked, halfDone);

            var file = RunReport(new FinishedTasksReport(plan));

            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(Resources.FinishedWorks);
                // number, level, name, %, resources, cost, actual start, actual end, actual effort
                Assert.Equal(new object[] { 1.0, 1.0, "Изыскания", 100.0, "Иванов ", 800.0, new DateTime(2024, 3, 4), new DateTime(2024, 3, 4), 8.0 },
                    Cells(sheet, 3, 1, 3, 5, 10, 12, 13, 15, 16, 17));
                // Rows 4 and 5 are checked only for number and name. Опоры has task id 4 but is
                // numbered 3, so numbers follow list position.
                Assert.Equal(new object[] { 2.0, "Экспертиза", 3.0, "Опоры" }, Cells(sheet, 4, 1, 5).Concat(Cells(sheet, 5, 1, 5)).ToArray());
                // the started work and the half-done one without a task are left out
                Assert.True(sheet.Cell(6, 1).IsEmpty());
            }
        }
    }
}
