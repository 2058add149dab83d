/*
 * Turns a start date into a left margin, so that an element lines up with that date on a
 * FlexyGantt chart.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using MelleRa.Windows.Controls.FlexyGantt;

namespace Elvedex.SYRELIN.Application.View.Converters
{
	public class LeftConverter : IMultiValueConverter
	{
		public FlexyGantt FlexyGantt { get; set; }

		#region Implementation of IMultiValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// An unset date gives a 3-pixel top margin, while a null date gives no margin at all.
			if (values[1] == DependencyProperty.UnsetValue)
			{
				return new Thickness(0, 3, 0, 0);
			}

			var startDate = (DateTime?)values[1];

			if (startDate == null) { return new Thickness(0); }

			// The gantt from the first value is stored in the property on every call, and the date
			// is cut to midnight before it is mapped to an x offset.
			FlexyGantt = (FlexyGantt)values[0];
			var thickness = FlexyGantt.GanttChart.ConvertTimeToX(startDate.Value.Date);

			return new Thickness(thickness, 2, 0, 0);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
