/*
 * Base for undoable actions that reshape the activity tree and can change predecessor strings
 * along the way. Subclasses call CacheDependencies before the change and
 * TrackAffectedDependenciesFromCache after it, which keeps only the activities whose predecessor
 * string differs from the snapshot. During undo they call ReapplyAffectedActivityDependencies to
 * write those old strings back. GetActivityView resolves a stored ID to the current view, so
 * subclasses can keep IDs rather than objects.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using System.Collections.Generic;

	using Gantt.Model;
	using Gantt.View;
	using MelleRa.Undo;

    public abstract class AffectedDependenciesTrackingAction : AbstractAction
    {
        protected GanttControl GC { get; private set; }

        protected IGanttModel Model { get; private set; }

        // [Key=Activity ID, Value=OldDependencyString]
        protected Dictionary<int, string> AffectedActivityDependencies { get; private set; }
        /// <summary>
        /// Snapshot of every activity's predecessor string keyed by activity ID, taken by
        /// CacheDependencies.
        /// </summary>
        private Dictionary<int, string> _actDeps;

        public AffectedDependenciesTrackingAction(GanttControl gc)
        {
            this.GC = gc;
            this.Model = gc.Model;
            this.AffectedActivityDependencies = new Dictionary<int, string>();
            this._actDeps = new Dictionary<int, string>();
        }

        protected void CacheDependencies()
        {
            AffectedActivityDependencies.Clear();
            _actDeps.Clear();
            foreach(var a in Model.AllActivities)
            {
                // Both null and empty predecessor strings are stored as string.Empty.
                if(!string.IsNullOrEmpty(a.PredecessorIndexString))
                {
                    _actDeps[a.ID] = a.PredecessorIndexString;
                }
                else
                {
                    _actDeps[a.ID] = string.Empty;
                }
            }
        }

        protected void TrackAffectedDependenciesFromCache()
        {
            AffectedActivityDependencies.Clear();
            foreach (var actId in _actDeps.Keys)
            {
                var act = this.Model[actId];
                // An ID that no longer resolves in the model is skipped.
                if (act == null)
                    continue;
                // Example: activity 4 had "2" when cached and now has "2,3", so
                // AffectedActivityDependencies gets 4 mapped to "2".
                if(!string.Equals(act.PredecessorIndexString, _actDeps[act.ID]))
                {
                    AffectedActivityDependencies[act.ID] = _actDeps[act.ID];
                }
            }
        }

        protected void ReapplyAffectedActivityDependencies()
        {
            foreach(var id in AffectedActivityDependencies.Keys)
            {
                var act = this.Model[id];
                GanttActivityView.UpdateActivityDependency(this.Model, act, AffectedActivityDependencies[id], NewDependencyAddScenarioType.None);
            }

            // Emptied once reapplied; the next execute rebuilds it through the track step.
            AffectedActivityDependencies.Clear();
        }

        protected IActivityView GetActivityView(int actID)
        {
            var act = GC.Model[actID];
            // Returns null when the ID is gone from the model; the indent and outdent actions then
            // return without doing anything.
            if (act == null)
                return null;

            return GC.ActivityViews[act];
        }
    }
}
