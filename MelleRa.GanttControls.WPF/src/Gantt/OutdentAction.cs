/*
 * Undoable outdent of one activity. Execute does nothing for the first row or an unindented
 * activity. Otherwise it snapshots predecessor strings, the activity's start and effort, and the
 * ID of the next later row at the same indent level, then outdents and records changed predecessor
 * strings. Undo indents the activity again and, if that row is found below it, outdents the rows
 * from there that sit one level deeper while keeping their predecessor strings. Finally it
 * restores the old dependencies, start and effort.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System.Collections.Generic;
    using Gantt.Model;
	using Gantt.View;

	public class OutdentAction: IndentOutdentBase
    {
        protected System.DateTime oldStart;

        protected System.TimeSpan oldEffort;

        /// <summary>
        /// ID of the first later row at the activity's indent level before outdenting, or -1 when
        /// there is none.
        /// </summary>
        protected int originalNextSiblingId = -1;

        /// <summary>
        /// Set by execute so undo only reverses an outdent that actually took place.
        /// </summary>
        private bool outdented;

        public OutdentAction(GanttControl gc, IActivity activity) : base(gc, activity)
        {
            this.Name = string.Format("Outdented Task: \"{0}\"", activity.ActivityName);
        }

		protected override void ExecuteCore()
        {
            var av = this.GetActivityView(this.ActivityID);

            if (av == null)
                return;

            var act = av.Activity;
            bool isFirst = GC.ActivityViews[0] == av;
            int indent = av.IndentLevel;
            this.outdented = !isFirst && indent > 0;

            if(!isFirst && indent > 0)
            {
                this.CacheDependencies();

                oldStart = act.StartTime;
                oldEffort = act.Effort;
                this.originalNextSiblingId = -1;
                int i = GC.ActivityViews.IndexOf(av) + 1;
                // Scans downward from the next row and takes the first row whose indent level
                // equals the activity's.
                for(; i < GC.ActivityViews.Count; i++)
                {
                    var actViewLooped = GC.ActivityViews[i];
                    if(actViewLooped.IndentLevel == av.IndentLevel)
                    {
                        this.originalNextSiblingId = actViewLooped.Activity.ID;
                        break;
                    }
                }

                GC.Outdent(av);
                this.TrackAffectedDependenciesFromCache();
            }
        }

        protected override void UnExecuteCore()
        {
            var av = this.GetActivityView(this.ActivityID);

            if (av == null || !this.outdented)
                return;

            var parent = av.Activity.Parent;

            GC.Indent(av);

            if (this.originalNextSiblingId != -1)
            {
                var origiNextSiblingIndex = -1;
                for (int i = GC.ActivityViews.IndexOf(av) + 1; i < GC.ActivityViews.Count; i++)
                {
                    if (GC.ActivityViews[i].Activity.ID == this.originalNextSiblingId)
                    {
                        origiNextSiblingIndex = i;
                        break;
                    }
                }

                // Cleared here; the next execute sets it again.
                this.originalNextSiblingId = -1;

                if (origiNextSiblingIndex != -1)
                {
                    var oldPreds = new Dictionary<IActivityView, string>();
                    // Stops at the first row not deeper than the activity, and collects only rows
                    // exactly one level deeper.
                    for (int i = origiNextSiblingIndex;
                             i < GC.ActivityViews.Count &&
                             GC.ActivityViews[i].IndentLevel > av.IndentLevel;
                         i++)
                    {
                        if (GC.ActivityViews[i].IndentLevel == av.IndentLevel + 1)
                        {
                            oldPreds[GC.ActivityViews[i]] = GC.ActivityViews[i].PredecessorIndexString;
                        }
                    }

                    foreach (var childAct in oldPreds.Keys)
                    {
                        GC.Outdent(childAct);
                    }

                    // Each collected row gets its saved predecessor string back wherever
                    // outdenting left a different one.
                    foreach (var childAct in oldPreds.Keys)
                    {
                        if (childAct.PredecessorIndexString != oldPreds[childAct])
                        {
                            childAct.PredecessorIndexString = oldPreds[childAct];
                        }
                    }
                }
            }

            this.ReapplyAffectedActivityDependencies();
            // Start and effort are restored last, after the dependencies.
            av.Activity.StartTime = this.oldStart;
            av.Activity.Effort = this.oldEffort;
        }
    }
}
