namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// An editing element that reloads its value from its source.
    /// </summary>
    public interface IRefreshable
    {
        void RefreshValue();
    }
}
