using System.Globalization;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.WpfTools.ValidationRules
{
	/// <summary>
	/// The value must be a non-empty string; any other value counts as empty.
	/// </summary>
	public class StringNotEmptyOrNullValidationRule : ValidationRule
	{
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			return string.IsNullOrEmpty(value as string)
				? new ValidationResult(false, "Введите значение")
				: ValidationResult.ValidResult;
		}
	}
}
