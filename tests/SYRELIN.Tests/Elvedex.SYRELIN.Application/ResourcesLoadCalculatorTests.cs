/*
 * Checks that the resources load calculator adds up the minutes of an employee's works for one day
 * and compares the total with his calendar. The test sets up one employee as the only member of
 * the user double's department and makes him the current user. It then refreshes the resource
 * cache and builds a running plan with two of his works on a Monday. The shared calculator runs
 * over that single day, and the test reads back its resource lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
    /// Dashboard "Resources": the load of an employee's day sums the hours of his works in
    /// running plans against the hours of his calendar.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class ResourcesLoadCalculatorTests
    {
        /// <summary>
        /// Works of 4 h 30 min and 3 h 30 min on one 8-hour day fill it: the employee is neither
        /// underused nor overloaded that day.
        /// </summary>
        [Fact]
        public async Task MinutesOfTheWorksCountInTheDayLoad()
        {
            Resource worker = ResourceExtensions.GetFakeResource(new ResourceId(3, ResourceRole.Resource), "Петров", ResourceRole.Resource);
            // The default working week gives the worker the working day that his works are
            // measured against.
            worker.Calendar = new ResourceShedule { WorkTime = WorkingDay.CreateDefaultWorkingWeek() };
            await UserServiceDouble.LoadAsync(service =>
            {
                UserServiceDouble.Department.Resources = new List<Resource> { worker };
                // Links the worker to the department as well as listing him under it, so he is
                // part of the department's resources.
                worker.ParentResourceId = UserServiceDouble.Department.ResourceId;
                service.CurrentUser = new SyrelinUserInfo { PrimaryResourceId = worker.ResourceId, Name = "Петров" };
            });
            // Runs after LoadAsync, so the cache picks up the new department and current user.
            await ResourceCache.RefreshCurrentUserInfoAsync();
            // 4 March 2024 is a Monday, which is a working day of the default week.
            var monday = new DateTime(2024, 3, 4);
            // The plan is Started, because only running plans count toward the load; the new Guid
            // keeps its SaveId apart from other tests' plans.
            var plan = new Plan { SaveId = Guid.NewGuid().ToString(), State = PlanState.Started, Calendar = new PlanShedule { WorkingDays = WorkingDay.CreateDefaultWorkingWeek() } };
            // Runs 08:00 to 12:30 (270 minutes).
            plan.TaskItems.Add(new Work { TaskId = 1, TaskName = "Survey", StartTime = monday.AddHours(8), DurationTicks = TimeSpan.FromMinutes(270).Ticks, Resource = worker });
            // Runs 12:30 to 16:00 (210 minutes), so the day holds 480 minutes, or 8 hours.
            plan.TaskItems.Add(new Work { TaskId = 2, TaskName = "Report", StartTime = monday.AddHours(12.5), DurationTicks = TimeSpan.FromMinutes(210).Ticks, Resource = worker });
            ShortPlanViewModel planViewModel = await ShortPlanViewModel.CreateAsync(plan, null);

            // Instance is shared, so its lists reflect the most recent call to Calculate.
            ResourcesLoadCalculator calculator = ResourcesLoadCalculator.Instance;
            // The period starts and ends on the same Monday, so only that one day is evaluated.
            calculator.Calculate(planViewModel.TaskItems.ToList(), new SyrelinTimePeriod(monday, monday, TimePeriodType.None), CancellationToken.None);

            Assert.Contains(worker, calculator.AllResources);
            Assert.DoesNotContain(worker, calculator.UnderusedResources);
            Assert.DoesNotContain(worker, calculator.OverloadedResources);
        }
    }
}
