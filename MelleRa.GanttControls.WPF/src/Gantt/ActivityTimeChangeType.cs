namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Which time of an activity a user edit changed.
    /// </summary>
    public enum ActivityTimeChangeType
    {
        StartTimeChanged,
        DurationResized
    }
}
