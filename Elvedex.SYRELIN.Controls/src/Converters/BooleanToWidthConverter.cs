using System;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Controls.Converters
{
    /// <summary>
    /// Конвертер для преобразования boolean значения в параметр width
    /// Если value = true, то результат - значение parameter, преобразованное в число
    /// В противном случае возращается 0.
    /// </summary>
    public class BooleanToWidthConverter: IValueConverter
    {
        /// <summary>
        /// Value must be a bool; null or other types throw on unboxing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((bool) value && parameter is String)
            {
                double result;
                // The parameter is parsed with the current culture. For example, "150" gives
                // 150.0, while "abc" or a non-string parameter gives 0.
                return double.TryParse(parameter as string, out result) ? result : 0;
            }
            return 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
