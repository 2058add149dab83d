using System;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// Baselines of a plan as the base-plans dialog edits them.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class BasePlanListViewModelTests
    {
        /// <summary>
        /// An added base plan is stored in the plan; updating the ticked one takes every work's
        /// current dates as its baseline; deleting the ticked ones removes them from the plan.
        /// </summary>
        [Fact]
        public async Task BaselinesAreAddedTakenFromTheWorksAndDeleted()
        {
            ShortPlanViewModel planViewModel = await ShortPlanViewModelTests.PlanAsync(PlanState.Planned, null,
                new Work { TaskId = 1, TaskName = "Survey", StartTime = new DateTime(2024, 3, 4, 9, 0, 0), DurationTicks = TimeSpan.FromHours(8).Ticks },
                new Work { TaskId = 2, TaskName = "Design", StartTime = new DateTime(2024, 3, 5, 9, 0, 0), DurationTicks = TimeSpan.FromHours(16).Ticks });
            Plan plan = planViewModel.Model;
            var dialog = new BasePlanListViewModel(planViewModel);

            dialog.AddBasePlanCommand.Execute(null);
            BasePlan stored = Assert.Single(plan.BasePlans);
            Assert.False(dialog.UpdateBasePlanCommand.CanExecute(null));

            dialog.BasePlans.Single().IsChecked = true;
            dialog.UpdateBasePlanCommand.Execute(null);
            Assert.Equal(2, planViewModel.TaskItems.Count);
            foreach (WorkViewModel work in planViewModel.TaskItems)
            {
                SyrelinTimePeriod baseline = plan.TaskItems.Single(task => task.TaskId == work.TaskID).Baselines[stored.Id];
                Assert.Equal(work.StartTime, baseline.BeginDate);
                Assert.Equal(work.EndTime, baseline.EndDate);
            }

            dialog.DeleteBasePlansCommand.Execute(null);
            Assert.Empty(plan.BasePlans);
        }
    }
}
