using System;
using System.Linq;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// The plan's earned-value figures for the plan list and its report: the works' figures summed
    /// over the works that have no children (a parent's figures are its children's sums), the
    /// variances and indices computed from those sums as the works compute theirs. Null while the
    /// works are not loaded.
    /// </summary>
    public partial class ShortPlanViewModel
    {
        public double? Budget => SumOfLeaves(work => work.Budget);

        public double? PlannedValue => SumOfLeaves(work => work.PlannedValue);

        public double? ActualCost => SumOfLeaves(work => work.RealExpenditure);

        public double? EarnedValue => SumOfLeaves(work => work.EarnedValue);

        public double? CostVariance => EarnedValue - ActualCost;

        public double? CostPerformance => ActualCost == 0 ? 0 : EarnedValue / ActualCost;

        public double? ScheduleVariance => EarnedValue - PlannedValue;

        public double? SchedulePerformanceIndex => PlannedValue == 0 ? 0 : EarnedValue / PlannedValue;

        private double? SumOfLeaves(Func<WorkViewModel, double> value)
        {
            return TaskItems?.Where(work => !work.IsParent).Sum(value);
        }
    }
}
