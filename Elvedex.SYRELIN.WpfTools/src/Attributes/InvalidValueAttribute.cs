/*
 * Attaches a forbidden value and the error message to report for it to a property; AllowMultiple =
 * true lets one property carry several such value-message pairs.
 */
using System;


namespace Elvedex.SYRELIN.WpfTools.Attributes
{
	/// <summary>
	/// Атрибут для Tools.Helpers.ObjectBuilders.StringPropertiesObjectBuilder, задающий правило для проверки.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class InvalidValueAttribute : Attribute
	{
		public InvalidValueAttribute(object invalidValue, string errorMessage)
		{
			InvalidValue = invalidValue;
			ErrorMessage = errorMessage;
		}

		public object InvalidValue { get; set; }
		public string ErrorMessage { get; set; }
	}
}
