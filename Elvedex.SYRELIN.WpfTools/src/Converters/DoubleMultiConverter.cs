/*
 * Converts between ADoubleBinding's three child values and one text. Index 0 is the last parsed
 * double, 1 is the source double, and 2 is the text that double came from.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Elvedex.Common;
using Elvedex.SYRELIN.ErrorHandling;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	public class DoubleMultiConverter : IMultiValueConverter
	{
		private static readonly InvariantDoubleToStringConverter ValueConverter = new InvariantDoubleToStringConverter();
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				var unmodifiedDouble = (double)values[0];
				var originalString = values[2];
				if (DependencyProperty.UnsetValue.Equals(values[1]))
					return DependencyProperty.UnsetValue;
				var newDouble = (double)values[1];
				if (parameter != null)
				{
					var roundParam = System.Convert.ToInt32(parameter);
					newDouble = Math.Round(newDouble, roundParam);
				}

				// If the rounded source still equals the last parsed value, the user's own text is
				// kept. For example, after "2.50" is typed and parsed as 2.5, Convert compares 2.5
				// with 2.5 and returns "2.50" rather than "2.5".
				return newDouble == unmodifiedDouble && originalString != null && originalString != DependencyProperty.UnsetValue
					? originalString
					: newDouble.ToString();
			}
			catch (Exception ex)
			{
				Logger.Write(ex);
				return DependencyProperty.UnsetValue;
			}
		}
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			try
			{
				var stringValue = (string)value;
				var convertedDouble = ValueConverter.ConvertBack(stringValue, targetTypes[1], parameter, culture);
				// The parsed value goes to both the stored copy and the source, and the raw text
				// becomes OriginalValue.
				return new[] { convertedDouble, convertedDouble, stringValue };
			}
			catch (Exception ex)
			{
				Logger.Write(ex);
				return Enumerable.Repeat(
					DependencyProperty.UnsetValue,
					targetTypes.Length).ToArray();
			}
		}
	}
}
