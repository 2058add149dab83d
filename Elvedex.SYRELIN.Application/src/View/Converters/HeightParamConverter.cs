/*
 * Computes a top margin from a FlexyGantt's row height: RowHeight minus a delta minus 10. The
 * delta is 3 by default or parsed from the string parameter. An unset or null gantt gives a zero
 * margin, and so does a negative result. The converted gantt is also stored in the FlexyGantt
 * property.
 */
using MelleRa.Windows.Controls.FlexyGantt;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
  public class HeightParamConverter : IMultiValueConverter
  {
    public FlexyGantt FlexyGantt { get; set; }
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      double delta = 3;
      var str = parameter as string;
      // double.Parse uses the current culture and throws on text it cannot read.
      if (str != null)
        delta = double.Parse(str);

      if (values[0] == System.Windows.DependencyProperty.UnsetValue)
      {
        return new Thickness(0, 0, 0, 0);
      }

      FlexyGantt = (FlexyGantt)values[0];
      if (FlexyGantt == null)
      {
        return new Thickness(0, 0, 0, 0);
      }
      // For example, RowHeight 25 with parameter "5" gives a top of 10, while RowHeight 12 with
      // the default gives -1, which is returned as zero.
      var newFlag = FlexyGantt.RowHeight - delta-10;

      if (newFlag < 0)
      {
        return new Thickness(0, 0, 0, 0);
      }

      return new Thickness(0, newFlag, 0, 0);
    }

    #region Члены IMultiValueConverter

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
