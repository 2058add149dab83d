/*
 * Maps an int to the member of the enum type passed as ConverterParameter. It returns UnsetValue
 * when the parameter is not a Type, the value is not an int, or no member matches. Converting back
 * unboxes the enum to int.
 */
using System;
using System.Globalization;
using System.Windows;
using Elvedex.Common.ErrorHandling;

namespace Elvedex.Common.WpfTools.Converters
{
  public class IntToEnumConverter : ChainConverter
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        var type = parameter as Type;
        if (type == null || !(value is int))
        {
          return DependencyProperty.UnsetValue;
        }

        var newValue = (int) value;
        // When several members share a value, the first one in Enum.GetValues order is returned.
        foreach (object o in Enum.GetValues(type))
        {
          // Unboxing to int works only for enums whose underlying type is int; any other type
          // throws and ends up as a logged UnsetValue.
          if ((int) o == newValue)
          {
            return o;
          }
        }

        return DependencyProperty.UnsetValue;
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
        // Same int-underlying requirement; any other value gives UnsetValue.
        return (int) value;
      }
      catch (Exception ex)
      {
        Logger.Write(ex);
        return DependencyProperty.UnsetValue;
      }
    }
  }
}
