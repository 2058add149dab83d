/*
 * Checks that a value's text is not already in a list of names, and builds the error from
 * ObjectName followed by a localized already-exists text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Linq;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Controls.ValidationRules
{
    public class NameValidationRule: ValidationRule
    {
        private IEnumerable<string> _names;
        private string _objectName;

        public NameValidationRule(IEnumerable<string> names, string errorMessage)
        {
            _names = names;
            // The message argument becomes the prefix of the error text, not the whole message.
            _objectName = errorMessage;
        }

        public NameValidationRule()
        {
            
        }

        public IEnumerable<string> Names
        {
            get { return _names; }
            set { _names = value; }
        }

        public string ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException("value");
            }

            var name = value.ToString();
            // The comparison is exact and case-sensitive, and Names must be set or Any throws. For
            // example, the names {"A","B"} reject "A" but accept "a".
            var isUnique = _names.Any((n) => n == name) == false;

            return isUnique ?
                new ValidationResult(true, null) : 
                new ValidationResult(false, string.Format("{0} {1}.", _objectName, Resources.AlreadyExist));
        }
    }
}
