using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotICE.Integrator.Plugins;
using Xunit;

namespace SYRELIN.Tests.PilotIceIntegrator
{
    /// <summary>
    /// The work that a Pilot task opens in its plan. The rule is SyrelinPlugin's own
    /// (private, reached by reflection: the rest of the path builds WPF views).
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class SyrelinPluginTests
    {
        private static readonly Guid SurveyId = Guid.NewGuid();
        private static readonly Id DesignTask = new Id(Guid.NewGuid());
        private static readonly Id EstimateTask = new Id(Guid.NewGuid());

        private static async Task<string> TakeWorkAsync(Guid workId, Id taskId, string subject)
        {
            var plan = new Plan { SaveId = Guid.NewGuid().ToString() };
            plan.TaskItems.Add(new Work { GuidId = SurveyId, TaskName = "Survey" });
            plan.TaskItems.Add(new Work { TaskName = "Design", OuterTaskId = DesignTask });
            plan.TaskItems.Add(new Work { TaskName = "Estimate", OuterTaskToPlanningId = EstimateTask });
            plan.TaskItems.Add(new Work { TaskName = "Approval" });
            var shortPlan = await ShortPlanViewModel.CreateAsync(plan, null);
            var task = new TaskInfo { WorkId = workId, Id = taskId, Subject = subject, PlanName = "Alpha" };

            var plugin = RuntimeHelpers.GetUninitializedObject(typeof(SyrelinPlugin));
            var takeWork = typeof(SyrelinPlugin).GetMethod("TakeWorkViewModel", BindingFlags.NonPublic | BindingFlags.Instance);
            return ((WorkViewModel)takeWork.Invoke(plugin, new object[] { shortPlan, task }))?.TaskName;
        }

        /// <summary>
        /// The work id wins over the outer task id, that over the planning task id, that over the
        /// name, which is the task subject without its " [plan]" suffix.
        /// </summary>
        [Fact]
        public async Task WorkIsMatchedByWorkIdThenTaskIdsThenName()
        {
            Assert.Equal("Survey", await TakeWorkAsync(SurveyId, DesignTask, "Design [Alpha]"));
            Assert.Equal("Design", await TakeWorkAsync(Guid.NewGuid(), DesignTask, "Estimate [Alpha]"));
            Assert.Equal("Estimate", await TakeWorkAsync(Guid.NewGuid(), EstimateTask, "Approval [Alpha]"));
            Assert.Equal("Approval", await TakeWorkAsync(Guid.NewGuid(), new Id(Guid.NewGuid()), "Approval [Alpha]"));
        }

        /// <summary>
        /// Only the suffix of the task's own plan goes: a task of another plan finds no work.
        /// </summary>
        [Fact]
        public async Task NoWorkWhenNothingMatches()
        {
            Assert.Null(await TakeWorkAsync(Guid.NewGuid(), new Id(Guid.NewGuid()), "Approval [Beta]"));
        }
    }
}
