/*
 * Limits drag-and-drop in the Gantt view to moving editable, non-summary DataBoundPlanActivity
 * items whose start and end times are not blocked for correction; reordering by drag is refused. A
 * drop moves the activity's constrained chart start to the start of the target slot. The before
 * and after start-change notifications are raised around the move, and the old start is recorded
 * with the undo manager.
 */
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.UndoRedoManager;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;

namespace Elvedex.SYRELIN.GanttControl.Behaviors
{
	public class SyrelinDragDropBehavior : GanttDragDropBehavior
	{
		protected override bool CanStartDrag(SchedulingDragDropState state)
		{
			if (state.IsReorderOperation)
				return false;
			var draggedItem = state.DraggedItem as DataBoundPlanActivity;
			if (draggedItem == null)
				return false;

			if (draggedItem.IsSummary || draggedItem.IsReadOnly || draggedItem.DataSource.IsReadOnly)
				return false;

			if (draggedItem.IsStartTimeBlockedForCorrection || draggedItem.IsEndTimeBlockedForCorrection)
			{
				return false;
			}
			return true;
		}
		protected override bool CanDrop(SchedulingDragDropState state)
		{
			if (!base.CanDrop(state))
				return false;
			var draggedItem = state.DraggedItem as DataBoundPlanActivity;
			if (draggedItem == null)
				return false;

			return true;
		}

		protected override void Drop(SchedulingDragDropState state)
		{
			var source = state.DraggedItem as DataBoundPlanActivity;
			if (source == null)
				return;
			SetChartStart(source, state.DestinationSlot.Start);
		}

		private static void SetChartStart(DataBoundPlanActivity task, System.DateTime start)
		{
			task.RaiseBeforeActivityStartTimeChanging();
			// The undo action calls SetChartStart again with the stored value, the old start, so
			// undoing runs through the same notifications.
			UndoRedoManager.UndoRedoManager.Instance().Push((x) => SetChartStart(task, x), task.Start, "");
			try
			{
				UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
				task.ConstraintedChartStart = start;
			}
			finally
			{
				// Cleared in finally, so the flag never stays set when the setter throws.
				UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
			}
			task.RaiseActivityStartTimeChanged();
		}
	}
}
