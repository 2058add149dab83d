/*
 * Decides whether a plan-state icon is shown, using a FilteredPlanState flags value and a date.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.View.Converters
{
	public class ImageVisibleConverter : IMultiValueConverter
	{
		#region Implementation of IMultiValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			if(values[0] is FilteredPlanState)
			{
				var plState = (FilteredPlanState)values[0];

				if(values[1] is DateTime)
				{
					DateTime? date = (DateTime)values[1];
					// Counts whole calendar days from today and ignores the time of day; for
					// example, a date two days ahead gives 2, which is inside the 0 to 6 window.
					var days = (date.Value.Date - DateTime.Now.Date).Days;
					if(days >= 0 && days < 7) //может измениться
					{
						if(plState.HasFlag(
								FilteredPlanState.Planed) ||
							plState.HasFlag(FilteredPlanState.Start) ||
							plState.HasFlag(FilteredPlanState.OutOfDateStart))
						{
							return Visibility.Visible;
						}
					}
				}

				// An overdue end shows the icon whatever the date is, even when the second value
				// is not a DateTime.
				if(plState.HasFlag(FilteredPlanState.OutOfDateEnd))
				{
					return Visibility.Visible;
				}
			}

			// A first value that is not a FilteredPlanState also ends here.
			return Visibility.Collapsed;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
