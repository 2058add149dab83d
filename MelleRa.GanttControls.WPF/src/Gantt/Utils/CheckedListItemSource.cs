namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// One entry of a check box list: the listed object and whether it is checked.
    /// </summary>
    public class CheckedListItemSource
    {
        public object BoundObject { get; set; }

        public bool IsSelected { get; set; }
    }
}
