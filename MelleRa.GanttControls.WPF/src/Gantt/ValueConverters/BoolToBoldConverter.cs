/*
 * Maps a bool to a font weight, true to Bold and false to Normal.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class BoolToBoldConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-null parameter reverses the mapping, whatever its value. A value that is not
            // a bool makes the cast throw.
            int reverse = (parameter == null) ? 0 : 1;
            bool val = (bool)value;

            if (reverse == 0)
            {
                return (val == true) ? FontWeights.Bold : FontWeights.Normal;
            }
            else
            {
                return (val == true) ? FontWeights.Normal : FontWeights.Bold;
            }   
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
