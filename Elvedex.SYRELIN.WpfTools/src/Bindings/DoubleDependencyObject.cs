/*
 * Holds the two values that ADoubleBinding's child bindings read and write: the last parsed double
 * and the text it came from.
 */
using System.Windows;


namespace Elvedex.SYRELIN.WpfTools.Bindings
{
	internal class DoubleDependencyObject : DependencyObject
	{
		public string OriginalValue
		{
			get { return (string)GetValue(OriginalValueProperty); }
			set { SetValue(OriginalValueProperty, value); }
		}
		public double UnmodifiedValue
		{
			get { return (double)GetValue(UnmodifiedValueProperty); }
			set { SetValue(UnmodifiedValueProperty, value); }
		}

		/// <summary>
		/// Defaults to null, which DoubleMultiConverter treats as no text to keep; UnmodifiedValue
		/// defaults to 0.
		/// </summary>
		public static readonly DependencyProperty OriginalValueProperty = DependencyProperty.Register(
			"OriginalValue",
			typeof(string),
			typeof(DoubleDependencyObject),
			new PropertyMetadata(null));
		public static readonly DependencyProperty UnmodifiedValueProperty = DependencyProperty.Register(
			"UnmodifiedValue",
			typeof(double),
			typeof(DoubleDependencyObject),
			new PropertyMetadata(default(double)));
	}
}
