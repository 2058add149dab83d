/*
 * Binds an activity to one resource for editing. Convert remembers the incoming activity in
 * LastKnownActivity and shows the resource of its first assignment, or null when it has none or
 * the value is not an activity. ConvertBack rewrites that remembered activity, so Convert must
 * have run with an activity first.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Model;


namespace Elvedex.SYRELIN.Application.Converters
{
    public class ActivityToResourceConverter : IValueConverter
    {
        public IActivity LastKnownActivity { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var activity = value as IActivity;

            if (activity != null)
            {
                LastKnownActivity = activity;
                if (LastKnownActivity.Assignments.Count > 0)
                {
                    return LastKnownActivity.Assignments[0].Resource;
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var activity = (IGanttResource)value;

            LastKnownActivity.Assignments.Clear();
            // A null resource leaves the activity with no assignments; any other resource becomes
            // its only assignment, at 100.0 units.
            if (activity != null)
            {
                LastKnownActivity.Assignments.Add(new ResourceAssignment(activity, 100.0));
            }

            return LastKnownActivity;
        }
    }
}
