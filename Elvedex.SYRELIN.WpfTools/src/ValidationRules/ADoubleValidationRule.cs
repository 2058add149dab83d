using System;
using System.Globalization;
using System.Windows.Controls;
using Elvedex.Common;

namespace Elvedex.SYRELIN.WpfTools.ValidationRules
{
	/// <summary>
	/// Text typed by the user must be a number, with . or , as the separator; a value that is not text is already
	/// converted and passes.
	/// </summary>
	public class ADoubleValidationRule : ValidationRule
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
				return new ValidationResult(false, "Введите дробное число");
			}
		}

		private static void Parse(string value)
		{
			value.ToDouble();
		}
	}
}
