/*
 * Carries, for adding a plan, the plan main data it started from together with the task that
 * produces the resulting data.
 */
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class AddPlanEventArgs
    {
        public AddPlanEventArgs(Task<PlanMainData> resultTask, PlanMainData sourceData)
        {
            ResultTask = resultTask;
            SourceData = sourceData;
        }

        public Task<PlanMainData> ResultTask { get; }

        public PlanMainData SourceData { get; }
    }
}
