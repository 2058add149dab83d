/*
 * Checks the plan-statistics report's output dictionary and both of its templates, filled through
 * TemplateReportRunner. Each test first loads the resource cache with two people whose
 * descriptions name their role groups, then sets the current user directly from the roles given.
 * The Word test grants finance read permission, and its output shows the cost figure. Dispose
 * clears the static cache after every test. The plan's three works are added out of sort order.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.BaseReport;
using Elvedex.SYRELIN.Reports.PlanStatistics;
using SYRELIN.Tests.DatabaseCache;
using SYRELIN.Tests.OutputDocumentation;
using Xunit;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// Shares the ResourceCache collection, so the static cache and user field are not touched by
    /// tests running in parallel.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class PlanStatisticsReportTests : IDisposable
    {
        /// <summary>
        /// The description matches the group the person is counted under: ГИП under ГИПы,
        /// Инженер-конструктор under Инженеры.
        /// </summary>
        private static readonly Resource Gip = NewResource(11, "Петров", "ГИП");
        private static readonly Resource Engineer = NewResource(12, "Иванов", "Инженер-конструктор");

        [Fact]
        public async Task TheWordTemplateGetsTheCountsInvolvementAndWorkLines()
        {
            // The finance read permission is what lets the cost line carry its figure.
            await LoadCacheAsync(FinanceRole(ReadWritePermissionValue.Read));
            var report = new StatisticsReport(NewPlan());

            var file = TemplateReportRunner.Fill(report, OutputPluginType.Word, report.Dictionary());

            var lines = TemplateFiles.ReadWordLines(file);
            Assert.Equal("План Б", lines[0]);
            // works: total, finished, unfinished; subworks: finished, unfinished
            Assert.Contains("Работы|3|1|2", lines);
            // Subworks have no total cell: it is empty, followed by 0 finished and 1 unfinished.
            Assert.Contains("Подработы||0|1", lines);
            // involvement: people, works, subworks
            Assert.Contains("ГИПы|1|1|0", lines);
            // A group with nobody in it still keeps its line, with zeros.
            Assert.Contains("Руководители|0|0|0", lines);
            Assert.Contains("Инженеры|1|1|1", lines);
            Assert.Contains("Работ в плане|3", lines);
            // One of three works finished gives 33%.
            Assert.Contains("Завершена|33%", lines);
            // 350 is 100 + 250, the costs of Проект and Чертёж; the summary Раздел's own 1000 is
            // not added.
            Assert.Contains("Стоимость|350", lines);
            // A work line is name, dash, percent and assignee; Проект reaches 100% through its
            // actual dates, with no percent set.
            Assert.Contains("Проект - 100% Петров", lines);
            // A work without resources keeps a trailing space after the percent.
            Assert.Contains("Раздел - 0% ", lines);
            Assert.Contains("Чертёж - 40% Иванов", lines);
        }

        [Fact]
        public async Task TheExcelTemplateGetsTheSameTagsAndHidesTheCostWithoutFinanceRights()
        {
            // No roles are passed, so the user gets no finance permission.
            await LoadCacheAsync();
            var report = new StatisticsReport(NewPlan());

            var file = TemplateReportRunner.Fill(report, OutputPluginType.Excel, report.Dictionary());

            Assert.Equal("План Б", TemplateFiles.ReadExcelCell(file, "A1"));
            Assert.Equal("3", TemplateFiles.ReadExcelCell(file, "B4"));
            Assert.Equal("1", TemplateFiles.ReadExcelCell(file, "B8"));
            Assert.Equal("0", TemplateFiles.ReadExcelCell(file, "B14"));
            Assert.Equal("Проект - 100% Петров", TemplateFiles.ReadExcelCell(file, "A17"));
            Assert.Equal("Чертёж - 40% Иванов", TemplateFiles.ReadExcelCell(file, "A19"));
            using (var workbook = new ClosedXML.Excel.XLWorkbook(file))
            {
                // The Data table's range covers exactly the three work lines, A17 to B19.
                Assert.Equal("A17:B19", workbook.Worksheet(1).Table("Data").RangeAddress.ToString());
            }
        }

        [Fact]
        public async Task AnEmptyPlanKeepsOneEmptyWorkLineAndAZeroPercent()
        {
            await LoadCacheAsync();
            var report = new StatisticsReport(new Plan { ProjectName = "Пустой" });

            var dictionary = report.Dictionary();

            Assert.Equal(new[] { string.Empty }, dictionary["TASK_DESCRIPTION"]);
            // TASKS_COUNT stays the integer 0 and is not padded like the sequence keys.
            Assert.Equal(0, dictionary["TASKS_COUNT"]);
            // With no works the percent is written as 0%.
            Assert.Equal("0%", dictionary["COMPLETED_WORK_PERCENT"]);
        }

        public void Dispose()
        {
            ResourceCache.ClearCache();
        }

        /// <summary>
        /// Three works: a finished one of the GIP, a summary work and its unfinished subwork of the engineer.
        /// </summary>
        private static Plan NewPlan()
        {
            // Finished by its actual dates; the only work assigned to the ГИП.
            var project = new Work
            {
                TaskId = 1, TaskName = "Проект", SortOrder = 1, Cost = 100, TaskInfo = new TaskInfo(),
                Resources = Gip.ResourceId.Serialize(), RealStartTime = new DateTime(2024, 1, 8), RealEndTime = new DateTime(2024, 1, 9)
            };
            // Summary work of Чертёж, with no resources and no percent, so its line reads 0% with
            // a blank assignee.
            var section = new Work { TaskId = 2, TaskName = "Раздел", SortOrder = 2, Cost = 1000, TaskInfo = new TaskInfo() };
            var drawing = new Work
            {
                TaskId = 3, TaskName = "Чертёж", SortOrder = 3, Cost = 250, TaskInfo = new TaskInfo(),
                Resources = Engineer.ResourceId.Serialize(), ComplitePercent = 40, ParentTask = section
            };
            // The parent link is set both ways: ParentTask on the child and ChildTasks on the
            // section.
            section.ChildTasks = new List<Work> { drawing };
            var plan = new Plan { ProjectName = "План Б" };
            // The works are added as Чертёж, Проект, Раздел, so the Excel test's A17 and A19 show
            // that lines follow SortOrder.
            plan.TaskItems.Add(drawing);
            plan.TaskItems.Add(project);
            plan.TaskItems.Add(section);
            return plan;
        }

        private static Role FinanceRole(ReadWritePermissionValue value)
        {
            // A role with a fresh id and only the finance permission, set to the given value.
            var role = new Role(new Id(Guid.NewGuid()));
            role.Permissions[PermissionType.Finance] = new FinancePermission(value);
            return role;
        }

        private static async Task LoadCacheAsync(params Role[] roles)
        {
            // The current user is the engineer, as both id and primary resource.
            var user = new SyrelinUserInfo { Id = Engineer.ResourceId, PrimaryResourceId = Engineer.ResourceId };
            // Permissions are aggregated from the passed roles; with none, no finance right is
            // granted.
            user.AggregatePermissions(roles);
            // The double's resource list is set to exactly the two people before loading, so the
            // cache knows them and no others.
            await UserServiceDouble.LoadAsync(service => service.Resources = new List<Resource> { Gip, Engineer });
            // ResourceCache's refresh of the user goes through GetCurrentUser, whose body names WPF's
            // MessageBox and so cannot be compiled here: the user info is put in its field directly.
            typeof(ResourceCache).GetField("_currentUserInfo", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, user);
        }

        private static Resource NewResource(int id, string name, string description)
        {
            var resource = ResourceExtensions.GetFakeResource(new ResourceId(id, ResourceRole.Resource), name, ResourceRole.Resource);
            resource.Description = description;
            return resource;
        }

        private class StatisticsReport : PlanStatisticsReport
        {
            private readonly Plan _plan;

            public StatisticsReport(Plan plan) : base(plan)
            {
                // Kept so Dictionary can pass the same plan to CreateOutputDictionary.
                _plan = plan;
            }

            public Dictionary<string, object> Dictionary() => CreateOutputDictionary(_plan);
        }
    }
}
