/*
 * Undoable indent of one activity under a parentable row above it. Execute snapshots all
 * predecessor strings and the new parent's start and effort, indents through the control, and
 * records which predecessor strings changed. Undo outdents, restores those strings, and puts back
 * the parent's start and effort if that parent has no children left.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using Gantt.Model;
	using Gantt.View;

	public class IndentAction: IndentOutdentBase
	{
		/// <summary>
		/// Start and effort of the activity that becomes the parent, read just before indenting.
		/// </summary>
		protected System.DateTime oldParentStart;
        protected System.TimeSpan oldParentEffort;

        public IndentAction(GanttControl gc, IActivity activity):base(gc, activity)
        {
            this.Name = string.Format("Indented task \"{0}\"", activity.ActivityName);
        }

		protected override void ExecuteCore()
        {
            var av = this.GetActivityView(this.ActivityID);

            if (av == null)
                return;

            var act = av.Activity;
            int index = GC.ActivityViews.IndexOf(av);

            // Row 0 has no row above it, so execute does nothing there.
            if (index > 0)
            {
                // Searches from the row above for a view that can take this one as a child at its
                // current indent level.
                var parentActView = GC.GetParentableActivityView(index - 1, av.IndentLevel);

                if (parentActView != null)
                {
                    this.CacheDependencies();

                    this.oldParentStart = parentActView.Activity.StartTime;
                    this.oldParentEffort = parentActView.Activity.Effort;

                    GC.Indent(av);
                    this.TrackAffectedDependenciesFromCache();
                }
                else
                {
                    throw new System.Exception("IndentAction called on an activity that cannot be indented. Use GanttControl.CanIndent to check first.");
                }
            }
        }

        protected override void UnExecuteCore()
        {
            var av = this.GetActivityView(this.ActivityID);

            if (av == null)
                return;

            var oldParent = av.Activity.Parent;
            GC.Outdent(av);
            this.ReapplyAffectedActivityDependencies();
            // If the former parent is left with no children, it is a leaf again and gets back the
            // start and effort captured before indenting.
            if (oldParent != null && oldParent.ChildActivities.Count == 0)
            {
                oldParent.StartTime = this.oldParentStart;
                oldParent.Effort = this.oldParentEffort;
            }
        }
    }
}
