using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using Elvedex.SYRELIN.Application.Settings;

// ReSharper disable once CheckNamespace
namespace Elvedex.SYRELIN.Application.View.Converters
{
	/// <summary>
	/// Brush for a day cell: gray when outside the edited range, overload colour when load exceeds
	/// the maximum, otherwise default.
	/// </summary>
	public class DayLoadBrush : IMultiValueConverter
	{
		/// <summary>
		/// Brushes are built once from the default colours, so changed settings are not picked up
		/// later.
		/// </summary>
		private static readonly SolidColorBrush DefaultDayColor = new SolidColorBrush(TaskColorSettings.DefaultProgressBarAndStrokeTaskColor);

		private static readonly SolidColorBrush OverLoadDayColor = new SolidColorBrush(TaskColorSettings.DefaultOutOfDateTaskColor);

		private static readonly SolidColorBrush InActiveDayColor = new SolidColorBrush(TaskColorSettings.DefaultInActiveTaskColor);

		#region Implementation of IMultiValueConverter

		/// <summary>
		/// Values must be decimal load, decimal max, date, edit flag, range start and end; wrong
		/// types throw on the casts.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			//заполненность дня
			var s = (decimal)values[0];

			//макс допустимая загрузка
			var max = (decimal)values[1];

			//редактируется день загрузки или нет 
			var isSingleEdidted = (bool)values[3];

			// The date range is read only in single-edit mode; otherwise only load is compared.
			if (isSingleEdidted)
			{
				var date = (DateTime)values[2];

				//дата из блока календаря месяца с датами, по которым будет выполняться загрузка
				var startDate = (DateTime)values[4];

				//дата из блока календаря месяца с датами, по которым будет выполняться загрузка
				var endDate = (DateTime)values[5];

				if (date < startDate || date > endDate)
				{
					return InActiveDayColor;
				}
			}

			// Load equal to the maximum still counts as normal, e.g. 8 of 8.
			return
				s <= max ? DefaultDayColor : OverLoadDayColor;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{            throw new NotImplementedException();
		}

		#endregion
	}
}
