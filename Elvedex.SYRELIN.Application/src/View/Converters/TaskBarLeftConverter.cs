/*
 * Computes where a Gantt task bar sits horizontally, returned as a left Thickness margin, and
 * stores the x coordinates on the activity's LeftOffsetX and RightOffsetX. Leaf activities map
 * their start and end times straight to x. Parent activities recurse into the children that start
 * earliest, or, with the "endmarker" parameter, the children that end latest. The parent's edge is
 * then taken from those children unless the parent's own time is blocked for correction.
 * TaskBarWidthConverter calls the static routine too and reads the offsets it leaves behind.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    public class TaskBarLeftConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var marker = string.Empty;
            if (parameter != null)
            {
                marker = parameter.ToString();
            }

            // Any value that is not a task bar gets a zero margin.
            var bar = value as GanttTaskItemBar;

            if (bar == null)
            { return new Thickness(0, 0, 0, 0); }

            var activity = (BaseActivity)bar.ActivityView.Activity;
            return ComputeOffsets(bar, activity, marker);
        }

        public static Thickness ComputeOffsets(GanttTaskItemBar bar, BaseActivity activity, string marker)
        {
            if (bar.IsParent)
            {
                if (activity.IsMilestone)
                {
                    // Shifts the stored left offset by 7 (14 / 2 in integer arithmetic) for
                    // milestone parents.
                    activity.LeftOffsetX -= (14 / 2);
                }

                if (marker == "endmarker")
                {
                    // Max throws on an empty sequence, so a parent bar needs at least one child
                    // activity.
                    var maxEndTime = activity.ChildActivities.Max(x => x.EndTime);
                    // Several children can share the latest end, and each of them gets its right
                    // offset set.
                    var lastActivities = activity.ChildActivities.Where(x => x.EndTime == maxEndTime).Cast<BaseActivity>().ToList();

                    foreach (var a in lastActivities)
                    {
                        if (a.IsParent)
                        {
                            // Nested parents are handled by recursion. The returned margin is
                            // discarded; only the offsets stored on the child matter.
                            ComputeOffsets(bar, a, marker);
                        }
                        else
                        {
                            // A leaf child is plotted at the shared latest end time, using the
                            // schedule it picks from the bar's work-time schedule.
                            a.RightOffsetX = bar.ConvertTimeToX(maxEndTime, a.GetScheduleToPlotWith(((GanttChartViewItemBase)bar).WorkTimeSchedule)); 
                        }
                    }

                    // A parent whose end is blocked for correction is placed at its own end time.
                    // Otherwise it stretches to the furthest right offset among its last-ending
                    // children.
                    if (activity.IsEndTimeBlockedForCorrection)
                    {
                        activity.RightOffsetX = bar.ConvertTimeToX(activity.EndTime, activity.GetScheduleToPlotWith(((GanttChartViewItemBase)bar).WorkTimeSchedule));
                    }
                    else
                    {
                        activity.RightOffsetX = lastActivities.Max(x => x.RightOffsetX);
                    }

                    if (activity.IsMilestone)
                    {
                        // Milestone parents extend 7 pixels to the right, mirroring the shift on
                        // the left.
                        activity.RightOffsetX += (14 / 2);
                    }

                    // The margin puts the end marker 2 pixels left of the right edge and 2 pixels
                    // down.
                    return new Thickness(activity.RightOffsetX - 2, 2, 0, 0);
                }

                // The start side follows the same scheme: find the earliest children, recurse into
                // nested parents, then take the leftmost offset unless the start is blocked.
                var minStartTime = activity.ChildActivities.Min(x => x.StartTime);
                var firstActivities = activity.ChildActivities.Where(x => x.StartTime == minStartTime).Cast<BaseActivity>().ToList();

                foreach (var a in firstActivities)
                {
                    if (a.IsParent)
                    {
                        ComputeOffsets(bar, a, marker);
                    }
                    else
                    {
                        a.LeftOffsetX = bar.ConvertTimeToX(minStartTime, a.GetScheduleToPlotWith(((GanttChartViewItemBase)bar).WorkTimeSchedule));
                    }
                }

                if (activity.IsStartTimeBlockedForCorrection)
                {
                    activity.LeftOffsetX = bar.ConvertTimeToX(activity.StartTime, activity.GetScheduleToPlotWith(((GanttChartViewItemBase)bar).WorkTimeSchedule));
                }
                else
                {
                    activity.LeftOffsetX = firstActivities.Min(x => x.LeftOffsetX);
                }

                // The parent bar starts 1 pixel left of its computed offset and 2 pixels down.
                return new Thickness(activity.LeftOffsetX - 1, 2, 0, 0);
            }

            // Leaf bars use the overload without a schedule argument. For example, a leaf at x 120
            // to 180 stores offsets 120 and 180 and returns the margin (120,0,0,0).
            activity.LeftOffsetX = bar.ConvertTimeToX(activity.StartTime);
            activity.RightOffsetX = bar.ConvertTimeToX(activity.EndTime);

            return new Thickness(activity.LeftOffsetX,
                0,
                0,
                0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
