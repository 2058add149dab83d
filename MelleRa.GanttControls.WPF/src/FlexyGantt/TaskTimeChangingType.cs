namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// How a task bar's times are being changed: resizing at the start keeps the end; the other
    /// changes keep the start.
    /// </summary>
    public enum TaskTimeChangingType
    {
        Move,
        ResizeAtStart,
        ResizeAtEnd
    }
}
