// Stand-in for Telerik UI for WPF: the boolean-to-visibility converters of Telerik.Windows.Controls that 015 binds with.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// true gives Visible, anything else Collapsed; back, Visible gives true.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }

    /// <summary>
    /// true gives Collapsed, anything else Visible; back, Visible gives false.
    /// </summary>
    public class InvertedBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is Visibility visibility && visibility == Visibility.Visible);
        }
    }
}
