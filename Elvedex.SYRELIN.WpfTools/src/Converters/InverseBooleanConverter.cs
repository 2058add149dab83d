/*
 * Negates a bool in both directions, so it fits two-way bindings; a null or non-bool value throws
 * from the unboxing cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	[ValueConversion(typeof(bool), typeof(bool))]
	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return !(bool)value;
		}
	}
}
