/*
 * Completion event info for the unfinished part of a task bar. Start and End read the task's
 * completed-work date and end date directly, while the slot range is the rounded range that the
 * behavior passes in.
 */
using System;
using Telerik.Windows.Core;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
    public class RightTaskCompletionEventInfo:TaskCompletionEventInfo
    {
        public RightTaskCompletionEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task)
            : base(timeRange, index, task)
        {
        }

        public override DateTime Start
        {
            get
            {
                return Task.CompletedWorkDate;
            }
        }

        public override DateTime End
        {
            get
            {
                return Task.End;
            }
        }
    }
}
