/*
 * Undoable deletion of one leaf activity together with its bound task object. The constructor
 * records the ID, the task object, the parent ID and the position among siblings, plus the
 * predecessor strings of the activity and of its direct successors. Execute removes the activity
 * and its data source through DeleteCommon. Undo re-inserts the cached task at the recorded
 * position, then writes the saved predecessor strings back so the links to and from it reappear.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using System;
    using System.Collections;
    using System.Collections.Generic;

	using Gantt.Model;
	using Gantt.View;
	using Gantt.Utils;
	using MelleRa.Undo;

    public class DeleteAction : AbstractAction
    {
        private GanttControl ganttControl;

        private int removedActivityId;
        
		/// <summary>
		/// Index in the parent's ChildActivities, or in the model's top-level Activities when there
		/// is no parent.
		/// </summary>
		private int childIndex;
        
		private object cachedTask;
        
		/// <summary>
		/// Stays -1 when the activity is at top level.
		/// </summary>
		private int parentID = -1;

        /// <summary>
        /// Predecessor strings keyed by activity ID for the deleted activity and for each successor
        /// whose string can change when it is removed.
        /// </summary>
        private Dictionary<int, string > _predByID = new Dictionary<int, string>();

        public DeleteAction(GanttControl gc, IActivity activity)
        {
            if (!(gc.ItemsSource is IList))
                throw new Exception("The GanttControl's ItemsSource should be an IList so that the bound task object can be deleted/added on redo/undo.");

            removedActivityId = activity.ID;

            ganttControl = gc;
            cachedTask = ((DataBoundActivity)activity).DataSource;

            // Only leaves are accepted, so undo never has to rebuild a subtree.
            if (activity.ChildActivities.Count > 0)
                throw new Exception("All child activities must be deleted before deleting the parent.");

            var affected = gc.Model.Dependencies.GetSuccessors(activity);
            _predByID[activity.ID] = activity.PredecessorIndexString;
            foreach(var dep in affected)
            {
                _predByID[dep.ToActivity.ID] = dep.ToActivity.PredecessorIndexString;
            }

            if (activity.Parent != null)
            {
                parentID = activity.Parent.ID;
                childIndex = activity.Parent.ChildActivities.IndexOf(activity);
            }
            else
                childIndex = gc.Model.Activities.IndexOf(activity);
            Name = string.Format("Deleted Activity \"{0}\"", activity.ActivityName);

        }

        protected override void ExecuteCore()
		{
            DeleteCommon(ganttControl, removedActivityId);
        }

        /// <summary>
        /// Also used by InsertAction's undo. It removes the activity by ID through the control,
        /// then removes the first returned activity's data source from the list ItemsSource so the
        /// bound list matches the model.
        /// </summary>
        public static void DeleteCommon(GanttControl gc, int toRemoveId)
        {
            IList<IActivity> removed = gc.RemoveActivity(toRemoveId);
            (gc.ItemsSource as IList).Remove(((DataBoundActivity)removed[0]).DataSource);
        }

        protected override void UnExecuteCore()
        {
            IActivity parentAct = parentID != -1 ? ganttControl.Model[parentID] : null;
            IActivity siblingAct = null;

            if (parentAct != null)
            {
                var parentAv = ganttControl.ActivityViews[parentAct];
                // childIndex equal to the current child count means the activity was the last
                // child, and it is re-added under the parent through InsertAsChildCommon.
                if (this.childIndex == parentAct.ChildActivities.Count)
                {
                    InsertAction.InsertAsChildCommon(ganttControl, parentID, cachedTask);
                }
                else if (childIndex == 0)
                {
                    var newAsChildID = InsertAction.InsertAsChildCommon(this.ganttControl, this.parentID, this.cachedTask);
                    var newAsChildActView = this.ganttControl.ActivityViews[this.ganttControl.Model[newAsChildID]];

                    var destRow = this.ganttControl.GanttTable.IndexOf(parentAv);
                    var sourceRow = this.ganttControl.GanttTable.IndexOf(newAsChildActView);
                    
					int startPos, endPos;
                    this.ganttControl.GanttTable.MoveRows(sourceRow, 1, destRow, parentAv, out startPos, out endPos);
                }
                else
                {
                    // Any other position: the previous sibling at childIndex - 1 is kept, and the
                    // insert below it happens after these branches.
                    siblingAct = parentAv.Activity.ChildActivities[childIndex - 1];
                }
            }
            else
            {
                // Top-level first row: the task is added with AddNewItem, and its row is moved to
                // destination -1 with no parent view. That is the destination
                // MoveSelectedItemsUpAction computes when it lifts row 1 to the top.
                if (childIndex == 0)
                {
                    var newID = this.ganttControl.AddNewItem(this.cachedTask).ID;
                    var newActView = this.ganttControl.ActivityViews[this.ganttControl.Model[newID]];
                    var sourceRow = this.ganttControl.GanttTable.IndexOf(newActView);
                    
					int startPos, endPos;
                    this.ganttControl.GanttTable.MoveRows(sourceRow, 1, -1, (IActivityView)null, out startPos, out endPos);

                }
                else
                {
                    siblingAct = ganttControl.Model.Activities[childIndex - 1];
                }
            }

            if (siblingAct != null)
            {
                var siblingView = ganttControl.ActivityViews[siblingAct];
                // Inserts the cached task directly below the previous sibling's row.
                ganttControl.InsertNewItemAsSiblingBelow(cachedTask, ganttControl.ActivityViews.IndexOf(siblingView), true);
            }

            // The re-added task has a new ID, so the saved ID and its predecessor entry follow it.
            var restoredAct = parentAct != null ? parentAct.ChildActivities[childIndex] : ganttControl.Model.Activities[childIndex];
            if (restoredAct.ID != removedActivityId)
            {
                // Example: deleted ID 7 comes back as 12, so the string saved under 7 is moved to
                // 12, and the loop below applies it to the new activity.
                var ownPred = _predByID[removedActivityId];
                _predByID.Remove(removedActivityId);
                _predByID[restoredAct.ID] = ownPred;
                removedActivityId = restoredAct.ID;
            }

            // Each saved string is reapplied with scenario None, rebuilding the links of the
            // restored activity and of its successors.
            foreach(var actId in this._predByID.Keys)
            {
                var act = ganttControl.Model[actId];
                GanttActivityView.UpdateActivityDependency(ganttControl.Model, act, _predByID[actId], NewDependencyAddScenarioType.None);
            }
        }
    }
}
