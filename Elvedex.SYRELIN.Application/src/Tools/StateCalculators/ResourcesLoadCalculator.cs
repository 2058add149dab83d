/*
 * Sorts employee resources into dashboard collections by how heavily their tasks load them over a
 * time period. Calculate groups the given tasks by resource, keeping those from started or booked
 * plans that fall inside the period. It then walks each date of the period for every employee
 * resource in ResourceCache and files the resource as Free on a calendar exception day, or as
 * Overloaded or Underused by comparing summed task hours with calendar work hours.
 * GetResourcesCollection reads the collections by state. TimePeriodForResources builds periods for
 * callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.DashBoard;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.Tools.StateCalculators
{
    public class ResourcesLoadCalculator : IDisposable
    {
        /// <summary>
        /// Single shared instance; the constructor is private, so all callers see the same four
        /// collections.
        /// </summary>
        public static ResourcesLoadCalculator Instance { get; } = new ResourcesLoadCalculator();

        /// <summary>
        /// Serialises Calculate so two runs cannot interleave their replacement and filling of the
        /// collections.
        /// </summary>
        private readonly object _calculateLocking = new object();

        private ResourcesLoadCalculator()
        {
            // Empty collections exist from construction, so readers get non-null values before the
            // first Calculate.
            AllResources = new DashBoardResourcesCollection(ResourceLoadingState.All);
            UnderusedResources = new DashBoardResourcesCollection(ResourceLoadingState.Underused);
            OverloadedResources = new DashBoardResourcesCollection(ResourceLoadingState.Overloaded);
            FreeResources = new DashBoardResourcesCollection(ResourceLoadingState.Free);
        }

        public DashBoardResourcesCollection AllResources { get; private set; }
        public DashBoardResourcesCollection UnderusedResources { get; private set; }
        public DashBoardResourcesCollection OverloadedResources { get; private set; }
        public DashBoardResourcesCollection FreeResources { get; private set; }

        public void Calculate(List<WorkViewModel> taskList, SyrelinTimePeriod timePeriod, CancellationToken token)
        {
            lock (_calculateLocking)
            {
                // Tasks are filtered and grouped once per call, then looked up per resource inside
                // the loop.
                Dictionary<ResourceId, List<WorkViewModel>> taskByResourceDictionary = GetActualTasksByResource(taskList, timePeriod);

                // Fresh instances replace the old ones instead of clearing them, so a reference
                // obtained earlier keeps the previous run's contents.
                UnderusedResources = new DashBoardResourcesCollection(ResourceLoadingState.Underused);
                OverloadedResources = new DashBoardResourcesCollection(ResourceLoadingState.Overloaded);
                FreeResources = new DashBoardResourcesCollection(ResourceLoadingState.Free);
                // Only employee resources from the cache are considered; the loop below iterates a
                // ToList copy of this collection.
                AllResources = new DashBoardResourcesCollection(ResourceCache.AllowedResourcesList.Where(r => r.IsEmployee).ToList(), ResourceLoadingState.All);

                foreach (var resource in AllResources.ToList())
                {
                    bool isUnderused = false;
                    bool isOverloaded = false;
                    bool isFree = false;

                    List<WorkViewModel> actualTaskList;
                    // A resource with no matching tasks gets an empty list, so on a day with 8
                    // calendar hours its sum of 0 makes it Underused, and on a 0-hour day it
                    // counts as FullLoaded.
                    if (!taskByResourceDictionary.TryGetValue(resource.ResourceId, out actualTaskList))
                    {
                        actualTaskList = new List<WorkViewModel>();
                    }

                    // The loop covers DaysCount + 1 dates starting at BeginDate, e.g. DaysCount 6
                    // checks seven dates.
                    for (int d = 0; d <= timePeriod.DaysCount; d++)
                    {
                        // Cancellation throws after the collections were already replaced, so they
                        // hold only the resources processed so far.
                        token.ThrowIfCancellationRequested();
                        DateTime date = timePeriod.BeginDate.AddDays(d).Date;

                        // Once a resource is marked free, later days skip this check and go
                        // through the load calculation even if they are exception days.
                        if (!isFree && IsFreeResource(resource, date))
                        {
                            FreeResources?.Add(resource);
                            isFree = true;
                        }
                        else
                        {
                            var state = CalculateResourceLoadingState(resource, date, actualTaskList);

                            if (!isOverloaded && state == ResourceLoadingState.Overloaded)
                            {
                                OverloadedResources?.Add(resource);
                                isOverloaded = true;
                            }

                            if (!isUnderused && state == ResourceLoadingState.Underused)
                            {
                                UnderusedResources?.Add(resource);
                                isUnderused = true;
                            }
                        }

                        // Stops scanning days once the resource is in all three collections;
                        // FullLoaded days set no flag.
                        if (isFree && isOverloaded && isUnderused)
                        {
                            break;
                        }
                    }
                    // Checked again between resources so an empty period still honours
                    // cancellation.
                    token.ThrowIfCancellationRequested();
                }
            }
        }

        private static Dictionary<ResourceId, List<WorkViewModel>> GetActualTasksByResource(List<WorkViewModel> taskList, SyrelinTimePeriod timePeriod)
        {
            Dictionary<ResourceId, List<WorkViewModel>> actualTaskDictionary = new Dictionary<ResourceId, List<WorkViewModel>>();
            foreach (WorkViewModel taskViewModel in taskList)
            {
                var task = taskViewModel;

                // Only tasks whose parent plan is Started or Booked count toward load.
                if (task.ParentPlan.State == PlanState.Started || task.ParentPlan.State == PlanState.Booked)
                {
                    if (IntervalCalculator.Instanse.IsInTimeIntervalWithoutBounds(task, timePeriod))
                    {
                        // Tasks without an assigned resource cannot be attributed and are dropped.
                        if (taskViewModel.Resource != null)
                        {
                            ResourceId key = taskViewModel.Resource.ResourceId;
                            if (actualTaskDictionary.TryGetValue(key, out List<WorkViewModel> taskViewModelList))
                            {
                                taskViewModelList.Add(taskViewModel);
                            }
                            else
                            {
                                actualTaskDictionary[key] = new List<WorkViewModel> { taskViewModel };
                            }
                        }
                    }
                }
            }
            return actualTaskDictionary;
        }

        /// <summary>
        /// An unknown state yields a new empty All collection that Calculate never fills.
        /// </summary>
        public DashBoardResourcesCollection GetResourcesCollection(ResourceLoadingState state)
        {
            switch (state)
            {
                case ResourceLoadingState.All:
                    return AllResources;
                case ResourceLoadingState.Underused:
                    return UnderusedResources;
                case ResourceLoadingState.Overloaded:
                    return OverloadedResources;
                case ResourceLoadingState.Free:
                    return FreeResources;
                default:
                    return new DashBoardResourcesCollection(ResourceLoadingState.All);
            }
        }

        /// <summary>
        /// For Past, EndDate is the latest TasksEndTime among ActualPlans, but no earlier than
        /// yesterday. Other types use GetPeriodFromType. In both cases BeginDate is then forced to
        /// today, so a Past period whose plans all ended earlier runs from today back to yesterday.
        /// </summary>
        public static SyrelinTimePeriod TimePeriodForResources(TimePeriodType periodType)
        {
            SyrelinTimePeriod resourcesTimePeriod = new SyrelinTimePeriod(DateTime.Today, DateTime.Today, periodType);
            if (periodType == TimePeriodType.Past)
            {
                DateTime endDate = DateTime.Today.Subtract(TimeSpan.FromDays(1));
                foreach (ShortPlanViewModel plan in PlanListViewModel.ActualPlans)
                {
                    if (plan.TasksEndTime.HasValue)
                    {
                        DateTime planEndDate = plan.TasksEndTime.Value;
                        if (planEndDate > endDate)
                        {
                            endDate = planEndDate;
                        }
                    }
                }
                resourcesTimePeriod.EndDate = endDate;
            }
            else
            {
                resourcesTimePeriod = SyrelinTimePeriod.GetPeriodFromType(periodType);
            }
            resourcesTimePeriod.BeginDate = DateTime.Today;
            return resourcesTimePeriod;
        }

        /// <summary>
        /// Sums every task's hours on the date and compares the sum with the resource calendar.
        /// With 8 calendar hours, tasks of 3 and 4 give 7, which is Underused; 9 is Overloaded;
        /// exactly 8 is FullLoaded, which Calculate does not collect.
        /// </summary>
        private ResourceLoadingState CalculateResourceLoadingState(Resource resource, DateTime date, List<WorkViewModel> actualTaskList)
        {
            decimal dayWorkHours = resource.Calendar.GetWorkHours(date);
            decimal hoursSum = 0;
            foreach (WorkViewModel task in actualTaskList)
            {
                hoursSum += GetResourceLoadingHours(task, date);
            }

            if (hoursSum == dayWorkHours)
            {
                return ResourceLoadingState.FullLoaded;
            }
            return hoursSum > dayWorkHours ? ResourceLoadingState.Overloaded : ResourceLoadingState.Underused;
        }

        private static decimal GetResourceLoadingHours(WorkViewModel task, DateTime date)
        {
            // Hours come from the task's own calendar, not the resource's.
            decimal dayWorkHours = task.Calendare.GetWorkHours(date);

            DateTime endOfWorkingDay = date;
            // For calendar days of 16 hours or less, 08:00 is the reference start of the working
            // day; otherwise it stays at midnight.
            if (dayWorkHours <= 16)
            {
                endOfWorkingDay = date.AddHours(8);
            }

            DateTime dayWithoutTimeOfTaskStart;

            // Dates outside the task's start and end days contribute nothing.
            if (date < task.StartTime.Date || date > task.EndTime.Date)
            {
                return decimal.Zero;
            }
            if (date > task.StartTime.Date && date < task.EndTime.Date)
            {
                //task on the whole day
                return dayWorkHours;
            }
            // A task starting exactly at midnight is treated as starting at the reference hour,
            // 08:00 or midnight.
            dayWithoutTimeOfTaskStart = task.StartTime == task.StartTime.Date 
                ? task.StartTime.AddHours((endOfWorkingDay - date).Hours) : task.StartTime;

            // On the last day the hours run from the reference start to EndTime, e.g. ending at
            // 17:00 with an 08:00 reference gives 9.
            if (date > task.StartTime.Date && date == task.EndTime.Date)
            {
                //last day of task
                return (decimal)(task.EndTime - endOfWorkingDay).TotalHours;
            }
            // A task that starts and ends on this date contributes its whole Duration.
            if (date == task.StartTime.Date && date == task.EndTime.Date)
            {
                //one day task
                return (decimal)task.Duration.TotalHours;
            }
            // On the first day of a longer task the late start is subtracted, e.g. 8 calendar
            // hours and a 10:00 start give 8 - 2 = 6.
            if (date == task.StartTime.Date && date < task.EndTime.Date)
            {
                //first day, not the only day of task
                return dayWorkHours - (decimal)(dayWithoutTimeOfTaskStart - endOfWorkingDay).TotalHours;
            }
            return decimal.Zero;
        }

        /// <summary>
        /// A calendar exception on the resource's own calendar or on its parent calendar makes the
        /// day free.
        /// </summary>
        private static bool IsFreeResource(Resource resource, DateTime date)
        {
            return resource.Calendar.HasException(date, out _) || resource.Calendar.ParentHasException(date, out _);
        }

        #region IDisposable Support

        /// <summary>
        /// Clears and nulls all four collections; a later Calculate assigns new ones.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
            UnderusedResources?.Clear();
            UnderusedResources = null;
            OverloadedResources?.Clear();
            OverloadedResources = null;
            FreeResources?.Clear();
            FreeResources = null;
            AllResources?.Clear();
            AllResources = null;
        }

        /// <summary>
        /// The disposing flag is not used, so the finalizer and Dispose run the same release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the collections are already released.
            GC.SuppressFinalize(this);
        }

        ~ResourcesLoadCalculator()
        {
            Dispose(false);
        }

        #endregion IDisposable Support
    }
}
