/*
 * Shows the element only when the value equals the converter parameter, with null matching null.
 * Otherwise it is Hidden, which keeps its layout space, unlike Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	public class VisibleOnParameterConverter : ChainConverter
	{
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return parameter == null ? Visibility.Visible : Visibility.Hidden;
			}
			return value.Equals(parameter) ? Visibility.Visible : Visibility.Hidden;
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
