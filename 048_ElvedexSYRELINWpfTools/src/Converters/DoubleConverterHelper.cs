using System;
using System.Globalization;

namespace Elvedex.SYRELIN.WpfTools.Converters
{
	/// <summary>
	/// Number to text and back for the double and decimal converters. Text is read with either
	/// '.' or ',' as the decimal separator, whatever the culture; the parameter, when given, is the
	/// count of decimals to round to.
	/// </summary>
	public static class DoubleConverterHelper
	{
		public static string Converter(double value, object parameter)
		{
			return Round(value, parameter).ToString();
		}

		/// <summary>
		/// Throws when the text is not a number.
		/// </summary>
		public static double ConvertBackWithoutErrorHandling(string value, object parameter)
		{
			return Round(value.ToDouble(), parameter);
		}

		public static double ToDouble(this string value)
		{
			return double.Parse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static decimal ToDecimal(this string value)
		{
			return decimal.Parse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static double Round(double value, object parameter)
		{
			return parameter == null ? value : Math.Round(value, System.Convert.ToInt32(parameter));
		}
	}
}
