using System;
using System.Globalization;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// A child row is indented one level deeper than its parent's.
    /// </summary>
    public class ParentViewToIndentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int ? (int)value + 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
