/*
 * Turns a Gantt DependencyType into its display text from the localization resource strings, for
 * one-way use only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.Controls
{
    public class DependencyTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object param, CultureInfo culture)
        {
            if (value is DependencyType)
            {
                // Anything that isn't a DependencyType, including null, or an enum value outside
                // these four cases, falls through to null.
                switch ((DependencyType)value)
                {
                    case DependencyType.FinishToStart:
                        return Resources.FinishToStart;
                    case DependencyType.StartToFinish:
                       return Resources.StartToFinish;
                    case DependencyType.StartToStart:
                       return Resources.StartToStart;
                    case DependencyType.FinishToFinish:
                       return Resources.FinishToFinish;
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object param, CultureInfo culture)
        {
            // Display text is never mapped back to a type, so any two-way binding fails here.
            throw new NotSupportedException();
        }
    }
}
