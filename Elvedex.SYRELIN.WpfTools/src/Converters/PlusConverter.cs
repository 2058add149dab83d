/*
 * Adds the numeric parameter to a double value, so 10.0 with parameter 5 gives 15.0. A null
 * parameter adds 0, and non-double values pass through unchanged.
 */
using System;
using System.Globalization;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	public class PlusConverter : ChainConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is double)
			{
				var dvalue = (double)value;
				return dvalue + System.Convert.ToDouble(parameter);
			}
			return value;
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
