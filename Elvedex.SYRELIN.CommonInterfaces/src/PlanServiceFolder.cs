/*
 * Names five plan folders, with Actual as 0 rising to Templates at 4.
 */
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public enum PlanServiceFolder
    {
        Actual,
        Archived,
        Deleted,
        Finished,
        Templates
    }
}
