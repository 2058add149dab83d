/*
 * Maps true to Visible and false to Hidden, which keeps the element's layout space. A non-bool
 * value gives UnsetValue. Back conversion yields true only for Visible, so Collapsed and Hidden
 * both map to false.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Elvedex.Common.WpfTools.Converters
{
  public class VisibleOrHiddenConverter : ChainConverter
  {
    /// <summary>
    /// Overrides ChainConverter's ThisType to report bool.
    /// </summary>
    public override Type ThisType
    {
      get
      {
        return typeof (bool);
      }
    }

    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        return (bool) value ? Visibility.Visible : Visibility.Hidden;
      }
      catch (Exception)
      {
        return DependencyProperty.UnsetValue;
      }
    }

    public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      try
      {
        return (Visibility) value == Visibility.Visible;
      }
      catch (Exception)
      {
        return DependencyProperty.UnsetValue;
      }
    }
  }
}
