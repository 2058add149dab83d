using System;


namespace Elvedex.SYRELIN.WpfTools.Attributes
{
	/// <summary>
	/// Атрибут для Tools.Helpers.ObjectBuilders.StringPropertiesObjectBuilder, задающий правило для проверки. Проверка левила пустая строка.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class NotEmptyStringAttribute : Attribute
	{
		/// <summary>
		/// Stores only the message. At most one per property.
		/// </summary>
		public NotEmptyStringAttribute(string errorMessage)
		{
			ErrorMessage = errorMessage;
		}

		public string ErrorMessage { get; set; }
	}
}
