/*
 * Compares plans by a nullable duration column: DurationPlaned reads BaseDuration and
 * TasksDuration reads TasksDuration. If either value is null, or the column is neither of these,
 * the pair compares equal, so nulls are not grouped at either end. The result is negated for
 * descending order.
 */
using Elvedex.SYRELIN.Application.ViewModel;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.Tools.GroupedProjectsComparers
{
    internal class ShortPlanViewModelTimeSpanSorter : IComparer<ShortPlanViewModel>
    {
        private readonly bool _isAscending;
        private readonly PlanListColumnType _sorterType;

        public ShortPlanViewModelTimeSpanSorter(bool isAscending, PlanListColumnType sorterType)
        {
            _isAscending = isAscending;
            _sorterType = sorterType;
        }

        public int Compare(ShortPlanViewModel firstPlan, ShortPlanViewModel secondPlan)
        {
            int result = 0;
            switch (_sorterType)
            {
                // The DurationPlaned column is backed by the BaseDuration property.
                case PlanListColumnType.DurationPlaned:
                    if (firstPlan.BaseDuration != null && secondPlan.BaseDuration != null)
                    {
                        result = firstPlan.BaseDuration.Value.CompareTo(secondPlan.BaseDuration.Value);
                    }

                    break;
                case PlanListColumnType.TasksDuration:
                    if (firstPlan.TasksDuration != null && secondPlan.TasksDuration != null)
                    {
                        result = firstPlan.TasksDuration.Value.CompareTo(secondPlan.TasksDuration.Value);
                    }

                    break;
            }

            return _isAscending ? result : -result;
        }
    }
}
