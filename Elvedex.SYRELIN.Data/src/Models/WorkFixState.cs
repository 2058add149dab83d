/*
 * Which work quantity stays fixed: usage percent, effort, or duration, numbered 0 to 2.
 */
using System.ComponentModel;

namespace Elvedex.SYRELIN.Data.Models
{
    public enum WorkFixState
    {
        [Description("FixUsagePercent")]
        FixUsagePercent = 0,
        [Description("EffortHeader")]
        FixEffort = 1,
        [Description("DurationHeader")]
        FixDuration = 2
    }
}
