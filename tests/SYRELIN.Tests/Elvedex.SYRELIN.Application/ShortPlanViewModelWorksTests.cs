using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// Works added to and removed from the editor's list reach the plan's works; the editor shows sub-plans.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class ShortPlanViewModelWorksTests
    {
        /// <summary>
        /// A plan of the given works, stored and read back; each leading space of a name puts the work one level deeper.
        /// </summary>
        internal static async Task<ShortPlanViewModel> OpenAsync(PilotServices pilot, params string[] works)
        {
            var plan = new Plan
            {
                ProjectName = "Bridge", AutorId = new ResourceId(pilot.Admin.Id, ResourceRole.Resource), State = PlanState.Planned,
                Calendar = new PlanShedule { WorkingDays = WorkingDay.CreateDefaultWorkingWeek() }
            };
            for (int i = 0; i < works.Length; i++)
            {
                plan.TaskItems.Add(new Work { TaskId = i + 1, TaskName = works[i].Trim(), IndentLevel = works[i].Length - works[i].TrimStart().Length, StartTime = new DateTime(2024, 3, 4 + i) });
            }
            await pilot.Get<IPlanService>().CreatePlanAsync(plan);
            return await ShortPlanViewModel.CreateAsync(await pilot.Get<IPlanService>().GetPlanAsync(plan.SaveId), pilot.Services);
        }

        /// <summary>
        /// The editor's collection handler copies a work added to its list into the plan's list, once, and takes a
        /// removed one out; the editor's project row is not one of the plan's works.
        /// </summary>
        [Fact]
        public async Task WorkAddedOrRemovedInTheEditorReachesThePlanOnce()
        {
            var pilot = await PilotServices.CreateAsync();
            ShortPlanViewModel plan = await OpenAsync(pilot, "Survey", "Permit");
            PlanViewModel editor = await PlanViewModel.CreateAsync(plan, false, null, PlanListNavigationState.Plans, pilot.Services);

            editor.TaskItems.Add(new WorkViewModel(new Work { TaskId = 3, TaskName = "Design" }, plan));
            editor.TaskItems.Remove(editor.TaskItems.Single(work => work.TaskName == "Permit"));

            Assert.Equal(new[] { "Survey", "Design" }, plan.TaskItems.Select(work => work.TaskName));
        }

        /// <summary>
        /// The editor shown on a plan shows the works of its sub-plan under the sub-plan's root work; they are
        /// not the plan's own, and loading them leaves the plan unchanged (nothing to back up). An editor that counts
        /// resource loads over the plan list's plan loads no sub-plan and leaves the works it shares as they are.
        /// </summary>
        [Fact]
        public async Task OpenedPlanShowsItsSubplansWorks()
        {
            var pilot = await PilotServices.CreateAsync();
            ShortPlanViewModel subplan = await OpenAsync(pilot, "Foundation");
            ShortPlanViewModel plan = await OpenAsync(pilot, "Survey");
            plan.TaskItems[0].SubPlanId = subplan.SaveId;

            PlanViewModel counting = await PlanViewModel.CreateAsync(plan, false, pilot.Services);
            Assert.DoesNotContain(counting.TaskItems, work => work.TaskName == "Foundation");
            Assert.Equal(0, plan.TaskItems[0].IndentLevel);

            PlanViewModel editor = await PlanViewModel.CreateAsync(plan, false, null, PlanListNavigationState.Plans, pilot.Services);

            WorkViewModel root = Assert.Single(plan.TaskItems);
            Assert.Equal(new[] { "Foundation" }, root.PlanActivity.ChildActivities.Select(activity => activity.Title));
            Assert.False((bool)typeof(PlanViewModel).GetField("_allowSave", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor));
        }
    }
}
