namespace Elvedex.SYRELIN.GanttControl.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Elvedex.SYRELIN.GanttControl.Models;

    /// <summary>
    /// Start time converter.
    /// </summary>
    public class StartTimeConverter : IValueConverter
    {
        /// <summary>
        /// Last known activity.
        /// </summary>
        private BasePlanActivity _lastActivity;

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
            // Any failure while reading the start returns UnsetValue, so the target falls back to
            // its default instead of the binding throwing.
            try
            {
                // Non-activity input shows as DateTime.MinValue and leaves _lastActivity as it
                // was.
                if (!(value is BasePlanActivity source))
                {
                    return DateTime.MinValue;
                }

                var returnedValue = source.ConstraintedStart;
                // Recorded so ConvertBack knows which activity to update; shared instances write
                // to the last one converted.
                _lastActivity = source;

                return returnedValue;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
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
            try
            {
                // Null before the first successful Convert. A DateTime then causes a
                // NullReferenceException, which the catch turns into UnsetValue.
                var activity = _lastActivity;

                // Anything other than a DateTime returns the activity unchanged.
                if (value is DateTime)
                {
                    activity.ConstraintedStart = (DateTime)value;
                }
                
                return activity;
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
