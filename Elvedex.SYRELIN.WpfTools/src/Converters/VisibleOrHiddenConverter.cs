/*
 * Maps true to Visible and false to Hidden, which keeps layout space. ConvertBack treats only
 * Visible as true, so Collapsed maps back to false.
 */
using System;
using System.Globalization;
using System.Windows;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	public class VisibleOrHiddenConverter : ChainConverter
	{
		public override Type ThisType => typeof(bool);

		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				// A null or non-bool value fails the cast and yields UnsetValue without logging.
				return (bool)value ? Visibility.Visible : Visibility.Hidden;
			}
			catch (Exception)
			{
				return DependencyProperty.UnsetValue;
			}
		}

		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			try
			{
				return (Visibility)value == Visibility.Visible;
			}
			catch (Exception)
			{
				return DependencyProperty.UnsetValue;
			}
		}
	}
}
