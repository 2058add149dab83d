/*
 * Multi-binding converter that shows the second bound value, a double, as text, and writes typed
 * text back as a number to two sources and as raw text to a third.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.Common;

namespace Elvedex.SYRELIN.WpfTools.Converters
{
	public class CustomDoubleMultiConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// values[0] is never read; values[1] must be a boxed double, or the cast throws.
			string modified = ((double)values[1]).ToString();

			if (string.Equals(modified, values[2] as string))
			{
				return values[2];
			}

			return modified;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			if (value == DependencyProperty.UnsetValue)
			{
				return new[] { value, value, value };
			}
			// The parsed number goes to the first two sources, and the unparsed text goes to the
			// third.
			return new object[] { ((string)value).ToDouble(), ((string)value).ToDouble(), value };
		}
	}
}
