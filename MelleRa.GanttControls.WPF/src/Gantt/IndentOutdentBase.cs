/*
 * Shared base for the indent and outdent actions. It stores the activity's ID rather than the
 * object, so each execute and undo looks the activity up again.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using Gantt.Model;

	public abstract class IndentOutdentBase : AffectedDependenciesTrackingAction
    {
        public int ActivityID { get; private set; }
        
        public IndentOutdentBase(GanttControl gc, IActivity activity):base(gc)
        {
            this.ActivityID = activity.ID;
        }
    }
}
