/*
 * Turns a plan's combined state flags into one localized tooltip header by testing the flags in a
 * fixed priority order and returning the first one found.
 */
using Ru.SYRELIN.Localization.Properties;
using System;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.ViewModel;


namespace Elvedex.SYRELIN.Application.View.Converters.PlanToolTipConverters
{
    public class PlanStateToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            // The cast expects the binding to supply a FilteredPlanState; any other value, null
            // included, makes it throw.
            var state = (FilteredPlanState)value;

            // The checks run from highest to lowest priority, so a state with several flags
            // reports only the first match. For example, Deleted together with Planed yields the
            // deleted header. Reordering these blocks changes which label wins.
            if (state.HasFlag(FilteredPlanState.Deleted))
                return Resources.DeletedHeader;

            if (state.HasFlag(FilteredPlanState.Archived))
                return Resources.ArchivedHeader;

            if (state.HasFlag(FilteredPlanState.Template))
                return Resources.TemplateHeader;

            if (state.HasFlag(FilteredPlanState.Finish))
                return Resources.FinishHeader;

            if (state.HasFlag(FilteredPlanState.Complite))
                return Resources.CompleteHeader;

            if (state.HasFlag(FilteredPlanState.OutOfDateEnd))
                return Resources.OutOfDateEndHeader;

            if (state.HasFlag(FilteredPlanState.Start))
                return Resources.StartHeader1;

            if (state.HasFlag(FilteredPlanState.OutOfDateStart))
                return Resources.OutOfDateStartHeader;

            if (state.HasFlag(FilteredPlanState.Planed))
                return Resources.PlanedHeader;

            // Reached when none of the checked flags is present.
            return Resources.NotDefinedHeader;
        }

        public object ConvertBack(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
        {
            // Only the forward direction is supported, so a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }
}
