/*
 * Picks a status image key for a plan: "Problem" for overdue states, "Warning" for planned or
 * started ones, and null otherwise. The "StartTime" parameter switches to a mode that looks only
 * at a late start.
 */
using Ru.SYRELIN.Localization.Properties;
using System;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    public class StatusImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            if (value is FilteredPlanState)
            {
                var state = (FilteredPlanState)value;
                // With the "StartTime" parameter only the late-start flag matters, and every other
                // state yields null.
                if (parameter != null && parameter.ToString() == "StartTime")
                {
                    if (state.HasFlag(FilteredPlanState.OutOfDateStart))
                        return "Problem";

                    return null;
                }

                // A late end is tested before the warning case, so an overdue started plan shows
                // Problem.
                if (state.HasFlag(FilteredPlanState.OutOfDateEnd))
                    return "Problem";

                if (state.HasFlag(FilteredPlanState.Planed) || state.HasFlag(FilteredPlanState.Start))
                    return "Warning";
            }

            // Values that are not plan states also end up here with null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
