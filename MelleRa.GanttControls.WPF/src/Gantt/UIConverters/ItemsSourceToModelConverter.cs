using System;
using System.Globalization;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Builds the Gantt model of a GanttControl from its ItemsSource.
    /// </summary>
    public class ItemsSourceToModelConverter : IValueConverter
    {
        private readonly GanttControl _gantt;

        public ItemsSourceToModelConverter(GanttControl gantt)
        {
            _gantt = gantt;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The data connection follows the new items source and builds the model from it.
            _gantt.DataConnection.OnItemsSourceUpdated();
            return _gantt.DataConnection.Model;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
