/*
 * Declares the handler signatures for the Gantt control's events; each one takes the sender and an
 * argument object of its own type, which carries that event's data.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    public delegate void ZoomedEventHandler(object sender, ZoomedEventArgs args);

    public delegate void SelectedRowsDragEventHandler(object sender, SelectedRowsDragEventArgs args);

    public delegate void SelectedRowsDropEventHandler(object sender, SelectedRowsDropEventArgs args);

    public delegate void SelectedRowsDroppedEventHandler(object sender, SelectedRowsDroppedEventArgs args);

    public delegate void ProvideCustomTimeIntervalsEventHandler(object sender, ProvideCustomTimeIntervalsEventArgs args);

    public delegate void ProvideCustomHeaderTextEventHandler(object sender, ProvideCustomHeaderTextEventArgs args);

    public delegate void CustomRangeInformationEventHandler(object sender, CustomRangeInformationEventArgs args);

    /// <summary>
    /// Unlike the other delegates here, this one is internal, so only code in this assembly can
    /// declare events or handlers with it.
    /// </summary>
    internal delegate void CanAllowUserSettingBTUWEventHandler(object sender, CanAllowBTUWEventArgs args);
}
