/*
 * Returns an icon key, "Problem", "Warning" or null, for a task date. The inputs are the date, a
 * completed flag and a complete-button flag. The parameter says whether the date is a start or an
 * end time. Any missing input, a value that is not a date, or a checked complete button gives
 * null. The tooltip converter follows the same branches and returns text instead.
 */
using Elvedex.SYRELIN.Application.View.PlanGantt;
using MelleRa.Windows.Controls.FlexyGantt;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    public class TaskDateIconImageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            //Source
            if (values == DependencyProperty.UnsetValue || values == null ||
                values[0] == DependencyProperty.UnsetValue || values[0] == null || 
                values[1] == DependencyProperty.UnsetValue || values[1] == null ||
                values[2] == DependencyProperty.UnsetValue || values[2] == null)
            {
                return null;
            }

            var time = values[0] as DateTime?;
            var isCompleted = (bool)values[1];
            var isCompleteButtonChecked = (bool)values[2];

            if (!time.HasValue | isCompleteButtonChecked)
                return null;

            // A parameter is required because ToString is called on it. Values other than
            // StartTime and EndTime throw InvalidOperationException.
            switch (parameter.ToString())
            {
                case "StartTime":
                    // A start date before today counts as a problem only while the task is not
                    // completed.
                    if (!isCompleted && time.Value.Date < DateTime.Today)
                    {
                        return "Problem";
                    }
                    return null;
                case "EndTime":

                    // This counts whole days from today to the end date, ignoring the time of day;
                    // for example, an end date three days ahead gives 3 and any time today gives
                    // 0.
                    var endDate = (time.Value.Date - DateTime.Today).Days;
                    {
                        if (isCompleted && endDate < 0)
                        {
                            return "Problem";
                        }
                        // A past end date on an unfinished task gives no icon. So does an end date
                        // QuantityHotDays or more days away. For example, with QuantityHotDays set
                        // to 5, ends 0 to 4 days ahead give "Warning".
                        if (endDate < 0 || endDate >= GlobalSettingsAccess.TaskColorSettings.QuantityHotDays)
                        {
                            return null;
                        }
                        return "Warning";
                    }
                default:
                    throw new InvalidOperationException("Не поддерживаемый параметр конвертора TaskDateIconVisibilityConverter");
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
