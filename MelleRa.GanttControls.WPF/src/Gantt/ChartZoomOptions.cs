using System;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The ways the user may zoom the chart; the flags combine.
    /// </summary>
    [Flags]
    public enum ChartZoomOptions
    {
        None = 0,
        MouseWheelZoomOnTimeScaleHeaders = 1,
        MouseWheelZoomOnGanttChart = 2,
        LeftMouseButtonDownDrag = 4
    }
}
