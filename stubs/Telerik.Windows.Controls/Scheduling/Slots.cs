// Stand-in for Telerik UI for WPF: Telerik.Windows.Controls.Scheduling slots, event infos and behaviour states that 023 derives from and reads.
using System;
using Telerik.Windows.Core;

namespace Telerik.Windows.Controls.Scheduling
{
    /// <summary>
    /// An item shown on the time line.
    /// </summary>
    public interface IEventInfo
    {
    }

    /// <summary>
    /// A time range spanning the rows from StartIndex to EndIndex; equal when range and rows are equal.
    /// </summary>
    public class SlotInfo : IEventInfo
    {
        public SlotInfo(Range<long> timeRange, int startIndex, int endIndex)
        {
            TimeRange = timeRange;
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public Range<long> TimeRange { get; }

        public int StartIndex { get; }

        public int EndIndex { get; }

        public override bool Equals(object obj)
        {
            return obj is SlotInfo other && Equals(TimeRange, other.TimeRange) && StartIndex == other.StartIndex && EndIndex == other.EndIndex;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(TimeRange, StartIndex, EndIndex);
        }
    }

    /// <summary>
    /// A place on the time line between Start and End.
    /// </summary>
    public class Slot : DateRange
    {
        public Slot()
        {
        }

        public Slot(DateTime start, DateTime end)
            : base(start, end)
        {
        }
    }

    /// <summary>
    /// The slot of a link being drawn from Source to Target.
    /// </summary>
    public class RelationSlot : Slot
    {
        public object Source { get; set; }

        public object Target { get; set; }
    }

    public class SchedulingDragDropState
    {
        public object DraggedItem { get; set; }

        public bool IsReorderOperation { get; set; }

        public Slot DestinationSlot { get; set; }
    }

    public class SchedulingLinkState
    {
        public Slot DestinationSlot { get; set; }
    }

    public class SchedulingResizeState
    {
        public object ResizedItem { get; set; }

        public bool IsResizeFromEnd { get; set; }

        public Slot DestinationSlot { get; set; }
    }

    /// <summary>
    /// Decides whether an item may be resized and applies the resize.
    /// </summary>
    public class SchedulingResizeBehavior
    {
        protected virtual bool CanStartResize(SchedulingResizeState state)
        {
            return state?.ResizedItem != null;
        }

        protected virtual void Resize(SchedulingResizeState state)
        {
        }
    }

    /// <summary>
    /// What the time line shows: the visible ticks and the rounder that snaps ranges to its slots.
    /// </summary>
    public class TimeLineVisualizationState
    {
        public Range<long> VisibleTimeRange { get; set; }

        public IDateRangeRounder Rounder { get; set; }
    }

    public interface IInitialExpandBehavior
    {
        bool ShouldExpandItemByDefault(HierarchicalItem item);
    }
}
