/*
 * Turns a task duration into fractional days by passing the end time, the work schedule and a
 * 24-hour-calendar flag to the ConvertToFractialDays extension.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Application.ViewModel.Converters
{
    public class DurationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any null or unset input gives null before the casts can fail.
            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
                return null;

            // Expected value order is end time, duration, schedule and flag. Other types throw on
            // the casts below.
            DateTime endTime = (DateTime)values[0];
            TimeSpan taskDuration = (TimeSpan)values[1];
            WorkShedule workShedule = (WorkShedule)values[2];
            bool is24hCalendar = (bool)values[3];
            return taskDuration.ConvertToFractialDays(endTime, workShedule, is24hCalendar);
        }

        /// <summary>
        /// The converter works one way only, so converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
