/*
 * Compares two plans by one of six date-time columns, picking the matching pair of properties and
 * passing the direction flag to DateTimeComparer.CompareDateTime. Any other column type yields 0,
 * which ShortPlanViewModelSorter then resolves through its plan-name and base-start tie-breaks.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Controls.Models;

namespace Elvedex.SYRELIN.Application.Tools.GroupedProjectsComparers
{
    class ShortPlanViewModelDateTimeSorter : IComparer<ShortPlanViewModel>
    {
        private readonly bool _isAsc;
        private readonly PlanListColumnType _sorterType;

        public ShortPlanViewModelDateTimeSorter(bool isAsc, PlanListColumnType sorterType)
        {
            _isAsc = isAsc;
            _sorterType = sorterType;
        }

        public int Compare(ShortPlanViewModel plan1, ShortPlanViewModel plan2)
        {
            // The direction flag is forwarded rather than applied here, so this class never
            // negates a result itself.
            switch (_sorterType)
            {
                case PlanListColumnType.BaseStartTime:
                    return DateTimeComparer.CompareDateTime(plan1.BaseStartTime, plan2.BaseStartTime, _isAsc);
                case PlanListColumnType.BaseEndTime:
                    return DateTimeComparer.CompareDateTime(plan1.BaseEndTime, plan2.BaseEndTime, _isAsc);
                case PlanListColumnType.TasksStartTime:
                    return DateTimeComparer.CompareDateTime(plan1.TasksStartTime, plan2.TasksStartTime, _isAsc);
                case PlanListColumnType.TasksEndTime:
                    return DateTimeComparer.CompareDateTime(plan1.TasksEndTime, plan2.TasksEndTime, _isAsc);
                case PlanListColumnType.ProjectRealStartTime:
                    return DateTimeComparer.CompareDateTime(plan1.ProjectRealStartTime, plan2.ProjectRealStartTime, _isAsc);
                case PlanListColumnType.ProjectRealEndTime:
                    return DateTimeComparer.CompareDateTime(plan1.ProjectRealEndTime, plan2.ProjectRealEndTime, _isAsc);
            }

            // Reached for non-date columns; returning 0 marks the pair as tied rather than
            // failing.
            return 0;
        }
    }
}
