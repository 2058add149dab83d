using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.Reports.BaseReport;
using SYRELIN.Tests.DatabaseCache;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// The open plan that the works reports are composed with: its works as ShortPlanViewModel makes them, bound
    /// to the plan chart as PlanViewModel.CreateGanttModel binds them. The rest of the editor is left unbuilt:
    /// the reports read only its TaskItems, and the chart's resource pool formats assignments through a WPF
    /// control class, so the chart gets none (the reports read the works' own resource lists).
    /// The reports write dates as "dd.MM.yy" text into date cells, read in the program's Russian culture.
    /// </summary>
    public abstract class PlanEditor : IDisposable
    {
        protected static readonly Resource Ivanov = Person(31, "Иванов");
        protected static readonly Resource Petrov = Person(32, "Петров");
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        protected PlanEditor()
        {
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            ResourceCache.ClearCache();
        }

        protected static async Task<PlanViewModel> OpenAsync(params Work[] works)
        {
            await UserServiceDouble.LoadAsync(service => service.Resources = new List<Resource> { Ivanov, Petrov });
            var plan = new Plan
            {
                ProjectName = "Мост",
                Calendar = new PlanShedule { IsDefaultShedule = false, WorkingDays = WorkingDay.CreateDefaultWorkingWeek() }
            };
            foreach (var work in works)
            {
                plan.TaskItems.Add(work);
            }
            var given = works.Select(w => (Work: w, w.Resources, w.Cost, w.RealCost)).ToList();
            var editor = (PlanViewModel)RuntimeHelpers.GetUninitializedObject(typeof(PlanViewModel));
            editor.TaskItems = await (await ShortPlanViewModel.CreateAsync(plan, null)).GetTaskItemsAsync();
            new DataBoundPlanGantt(editor.TaskItems.Cast<IPlanActivityBoundObject>().ToList(), works.Min(w => w.StartTime), works.Max(w => w.StartTime),
                null, plan.Calendar.Schedule, null, w => editor.TaskItems.Add((WorkViewModel)w), w => editor.TaskItems.Remove((WorkViewModel)w));
            // Without a pool the chart writes back empty assignments and recounts the costs from them: the works
            // get back what the test gave them, as the chart over the pool leaves them.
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
            return columns.Select(c => (object)sheet.Cell(row, c).Value).ToArray();
        }

        private static Resource Person(int id, string name)
        {
            return ResourceExtensions.GetFakeResource(new ResourceId(id, ResourceRole.Resource), name, ResourceRole.Resource);
        }
    }
}
