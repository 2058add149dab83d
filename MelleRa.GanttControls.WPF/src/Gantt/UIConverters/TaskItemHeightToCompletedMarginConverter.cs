using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Gives the margin of the progress bar inside a task item of the given height.
    /// </summary>
    public class TaskItemHeightToCompletedMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The progress bar takes the middle half of the task item.
            double height = (double)value;
            return new Thickness(0.0, height / 4.0, 0.0, height / 4.0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
