/*
 * Accepts a value only when it converts to an integer greater than zero.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Controls.ValidationRules
{
    public class NotZeroValidationRule: ValidationRule
    {
        public NotZeroValidationRule()
        {
            ErrorMessage = Resources.ValueMustBeSet;
        }

        public string ErrorMessage { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // Null converts to 0 and fails with ErrorMessage, as do negative numbers. Text
                // such as "abc" throws and yields the generic check error. The conversion uses the
                // current culture, not cultureInfo.
                var val = Convert.ToInt32(value);
                return (val > 0) 
                    ? new ValidationResult(true, null) 
                    : new ValidationResult(false, ErrorMessage);
            }
            catch
            {
                return new ValidationResult(false, Resources.ErrorCheckValue);
            }
        }
    }

}
