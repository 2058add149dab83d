/*
 * Turns a bound IGanttModel into a GanttFlatActivitiesList for the given GanttControl. Values that
 * are not a model give null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Builds the flat list of activity views of a model.
    /// </summary>
    public class ModelToListConverter : IValueConverter
    {
        private readonly GanttControl _gantt;

        public ModelToListConverter(GanttControl gantt)
        {
            _gantt = gantt;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = value as IGanttModel;
            // A new list is built on every conversion, so each model change replaces the list
            // object rather than updating it.
            return model != null ? new GanttFlatActivitiesList(model, _gantt) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
