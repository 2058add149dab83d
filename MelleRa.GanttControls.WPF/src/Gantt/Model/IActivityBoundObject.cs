namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A bound item that is told which activity the model made for it.
    /// </summary>
    public interface IActivityBoundObject
    {
        void SetBoundActivity(IActivity activity);
    }
}
