namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// How tasks that overlap in one row are drawn.
    /// </summary>
    public enum OverlappedTasksRenderingOptimization
    {
        None,
        ShrinkHeight
    }
}
