/*
 * Builds the all-tasks-for-resources report over five hand-made works and two people. Each test
 * sets the period and choices through the ReportViewModel the view uses, then either writes the
 * workbook with HorizontalReportRunner and reads it back with ClosedXML, or calls FilterTasks
 * directly. The works are chosen so that each filter has something to drop: one starts after the
 * period, one belongs to both people, one only to the second person, and one has no resource at
 * all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.Reports.AllTasksForResources;
using Xunit;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace SYRELIN.Tests.Reports
{
    public class AllTasksForResoucesReportTests
    {
        /// <summary>
        /// The people are fake resources with a department, shared by all tests; the works refer to
        /// them through serialized resource ids.
        /// </summary>
        private static readonly Resource Ivanov = Person(21, "Иванов", "КБ");
        private static readonly Resource Petrov = Person(22, "Петров", "ОГП");

        [Fact]
        public void TheTickedResourcesWorksInThePeriodAreListedWithTheirPlans()
        {
            var report = new AllTasksForResoucesReport(NewWorks());
            var model = NewModel(report);
            // Only the first person is ticked, so the second person's own work is left out even
            // though it falls in the period.
            model.FilteredResources.Single(x => x.Resource == Ivanov).IsSelected = true;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            HorizontalReportRunner.Run(report, file);

            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(Resources.AllWorksForSelectedResources);
                Assert.Equal(Resources.ExecutorHeader, sheet.Cell(1, 2).GetString());
                // Row 3 is the first data row after the header rows. Its first six cells are the
                // running number, person, department, project, plan and work.
                Assert.Equal(new object[] { 1.0, "Иванов", "КБ", "Мост", "План 1", "Опоры" }, Row(sheet, 3, 6));
                Assert.Equal(new DateTime(2024, 1, 10, 9, 0, 0), sheet.Cell(3, 7).GetDateTime());
                // Column 9 holds the work's 16 hours in a two-decimal number format, and column 11
                // holds the 4.5 real hours.
                Assert.Equal(16, sheet.Cell(3, 9).GetDouble());
                Assert.Equal("#,##0.00", sheet.Cell(3, 9).Style.NumberFormat.Format);
                Assert.Equal(4.5, sheet.Cell(3, 11).GetDouble());
                // a work shared with another resource counts for each of them
                Assert.Equal(new object[] { 2.0, "Иванов", "КБ", "Мост", "План 2", "Экспертиза" }, Row(sheet, 4, 6));
                // The work that starts after the period end is not listed, so the sheet stops
                // after two data rows.
                Assert.True(sheet.Cell(5, 1).IsEmpty());
            }
        }

        [Fact]
        public void TheEmptyResourceChoiceListsOnlyUnassignedWorks()
        {
            var report = new AllTasksForResoucesReport(NewWorks());
            var model = NewModel(report);
            // Everyone is ticked, but with only empty resources chosen, just the work with no
            // resources passes, paired with a null resource key.
            model.SelectAllResources = true;
            model.IsEmptyResourceOnly = true;

            var pairs = report.FilterTasks().ToList();

            var pair = Assert.Single(pairs);
            Assert.Null(pair.Key);
            Assert.Equal("Без исполнителя", pair.Value.TaskName);
        }

        [Fact]
        public void WithNothingTickedTheSheetHasOnlyTheHeader()
        {
            var report = new AllTasksForResoucesReport(NewWorks());
            var model = NewModel(report);
            // The name filter keeps only the second person in the list. With everyone unticked
            // nobody is selected, so no work row is written below the header.
            model.NameFilter = "Петр";
            model.SelectAllResources = false;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            HorizontalReportRunner.Run(report, file);

            Assert.Single(model.FilteredResources);
            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(1);
                Assert.Equal(Resources.WorkHeader, sheet.Cell(1, 6).GetString());
                Assert.True(sheet.Cell(3, 1).IsEmpty());
            }
        }

        /// <summary>
        /// The settings as the view sets them: January 2024, through the view model the report view is built on.
        /// </summary>
        private static ReportViewModel NewModel(AllTasksForResoucesReport report)
        {
            // The model is built on the report and both people. The period covers the first month
            // of the test works, so the work that starts later falls outside it.
            var model = new ReportViewModel(report, new[] { Ivanov, Petrov });
            model.StartTime = new DateTime(2024, 1, 1);
            model.EndTime = new DateTime(2024, 1, 31);
            return model;
        }

        private static object[] Row(IXLWorksheet sheet, int row, int columns)
        {
            // Reads the values of columns 1 through columns of one row, so a whole row can be
            // compared in one assertion.
            return Enumerable.Range(1, columns).Select(c => sheet.Cell(row, c).Value).ToArray();
        }

        private static List<Work> NewWorks()
        {
            // Resources holds serialized ids joined by a comma for the shared work, and null for
            // the work with no resource.
            return new List<Work>
            {
                NewWork("Экспертиза", "План 2", new DateTime(2024, 1, 22, 9, 0, 0), Ivanov.ResourceId.Serialize() + "," + Petrov.ResourceId.Serialize()),
                NewWork("Опоры", "План 1", new DateTime(2024, 1, 10, 9, 0, 0), Ivanov.ResourceId.Serialize()),
                NewWork("Пролёт", "План 1", new DateTime(2024, 3, 4, 9, 0, 0), Ivanov.ResourceId.Serialize()),
                NewWork("Смета", "План 1", new DateTime(2024, 1, 15, 9, 0, 0), Petrov.ResourceId.Serialize()),
                NewWork("Без исполнителя", "План 1", new DateTime(2024, 1, 16, 9, 0, 0), null),
            };
        }

        private static Work NewWork(string name, string plan, DateTime start, string resources)
        {
            var work = new Work
            {
                TaskName = name, ProjectName = "Мост", PlanName = plan, StartTime = start, Duration = TimeSpan.FromHours(16),
                Effort = 16, RealEffort = TimeSpan.FromHours(4.5), Resources = resources
            };
            // Each work gets its own non-default plan schedule built from the default working
            // week.
            work.Calendare.PlanShedule = new PlanShedule { IsDefaultShedule = false, WorkingDays = WorkingDay.CreateDefaultWorkingWeek() };
            return work;
        }

        private static Resource Person(int id, string name, string department)
        {
            // A fake resource with the given id and the Resource role; the department is set
            // afterwards because the report lists it.
            var resource = ResourceExtensions.GetFakeResource(new ResourceId(id, ResourceRole.Resource), name, ResourceRole.Resource);
            resource.Department = department;
            return resource;
        }
    }
}
