/*
 * Multi-value converter behind ADoubleBinding. Convert rounds the source double and shows the
 * stored text instead when the rounded number is unchanged. ConvertBack parses the text with
 * InvariantDoubleToStringConverter and writes the number to the first two children and the raw
 * text to the third. Any exception is logged and becomes UnsetValue.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Elvedex.Common.ErrorHandling;

namespace Elvedex.Common.WpfTools.Converters
{
  public class DoubleMultiConverter : IMultiValueConverter
  {
    private static readonly InvariantDoubleToStringConverter ValueConverter;

    static DoubleMultiConverter()
    {
      ValueConverter = new InvariantDoubleToStringConverter();
    }

    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        // Slots follow ADoubleBinding's child order: stored number, source value, stored text.
        var oldValue = (double) values[0];
        var modifiedValue = values[1];
        var originalValue = values[2];

        if (DependencyProperty.UnsetValue.Equals(modifiedValue))
        {
          return DependencyProperty.UnsetValue;
        }
          
        var newValue = (double) modifiedValue;

        // The parameter gives decimal places; with 3, a source of 1.23456 becomes 1.235 before the
        // comparison.
        if (parameter != null)
        {
          int round = System.Convert.ToInt32(parameter);
          newValue = Math.Round(newValue, round);
        }

        // Example: typing "2.50" stores 2.5 and "2.50", the source then reports 2.5, the rounded
        // value equals the stored 2.5, and "2.50" is returned so the caret text is kept; a changed
        // number is shown with current-culture ToString.
        return newValue == oldValue && (originalValue != null && originalValue != DependencyProperty.UnsetValue) ? originalValue : newValue.ToString();
      }
      catch (Exception ex)
      {
        Logger.Write(ex);
        return DependencyProperty.UnsetValue;
      }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      try
      {
        var strValue = (string) value;
        // targetTypes[1] is the source property's type, and parameter passes the rounding digits
        // on.
        var convertedValue = ValueConverter.ConvertBack(strValue, targetTypes[1], parameter, culture);
        return new[] {convertedValue, convertedValue, strValue};
      }
      catch (Exception ex)
      {
        Logger.Write(ex);
        // One UnsetValue per child, which tells WPF to set no value on any child binding.
        return Enumerable.Repeat(DependencyProperty.UnsetValue, targetTypes.Length).ToArray();
      }
    }
  }
}
