/*
 * Maps a completion percent and a planned finish date to a fill brush with three outcomes. A task
 * below 100 percent whose finish date is before today is red. 100 or more is green. Anything else
 * is blue.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Application.View.Converters
{
  public class FillBrushStageStatusConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      // Fewer than two values gives null, meaning no brush is set.
      if (values.Length <= 1)
      { return null; }
      // The casts use 'as', so a value of any other type becomes null and also leads to a null
      // result.
      var completePercent = values[0] as double?;
      var planFinishDateTime = values[1] as DateTime?;

      // The date comparison is strict. For example, 50 percent with yesterday's date is red, while
      // 50 percent with today's date is still blue.
      if (!completePercent.HasValue || !planFinishDateTime.HasValue)
      { return null; }

      //Красный - "Сроки превышены"
      if (completePercent < 100 && planFinishDateTime.Value < DateTime.Today)
      { return new SolidColorBrush(Color.FromRgb(222, 119,  91)); }
      //Зеленый - "Сроки соблюдены"
      if (!(completePercent < 100))
      { return new SolidColorBrush(Color.FromRgb(67, 160, 71)); }
      //Синий - "Ожидание"
      return new SolidColorBrush(Color.FromRgb(128, 195, 232));
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
