/*
 * Runs the works-on-a-date report over a plan opened through PlanEditor and reads the written
 * workbook back with ClosedXML. The picked day, 5 March 2024, keeps the two works and the child
 * running on it, while the work of 11 March is left off. Rows are checked column by column,
 * including actual values, the summary flag of the parent and the child's level.
 */
using System;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.DateTasks;
using Xunit;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// Shares the ResourceCache collection, so these tests never run in parallel with others that
    /// fill and clear the static resource cache.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class DateTasksReportTests : PlanEditor
    {
        [Fact]
        public async Task TheWorksRunningOnThePickedDayAreListedWithTheirLevelPeopleAndCosts()
        {
            // 16 hours from 9:00 Monday on the 8-17 calendar with an hour's lunch: 7 hours on the
            // 4th, 8 on the 5th and 1 on the 6th. Hence the end date of 6 March, and 16 / 8 gives
            // the 2 days of duration in row 3.
            var survey = Work(1, "Изыскания", new DateTime(2024, 3, 4, 9, 0, 0), 16, Ivanov);
            survey.Iniciator = Petrov;
            survey.Cost = 1200;
            survey.RealStartTime = new DateTime(2024, 3, 4, 9, 0, 0);
            survey.RealEffort = TimeSpan.FromHours(6);
            survey.RealCost = 450;
            // The sheet holds 37.0 for 37.5, so the fraction is dropped rather than rounded up.
            survey.ComplitePercent = 37.5;
            var project = Work(2, "Проект", new DateTime(2024, 3, 5, 8, 0, 0), 8);
            var drawings = Work(3, "Чертежи", new DateTime(2024, 3, 5, 8, 0, 0), 8, Petrov);
            AddChild(project, drawings);
            var plan = await OpenAsync(survey, project, drawings, Work(4, "Смета", new DateTime(2024, 3, 11, 8, 0, 0), 8, Ivanov));
            var report = new DateTasksReport(plan);
            // The view model carries the date into the report; after the run the test checks these
            // settings pass its validation.
            var settings = new ReportViewModel(report) { Date = new DateTime(2024, 3, 5) };

            var file = RunReport(report);

            Assert.True(settings.IsValid);
            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(Resources.OnDateWorks);
                Assert.Equal(Resources.WorkHeader, sheet.Cell(1, 5).GetString());
                // number, level, summary, name, effort h, start, end, duration d, %, initiator, resources, cost
                Assert.Equal(new object[] { 1.0, 1.0, "", "Изыскания", 16.0, new DateTime(2024, 3, 4), new DateTime(2024, 3, 6), 2.0, 37.0, "Петров", "Иванов ", 1200.0 },
                    Cells(sheet, 3, 1, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13));
                // actual start, end (none: text), effort, cost
                Assert.Equal(new object[] { new DateTime(2024, 3, 4), "", 6.0, 450.0 }, Cells(sheet, 3, 15, 16, 17, 18));
                // The parent also runs on the 5th; its summary column holds the localized Yes,
                // while leaf rows hold an empty string there.
                Assert.Equal(new object[] { 2.0, 1.0, Resources.Yes, "Проект" }, Cells(sheet, 4, 1, 3, 4, 5));
                // The child sits at level 2, and its resource names in column 12 end with a
                // trailing space, as in row 3.
                Assert.Equal(new object[] { 3.0, 2.0, "", "Чертежи", "Петров " }, Cells(sheet, 5, 1, 3, 4, 5, 12));
                // the work of the next week is not on the sheet
                Assert.True(sheet.Cell(6, 1).IsEmpty());
            }
        }
    }
}
