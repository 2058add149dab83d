using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Tools.StateCalculators;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// The plan-list rules behind the state commands and the state filter, on
    /// plans of the current user's resource cache.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class ShortPlanViewModelTests
    {
        /// <summary>
        /// A plan of the given works in the given state on the default working week, with the cache's
        /// employee as the current user.
        /// </summary>
        internal static async Task<ShortPlanViewModel> PlanAsync(PlanState state, Action<Plan> setUp = null, params Work[] works)
        {
            await UserServiceDouble.LoadAsync(service => service.CurrentUser = new SyrelinUserInfo { PrimaryResourceId = UserServiceDouble.Employee.ResourceId, Name = "Employee" });
            await ResourceCache.RefreshCurrentUserInfoAsync();
            var plan = new Plan { SaveId = Guid.NewGuid().ToString(), State = state };
            foreach (Work work in works)
            {
                plan.TaskItems.Add(work);
            }
            plan.Calendar = new PlanShedule { WorkingDays = WorkingDay.CreateDefaultWorkingWeek() };
            setUp?.Invoke(plan);
            return await ShortPlanViewModel.CreateAsync(plan, null);
        }

        /// <summary>
        /// A plan in planning or with booked resources can be launched, a running one
        /// finished, a finished one archived; an archived or finished plan is no longer editable.
        /// </summary>
        [Theory]
        [InlineData(PlanState.Planned, true, false, false, true)]
        [InlineData(PlanState.Booked, true, false, false, true)]
        [InlineData(PlanState.Started, false, true, false, true)]
        [InlineData(PlanState.Finished, false, false, true, false)]
        [InlineData(PlanState.Archived, false, false, false, false)]
        public async Task StateDecidesWhichStateChangeIsOffered(PlanState state, bool canStart, bool canFinish, bool canArchive, bool editable)
        {
            ShortPlanViewModel plan = await PlanAsync(state);

            Assert.Equal(canStart, plan.CanStart);
            Assert.Equal(canFinish, plan.CanFinish);
            Assert.Equal(canArchive, plan.CanSendToArchive);
            Assert.Equal(editable, plan.IsEditableByPlanState);
        }

        /// <summary>
        /// A plan that denies the current user is hidden from the lists and offers no state
        /// change; one that only lets him read cannot be launched.
        /// </summary>
        [Fact]
        public async Task RightsOfTheCurrentUserGateTheStateChanges()
        {
            ResourceId me = UserServiceDouble.Employee.ResourceId;
            ShortPlanViewModel denied = await PlanAsync(PlanState.Planned, plan => plan.UserRights.Add(new UserRight(null, AccessLevel.Deny) { UserId = me }));
            ShortPlanViewModel readOnly = await PlanAsync(PlanState.Planned, plan => plan.UserRights.Add(new UserRight(null, AccessLevel.Read) { UserId = me }));

            Assert.True(denied.HasCurrentUserBlocked);
            Assert.False(denied.CanStart);
            Assert.False(readOnly.HasCurrentUserBlocked);
            Assert.False(readOnly.CanStart);
        }

        /// <summary>
        /// The "Plans" filter sorts actual plans by state over the period: not yet
        /// running plans are planned (and late when their base start passed), running plans
        /// whose works are all done are complete.
        /// </summary>
        [Fact]
        public async Task FilterStateFollowsThePlanStateAndItsWorks()
        {
            var period = new SyrelinTimePeriod(DateTime.Today.AddDays(-30), DateTime.Today.AddDays(30), TimePeriodType.Month);
            ShortPlanViewModel late = await PlanAsync(PlanState.Booked, plan =>
            {
                plan.BaseStartTime = DateTime.Today.AddDays(-5);
                plan.BaseEndTime = DateTime.Today.AddDays(5);
            });
            ShortPlanViewModel done = await PlanAsync(PlanState.Started, plan =>
            {
                plan.BaseStartTime = DateTime.Today.AddDays(-5);
                plan.BaseEndTime = DateTime.Today.AddDays(5);
                plan.TaskItems.Add(new Work { TaskId = 1, TaskName = "w", RealStartTime = DateTime.Today.AddDays(-4), RealEndTime = DateTime.Today.AddDays(-1) });
            });
            ShortPlanViewModel archived = await PlanAsync(PlanState.Archived);

            Assert.Equal(FilteredPlanState.Actual | FilteredPlanState.Planed | FilteredPlanState.OutOfDateStart,
                PlanStateCalculator.Instanse.GetFilteredPlanState(late, period));
            Assert.True((PlanStateCalculator.Instanse.GetFilteredPlanState(done, period) & FilteredPlanState.Complite) != 0);
            Assert.Equal(FilteredPlanState.Archived, PlanStateCalculator.Instanse.GetFilteredPlanState(archived, period));
        }
    }
}
