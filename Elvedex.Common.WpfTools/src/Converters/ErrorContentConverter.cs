/*
 * Turns a ValidationError into display text: the inner exception's message when the error's
 * exception wraps another one, otherwise the rule's ErrorContent, and UnsetValue for null or
 * failure. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.Common.ErrorHandling;

namespace Elvedex.Common.WpfTools.Converters
{
  [ValueConversion(typeof (ValidationError), typeof (string))]
  public class ErrorContentConverter : ChainConverter
  {
    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        var error = (ValidationError) value;

        if (error == null)
        {
          return DependencyProperty.UnsetValue;
        }

        // Only one level is unwrapped; an error without an exception, such as a data-error result,
        // yields ErrorContent.
        if (error.Exception == null || error.Exception.InnerException == null)
        {
          return error.ErrorContent;
        }

        return error.Exception.InnerException.Message;
      }
      catch (Exception ex)
      {
        Logger.Write(ex);
        return DependencyProperty.UnsetValue;
      }
    }

    public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
