/*
 * Builds an activity's duration tooltip from the same five bound values as DurationConverter:
 * start, duration TimeSpan, WorkShedule, fixed-duration flag and activity. Unlike that converter,
 * it keeps the start as given and returns an empty string rather than null when an entry is
 * missing or unset. The text comes from ConvertToDayHourMinutesString, fed with the activity's
 * total resource usage.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.Application.Converters
{
    public class DurationToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the first five entries are checked, and the casts below require each entry to
            // hold the expected type.
            if (values == DependencyProperty.UnsetValue 
                || values == null
                || values[0] == DependencyProperty.UnsetValue
                || values[0] == null
                || values[1] == DependencyProperty.UnsetValue
                || values[1] == null
                || values[2] == DependencyProperty.UnsetValue
                || values[2] == null
                || values[3] == DependencyProperty.UnsetValue
                || values[3] == null
                || values[4] == DependencyProperty.UnsetValue
                || values[4] == null)
            {
                return string.Empty;
            }

            var start = (DateTime) values[0];
            var endTimeSpan = (TimeSpan) values[1];
            var shedule = (WorkShedule) values[2];
            var fixedDuration = (bool) values[3];
            var durationInDays = string.Empty;

            // Both type checks run on the same entry, so an activity of neither type leaves the
            // text empty.
            var model = values[4] as BasePlanActivity;
            if (model != null)
            {
                double totalUsage = model.GetResourceUsage();
                durationInDays = endTimeSpan.ConvertToDayHourMinutesString(start, shedule, totalUsage, fixedDuration);
            }

            var baseActivity = values[4] as MelleRa.Windows.Controls.Gantt.Model.BaseActivity;
            if (baseActivity != null)
            {
                double totalUsage = baseActivity.GetResourceUsage();
                durationInDays = endTimeSpan.ConvertToDayHourMinutesString(start, shedule, totalUsage, fixedDuration);
            }         
            return durationInDays;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
