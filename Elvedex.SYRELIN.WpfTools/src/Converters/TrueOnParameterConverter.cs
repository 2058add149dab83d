/*
 * Returns true when the value equals the converter parameter, with null matching only null. Equals
 * also compares types, so int 1 does not match string "1".
 */
using System;
using System.Globalization;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	public class TrueOnParameterConverter : ChainConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return parameter == null;
			}
			return value.Equals(parameter);
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
