/*
 * Slot info for a task's real-duration bar. Its range holds the rounded real dates computed by the
 * behavior, while RealStart and RealEnd read the task's unrounded values on every access.
 */
using System;
using Elvedex.SYRELIN.GanttControl.Models;
using Telerik.Windows.Core;
using Telerik.Windows.Controls.Scheduling;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
    public class TaskProgressEventInfo:SlotInfo
    {
        private readonly DataBoundPlanActivity _task;

        public TaskProgressEventInfo(Range<long> timeRange, int index, DataBoundPlanActivity task)
            : base(timeRange, index, index)
        {
            _task = task;
        }

        public DateTime RealStart
        {
            get
            {
                return _task.RealStart;
            }
        }

        public DateTime RealEnd
        {
            get
            {
                return _task.RealEnd;
            }
        }
    }
}
