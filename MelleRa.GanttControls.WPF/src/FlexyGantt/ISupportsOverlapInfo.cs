namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// A task that is told whether it overlaps another task of its row.
    /// </summary>
    public interface ISupportsOverlapInfo
    {
        bool IsOverlapping { get; set; }
    }
}
