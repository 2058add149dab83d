/*
 * Computes Gantt bar widths in pixels from a multi-binding. The inputs are the gantt control, a
 * start time and an optional end time, plus extra times or a percentage depending on the marker
 * parameter. Positions come from the chart's ConvertTimeToX, so each width is a difference of two
 * x coordinates. Missing inputs yield 0.0 rather than throwing.
 */
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.WpfTools.Helpers;
using MelleRa.Windows.Controls.Gantt;
using System;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    public class WidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The third clause alone covers a null or unset start, so the result is 0.0 whenever
            // the start is missing, whatever the end is.
            if ((values[1] == null && values[2] == null) || 
                (values[1] == DependencyProperty.UnsetValue && values[2] == DependencyProperty.UnsetValue) ||
                (values[1] == null || values[1] == DependencyProperty.UnsetValue))
            {
                return 0.0;
            }

            var marker = string.Empty;
            if (parameter != null)
            {
                marker = parameter.ToString();
            }

            GanttBase gantt = (GanttBase)values[0];
            DateTime startT = (DateTime)values[1];
            // An unset or null end becomes an empty nullable date.
            DateTime? endT = (values[2] != null && values[2] != DependencyProperty.UnsetValue) ? (DateTime?)values[2] : null;
          
            // TasksProgress measures from midnight of the start date, not from its time of day.
            if (marker == "TasksProgress")
            {
                //complite percent
                var x = gantt.GanttChart.ConvertTimeToX(startT.Date);

                if (endT.HasValue)
                {
                    var xr = gantt.GanttChart.ConvertTimeToX(endT.Value);
                    // With an end present, the width runs from the start of that day to the end.
                    return xr - x;
                }
                else
                {
                    // Without an end, values 3 to 5 give another start, end and percentage, and
                    // the completed part of that span is returned.
                    if (values[3] == DependencyProperty.UnsetValue || values[4] == DependencyProperty.UnsetValue || values[3] == null || values[4] == null ||
                        values[5] == DependencyProperty.UnsetValue || values[5] == null)
                    {
                        return 0.0;
                    }

                    var st = (DateTime)values[3];
                    var et = (DateTime)values[4];
                    var perc = (double)values[5];
                    var xx = gantt.GanttChart.ConvertTimeToX(st);
                    var xd = gantt.GanttChart.ConvertTimeToX(et) - xx;
                    // For example, st at x 100, et at x 300 and 25 percent give 200 * 25 / 100 =
                    // 50.
                    var wid = xd * perc / 100;
                    
                    return wid;
                }
            }

            // All other markers need an end time to produce a width.
            if (!endT.HasValue)
            {
                return 0.0;
            }     

            double xStart = gantt.GanttChart.ConvertTimeToX(startT);
            double xEnd = gantt.GanttChart.ConvertTimeToX(endT.Value);
            double width = xEnd - xStart;

            if (marker == "ProgressBar")
            {
                if (values[3] == DependencyProperty.UnsetValue || values[3] == null)
                {
                    return 0.0;
                }

                // Here the percentage is the fourth value, whereas TasksProgress reads it from the
                // sixth.
                double persent = (double)values[3];
                return width * persent / 100;
            }

            return width;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
