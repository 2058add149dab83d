using System;
using System.Linq;
using System.Threading.Tasks;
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
    /// Jobs 3.1, 3.2, 3.4, 3.5: works added to and removed from the plan's view models reach the saved plan; the editor shows sub-plans.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class ShortPlanViewModelWorksTests
    {
        internal static async Task<ShortPlanViewModel> OpenAsync(PilotServices pilot, params string[] works)
        {
            var plan = new Plan
            {
                ProjectName = "Bridge", AutorId = new ResourceId(pilot.Admin.Id, ResourceRole.Resource), State = PlanState.Planned,
                Calendar = new PlanShedule { WorkingDays = WorkingDay.CreateDefaultWorkingWeek() }
            };
            for (int i = 0; i < works.Length; i++)
            {
                plan.TaskItems.Add(new Work { TaskId = i + 1, TaskName = works[i], StartTime = new DateTime(2024, 3, 4 + i) });
            }
            await pilot.Get<IPlanService>().CreatePlanAsync(plan);
            return await ShortPlanViewModel.CreateAsync(await pilot.Get<IPlanService>().GetPlanAsync(plan.SaveId), pilot.Services);
        }

        [Fact]
        public async Task AddedAndRemovedWorksAreSavedInTheirOrder()
        {
            var pilot = await PilotServices.CreateAsync();
            ShortPlanViewModel plan = await OpenAsync(pilot, "Survey", "Design", "Build");
            plan.TaskItems.Insert(1, new WorkViewModel(new Work { TaskId = 4, TaskName = "Permit" }, plan));
            plan.TaskItems.Remove(plan.TaskItems.Single(work => work.TaskName == "Design"));
            plan.SynchTaskItems();

            var planService = pilot.Get<IPlanService>();
            Transaction transaction = planService.CheckPlanOut(plan.Model);
            Assert.True(await planService.SavePlanAsync(plan.Model, transaction));
            planService.CheckPlanIn(transaction);

            Plan reloaded = await planService.GetPlanAsync(plan.SaveId);
            Assert.Equal(new[] { "Survey", "Permit", "Build" }, reloaded.TaskItems.Select(work => work.TaskName));
        }

        /// <summary>
        /// The editor's collection handler copies a work added to its list into the plan's list, once.
        /// </summary>
        [Fact]
        public async Task WorkAddedInTheEditorReachesThePlanOnce()
        {
            var pilot = await PilotServices.CreateAsync();
            ShortPlanViewModel plan = await OpenAsync(pilot, "Survey");
            PlanViewModel editor = await PlanViewModel.CreateAsync(plan, false, pilot.Services);

            editor.TaskItems.Add(new WorkViewModel(new Work { TaskId = 2, TaskName = "Design" }, plan));

            Assert.Equal(new[] { "Survey", "Design" }, plan.TaskItems.Select(work => work.TaskName));
        }

        /// <summary>
        /// Job 3.1: opening a plan shows the works of its sub-plan under the sub-plan's root work; they are not the plan's own.
        /// </summary>
        [Fact]
        public async Task OpenedPlanShowsItsSubplansWorks()
        {
            var pilot = await PilotServices.CreateAsync();
            ShortPlanViewModel subplan = await OpenAsync(pilot, "Foundation");
            ShortPlanViewModel plan = await OpenAsync(pilot, "Survey");
            plan.TaskItems[0].SubPlanId = subplan.SaveId;
            plan.SynchTaskItems();

            PlanViewModel editor = await PlanViewModel.CreateAsync(plan, false, pilot.Services);

            Assert.Equal(new[] { "Foundation" }, editor.TaskItems.Skip(1).Select(work => work.TaskName));
            Assert.Single(plan.TaskItems);
        }
    }
}
