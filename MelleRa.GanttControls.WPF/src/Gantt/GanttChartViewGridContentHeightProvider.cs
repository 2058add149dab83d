namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Sizes the chart's content grid to the part of its scroll viewer that is shown.
    /// </summary>
    internal static class GanttChartViewGridContentHeightProvider
    {
        public static double ConvertSVHeightToGanttChartGridContentHeight(GanttChart chart)
        {
            var scrollViewer = chart.ScrollViewerElement;
            return scrollViewer != null ? scrollViewer.ViewportHeight : 0.0;
        }
    }
}
