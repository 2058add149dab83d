namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// An object whose look DelayUpdateUtil brings up to date, in part for a tag or in full.
    /// </summary>
    public interface IUIUpdateable
    {
        void PartialUpdate(object tag);

        void TotalUpdate();
    }
}
