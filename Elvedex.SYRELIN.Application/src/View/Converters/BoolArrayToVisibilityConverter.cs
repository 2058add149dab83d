/*
 * Maps the values of a multi-binding to a visibility: Visible only when the array is non-empty and
 * every entry is a true bool, otherwise Collapsed; converting back throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
	public class BoolArrayToVisibilityConverter : IMultiValueConverter
	{
		#region Implementation of IMultiValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Any exception during the checks returns UnsetValue, so the binding falls back to its
			// fallback value instead of failing.
			try
			{
				if(values.Any())
				{
					if(values.All(x => x is bool))
					{
						if(values.All(x => (bool)x))
						{
							return Visibility.Visible;
						}
					}
				}
				return Visibility.Collapsed;
			}
			catch(Exception)
			{
				return DependencyProperty.UnsetValue;
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
