/*
 * Folds the values of a multi-binding into one boolean that is true only when every value is a
 * boxed true; converting back throws.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
	/// <summary>
	///     Конвертер массива логических значений в разрешение на работу
	/// </summary>
	public class BoolArrayToEnableConverter : IMultiValueConverter
	{
		#region Implementation of IMultiValueConverter

		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// An empty array gives false, and any value that is not a bool, such as an unset
			// binding, counts as false.
			return values.Any() && values.All(x => x is bool && (bool) x);
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
