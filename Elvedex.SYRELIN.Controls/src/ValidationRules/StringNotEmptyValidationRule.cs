/*
 * Rejects a value that is null, not a string, or an empty string; text made only of whitespace
 * passes.
 */
using System.Globalization;
using System.Windows.Controls;
using Ru.SYRELIN.Localization.Properties;


namespace Elvedex.SYRELIN.Controls.ValidationRules
{
    public class StringNotEmptyValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {

                // The as cast turns non-string values into null, so a number bound here fails the
                // check too.
                if (string.IsNullOrEmpty(value as string))
                {
                    return new ValidationResult(false, Resources.EnterValue);
                }
                else
                {
                    return new ValidationResult(true, null);
                }
            }
            catch
            {
                return new ValidationResult(false, Resources.ErrorCheckValue);
            }
        }
    }

}
