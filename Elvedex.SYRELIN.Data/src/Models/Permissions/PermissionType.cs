/*
 * Areas that permissions can be set for, numbered from 1 with no zero member, so
 * default(PermissionType) matches none of them.
 */
using System.ComponentModel;

namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    public enum PermissionType
    {
        /// <summary>
        /// Each Description text equals the member name.
        /// </summary>
        [Description("PlanDefaultAccess")]
        PlanDefaultAccess = 1,
        [Description("Finance")]
        Finance = 2,
        [Description("Schedules")]
        Schedules = 3,
        [Description("WorkDictionary")]
        WorkDictionary = 4,
        [Description("Templates")]
        Templates = 5,
        [Description("CustomFields")]
        CustomFields = 6,
        [Description("EffortReports")]
        EffortReports = 7,
        [Description("FutureEfforts")]
        FutureEfforts = 8
    }
}
