/*
 * Performs the same two-way double-to-text conversion as InvariantDoubleToStringConverter, but a
 * failed parse is logged and gives UnsetValue instead of the typed text.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.SYRELIN.ErrorHandling;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	[ValueConversion(typeof(double), typeof(string))]
	public class SilentDoubleToStringConverter: ChainConverter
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
				return DependencyProperty.UnsetValue;
			}
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// Any exception here, such as a non-string value failing the cast, is logged
				// before UnsetValue is returned.
				return DoubleConverterHelper.ConvertBackWithoutErrorHandling((string)value, parameter);
			}
			catch (Exception ex)
			{
				Logger.Write(ex);
				return DependencyProperty.UnsetValue;
			}
		}
	}
}
