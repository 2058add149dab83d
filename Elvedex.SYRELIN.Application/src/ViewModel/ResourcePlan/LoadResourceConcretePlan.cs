/*
 * Computes one resource's load and cost within one plan. The constructor selects the resource's
 * non-parent tasks whose plan name equals this plan's name and sums planned and real cost from
 * them. AddLoads then spreads each task over calendar days into Days, one WorkDay per date.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Common.Collections;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class LoadResourceConcretePlan
    {
        private readonly ResourceViewModel _resourceViewModel;

        public LoadResourceConcretePlan(ResourceViewModel resourceViewModel, PlanViewModel plan)
        {
            Resource = resourceViewModel.Resource;
            Plan = plan;
            Days = new ObservableDictionary<DateTime, WorkDay>();
            _resourceViewModel = resourceViewModel;
            // Plan and _resourceViewModel must be assigned before this filter and before AddLoads,
            // because both read them.
            var list = _resourceViewModel.Tasks.Where(t => t.Plan == Plan.PlanInfo.PlanName && !t.IsParent).ToList();
            // Cost is effort times the resource wage rate, summed over the tasks: efforts 8 and 4
            // at rate 10 give 120.
            ResourceCost = list.Sum(t => t.Effort*Resource.WageRate);
            RealResourceCost = list.Sum(t => t.RealEffort*Resource.WageRate);

            AddLoads();
        }

        public Resource Resource { get; private set; }

        public string Name => Plan.PlanInfo.PlanName;

        public PlanViewModel Plan { get; set; }

        public ObservableDictionary<DateTime, WorkDay> Days { get; set; }

        public double ResourceCost { get; }

        public double RealResourceCost { get; }

        private void AddLoads()
        {
            var tasks = _resourceViewModel.Tasks.Where(t => t.Plan == Plan.PlanInfo.PlanName && !t.IsParent);
            foreach (var task in tasks)
            {
                var workSchedule = task.Calendare.Schedule.WorkTimeScheduleProvider;
                // Walks dates inclusively: a task from Monday 14:00 to Wednesday 10:00 visits
                // Monday, Tuesday and Wednesday.
                for (DateTime currentDay = task.StartTime.Date; currentDay <= task.EndTime.Date; currentDay = currentDay.AddDays(1))
                {
                    var workingTime = workSchedule(currentDay);
                    // Days that the task's own calendar gives no working time are skipped.
                    if (workingTime.Duration <= TimeSpan.Zero)
                        continue;

                    var data = new WorkDayLoadData
                    {
                        Hours = task.GetWorkingHours(currentDay),
                        Work = task,
                    };

                    // Days where the task contributes zero hours are skipped too, so no empty
                    // WorkDay is created for them.
                    if (data.Hours == decimal.Zero)
                        continue;

                    WorkDay dayLoad;

                    // Tasks falling on the same date share one WorkDay, and each task adds its own
                    // entry to it.
                    if (Days.ContainsKey(currentDay))
                    {
                        dayLoad = Days[currentDay];
                    }
                    else
                    {
                        dayLoad = new WorkDay()
                        {
                            Date = currentDay,
                            Resource = Resource
                        };
                        Days.Add(currentDay, dayLoad);
                    }

                    dayLoad.EmploymentData.Add(data);
                }
            }
        }
    }
}
