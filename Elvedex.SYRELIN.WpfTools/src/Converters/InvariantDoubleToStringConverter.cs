/*
 * Converts double to text and back by delegating both directions to DoubleConverterHelper with the
 * converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.Common;
using Elvedex.SYRELIN.ErrorHandling;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	[ValueConversion(typeof(double), typeof(string))]
	public class InvariantDoubleToStringConverter : ChainConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return DoubleConverterHelper.Converter((double)value, parameter);
			}
			catch (Exception ex)
			{
				Logger.Write(ex);
				// A null or non-double value fails the cast and is logged, which yields
				// UnsetValue.
				return DependencyProperty.UnsetValue;
			}
		}
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return DoubleConverterHelper.ConvertBackWithoutErrorHandling((string)value, parameter);
			}
			catch (Exception)
			{
				// On a parse failure the text is returned unchanged, without logging.
				return value;
			}
		}
	}
}
