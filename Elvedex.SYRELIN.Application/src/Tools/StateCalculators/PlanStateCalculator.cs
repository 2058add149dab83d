/*
 * Classifies plans into FilteredPlanState flags for a time period. GetFilteredPlanState dispatches
 * on plan.State. Planned, Booked and Started plans go through GetActualPlanState, which adds
 * Actual and then the planned or started sub-flags. Finished, Archived and Template map to their
 * own values. Checks against the period go to IntervalCalculator.Instanse.IsInTimeInterval, and
 * the date checks compare against DateTime.Today, so the same plan can get different flags on
 * different days.
 */
using System.Linq;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Application.Tools.StateCalculators
{
    public class PlanStateCalculator : IPlanStateCalculator
    {
        /// <summary>
        /// One shared instance; the private constructor stops other code from creating more.
        /// </summary>
        private static readonly PlanStateCalculator _instanse = new PlanStateCalculator();

        private PlanStateCalculator()
        {
        }

        public static PlanStateCalculator Instanse => _instanse;

        /// <summary>
        /// A planned plan is one in the Planned or Booked state; the period is not checked.
        /// </summary>
        public bool IsPlannedPlan(IShortPlan plan)
        {
            return IsNotRunningPlan(plan);
        }

        public bool IsOutdatedBeginPlan(IShortPlan plan, SyrelinTimePeriod period)
        {
            // The plan must not have started yet, and its base start date must be before today;
            // only then is the period checked.
            if (plan.BaseStartTime != null &&
                (plan.BaseStartTime.Value.Date < System.DateTime.Today && IsNotRunningPlan(plan)))
            {
                return IntervalCalculator.Instanse.IsInTimeInterval(plan, period);
            }

            return false;
        }

        public bool IsStartedPlan(IShortPlan plan, SyrelinTimePeriod period)
        {
            // Both base dates must be set as well as the Started state before the interval check
            // runs.
            return plan.State == PlanState.Started &&
                   plan.BaseStartTime != null &&
                   plan.BaseEndTime != null &&
                   IntervalCalculator.Instanse.IsInTimeInterval(plan, period);
        }

        public bool IsOutdatedEndPlan(IPlan plan, SyrelinTimePeriod period)
        {
            // Example: a plan whose base end was three days ago and whose period began a week ago
            // is overdue if some leaf task is not completed. An end date before the period's
            // BeginDate does not count.
            return plan.State == PlanState.Started &&
                plan.BaseStartTime != null &&
                plan.BaseEndTime != null &&
                plan.BaseEndTime.Value.Date >= period.BeginDate &&
                plan.BaseEndTime.Value.Date < System.DateTime.Today &&
                !IsAllTasksCompleted(plan);
        }

        public bool IsCompletedPlan(IPlan plan, SyrelinTimePeriod period)
        {
            return plan.State == PlanState.Started &&
                IntervalCalculator.Instanse.IsInTimeInterval(plan, period) &&
                IsAllTasksCompleted(plan);
        }

        public bool IsFinishedPlan(IShortPlan plan, SyrelinTimePeriod period)
        {
            return plan.State == PlanState.Finished &&
                   IntervalCalculator.Instanse.IsInTimeInterval(plan, period);
        }

        private static bool IsNotRunningPlan(IShortPlan plan)
        {
            return plan.State == PlanState.Planned || plan.State == PlanState.Booked;
        }

        private static bool IsAllTasksCompleted(IPlan plan)
        {
            // An empty task list counts as not completed. Parent tasks are skipped, so only leaf
            // tasks decide.
            return plan.TaskItems.Count > 0 && plan.TaskItems.Where(t => !t.IsParent).All(t => t.IsCompleted);
        }

        public FilteredPlanState GetFilteredPlanState(IPlan plan, SyrelinTimePeriod period)
        {
            // States not listed in the switch return None.
            var resultState = FilteredPlanState.None;
            switch (plan.State)
            {
                case PlanState.Planned:
                case PlanState.Booked:
                case PlanState.Started:
                    {
                        // resultState is still None when it is passed in, so the result holds only
                        // flags set by GetActualPlanState.
                        resultState = GetActualPlanState(plan, period, resultState);
                    }

                    break;
                case PlanState.Finished:
                    {
                        if (IsFinishedPlan(plan, period))
                        {
                            resultState |= FilteredPlanState.Finish;
                        }
                    }

                    break;
                case PlanState.Archived:
                    resultState = FilteredPlanState.Archived;
                    break;
                case PlanState.Template:
                    resultState = FilteredPlanState.Template;
                    break;
            }
            return resultState;
        }

        private FilteredPlanState GetActualPlanState(IPlan plan, SyrelinTimePeriod period, FilteredPlanState resultState)
        {
            // Actual is set for every Planned, Booked or Started plan, whatever the period or
            // dates.
            resultState |= FilteredPlanState.Actual;
            if (IsPlannedPlan(plan))
            {
                resultState |= FilteredPlanState.Planed;
                if (IsOutdatedBeginPlan(plan, period))
                {
                    resultState |= FilteredPlanState.OutOfDateStart;
                }
            }
            else if (plan.State == PlanState.Started)
            {
                if (IsStartedPlan(plan, period))
                {
                    resultState |= FilteredPlanState.Start;
                }
                // Complite takes priority over OutOfDateEnd. A started plan whose tasks are all
                // done but which lies outside the period gets neither flag, since
                // IsOutdatedEndPlan also requires unfinished tasks.
                if (IsCompletedPlan(plan, period))
                {
                    resultState |= FilteredPlanState.Complite;
                }
                else if (IsOutdatedEndPlan(plan, period))
                {
                    resultState |= FilteredPlanState.OutOfDateEnd;
                }
            }

            return resultState;
        }
    }
}
