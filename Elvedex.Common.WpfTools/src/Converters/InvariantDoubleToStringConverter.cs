/*
 * Converts a double to text and back through DoubleConverterHelper, passing the parameter along. A
 * failed Convert is logged and yields UnsetValue. A failed ConvertBack is not logged and returns
 * the input text unchanged to the binding.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.Common.ErrorHandling;

namespace Elvedex.Common.WpfTools.Converters
{
  [ValueConversion(typeof (double), typeof (string))]
  public class InvariantDoubleToStringConverter : ChainConverter
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {

        return DoubleConverterHelper.Converter((double) value, parameter);
      }
      catch (Exception ex)
      {
        Logger.Write(ex);
        return DependencyProperty.UnsetValue;
      }
    }

    public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        return DoubleConverterHelper.ConvertBackWithoutErrorHandling((string) value, parameter);
      }
      catch (Exception)
      {
        return value;
      }
    }
  }
}
