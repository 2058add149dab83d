/*
 * Undoable expand or collapse of one activity view. Execute sets IsExpanded to the requested
 * value, and undo sets the opposite value rather than a captured earlier state. The activity is
 * stored by ID and resolved to its current view on each call.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using Gantt.Model;
	using Gantt.View;
	using MelleRa.Undo;

    public class ExpandCollapseActivityViewAction : AbstractAction
    {
        private GanttControl GC { get; set; }

        private int actID;

        private bool _expand;

        public ExpandCollapseActivityViewAction(GanttControl gc, IActivityView actView, bool expand)
        {
            GC = gc;
            this.actID = actView.Activity.ID;
            _expand = expand;
            if(expand)
                this.Name = string.Format("Activity \"{0}\" expanded", actView.Activity.ActivityName);
            else
                this.Name = string.Format("Activity \"{0}\" collapsed", actView.Activity.ActivityName);
        }

        protected override void ExecuteCore()
        {
            var act = GC.Model[actID];
            var av = GC.ActivityViews[act];
            // If no view is found, the call does nothing.
            if (av != null)
                av.IsExpanded = _expand;
        }

        protected override void UnExecuteCore()
        {
            var act = GC.Model[actID];
            var av = GC.ActivityViews[act];
            if (av != null)
                av.IsExpanded = !_expand;
        }
    }
}
