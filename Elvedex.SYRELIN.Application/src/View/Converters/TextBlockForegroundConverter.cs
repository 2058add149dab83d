/*
 * Multi-binding converter that picks a text brush from four bound values. It returns dark gray
 * only for one exact combination of those values and black in every other case.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    class TextBlockForegroundConverter : IMultiValueConverter
    {
        public static readonly SolidColorBrush ReadWriteColor = new SolidColorBrush(Colors.Black);
        public static readonly SolidColorBrush ReadColor = new SolidColorBrush(Colors.DarkGray);
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Needs at least four values. If any of the first four is null or unset, as can happen
            // while bindings are still resolving, the result is black and no cast is attempted.
            if(values[0] == System.Windows.DependencyProperty.UnsetValue ||
                values[0] == null ||
                values[1] == System.Windows.DependencyProperty.UnsetValue ||
                values[1] == null||
                values[2] == System.Windows.DependencyProperty.UnsetValue||
                values[2] == null ||
                values[3] == System.Windows.DependencyProperty.UnsetValue ||
                values[3] == null)
            {
                return ReadWriteColor;
            }
            // The checks run in order and each early exit gives black. Dark gray needs values[0]
            // false, values[1] true, values[2] a nonzero int and values[3] true. The casts expect
            // bool, bool, int and bool, and any other boxed type throws InvalidCastException.
            if ((bool)values[0])
            {
                return ReadWriteColor;
            }
            if (!(bool)values[1])
            {
                return ReadWriteColor ;
            }
            if ((int)values[2] == 0)
            {
                return ReadWriteColor ;
            }
            if (!(bool)values[3])
            {
                return ReadWriteColor ;
            }
            else
            {
                return ReadColor;
            }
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
