/*
 * Lets an activity's end be edited in a date control and shown as text, for either the local
 * IPlanActivity or the MelleRa BaseActivity. An end at midnight with positive effort stands for
 * work that finishes with the previous day. Convert therefore steps such ends back for display,
 * and ConvertBack steps a picked day forward again. ConvertBack writes into the activity that
 * Convert last received for a non-string target.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.Application.Converters
{
    /// <summary>
    /// Converts between an activity and its end date for display. It handles both IPlanActivity and
    /// the MelleRa IActivity.
    /// </summary>
    public class AdjustedEndConverter : IValueConverter
    {
        /// <summary>
        /// ConvertBack returns this unchanged when the edited value is not a DateTime.
        /// </summary>
        private object _latestEdited;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var model = value as IPlanActivity;
            if (model != null)
            {
                DateTime end = model.ConstraintedEnd;
                if (targetType == typeof(string))
                {
                    return AdjustedEndTimeAsString(model);
                }
                else
                {
                    _latestEdited = model;
                    // Example: a constrained end at midnight with 8 hours of effort comes back one
                    // tick earlier, so the control shows the previous day. Other times, zero
                    // effort and DateTime.MinValue pass through unchanged.
                    if (end.TimeOfDay.Ticks == 0 && end != DateTime.MinValue)
                    {
                        if (model.Effort.TotalHours > 0)
                        {
                            end -= TimeSpan.FromTicks(1);
                        }
                    }
                    return end;
                }
            }
            else
            {
                // A value of neither type gives DateTime.MinValue, even for a string target.
                var activity = value as MelleRa.Windows.Controls.Gantt.Model.BaseActivity;
                if (activity != null)
                {
                    DateTime end = activity.ConstraintedEndTime;
                    if (targetType == typeof(string))
                    {
                        return AdjustedEndTimeAsString(activity);
                    }
                    else
                    {
                        _latestEdited = activity;
                        if (end.TimeOfDay.Ticks == 0 && end != DateTime.MinValue)
                        {
                            if (activity.Effort.TotalHours > 0)
                            {
                                end -= TimeSpan.FromTicks(1);
                            }
                        }
                        return end;
                    }
                }
                else return DateTime.MinValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime))
            {
                return _latestEdited;
            }
            var end = (DateTime)value;
            var model = _latestEdited as IPlanActivity;
            if (model != null)
            {
                // This branch stores the value as given, without adding a day.
                model.ConstraintedEnd = end;
                return model;
            }
            else
            {
                var activity = _latestEdited as MelleRa.Windows.Controls.Gantt.Model.BaseActivity;
                if (activity != null)
                {
                    // A picked day arrives as midnight; with positive effort one day is added, so
                    // Convert shows that same day again.
                    if (end.TimeOfDay.Ticks == 0 && end != DateTime.MinValue && activity.Effort.TotalHours > 0)
                        end = end.AddDays(1);
                    activity.ConstraintedEndTime = end;
                    return activity;
                }
                else return null;
            }
        }

        /// <summary>
        /// Formats End rather than the constrained end. A midnight end with nonzero effort shows
        /// one day earlier, while zero effort or an end at or before DateTime.MinValue shows its
        /// own date.
        /// </summary>
        private static string AdjustedEndTimeAsString(IPlanActivity activity)
        {
            DateTime end = activity.End;
            if (activity.Effort == TimeSpan.Zero || end <= DateTime.MinValue)
            {
                return end.ToShortDateString();
            }
            if (end.Date.Equals(end))
            {
                end -= TimeSpan.FromDays(1);
            }
            return end.ToShortDateString();
        }

        private static string AdjustedEndTimeAsString(MelleRa.Windows.Controls.Gantt.Model.IActivity activity)
        {
            DateTime end = activity.EndTime;
            if (activity.Effort == TimeSpan.Zero || end <= DateTime.MinValue)
            {
                return end.ToShortDateString();
            }
            if (end.Date.Equals(end))
            {
                end -= TimeSpan.FromDays(1);
            }
            return end.ToShortDateString();
        }
    }
}
