/*
 * Formats an effort as hours with a localized unit. Values are work, cumulative effort and a flag.
 * A true flag shows work, and otherwise cumulative effort is shown.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.Converters
{
    public class CumulativeEffortConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any null or unset input gives null, so the cell stays empty.
            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
                return null;

            TimeSpan work = (TimeSpan)values[0];
            TimeSpan cumulativeEffort = (TimeSpan)values[1];

            var computeRoolups = values[2] != DependencyProperty.UnsetValue ? (bool) values[2] : false;

            // The "0.##" format keeps at most two decimals. For example, 90 minutes shows as 1.5
            // and 20 minutes shows as 0.33, each followed by the hour unit.
            return string.Format("{0:0.##} {1}", (computeRoolups ? work : cumulativeEffort).TotalHours, Resources.Hour);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
