/*
 * Shows an activity's constrained start and writes an edited time back into that same activity.
 * Convert reads ConstraintedStart from an IPlanActivity or ConstraintedStartTime from a
 * BaseActivity, and remembers that object. ConvertBack sets the date on the remembered object and
 * returns it, so it relies on an earlier Convert on this instance. An exception in either
 * direction yields DependencyProperty.UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using MelleRa.Windows.Controls.Gantt.Model;

namespace Elvedex.SYRELIN.Application.Converters
{
    public class StartTimeConverter : IValueConverter
    {
        /// <summary>
        /// Both directions share this field, and it holds whichever activity Convert saw last.
        /// </summary>
        private object _lastActivity;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var activity = value as IPlanActivity;
                if (activity != null)
                {
                    var result = activity.ConstraintedStart;
                    _lastActivity = activity;
                    return result;
                }
                var baseActivity = value as BaseActivity;
                if (baseActivity != null)
                {
                    var result = baseActivity.ConstraintedStartTime;
                    _lastActivity = baseActivity;
                    return result;
                }
                // Any other value, including null, shows DateTime.MinValue and leaves the
                // remembered activity unchanged.
                return DateTime.MinValue;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                DateTime date;
                if (value is DateTime)
                {
                    date = (DateTime)value;
                }
                else
                {
                    // A value that is not a date leaves the activity untouched.
                    return _lastActivity;
                }

                var activity = _lastActivity as IPlanActivity;
                if (activity != null)
                {
                    activity.ConstraintedStart = date;
                }
                var baseActivity = _lastActivity as BaseActivity;
                if (baseActivity != null)
                {
                    baseActivity.ConstraintedStartTime = date;
                }

                return _lastActivity;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }
        #endregion
    }
}
