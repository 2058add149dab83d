/*
 * Computes a left margin from the FlexyGantt in values[0] and a start date in values[1]. A second
 * date in values[2] must also be present but does not affect the position. A null or short values
 * array, or an unset start date, gives left 0. A null start date, a missing second date, an unset
 * gantt or a null gantt gives left -100. The top is always the parameter delta, 3 by default.
 */
using MelleRa.Windows.Controls.FlexyGantt;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
  public class LeftRectParamConverter : IMultiValueConverter
  {
    #region Члены IMultiValueConverter

    public FlexyGantt FlexyGantt { get; set; }
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      double delta = 3;
      var str = parameter as string;
      if (str != null)
        delta = double.Parse(str);

      if (values == null || values.Length < 3)
      {
        return new Thickness(0, delta, 0, 0);
      }

      if (values[1] == System.Windows.DependencyProperty.UnsetValue)
      {
        return new Thickness(0, delta, 0, 0);
      }

      var objectTime = (DateTime?)values[1];

      // The start date is checked first. The second date is examined only when a start date
      // exists.
      if (objectTime != null)
      {
        if (values[2] == System.Windows.DependencyProperty.UnsetValue)
        {
          return new Thickness(-100, delta, 0, 0);
        }

        if ((DateTime?)values[2] == null)
        {
          return new Thickness(-100, delta, 0, 0);
        }
      }
      else
      {
        return new Thickness(-100, delta, 0, 0);
      }

      if (values[0] == System.Windows.DependencyProperty.UnsetValue)
      {
        return new Thickness(-100, delta, 0, 0);
      }

      FlexyGantt = (FlexyGantt)values[0];

     
      // With a gantt present, the left comes from ConvertTimeToX on the start date; for example,
      // delta 3 yields Thickness(x, 3, 0, 0).
      return new Thickness(FlexyGantt?.GanttChart.ConvertTimeToX(objectTime.Value) ?? -100, delta, 0, 0);
    }

    #endregion

    #region Члены IMultiValueConverter

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
