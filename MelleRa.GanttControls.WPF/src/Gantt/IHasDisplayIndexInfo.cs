namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// A row item that keeps its display index: -2 marks a row being unloaded, -1 one not shown.
    /// </summary>
    public interface IHasDisplayIndexInfo
    {
        int DisplayIndex { get; set; }
    }
}
