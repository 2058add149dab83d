/*
 * Fills the templates of NorrovioReport through TemplateReportRunner, with a subclass exposing the
 * dictionary the report would hand them. The two works are added out of sort order, so the table
 * must come out sorted. The Word test reads the filled table as lines of |-joined cells; the Excel
 * test reads single cells. An empty plan shows the padding of every row key to one empty string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.Reports.BaseReport;
using Elvedex.SYRELIN.Reports.PeldaZa;
using SYRELIN.Tests.OutputDocumentation;
using Xunit;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace SYRELIN.Tests.Reports
{
    public class NorrovioReportTests
    {
        [Fact]
        public void EveryWorkGetsATableRowInSortOrder()
        {
            var plan = NewPlan();
            var report = new WorksReport(plan);
            // Expected end dates are taken from the works themselves in the same dd.MM.yy form, so
            // the test does not fix how the calendar computes them.
            var ends = plan.TaskItems.OrderBy(x => x.SortOrder).Select(x => x.EndTime.ToString("dd.MM.yy")).ToArray();

            var file = TemplateReportRunner.Fill(report, OutputPluginType.Word, report.Dictionary());

            var lines = TemplateFiles.ReadWordLines(file);
            // lines[1] is the table's header row with twelve localized column titles.
            Assert.Equal(string.Join("|", Resources.NumberHeader, Resources.WorkHeader, Resources.EffortHeader, Resources.PredecessorsHeader,
                Resources.StartHeader, Resources.EndHeader, Resources.InitiatorHeader, Resources.ResourceHeader, Resources.CompleteHeader2,
                Resources.ActualStartHeader, Resources.ActualEndHeader, Resources.ActualEffortHeader), lines[1]);
            // Actual effort 15.2 prints as 15 ч, and the second work's 39.6 prints as 40 ч, so
            // hours are rounded to whole numbers. The survey shows 100 % though no complete
            // percent was set.
            Assert.Equal("1|Изыскания|16 ч||08.01.24|" + ends[0] + "|Петров|Иванов|100 %|08.01.24|09.01.24|15 ч", lines[2]);
            // predecessors are shown by their works' sort order
            Assert.Equal("2|Проект|40 ч|1|10.01.24|" + ends[1] + "|||25 %|||0 ч", lines[3]);
            // Four lines in all: the two work rows, the header and the first line, with no extra
            // empty row.
            Assert.Equal(4, lines.Length);
        }

        [Fact]
        public void TheExcelTemplateGetsTheHeadersAndOneRowPerWork()
        {
            var report = new WorksReport(NewPlan());

            var file = TemplateReportRunner.Fill(report, OutputPluginType.Excel, report.Dictionary());

            Assert.Equal(Resources.WorkHeader, TemplateFiles.ReadExcelCell(file, "B1"));
            Assert.Equal("Изыскания", TemplateFiles.ReadExcelCell(file, "B2"));
            Assert.Equal("Проект", TemplateFiles.ReadExcelCell(file, "B3"));
            // D3 is the predecessors cell of the second work and holds the survey's sort order 1,
            // not its task id 7.
            Assert.Equal("1", TemplateFiles.ReadExcelCell(file, "D3"));
        }

        [Fact]
        public void APlanWithoutWorksGivesOneEmptyRow()
        {
            var report = new WorksReport(new Plan());

            var dictionary = report.Dictionary();

            // With no works, each per-row key still exists, padded to a single empty string.
            Assert.Equal(new[] { string.Empty }, dictionary["TASK_NAME"]);
            Assert.Equal(new[] { string.Empty }, dictionary["NUMBER"]);
        }

        private static Plan NewPlan()
        {
            var survey = new Work
            {
                TaskId = 7, TaskName = "Изыскания", SortOrder = 1, Effort = 16, TaskInfo = new TaskInfo(),
                StartTime = new DateTime(2024, 1, 8, 9, 0, 0), Duration = TimeSpan.FromHours(16),
                Iniciator = Person(1, "Петров"), Resource = Person(2, "Иванов"),
                RealStartTime = new DateTime(2024, 1, 8), RealEndTime = new DateTime(2024, 1, 9), RealEffort = TimeSpan.FromHours(15.2)
            };
            // RealEffort is null here, which prints as 0 ч; the missing actual dates leave their
            // cells empty.
            var project = new Work
            {
                TaskId = 9, TaskName = "Проект", SortOrder = 2, Effort = 39.6, ComplitePercent = 25, TaskInfo = new TaskInfo(),
                StartTime = new DateTime(2024, 1, 10, 9, 0, 0), Duration = TimeSpan.FromHours(40), RealEffort = null,
                Predecessors = new ObservableCollection<int> { 7 }
            };
            var plan = new Plan();
            // The project is added before the survey, so only the OrderBy in Dictionary puts the
            // survey on the first row.
            plan.TaskItems.Add(project);
            plan.TaskItems.Add(survey);
            plan.Calendar = new PlanShedule { IsDefaultShedule = false, WorkingDays = WorkingDay.CreateDefaultWorkingWeek() };
            return plan;
        }

        private static Resource Person(int id, string name)
        {
            return ResourceExtensions.GetFakeResource(new ResourceId(id, ResourceRole.Resource), name, ResourceRole.Resource);
        }

        /// <summary>
        /// The dictionary TasksReportBase.DoReport hands to the template: the filtered works in sort order.
        /// </summary>
        private class WorksReport : NorrovioReport
        {
            public WorksReport(Plan plan) : base(plan)
            {
            }

            /// <summary>
            /// Lists works that pass FilterTasks, in SortOrder, while the whole plan is passed
            /// alongside.
            /// </summary>
            public Dictionary<string, object> Dictionary() =>
                CreateOutputDictionary(Plan, FilterTasks(Plan.TaskItems).OrderBy(x => x.SortOrder).ToList());
        }
    }
}
