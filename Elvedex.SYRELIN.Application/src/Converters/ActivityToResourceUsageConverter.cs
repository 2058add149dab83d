/*
 * Shows the allocation units of an activity's first assignment, and on write-back replaces all its
 * assignments with one for that first resource at the new units. ConvertBack edits the activity
 * kept by the last Convert call, so a Convert must come first.
 */
using MelleRa.Windows.Controls.Gantt.Model;
using System;
using System.Windows.Data;
using System.Globalization;

namespace Elvedex.SYRELIN.Application.Converters
{
    public class ActivityToResourceUsageConverter : IValueConverter
    {
        public IActivity LastKnownActivity { get; set; }

        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var activity = value as IActivity;

            if (activity != null)
            {
                LastKnownActivity = activity;

                if (LastKnownActivity.Assignments.Count > 0)
                {
                    return LastKnownActivity.Assignments[0].AllocationUnits;
                }
            }

            // A null value, a value that is not an activity, or an activity with no assignments
            // shows 100. An activity without assignments is still remembered.
            return 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var newValue = (double)value;

            if (LastKnownActivity.Assignments.Count > 0)
            {
                var resource = LastKnownActivity.Assignments[0].Resource;

                // Clearing also removes any assignments after the first; only the first resource
                // is added back.
                LastKnownActivity.Assignments.Clear();
                LastKnownActivity.Assignments.Add(new ResourceAssignment(resource, newValue));
            }

            return LastKnownActivity;
        }
        #endregion
    }
}
