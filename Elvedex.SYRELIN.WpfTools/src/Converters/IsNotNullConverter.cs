/*
 * Maps any value to whether it is non-null; ConvertBack throws, so it suits only one-way bindings.
 */
using System;
using System.Globalization;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	public class IsNotNullConverter : ChainConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value != null;
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
