/*
 * Turns a bound IGanttModel into a GanttFlatDependenciesList built over the control's
 * ActivityViews. Any other value gives null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Builds the dependency views of a model over the control's activity views.
    /// </summary>
    public class ModelToDependenciesListConverter : IValueConverter
    {
        /// <summary>
        /// The control whose activity views, and the control itself, go to each list that is built.
        /// </summary>
        private readonly GanttControl _gantt;

        public ModelToDependenciesListConverter(GanttControl gantt)
        {
            _gantt = gantt;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = value as IGanttModel;
            // Each conversion builds a new list. ActivityViews is read at that moment, so the list
            // holds whatever activity views the control has when the model binding updates.
            return model != null ? new GanttFlatDependenciesList(model, _gantt.ActivityViews, _gantt) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
