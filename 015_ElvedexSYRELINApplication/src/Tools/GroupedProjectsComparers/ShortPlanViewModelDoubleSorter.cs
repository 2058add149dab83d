using Elvedex.SYRELIN.Application.ViewModel;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.Tools.GroupedProjectsComparers
{
    internal class ShortPlanViewModelDoubleSorter : IComparer<ShortPlanViewModel>
    {
        private readonly bool _isAscending;
        private readonly PlanListColumnType _sorterType;

        public ShortPlanViewModelDoubleSorter(bool isAscending, PlanListColumnType sorterType)
        {
            _isAscending = isAscending;
            _sorterType = sorterType;
        }

        /// <summary>
        /// Each column needs values on both plans; if either is null they compare equal, and that
        /// null plan keeps no fixed position.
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

                    break;
                case PlanListColumnType.PaidCost:
                    if (firstPlan.PaidCost != null && secondPlan.PaidCost != null)
                    {
                        result = firstPlan.PaidCost.Value.CompareTo(secondPlan.PaidCost.Value);
                    }

                    break;
                // ComplitePercent compares on its raw stored value; no scaling is applied.
                case PlanListColumnType.ComplitePercent:
                    if (firstPlan.ComplitePercent != null && secondPlan.ComplitePercent != null)
                    {
                        result = firstPlan.ComplitePercent.Value.CompareTo(secondPlan.ComplitePercent.Value);
                    }

                    break;
                case PlanListColumnType.BaseEffort:
                    if (firstPlan.BaseEffort != null && secondPlan.BaseEffort != null)
                    {
                        result = firstPlan.BaseEffort.Value.CompareTo(secondPlan.BaseEffort.Value);
                    }

                    break;
            }

            // Column types not listed return 0, so the sort leaves those plans unordered.
            return _isAscending ? result : -result;
        }
    }
}
