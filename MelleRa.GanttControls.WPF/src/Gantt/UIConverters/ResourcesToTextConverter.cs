/*
 * Turns a bound list of ResourceAssignment into display text through
 * ConverterUtils.GetResourcesText; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt.UIConverters
{
    /// <summary>
    /// Shows the assigned resources by name, with their units where they are not 100%.
    /// </summary>
    public class ResourcesToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var assignments = value as IList<ResourceAssignment>;
            // A value that is not an IList of ResourceAssignment, null included, gives an empty
            // string rather than null, so text targets show nothing.
            return assignments != null ? ConverterUtils.GetResourcesText(assignments, false, true) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
