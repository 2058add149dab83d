/*
 * Binding preset that shows a decimal source as text through one shared
 * InvariantDecimalToStringConverter, pushes each change to the source and reports conversion
 * exceptions as validation errors.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.SYRELIN.WpfTools.Converters;
using Elvedex.SYRELIN.WpfTools.ValidationRules;


namespace Elvedex.SYRELIN.WpfTools.Bindings
{
	/// <summary>
	/// Биндинг для decimal, конвертирует тип данных в строку или же обратно.
	/// </summary>
	public class DecimalBinding : Binding
	{
		private static readonly InvariantDecimalToStringConverter InvariantDecimalToStringConverter = new InvariantDecimalToStringConverter();

		public DecimalBinding()
		{
			Initialize();
		}

		public DecimalBinding(string path)
			: base(path)
		{
			Initialize();
		}

		private void Initialize()
		{
			ValidatesOnExceptions = true;
			Converter = InvariantDecimalToStringConverter;
			// Convert rounds to 3 decimal places, so 1.23456m is shown rounded to 1.235.
			ConverterParameter = 3;
			UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
		}
	}
}
