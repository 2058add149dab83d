using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Reports.BaseReport;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// The plan editor that the works reports are composed with, opened as the program opens it (PlanViewModel.CreateAsync
    /// over stubs/PilotHost, whose department gets the people Иванов and Петров): its list starts with the plan's project
    /// row, and the works stand one level below it. The chart's resource pool is the host's people, and it formats a
    /// work's assignments through a WPF control class (023 ConverterUtils.AllocationUnitText names 006 GanttBase), which
    /// does not load here: so the works are opened without their resources and get them back afterwards (the reports
    /// read the works' own resource lists).
    /// The reports write dates as "dd.MM.yy" text into date cells, read in the program's Russian culture.
    /// </summary>
    public abstract class PlanEditor : IAsyncLifetime
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        private PilotServices _pilot;

        protected Resource Ivanov { get; private set; }

        protected Resource Petrov { get; private set; }

        protected PlanEditor()
        {
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        }

        public async Task InitializeAsync()
        {
            _pilot = await PilotServices.CreateAsync();
            _pilot.Client.AddPerson("ivanov", "Иванов", false, _pilot.Client.AddOrganisationUnit("Инженер", _pilot.Department.Id, true).Id);
            _pilot.Client.AddPerson("petrov", "Петров", false, _pilot.Client.AddOrganisationUnit("Техник", _pilot.Department.Id, true).Id);
            await ResourceCache.RefreshResourcesAsync();
            Ivanov = ResourceCache.AllResourcesList.Single(resource => resource.Name == "Иванов");
            Petrov = ResourceCache.AllResourcesList.Single(resource => resource.Name == "Петров");
        }

        public Task DisposeAsync()
        {
            CultureInfo.CurrentCulture = _culture;
            ResourceCache.ClearCache();
            return Task.CompletedTask;
        }

        protected async Task<PlanViewModel> OpenAsync(params Work[] works)
        {
            var plan = new Plan
            {
                ProjectName = "Мост",
                Calendar = new PlanShedule { IsDefaultShedule = false, WorkingDays = WorkingDay.CreateDefaultWorkingWeek() }
            };
            var given = works.Select(w => (Work: w, w.Resources, w.Cost, w.RealCost)).ToList();
            foreach (var work in works)
            {
                work.Resources = null;
                plan.TaskItems.Add(work);
            }
            var editor = await PlanViewModel.CreateAsync(await ShortPlanViewModel.CreateAsync(plan, _pilot.Services), false, null, PlanListNavigationState.Plans, _pilot.Services);
            // The works get back their resources, and the costs that the chart recounted from no assignment.
            foreach (var work in given)
            {
                work.Work.Resources = work.Resources;
                work.Work.Cost = work.Cost;
                work.Work.RealCost = work.RealCost;
            }
            return editor;
        }

        /// <summary>
        /// A work on the default calendar (8-17 with an hour's lunch), its effort as long as its duration.
        /// </summary>
        protected static Work Work(int id, string name, DateTime start, double hours, Resource resource = null)
        {
            return new Work
            {
                TaskId = id, SortOrder = id, TaskName = name, StartTime = start, Duration = TimeSpan.FromHours(hours),
                Effort = hours, Resources = resource?.ResourceId.Serialize()
            };
        }

        protected static void AddChild(Work parent, Work child)
        {
            child.IndentLevel = parent.IndentLevel + 1;
            child.ParentTask = parent;
            parent.ChildTasks = new List<Work> { child };
        }

        protected static string RunReport(HorizontalReportBase report)
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            HorizontalReportRunner.Run(report, file);
            return file;
        }

        protected static object[] Cells(IXLWorksheet sheet, int row, params int[] columns)
        {
            return columns.Select(c => sheet.Cell(row, c).Value).ToArray();
        }
    }
}
