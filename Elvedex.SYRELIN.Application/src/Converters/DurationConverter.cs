/*
 * Computes an activity's duration text from five bound values, in order: start, duration TimeSpan,
 * WorkShedule, fixed-duration flag and the activity. Any null or unset entry gives null, and an
 * activity of neither supported type gives an empty string. The start is first aligned to the
 * schedule's matching working day, then the duration is converted to fractional days from that
 * start.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.Application.Converters
{
    public class DurationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
            {
                return null;
            }
            var start = (DateTime)values[0];
            var endTimeSpan = (TimeSpan) values[1];
            var shedule = (WorkShedule) values[2];
            foreach (WorkingDay workingDay in shedule.PlanShedule.WorkingDays)
            {
                if (workingDay.Day == start.DayOfWeek)
                {
                    var workDay = workingDay;
                    // A start at exactly midnight moves 8 hours later when the matching day's
                    // WorkTime is at most 16, so midnight becomes 08:00. Any other start is cut
                    // back to midnight, and a weekday with no working day leaves the start
                    // unchanged.
                    if (start.TimeOfDay == TimeSpan.Zero && workDay.WorkTime <= 16)
                    {
                        start = start.AddHours(8);
                    }
                    else
                    {
                        start = start.Date;
                    }
                }
            }
            var fixedDuration = (bool) values[3];
            var durationInDays = string.Empty;
            var model = values[4] as BasePlanActivity;
            if (model != null)
            {
                // With a fixed duration the effort is recomputed up to the activity's end and
                // converted with true; otherwise the bound TimeSpan is converted with false.
                durationInDays = fixedDuration
                    ? model.Model.ComputeEffort(model, model.End).ConvertToFractialDays(start, shedule, true)
                    : endTimeSpan.ConvertToFractialDays(start, shedule, false);
            }
            var baseActivity = values[4] as MelleRa.Windows.Controls.Gantt.Model.BaseActivity;
            if (baseActivity != null)
            {
                durationInDays = fixedDuration
                    ? baseActivity.Model.ComputeEffort(baseActivity, baseActivity.EndTime).ConvertToFractialDays(start, shedule, true)
                    : endTimeSpan.ConvertToFractialDays(start, shedule, false);
            }
            return durationInDays;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }       
    }
}
