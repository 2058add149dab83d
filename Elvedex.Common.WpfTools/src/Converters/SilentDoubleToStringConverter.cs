/*
 * Same double-to-text conversion through DoubleConverterHelper as
 * InvariantDoubleToStringConverter. A failed ConvertBack here is logged and yields UnsetValue,
 * which leaves the source untouched, instead of returning the text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.Common.ErrorHandling;

namespace Elvedex.Common.WpfTools.Converters
{
  [ValueConversion(typeof (double), typeof (string))]
  public class SilentDoubleToStringConverter : ChainConverter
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
        // Any non-string value makes this cast throw, which ends in the logged UnsetValue.
        return DoubleConverterHelper.ConvertBackWithoutErrorHandling((string) value, parameter);
      }
      catch (Exception ex)
      {
        Logger.Write(ex);
        return DependencyProperty.UnsetValue;
      }
    }
  }
}
