// Stand-in for Telerik UI for WPF: date ranges of Telerik.Windows.Controls(.Scheduling) as 023 and 015 use them.
using System;
using System.Collections.Generic;

namespace Telerik.Windows.Controls
{
    public interface IDateRange
    {
        DateTime Start { get; set; }

        DateTime End { get; set; }
    }
}

namespace Telerik.Windows.Controls.Scheduling
{
    public class DateRange : IDateRange
    {
        public DateRange()
        {
        }

        public DateRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }

    /// <summary>
    /// The shown period of a Gantt view; Start and End can be moved.
    /// </summary>
    public class VisibleRange : DateRange
    {
        public VisibleRange()
        {
        }

        public VisibleRange(DateTime start, DateTime end)
            : base(start, end)
        {
        }
    }

    /// <summary>
    /// Supplies the special (for example non-working) ranges shown inside a visible range.
    /// </summary>
    public interface IRangeGenerator
    {
        IEnumerable<IDateRange> GetRanges(IDateRange visibleRange);
    }

    /// <summary>
    /// Snaps a range to the slots of the time line.
    /// </summary>
    public interface IDateRangeRounder
    {
        IDateRange Round(IDateRange range);
    }

    /// <summary>
    /// Named by 023's IPlanGanttModel through a using alias.
    /// </summary>
    public static class SchedulingExtensions
    {
    }
}
