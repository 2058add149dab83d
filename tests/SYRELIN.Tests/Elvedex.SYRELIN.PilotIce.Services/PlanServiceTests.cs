/*
 * Exercises IPlanService over a fresh PilotServices. The tests create a plan and read it back,
 * save an edited copy, merge two saves of copies loaded at the same time, and move a plan between
 * the folders of PlanServiceFolder. Every test builds its plan with NewPlan and finds it again by
 * plan.SaveId. Each save passes the result of CheckPlanOut for the plan being saved.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class PlanServiceTests
    {
        /// <summary>
        /// Gives a planned plan authored by the admin, with one work, Survey, task id 1, that
        /// starts with the plan.
        /// </summary>
        private static Plan NewPlan(PilotServices services, string name)
        {
            var plan = new Plan
            {
                ProjectName = name,
                AutorId = new ResourceId(services.Admin.Id, ResourceRole.Resource),
                State = PlanState.Planned,
                BaseStartTime = new DateTime(2024, 3, 4)
            };
            plan.TaskItems.Add(new Work { TaskId = 1, TaskName = "Survey", StartTime = new DateTime(2024, 3, 4) });
            return plan;
        }

        [Fact]
        public async Task CreatedPlanIsSavedAndReadBack()
        {
            var services = await PilotServices.CreateAsync();
            var planService = services.Get<IPlanService>();
            var plan = NewPlan(services, "Bridge");

            await planService.CreatePlanAsync(plan);
            var infos = await planService.GetPlansInfosAsync(PlanServiceFolder.Actual);
            // A newly created plan in the Planned state is listed in the Actual folder.
            Assert.Equal(new[] { "Bridge" }, infos.Select(i => i.Name));

            var loaded = await planService.GetPlanAsync(plan.SaveId);
            loaded.TaskItems.Add(new Work { TaskId = 2, TaskName = "Design", StartTime = new DateTime(2024, 3, 11) });
            // CheckPlanOut runs while the argument is evaluated, so before the save; SavePlanAsync
            // reports success with true.
            Assert.True(await planService.SavePlanAsync(loaded, planService.CheckPlanOut(loaded)));

            var reloaded = await planService.GetPlanAsync(plan.SaveId);
            Assert.Equal("Bridge", reloaded.ProjectName);
            // Works come back in the order they were added.
            Assert.Equal(new[] { "Survey", "Design" }, reloaded.TaskItems.Select(w => w.TaskName));
        }

        /// <summary>
        /// Two users save their edits of the same plan one after the other; the second save
        /// merges with what the first stored instead of overwriting it.
        /// </summary>
        [Fact]
        public async Task ConcurrentEditsOfAPlanAreBothKept()
        {
            var services = await PilotServices.CreateAsync();
            var planService = services.Get<IPlanService>();
            var plan = NewPlan(services, "Bridge");
            await planService.CreatePlanAsync(plan);
            var first = await planService.GetPlanAsync(plan.SaveId);
            // Both copies are read before either is saved, so the second does not hold the first's
            // new work.
            var second = await planService.GetPlanAsync(plan.SaveId);

            first.TaskItems.Add(new Work { TaskId = 2, TaskName = "Design", StartTime = new DateTime(2024, 3, 11) });
            Assert.True(await planService.SavePlanAsync(first, planService.CheckPlanOut(first)));
            // Single holds because the second copy still has only the original work.
            second.TaskItems.Single().TaskName = "Site survey";
            Assert.True(await planService.SavePlanAsync(second, planService.CheckPlanOut(second)));

            var reloaded = await planService.GetPlanAsync(plan.SaveId);
            // The rename from the second save and the work added by the first both survive, in
            // this order.
            Assert.Equal(new[] { "Site survey", "Design" }, reloaded.TaskItems.Select(w => w.TaskName));
        }

        [Fact]
        public async Task PlanMovesThroughLaunchArchiveDeleteAndRestore()
        {
            var services = await PilotServices.CreateAsync();
            var planService = services.Get<IPlanService>();
            var plan = NewPlan(services, "Tunnel");
            await planService.CreatePlanAsync(plan);

            // Returns the first PlanServiceFolder, in enum order, whose list holds the plan's id,
            // or null when none does.
            async Task<string> FolderOfPlan()
            {
                foreach (PlanServiceFolder folder in Enum.GetValues(typeof(PlanServiceFolder)))
                {
                    if ((await planService.GetPlansInfosAsync(folder)).Any(i => i.Id == plan.SaveId))
                    {
                        return folder.ToString();
                    }
                }

                return null;
            }

            plan.State = PlanState.Started;
            // Started is set without a check-out; the archive and restore steps below pass one.
            await planService.UpdatePlanStateAsync(plan);
            Assert.Equal("Actual", await FolderOfPlan());
            Assert.Equal(PlanState.Started, (await planService.GetPlanAsync(plan.SaveId)).PlanInfo.State);

            plan.State = PlanState.Archived;
            await planService.UpdatePlanStateAsync(plan, planService.CheckPlanOut(plan));
            Assert.Equal("Archived", await FolderOfPlan());

            await planService.MovePlanToDeletedAsync(plan);
            Assert.Equal("Deleted", await FolderOfPlan());
            Assert.True((await planService.GetPlanAsync(plan.SaveId)).IsDeleted);

            await planService.RestorePlanFromDeletedAsync(plan, planService.CheckPlanOut(plan));
            // Restoring puts the plan back in Archived, the folder it was in before deletion, and
            // clears IsDeleted.
            Assert.Equal("Archived", await FolderOfPlan());
            Assert.False((await planService.GetPlanAsync(plan.SaveId)).IsDeleted);
        }

        [Fact]
        public async Task PlanIdThatNamesNoObjectGivesNoPlan()
        {
            var services = await PilotServices.CreateAsync();

            // An id that names no stored object gives null rather than an exception.
            Assert.Null(await services.Get<IPlanService>().GetPlanAsync(Guid.NewGuid().ToString()));
        }
    }
}
