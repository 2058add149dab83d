/*
 * Records the addition of one bound task object as an undoable action. Executing passes the object
 * to the GanttControl, which creates an activity and returns it, and the new activity's ID is
 * kept. Undoing removes that activity by ID and then removes its data source from the control's
 * ItemsSource, which the constructor requires to be an IList.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Collections;

    using Gantt.Model;
    using Undo;
    using System.Collections.Generic;

    public class AddAction:AbstractAction
    {
        GanttControl gc;
        /// <summary>
        /// The caller's task object; it is handed to the control again on every execute, including
        /// redo.
        /// </summary>
        private object newtask;
        private int newActivityID;

        public AddAction(GanttControl gc, object newtask)
        {
            this.newtask = newtask;
            this.gc = gc;
            if (!(gc.ItemsSource is IList))
                throw new Exception("The GanttControl's ItemsSource should be an IList so that the bound task object can be added/deleted on redo/undo.");

            Name = string.Format("Added new task.");
        }

        protected override void ExecuteCore()
        {
            IActivity newAct = gc.AddNewItem(newtask);
            // Overwritten on every execute, since each add produces an activity whose ID the
            // following undo must target.
            newActivityID = newAct.ID;
        }

        protected override void UnExecuteCore()
        {
            IList<IActivity> removed = gc.RemoveActivity(newActivityID);
            (gc.ItemsSource as IList).Remove(((DataBoundActivity)removed[0]).DataSource);

        }
    }
}
