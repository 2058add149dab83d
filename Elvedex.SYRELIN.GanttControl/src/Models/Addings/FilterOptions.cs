using System;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
    /// <summary>
    /// Returns true to keep an activity in the filter.
    /// </summary>
    public delegate Boolean FilterActivitesCallback(IPlanActivity activity);

    /// <summary>
    /// Settings used to determine when to show and hide the summary activity.
    /// </summary>
    public class FilterOptions
    {
        public bool AlwaysShowSummaryTask { get; set; }

        public FilterOptions()
        {
            // Same as the bool default; the assignment only makes the default explicit.
            AlwaysShowSummaryTask = false;
        }
    }
}
