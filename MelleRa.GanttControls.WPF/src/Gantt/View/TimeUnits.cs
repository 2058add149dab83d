namespace MelleRa.Windows.Controls.Gantt.View
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// List of time units
    /// </summary>
    public class TimeUnits : ObservableCollection<TimeUnit>
    {
    }
}
