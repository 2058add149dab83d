namespace Elvedex.SYRELIN.GanttControl.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Elvedex.SYRELIN.Data;
    using Elvedex.SYRELIN.Data.Models.Shedule;
    using Elvedex.SYRELIN.GanttControl.Models;

    /// <summary>
    /// Converts Duration
    /// </summary>
    public class DurationToolTipConverter : IMultiValueConverter
    {
        /// <summary>
        /// The convert.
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
            // Each slot is checked for both null and UnsetValue before the casts below. The values
            // == UnsetValue test never holds for an array. An array shorter than five throws
            // IndexOutOfRangeException.
            if (values == DependencyProperty.UnsetValue || values == null || values[0] == DependencyProperty.UnsetValue
                || values[0] == null || values[1] == DependencyProperty.UnsetValue || values[1] == null
                || values[2] == DependencyProperty.UnsetValue || values[2] == null
                || values[3] == DependencyProperty.UnsetValue || values[3] == null
                || values[4] == DependencyProperty.UnsetValue || values[4] == null)
            {
                // An empty string rather than null, so the tooltip shows blank text.
                return string.Empty;
            }

            // Same binding order as DurationConverter: date, duration, schedule, effort flag,
            // activity.
            var date = (DateTime)values[0];
            var timespan = (TimeSpan)values[1];
            var shedule = (WorkShedule)values[2];
            var isEffort = (bool)values[3];
            var activity = (BasePlanActivity)values[4];
            // Unlike DurationConverter, the bound timespan is used for effort too, and resource
            // usage is passed along so the text can reflect it.
            var resourceUsage = activity.GetResourceUsage();

            return timespan.ConvertToDayHourMinutesString(date, shedule, resourceUsage, isEffort);
        }

        /// <summary>
        /// The convert back.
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
            // Tooltip text is display only.
            throw new NotSupportedException();
        }
    }
}
