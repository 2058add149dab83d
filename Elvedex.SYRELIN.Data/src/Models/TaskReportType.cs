/*
 * Chooses whether task progress is reported as percentages or as real hours.
 */
using System.ComponentModel;

namespace Elvedex.SYRELIN.Data.Models
{
    public enum TaskReportType
    {
        [Description("Percents")]
        PercentReport = 0,
        [Description("EffortHeader")]
        RealHoursReport = 1
    }
}
