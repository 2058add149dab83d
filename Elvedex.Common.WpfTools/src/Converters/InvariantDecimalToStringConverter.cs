/*
 * Shows a decimal as current-culture text, rounded to the number of places in the parameter.
 * Parsing back goes through StringExtention.ToDecimal. A failed Convert is logged and yields
 * UnsetValue; a failed ConvertBack returns the typed text unchanged, without logging.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.Common.ErrorHandling;

namespace Elvedex.Common.WpfTools.Converters
{
  [ValueConversion(typeof (decimal), typeof (string))]
  public class InvariantDecimalToStringConverter : ChainConverter
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        var decValue = (decimal) value;
        if (parameter != null)
        {
          int round = System.Convert.ToInt32(parameter);
          // Math.Round on decimal rounds halves to even, so 2.0005m with 3 gives 2.000.
          decValue = Math.Round(decValue, round);
        }
        return decValue.ToString();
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
        return StringExtention.ToDecimal((string) value);
      }
      catch (Exception)
      {
        return value;
      }
    }
  }
}
