/*
 * Edits an assignment collection through a single resource picker. Convert remembers the incoming
 * collection, of either supported type, and shows the resource of its first assignment, or null
 * when the collection is empty. ConvertBack replaces the contents of that same remembered
 * collection with one assignment of the chosen resource. It returns the collection itself, so the
 * binding source keeps its instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.Application.Converters
{
    /// <summary>
    /// Shows the first resource assignment as a single resource. It accepts either the local
    /// collection type or the MelleRa collection type.
    /// </summary>
    public class AssigmentCollectionToResourceConverter : IValueConverter
    {
        private object _lastKnownResourcesCollection;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = value as ResourceAssignmentCollection;
            if (model != null)
            {
                var resource =  model.Count > 0 ? model[0].Resource : null;

                _lastKnownResourcesCollection = model;
                return resource;
            }
            else
            {
                var assignments = value as MelleRa.Windows.Controls.Gantt.Model.ResourceAssignmentCollection;
                if (assignments != null)
                {
                    var resource = assignments.Count > 0 ? assignments[0].Resource : null;

                    _lastKnownResourcesCollection = assignments;
                    return resource;
                }
                else return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resource = value as MelleRa.Windows.Controls.Gantt.Model.IGanttResource;

            // A null or non-resource value returns the collection untouched, so clearing the
            // picker does not remove assignments.
            if (resource == null)
            {
                return _lastKnownResourcesCollection;
            }

            // The first existing assignment's units are kept, and 100.0 applies only to an empty
            // collection. Example: two assignments, the first at 50 units, become one assignment
            // of the chosen resource at 50 units.
            var units = 100.0;
            var collection = _lastKnownResourcesCollection as ResourceAssignmentCollection;

            if (collection != null)
            {
                if (collection.Count > 0)
                {
                    units = collection[0].AllocationUnits;
                }
                collection.Clear();
                collection.Add(new MelleRa.Windows.Controls.Gantt.Model.ResourceAssignment(resource, units));
            }
            var assignments = _lastKnownResourcesCollection as MelleRa.Windows.Controls.Gantt.Model.ResourceAssignmentCollection;

            if (assignments != null)
            {
                if (assignments.Count > 0)
                {
                    units = assignments[0].AllocationUnits;
                }
                assignments.Clear();
                assignments.Add(new MelleRa.Windows.Controls.Gantt.Model.ResourceAssignment(resource, units));
            }
            return _lastKnownResourcesCollection;
        }
    }
}
