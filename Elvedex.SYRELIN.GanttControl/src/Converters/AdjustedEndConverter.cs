namespace Elvedex.SYRELIN.GanttControl.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Elvedex.SYRELIN.GanttControl.Interfaces;

    using Telerik.Windows.Controls;

    /// <summary>
    /// Returns the Adjusted end of activity.
    /// The last converted activity is stored and receives the constrained end on convert back.
    /// </summary>
    public class AdjustedEndConverter : IValueConverter
    {
        /// <summary>
        /// Written by Convert and read by ConvertBack, so one converter instance shared by several
        /// bindings writes back to whichever activity was converted last.
        /// </summary>
        private IPlanActivity _latestEdited;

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
            // Non-activity input shows as DateTime.MinValue instead of failing the binding.
            if (!(value is IPlanActivity source))
            {
                return DateTime.MinValue;
            }
            
            var returnedValue = source.ConstraintedEnd;
            // A string target gets the display text and returns before _latestEdited is set, so
            // text bindings never become the write-back target.
            if (targetType == typeof(string))
            {
                return AdjustedEndTimeAsString(source);
            }

            _latestEdited = source;
            return returnedValue;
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
            var activity = _latestEdited;

            // Anything other than a DateTime leaves the activity unchanged.
            if (!(value is DateTime))
            {
                return activity;
            }

            // invoked by GUI here !!!
            var end = (DateTime)value;

            // If Convert has not yet run with a non-string target, activity is null here and this
            // assignment throws.
            activity.ConstraintedEnd = end;

            return activity;
        }

        private static string AdjustedEndTimeAsString(IPlanActivity activity)
        {
            var endDate = ((IDateRange)activity).End;

            // Zero-effort activities and the MinValue placeholder show their End unchanged.
            if (activity.Effort == TimeSpan.Zero || endDate <= DateTime.MinValue)
            {
                return endDate.ToShortDateString();
            }

            // An End at exactly midnight marks the close of the previous day, so the previous date
            // is shown: an End of Mar 5 00:00 shows Mar 4, while Mar 5 17:00 shows Mar 5.
            if (endDate.Date.Equals(endDate))
            {
                endDate = endDate.Subtract(TimeSpan.FromDays(1));
            }

            return endDate.ToShortDateString();
        }
    }
}
