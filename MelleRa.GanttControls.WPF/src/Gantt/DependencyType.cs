namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// How the end or start of the predecessor constrains the end or start of the successor.
    /// </summary>
    public enum DependencyType
    {
        FinishToStart,
        StartToStart,
        FinishToFinish,
        StartToFinish
    }
}
