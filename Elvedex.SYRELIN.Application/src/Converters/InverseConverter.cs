/*
 * Swaps the directions of the wrapped converter, so Convert calls its ConvertBack and ConvertBack
 * calls its Convert. When no converter is set, or when the inner call throws, both directions
 * return DependencyProperty.UnsetValue, which a binding treats as having no value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Markup;

namespace Elvedex.SYRELIN.Application.Converters
{
    /// <summary>
    /// ContentProperty lets XAML give the inner converter as element content.
    /// </summary>
    [ContentProperty("Converter")]
    public class InverseConverter : IValueConverter
    {
        public IValueConverter Converter { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (Converter != null)
                {
                    return Converter.ConvertBack(value, targetType, parameter, culture);
                }
                return DependencyProperty.UnsetValue;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                if (Converter != null)
                {
                    return Converter.Convert(value, targetType, parameter, culture);
                }
                return DependencyProperty.UnsetValue;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
