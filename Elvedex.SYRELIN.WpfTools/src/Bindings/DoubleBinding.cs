/*
 * Binding preset that shows a double as text through a shared InvariantDoubleToStringConverter
 * that rounds to 3 digits. The ValidatesOnDoubleTypeError switch is on from construction and adds
 * or strips the exception, data-error and double validation rules.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.SYRELIN.WpfTools.Converters;
using Elvedex.SYRELIN.WpfTools.ValidationRules;


namespace Elvedex.SYRELIN.WpfTools.Bindings
{
	/// <summary>
	/// Биндинг для double, конвертирует тип данных в строку или же обратно.
	/// </summary>
	public class DoubleBinding : Binding
	{
		private static readonly InvariantDoubleToStringConverter InvariantDoubleToStringConverter =
			new InvariantDoubleToStringConverter();

		private bool _validatesOnDoubleTypeError;

		public DoubleBinding()
		{
			InternalInitialize();
		}

		public DoubleBinding(string path)
			: base(path)
		{
			InternalInitialize();
		}
		public bool ValidatesOnDoubleTypeError
		{
			get { return _validatesOnDoubleTypeError; }
			set
			{
				_validatesOnDoubleTypeError = value;
				if (value)
				{
					AddValidationRules();
				}
				else
				{
					RemoveValidationRules();
				}
			}
		}
		private void AddValidationRules()
		{
			// ValidatesOnTargetUpdated makes each rule also run when the source pushes a value,
			// not only when the user edits.
			ValidationRules.Add(new ExceptionValidationRule { ValidatesOnTargetUpdated = true });
			ValidationRules.Add(new DataErrorValidationRule { ValidatesOnTargetUpdated = true });
			ValidationRules.Add(new DoubleValidationRule { ValidatesOnTargetUpdated = true });
		}
		private void RemoveValidationRules()
		{
			// Removes every rule of the three types, including ones added elsewhere. ToArray takes
			// a snapshot because removing items while enumerating the same collection throws.
			foreach (var rule in ValidationRules
				.Where(rule => rule is ExceptionValidationRule
					|| rule is DataErrorValidationRule
					|| rule is DoubleValidationRule).ToArray())
			{
				ValidationRules.Remove(rule);
			}
		}
		private void InternalInitialize()
		{
			NotifyOnValidationError = true;
			Converter = InvariantDoubleToStringConverter;
			ConverterParameter = 3;
			UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
			ValidatesOnDoubleTypeError = true;
		}

	}
}
