/*
 * Decides whether the start-date or end-date icon of a task is shown; the converter parameter,
 * StartTime or EndTime, selects which one.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
	public class TaskDateIconVisibilityConverter : IMultiValueConverter
	{
		#region Implementation of IMultiValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// The values are expected in this order: date, current-resource flag, subtask flag,
			// started flag. An unset flag reads as false, so a null date, a project subtask or an
			// unstarted task hides the icon.
			var date = values[0] as DateTime?;
			var taskType = values[2] != DependencyProperty.UnsetValue && (bool)values[2]; //если свойство не определено, то задача -- не подзадача проекта
			var isStarted = values[3] != DependencyProperty.UnsetValue && (bool)values[3];

			if(date == null || taskType || !isStarted) { return Visibility.Collapsed; }

			var isItCurrentResourceTask = values[1] != DependencyProperty.UnsetValue && (bool)values[1];
			// Any parameter text other than these two names throws InvalidOperationException.
			switch (parameter.ToString())
			{
				case "StartTime":
				{
					return !isItCurrentResourceTask && date.Value.Date < DateTime.Today ? //если старт задачи просрочен, то выделяем её иконку
						Visibility.Visible : 
						Visibility.Collapsed;
				}
				case "EndTime":
				{
					// For example, with QuantityHotDays set to 3, an end 0, 1 or 2 days ahead is
					// shown, and an end 3 or more days ahead is hidden. An overdue end shows only
					// for a task of the current resource.
					var days = (date.Value.Date - DateTime.Today).Days;
					if (isItCurrentResourceTask && days < 0) { return Visibility.Visible; }//если задача просрочена, то выделяем её иконку
					return days < 0 || days >= GlobalSettingsAccess.TaskColorSettings.QuantityHotDays ? 
						Visibility.Collapsed : 
						Visibility.Visible;//определяем горячие задачи
				}
				default: throw new InvalidOperationException("Не поддерживаемый параметр конвертора TaskDateIconVisibilityConverter");
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
