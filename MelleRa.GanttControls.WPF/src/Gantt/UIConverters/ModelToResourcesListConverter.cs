/*
 * Reads GanttResources from a bound IGanttModel for display; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Gives the resources of a Gantt model.
    /// </summary>
    public class ModelToResourcesListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = value as IGanttModel;
            // Anything that is not an IGanttModel, null included, gives null, so the bound list
            // shows nothing.
            return model != null ? model.GanttResources : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
