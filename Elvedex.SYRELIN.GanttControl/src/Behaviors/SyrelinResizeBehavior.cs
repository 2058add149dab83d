/*
 * Controls drag-resizing of activity bars on the Gantt chart. CanStartResize decides whether a
 * drag may begin, and Resize sends the dropped slot to SetChartStart or SetChartEnd depending on
 * which edge was dragged. Each setter raises the activity's before-change notification, pushes an
 * undo entry that calls the same setter with the prior value, and then assigns the new value. It
 * holds the UndoRedoManager singleton's IgnorePush flag true during the assignment and clears it
 * in a finally block, even if the assignment throws. Last, it raises the changed notification.
 */
using System;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.UndoRedoManager;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;

namespace Elvedex.SYRELIN.GanttControl.Behaviors
{
    /// <summary>
    /// For changing Activity Dates by dragging, based on the SchedulingResizeBehavior behavior.
    /// </summary>
    public class SyrelinResizeBehavior : SchedulingResizeBehavior
    {
        /// <summary>
        /// Refuses the drag when the base behavior refuses, when the item is not a
        /// DataBoundPlanActivity, when it is a summary, when it or its data source is read-only, or when the
        /// dragged end is blocked for correction.
        /// </summary>
        protected override bool CanStartResize(SchedulingResizeState state)
        {
            if (!base.CanStartResize(state))
                return false;

            // Items of any other type are refused, so only DataBoundPlanActivity bars can be
            // resized.
            var resizedItem = state.ResizedItem as DataBoundPlanActivity;

            if (resizedItem == null)
            {
                return false;
            }

            // DataSource is read through dynamic, so IsReadOnly is resolved at run time on
            // whatever object it holds.
            if (resizedItem.IsSummary || resizedItem.IsReadOnly || ((dynamic)resizedItem.DataSource).IsReadOnly)
            {
                return false;
            }

            // Only the dragged edge's flag counts: dragging the end is refused when
            // IsEndTimeBlockedForCorrection is set, even if the start is not blocked.
            if ((!state.IsResizeFromEnd && resizedItem.IsStartTimeBlockedForCorrection) ||
                (state.IsResizeFromEnd  && resizedItem.IsEndTimeBlockedForCorrection))
                return false;

            return true;
        }

        protected override void Resize(SchedulingResizeState state)
        {
            var resizedItem = state.ResizedItem as DataBoundPlanActivity;

            // If the activity's model is not a BasePlanGantt, the drop is ignored and the activity
            // keeps its times.
            if (resizedItem == null || !(resizedItem.Model is BasePlanGantt))
                return;
            // A start-edge drag passes the slot end as well, because SetChartStart also writes
            // End.
            if (!state.IsResizeFromEnd)
                SetChartStart(resizedItem, state.DestinationSlot.Start, state.DestinationSlot.End);
            else
                SetChartEnd(resizedItem, state.DestinationSlot.End);
        }

        private static void SetChartEnd(DataBoundPlanActivity task, DateTime end)
        {
            task.RaiseBeforeActivityDurationChanging();
            // The undo entry records task.End before the new value is assigned, and undoing
            // replays SetChartEnd with that value.
            UndoRedoManager.UndoRedoManager.Instance().Push(delegate(DateTime x) { SetChartEnd(task, x); }, task.End, "");
            try
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                task.ConstraintedChartEnd = end;
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
            task.RaiseActivityDurationChanged();
        }

        /// <summary>
        /// Uses the same notify, push, then assign order as SetChartEnd, but with the start-time
        /// events.
        /// </summary>
        private static void SetChartStart(DataBoundPlanActivity task, DateTime start, DateTime end)
        {
            task.RaiseBeforeActivityStartTimeChanging();
            // Both start and end are captured as a DateRange, since this edit changes both.
            UndoRedoManager.UndoRedoManager.Instance().Push(delegate(DateRange x) { SetChartStart(task, x.Start, x.End); }, new DateRange(task.Start, task.End), "");
            try
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                task.ConstraintedChartStart = start;
                // End is written after ConstraintedChartStart, so within this edit the slot end is
                // the last value assigned to End.
                task.End = end;
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
            task.RaiseActivityStartTimeChanged();
        }
    }
}
