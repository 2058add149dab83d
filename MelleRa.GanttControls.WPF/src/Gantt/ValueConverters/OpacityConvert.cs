using System;
using System.Globalization;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Gives the opacity of the selected-row fill; the unselected fill's opacity is bound too, so
    /// that a change of either state updates the value.
    /// </summary>
    public class OpacityConvert : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Length > 0 && values[0] is double ? values[0] : 1.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
