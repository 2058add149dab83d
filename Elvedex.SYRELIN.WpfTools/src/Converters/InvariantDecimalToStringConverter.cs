/*
 * Converts decimal to text, rounding to the number of digits given as parameter, and parses text
 * back through the ToDecimal extension.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Elvedex.Common;
using Elvedex.SYRELIN.ErrorHandling;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	[ValueConversion(typeof(decimal), typeof(string))]
	public class InvariantDecimalToStringConverter : ChainConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				var d = (decimal)value;
				if (parameter != null)
				{
					var roundParam = System.Convert.ToInt32(parameter);
					d = Math.Round(d, roundParam);
				}
				return d
					.ToString();
			}
			catch (Exception ex)
			{
				// A null or non-decimal value makes the cast throw, which is logged and turned
				// into UnsetValue.
				Logger.Write(ex);
				return DependencyProperty.UnsetValue;
			}
		}
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return ((string)value).ToDecimal();
			}
			catch (Exception)
			{
				// Unparsable text is returned as it is.
				return value;
			}
		}
	}
}
