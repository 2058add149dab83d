/*
 * Compares plans by one of four nullable numeric columns chosen at construction. When both values
 * are set, they are compared directly. Otherwise Nullable.Compare orders null before a value. The
 * result is negated for descending order. Any other column type leaves the result at 0, so all
 * plans compare equal.
 */
using Elvedex.SYRELIN.Application.ViewModel;
using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.Tools.GroupedProjectsComparers
{
    internal class ShortPlanViewModelDoubleSorter : IComparer<ShortPlanViewModel>
    {
        private readonly bool _isAscending;
        /// <summary>
        /// Only PlannedCost, PaidCost, ComplitePercent and BaseEffort are handled in Compare; any
        /// other value gives 0 for every pair.
        /// </summary>
        private readonly PlanListColumnType _sorterType;

        public ShortPlanViewModelDoubleSorter(bool isAscending, PlanListColumnType sorterType)
        {
            _isAscending = isAscending;
            _sorterType = sorterType;
        }

        /// <summary>
        /// Each column compares values on both plans; a plan with a null value sorts before a plan
        /// with a value, and two null values compare equal.
        /// </summary>
        public int Compare(ShortPlanViewModel firstPlan, ShortPlanViewModel secondPlan)
        {
            int result = 0;
            switch (_sorterType)
            {
                case PlanListColumnType.PlannedCost:
                    if (firstPlan.PlannedCost != null && secondPlan.PlannedCost != null)
                    {
                        result = firstPlan.PlannedCost.Value.CompareTo(secondPlan.PlannedCost.Value);
                    }
                    else
                    {
                        // At least one value is null here. For example, a null cost against 3
                        // gives a negative result, so the null plan comes first when ascending.
                        result = Nullable.Compare(firstPlan.PlannedCost, secondPlan.PlannedCost);
                    }

                    break;
                case PlanListColumnType.PaidCost:
                    if (firstPlan.PaidCost != null && secondPlan.PaidCost != null)
                    {
                        result = firstPlan.PaidCost.Value.CompareTo(secondPlan.PaidCost.Value);
                    }
                    else
                    {
                        result = Nullable.Compare(firstPlan.PaidCost, secondPlan.PaidCost);
                    }

                    break;
                case PlanListColumnType.ComplitePercent:
                    if (firstPlan.ComplitePercent != null && secondPlan.ComplitePercent != null)
                    {
                        result = firstPlan.ComplitePercent.Value.CompareTo(secondPlan.ComplitePercent.Value);
                    }
                    else
                    {
                        result = Nullable.Compare(firstPlan.ComplitePercent, secondPlan.ComplitePercent);
                    }

                    break;
                case PlanListColumnType.BaseEffort:
                    if (firstPlan.BaseEffort != null && secondPlan.BaseEffort != null)
                    {
                        result = firstPlan.BaseEffort.Value.CompareTo(secondPlan.BaseEffort.Value);
                    }
                    else
                    {
                        result = Nullable.Compare(firstPlan.BaseEffort, secondPlan.BaseEffort);
                    }

                    break;
            }

            // Negation reverses every case, so when descending, plans with null values move after
            // plans with values.
            return _isAscending ? result : -result;
        }
    }
}
