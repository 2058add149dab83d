using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Tells whether a task bar is highlighted: under the mouse or related to a highlighted item.
    /// </summary>
    public class HighlightChangedToBoolConverter : IValueConverter
    {
        private readonly GanttTaskItemBar _bar;

        public HighlightChangedToBoolConverter(GanttTaskItemBar bar)
        {
            _bar = bar;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value only signals a change; the state is read from the bar.
            return _bar._mouseHover || _bar.IsRelatedItemHighlighted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
