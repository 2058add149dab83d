/*
 * Compares plans by Priority when the column type is Priority and both priorities are set. Every
 * other case returns 0, so plans without a priority are not placed before or after the others.
 */
using Elvedex.SYRELIN.Application.ViewModel;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.Tools.GroupedProjectsComparers
{
    internal class ShortPlanViewModelIntSorter : IComparer<ShortPlanViewModel>
    {
        private readonly bool _isAscending;
        private readonly PlanListColumnType _sorterType;

        public ShortPlanViewModelIntSorter(bool isAscending, PlanListColumnType sorterType)
        {
            _isAscending = isAscending;
            _sorterType = sorterType;
        }

        public int Compare(ShortPlanViewModel firstPlan, ShortPlanViewModel secondPlan)
        {
            int result = 0;
            // A null priority on either plan, or any other column type, leaves the result at 0.
            if (_sorterType == PlanListColumnType.Priority && firstPlan.Priority != null &&
                secondPlan.Priority != null)
            {
                result = firstPlan.Priority.Value.CompareTo(secondPlan.Priority.Value);
            }

            return _isAscending ? result : -result;
        }
    }
}
