/*
 * Builds the tooltip text for the task date icon. It uses the same inputs and branches as
 * TaskDateIconImageConverter. Where that converter returns an icon key, this one returns a
 * localized resource string, and where it returns null, this one returns an empty string.
 */
using Ru.SYRELIN.Localization.Properties;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    public class TaskDateIconTooltipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //Source
            if (values == DependencyProperty.UnsetValue || values == null ||
                values[0] == DependencyProperty.UnsetValue || values[0] == null ||
                values[1] == DependencyProperty.UnsetValue || values[1] == null ||
                values[2] == DependencyProperty.UnsetValue || values[2] == null)
            {
                return string.Empty;
            }
            
            var time = values[0] as DateTime?;
            var isCompleted = (bool)values[1];
            var isCompleteButtonChecked = (bool)values[2];

            if (!time.HasValue | isCompleteButtonChecked)
                return string.Empty;

            string result;

            // A parameter is required because ToString is called on it. Values other than
            // StartTime and EndTime throw InvalidOperationException.
            switch (parameter.ToString())
            {
                case "StartTime":
                    if (!isCompleted && time.Value.Date < DateTime.Today)
                    {
                        // The break leaves the switch with result set. All other exits return
                        // directly, so result is assigned on every path that reaches the final
                        // return.
                        result = Resources.OutOfDateStartHeader;
                        break;
                    }
                    return string.Empty;
                case "EndTime":
                    
                    // Only the dates are compared, so an end at any hour today gives 0. That falls
                    // inside the warning window whenever QuantityHotDays is above zero.
                    var endDate = (time.Value.Date - DateTime.Today).Days;
                    {
                        if (isCompleted && endDate < 0)
                        {
                            result = Resources.OutOfDateEndHeader;
                            break;
                        }
                        if (endDate < 0 || endDate >= GlobalSettingsAccess.TaskColorSettings.QuantityHotDays)
                        {
                            return string.Empty;
                        }
                        // The message is formatted with the configured QuantityHotDays, not with
                        // endDate. Every task inside the window therefore gets the same text.
                        result = string.Format(Resources.LessNDaysBeforeEnd, GlobalSettingsAccess.TaskColorSettings.QuantityHotDays);
                    }
                    break;
                default:
                    throw new InvalidOperationException("Не поддерживаемый параметр конвертора TaskDateIconVisibilityConverter");
            }

            return result;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
