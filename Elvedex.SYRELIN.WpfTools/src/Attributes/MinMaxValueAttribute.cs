using System;


namespace Elvedex.SYRELIN.WpfTools.Attributes
{
	/// <summary>
	/// Атрибут для Tools.Helpers.ObjectBuilders.StringPropertiesObjectBuilder для установки диапазона допустимых значений для свойства.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class MinMaxValueAttribute : Attribute
	{
		/// <summary>
		/// At most one range per property. The constructor takes min first, while the properties
		/// are declared with Max first.
		/// </summary>
		public MinMaxValueAttribute(double min, double max)
		{
			Min = min;
			Max = max;
		}

		public double Max { get; set; }
		public double Min { get; set; }
	}
}
