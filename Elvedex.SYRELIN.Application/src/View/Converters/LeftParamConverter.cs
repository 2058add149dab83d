/*
 * Positions an element horizontally on the gantt chart. The left margin is the X coordinate of the
 * date in values[1], as given by FlexyGantt.GanttChart.ConvertTimeToX. The top margin is the delta
 * from the parameter, defaulting to 3.
 */
using Elvedex.SYRELIN.Application.View.PlanGantt;
using MelleRa.Windows.Controls.FlexyGantt;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
  public class LeftParamConverter : IMultiValueConverter
  {
    public FlexyGantt FlexyGantt { get; set; }
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      double delta = 3;
      var str = parameter as string;
      if (str != null)
        delta = double.Parse(str);

      // An unset date gives left 0 and a null date gives left 10. Neither case reads values[0].
      if (values[1] == System.Windows.DependencyProperty.UnsetValue)
      { return new Thickness(0, delta, 0, 0); }

      var objectTime = (DateTime?)values[1];

      if (objectTime == null)
      { return new Thickness(10, delta, 0, 0); }

      FlexyGantt = (FlexyGantt)values[0];
      // The gantt is read only when a date is present, and is also stored in the FlexyGantt
      // property.
      return new Thickness(FlexyGantt.GanttChart.ConvertTimeToX(objectTime.Value), delta, 0, 0);
    }
    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
