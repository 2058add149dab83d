/*
 * Builds a status tooltip from a multi-binding. The second value is the plan state and the third
 * is an optional date. The first value is not read.
 */
using Ru.SYRELIN.Localization.Properties;
using System;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    public class StatusToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values[1] is FilteredPlanState)
            {
                var state = (FilteredPlanState) values[1];

                // This is the number of whole days from today to the third value's date, with time
                // of day ignored. A missing date becomes 8, which keeps it outside the 0..6
                // window. For example, a date two days ahead gives 2 and yesterday gives -1.
                var days = values[2] == null ? 8 : (((DateTime?) values[2]).Value.Date - DateTime.Now.Date).Days;

                if (state.HasFlag(FilteredPlanState.OutOfDateEnd))
                    return Resources.OutOfDateEndHeader;

                if (state.HasFlag(FilteredPlanState.OutOfDateStart))
                {
                    // A late start within 0..6 days of that date shows the less-than-seven-days
                    // message instead of the late-start header.
                    if (days >= 0 && days < 7)
                        return Resources.LessSevenDaysBeforeEnd;

                    return Resources.OutOfDateStartHeader;
                }

                if (days >= 0 && days < 7)
                {
                    if (state.HasFlag(FilteredPlanState.Planed) || state.HasFlag(FilteredPlanState.Start))
                        return Resources.LessSevenDaysBeforeEnd;
                }
            }

            // Returns an empty string rather than null, so the tooltip text is blank when no case
            // applies.
            return string.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
