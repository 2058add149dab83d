namespace Elvedex.SYRELIN.GanttControl.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    using Elvedex.SYRELIN.Data;
    using Elvedex.SYRELIN.Data.Models.Shedule;
    using Elvedex.SYRELIN.GanttControl.Models;

    /// <summary>
    /// The duration converter.
    /// </summary>
    public class DurationConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts Duration
        /// </summary>
        /// <param name="values">
        /// The values.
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
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A multi-binding hands over UnsetValue while any source is unresolved, so a single
            // missing input yields null rather than letting the casts below throw.
            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
            {
                return null;
            }

            // The binding order is fixed: date, duration, schedule, effort flag, activity.
            // Reordering the bindings in XAML breaks these casts.
            var date = (DateTime)values[0];
            var timespan = (TimeSpan)values[1];
            var shedule = (WorkShedule)values[2];
            var isEffort = (bool)values[3];
            var activity = (BasePlanActivity)values[4];

            // Plain duration is converted as given, with the effort flag passed as false.
            if (!isEffort)
            {
                return timespan.ConvertToFractialDays(date, shedule, false);
            }

            // For effort the bound timespan is ignored and effort is recomputed from the activity
            // up to its current End, so the value tracks the activity rather than the bound
            // duration.
            return activity.Model.ComputeEffort(activity, activity.End).ConvertToFractialDays(date, shedule, true);
        }

        /// <summary>
        /// Converts Duration back
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetTypes">
        /// The target types.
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
        /// <exception cref="NotSupportedException">
        /// Converting back is not supported.
        /// </exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Display only; the binding must be one-way.
            throw new NotSupportedException();
        }
    }
}
