using System;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// What the Gantt highlights while the mouse is over it; the flags combine.
    /// </summary>
    [Flags]
    public enum GanttHighlightBehavior
    {
        None = 0,
        HighlightInChartOnHeaderMouseHover = 1,
        HighlightFullDependencyStackOnMouseOver = 2
    }
}
