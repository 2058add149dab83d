/*
 * Undoable insertion of a new task object next to or under an existing activity. Execute inserts
 * either as a sibling below the based-on activity's row or as its child through
 * InsertAsChildCommon, and remembers the new activity's ID. Undo deletes that activity with
 * DeleteAction.DeleteCommon. When a leaf gains its first child, its end time is saved so undo can
 * restore it once it is a leaf again.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using System;

    using Gantt.Model;
    using Gantt.View;
	using Undo;

    public class InsertAction : AbstractAction
    {
        private object cachedTask;
        private GanttControl ganttControl;
        private int basedOnActivityId;
        private int insertedActivityID;
        private bool asChild;
        /// <summary>
        /// DateTime.MinValue means nothing was saved: either the insert was as a sibling, or the
        /// target already had children.
        /// </summary>
        private DateTime parentEndBeforeInsertAsChild = DateTime.MinValue;

        public InsertAction(GanttControl gc, IActivityView activityView, object newTask, bool asChild)
        {
            this.asChild = asChild;
            basedOnActivityId = activityView.Activity.ID;
            cachedTask = newTask;
            ganttControl = gc;
            Name = string.Format("Inserted new Activity based on \"{0}\"", activityView.Activity.ActivityName);
        }

        protected override void ExecuteCore()
        {
            var act = ganttControl.Model[this.basedOnActivityId];
            var av = ganttControl.ActivityViews[act];
            // Reset on every execute so a value from an earlier run is not reused.
            this.parentEndBeforeInsertAsChild = DateTime.MinValue;
            if (this.asChild)
            {
                var parentAct = av;
                if (!parentAct.IsParent)
                    this.parentEndBeforeInsertAsChild = parentAct.Activity.EndTime;
                insertedActivityID = InsertAsChildCommon(ganttControl, this.basedOnActivityId, cachedTask);
            }
            else
            {
                var parentAct = act;
                var newActObj = ganttControl.InsertNewItemAsSiblingBelow(cachedTask, ganttControl.ActivityViews.IndexOf(av), true);
                insertedActivityID = newActObj.ID;
            }
        }
    
		/// <summary>
		/// Inserts newTask as a child of the activity with parentID; -1 resolves to a null parent.
		/// It then outdents the new view until its Parent is that activity and returns the new ID.
		/// DeleteAction's undo calls it to put a deleted child back.
		/// </summary>
		public static int InsertAsChildCommon(GanttControl gc, int parentID, object newTask)
        {
            IActivity parentAct = parentID != -1 ? gc.Model[parentID] : null;
            IActivityView parentAv = gc.ActivityViews[parentAct];
            var newAct = gc.InsertNewItemAsChildOf(newTask, gc.ActivityViews.IndexOf(parentAv), true);
            var newAv = gc.ActivityViews[newAct];
            var insertedActID = newAv.Activity.ID;
            // If the new activity ends up under a descendant of the intended parent, each Outdent
            // lifts it one level until Parent matches.
            while (newAct.Parent != parentAct)
                gc.Outdent(newAv);
            return insertedActID;
        }

        protected override void UnExecuteCore()
        {
            DeleteAction.DeleteCommon(ganttControl, insertedActivityID);
            if (this.parentEndBeforeInsertAsChild != DateTime.MinValue)
            {
                var act = ganttControl.Model[this.basedOnActivityId];
                var av = ganttControl.ActivityViews[act];
                // The end time is restored only when the target is a leaf again after the delete
                // and its end time actually differs.
                if(!av.IsParent)
                {
                    if(av.Activity.EndTime != this.parentEndBeforeInsertAsChild)
                        av.Activity.EndTime = this.parentEndBeforeInsertAsChild;
                }
            }
        }
    }
}
