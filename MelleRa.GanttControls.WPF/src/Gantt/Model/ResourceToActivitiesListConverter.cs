/*
 * One-way WPF value converter that turns a bound resource into the model's observable list of the
 * activities assigned to that resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ResourceToActivitiesListConverter : IValueConverter
    {
        public BaseGanttModel Model { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            // The Model property must be set before the first conversion. A missing model, or a
            // value that is not a resource, throws instead of returning a fallback value.
            if (Model == null)
                throw new Exception("ResourceToActivitiesListConverter's Convert is called before setting it's Model property.");

            IGanttResource resource = value as IGanttResource;

            if (resource == null)
                throw new Exception("value passed to ResourceToActivitiesListConverter's Convert method must be of type IGanttResource.");


            return Model.GetResourceActivityList(resource);
        }

        /// <summary>
        /// Converting back always throws, so the converter fits one-way bindings only.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
