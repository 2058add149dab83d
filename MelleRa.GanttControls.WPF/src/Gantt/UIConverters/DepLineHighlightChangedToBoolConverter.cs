using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Tells whether a dependency line is highlighted: under the mouse or related to a highlighted item.
    /// </summary>
    public class DepLineHighlightChangedToBoolConverter : IValueConverter
    {
        private readonly GanttDependencyLine _line;

        public DepLineHighlightChangedToBoolConverter(GanttDependencyLine line)
        {
            _line = line;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value only signals a change; the state is read from the line.
            return _line._mouseHover || _line.IsRelatedItemHighlighted;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
