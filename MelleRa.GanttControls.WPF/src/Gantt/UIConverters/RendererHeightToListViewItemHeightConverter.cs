using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Gives the height of a task item from the height of its bar.
    /// </summary>
    public class RendererHeightToListViewItemHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The item fills the bar less the margins above and below it.
            double height = (double)value;
            return Math.Max(0.0, height - GanttTaskItemBar.MarginForBars * 2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
