/*
 * Slot infos for correction-block markers at a task's start or end. The base class turns a date
 * into a zero-length tick range on a single row. Each subclass keeps the task and reports the
 * start or end block flag through ITimeBlocked.
 */
using System;
using Telerik.Windows.Core;
using Telerik.Windows.Controls.Scheduling;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
    public abstract class BaseTimeBlockedForCorrectionEventInfo : SlotInfo
    {
        protected BaseTimeBlockedForCorrectionEventInfo(DateTime date, int index)
            : base(new Range<long>(date.Ticks), index, index)
        {
        }
    }

    public class StartTimeBlockedForCorrectionEventInfo : BaseTimeBlockedForCorrectionEventInfo, ITimeBlocked
    {
        private readonly ITimeBlockedForCorrection _task;

        public StartTimeBlockedForCorrectionEventInfo(DateTime date, int index, ITimeBlockedForCorrection task) : base(
            date, index)
        {
            _task = task;
        }

        /// <summary>
        /// The flag is read from the task on each access, so it reflects the value at read time
        /// rather than at construction.
        /// </summary>
        public bool IsTimeBlocked
        {
            get { return _task.IsStartTimeBlockedForCorrection; }
        }
    }

    public class EndTimeBlockedForCorrectionEventInfo : BaseTimeBlockedForCorrectionEventInfo, ITimeBlocked
    {
        private readonly ITimeBlockedForCorrection _task;

        public EndTimeBlockedForCorrectionEventInfo(DateTime date, int index, ITimeBlockedForCorrection task) : base(
            date, index)
        {
            _task = task;
        }

        public bool IsTimeBlocked
        {
            get { return _task.IsEndTimeBlockedForCorrection; }
        }
    }
}
