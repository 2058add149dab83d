/*
 * Returns the pixel width of a Gantt task bar. It relies on TaskBarLeftConverter.ComputeOffsets to
 * fill in the activity's left and right offsets first. Parent bars get a width only with the
 * "parentbar" marker. Leaf bars return their pixel-snapped width, or a completed fraction of it
 * with "ProgressBar".
 */
using System;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Model;
using Elvedex.SYRELIN.WpfTools.Helpers;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    public class TaskBarWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var marker = string.Empty;
            if (parameter != null)
            {
                marker = parameter.ToString();
            }

            var bar = value as GanttTaskItemBar;

            if (bar == null)
                return 0;


            var activity = (BaseActivity)bar.ActivityView.Activity;
            // This call must run before the offsets are read. With an empty marker it sets the
            // left side of parents and both sides of leaves.
            TaskBarLeftConverter.ComputeOffsets(bar, activity, "");

            if (bar.IsParent)
            {
                if (marker == "parentbar")
                {
                    if (activity.IsMilestone)
                    {
                       // Milestone parents have a fixed 14-pixel width, matching the 7-pixel shift
                       // on each side in ComputeOffsets.
                       return 14;
                    }
                    
                    // A second pass with "endmarker" fills RightOffsetX, so the width spans from
                    // the earliest child start to the latest child end.
                    TaskBarLeftConverter.ComputeOffsets(bar, activity, "endmarker");
                    return activity.RightOffsetX - activity.LeftOffsetX;
                }
                return 0;
            }

            var width = DpiHelper.SnapToPixels(activity.RightOffsetX - activity.LeftOffsetX);
            if (marker == "ProgressBar")
            {
                var vm = activity.GetDataSource();

                // For example, a 200-pixel bar at 35 percent complete gives 70.
                return width * vm.ComplitePercent / 100.0;
            }

            return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
