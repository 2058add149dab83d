/*
 * Declares the per-activity filter predicate and the option flags that IPlanGanttModel.Filter
 * takes.
 */
using System;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
    public delegate Boolean FilterActivitesCallback(IPlanActivity activity);

    /// <summary>
    /// Flags combine bitwise: for example, 1 | 2 = 3 asks to include hidden activities and exclude
    /// summaries.
    /// </summary>
    [Flags]
    public enum FilterOptions
    {
        None,
        IncludeHiddenActivities = 1,
        ExcludeSummaryActivities = 2
    }
}
