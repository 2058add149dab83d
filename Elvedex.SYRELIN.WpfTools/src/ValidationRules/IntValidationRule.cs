using System;
using System.Globalization;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.WpfTools.ValidationRules
{
	/// <summary>
	/// Text typed by the user must be a whole number; a value that is not text is already
	/// converted and passes.
	/// </summary>
	public class IntValidationRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			var text = value as string;
			if (text == null)
			{
				return ValidationResult.ValidResult;
			}

			try
			{
				Parse(text);
				return ValidationResult.ValidResult;
			}
			catch (Exception)
			{
				return new ValidationResult(false, "Введите целое число");
			}
		}

		private static void Parse(string value)
		{
			int.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}
	}
}
