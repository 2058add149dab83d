/*
 * Maps null to Collapsed and any other value to Visible; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Collapses what has no content.
    /// </summary>
    public class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed is used rather than Hidden, so the element gives up its layout space as
            // well.
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
