/*
 * Chooses a stroke brush from a completion percent and a planned finish date, using the same three
 * states as the fill converter. For overdue and waiting tasks the parameter selects the shade.
 * "inside" returns the same colour the fill converter uses, and any other value, including null,
 * returns a darker one. Completed tasks get the same green either way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Application.View.Converters
{
  public class StrokeBrushStageStatusConverter : IMultiValueConverter
  {
    /// <summary>
    /// Тип конвертации должен быть задан в параметре (inside или outside)
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      if (values.Length <= 1)
      { return null; }
      var completePercent = values[0] as double?;
      var planFinishDateTime = values[1] as DateTime?;

      if (!completePercent.HasValue || !planFinishDateTime.HasValue)
      { return null; }

      // The parameter is cast rather than converted, so a non-string parameter throws
      // InvalidCastException.
      var converstionType = (string)parameter;
      var isInside = (converstionType == "inside");

      //Красный - "Сроки превышены"
      if (completePercent < 100 && planFinishDateTime.Value < DateTime.Today)
      {
        if (!isInside)
        { return new SolidColorBrush(Color.FromRgb(214, 85, 50)); }
        return new SolidColorBrush(Color.FromRgb(222, 119,  91));
      }
      //Синий - "Ожидание"
      if (completePercent < 100)
      {
        if (!isInside)
        { return new SolidColorBrush(Color.FromRgb(2, 136, 209)); }
        return new SolidColorBrush(Color.FromRgb(128, 195, 232));
      }
      //Зеленый - "Сроки соблюдены"
      return new SolidColorBrush(Color.FromRgb(67, 160, 71));
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
