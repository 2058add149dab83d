/*
 * Converts between bool and int in both directions for bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    /// <summary>
    /// true gives 1 and false 0.
    /// </summary>
    public class BoolToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-bool value gives 0.
            return value is bool && (bool)value ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any nonzero int reads as true, so 2 gives true. A value that is not an int gives
            // false.
            return value is int && (int)value != 0;
        }
    }
}
