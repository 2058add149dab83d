namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The ways the user may scroll the chart.
    /// </summary>
    public enum ChartScrollOptions
    {
        CtrlAndLeftMouseButtonDownDrag
    }
}
