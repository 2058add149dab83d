namespace Elvedex.SYRELIN.GanttControl.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Elvedex.SYRELIN.GanttControl.Models;

    using MelleRa.Windows.Controls.Gantt.Model;

    using ResourceAssignmentCollection = Elvedex.SYRELIN.GanttControl.Models.ResourceAssignmentCollection;

    /// <summary>
    /// Converts ResourceAssignmentCollection to IGanttResource - first of them
    /// </summary>
    public class AssigmentCollectionToResourceConverter : IValueConverter
    {
        /// <summary>
        /// The collection from the last Convert call, which ConvertBack edits in place and returns.
        /// </summary>
        private ResourceAssignmentCollection _lastKnownResourcesCollection;

        /// <summary>
        /// The convert.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is ResourceAssignmentCollection source))
            {
                return null;
            }

            _lastKnownResourcesCollection = source;
            // Only the first assignment is shown. An empty collection gives null.
            return _lastKnownResourcesCollection.Count > 0 ? _lastKnownResourcesCollection[0].Resource : null;
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The <see cref="object"/>.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not an IGanttResource throws here; null is handled below.
            var resource = (IGanttResource)value;

            // Clearing the selection leaves the assignments untouched.
            if (resource == null)
            {
                return _lastKnownResourcesCollection;
            }

            // With no prior assignment the new one gets 100 units. Otherwise the first
            // assignment's units carry over, so swapping the resource keeps its allocation.
            var allocationUnits = 100.0;
            if (_lastKnownResourcesCollection.Count > 0)
            {
                allocationUnits = _lastKnownResourcesCollection[0].AllocationUnits;
            }

            // The collection is emptied and refilled in place, dropping every assignment except
            // the new one. The same instance is returned, so holders of that reference see the
            // change.
            _lastKnownResourcesCollection.Clear();
            _lastKnownResourcesCollection.Add(new ResourceAssignment(resource, allocationUnits));

            return _lastKnownResourcesCollection;
        }
    }
}
