using System;
using Elvedex.Common;

namespace Elvedex.SYRELIN.WpfTools.Converters
{
	/// <summary>
	/// Number to text and back for the double converters; the parameter, when given, is the count
	/// of decimals to round to. Text is read with '.' or ',' as the separator, whatever the culture.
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

		private static double Round(double value, object parameter)
		{
			return parameter == null ? value : Math.Round(value, Convert.ToInt32(parameter));
		}
	}
}
