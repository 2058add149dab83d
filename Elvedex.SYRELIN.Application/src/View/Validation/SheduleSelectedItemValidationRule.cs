/*
 * Validation rule for a calendar name. It rejects empty or whitespace input and accepts a value
 * equal to the holder's current parameter. Otherwise it rejects any name already used by an entry
 * in Shedules.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Globalization;
using Elvedex.SYRELIN.Application.ViewModel.ResourceSheet;

namespace Elvedex.SYRELIN.Application.View.Validation
{
    public class SheduleSelectedItemValidationRule : ValidationRule
    {
        /// <summary>
        /// Возвращает или задаёт значение редактируемого свойства
        /// </summary>
        public BindableParametrHolder BindableParametrHolder { get; set; }
        /// <summary>
        /// Возвращает или задаёт коллекцию календарей
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<SheduleViewModel> Shedules { get; set; }
        /// <summary>
        /// Выполняет проверку
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A non-string value becomes null here and is then rejected as empty.
            string val = value as string;

            if (value == null || string.IsNullOrWhiteSpace(val))
                return new ValidationResult(false, "Необходимо ввести имя календаря");

            string holderVal = BindableParametrHolder?.Parametr as string;

            // An unchanged value passes, even though it matches its own entry in Shedules.
            if (holderVal != null && holderVal == val)
                return ValidationResult.ValidResult;

            // Shedules must be set, or this line throws. The comparison is ordinal and
            // case-sensitive, so "Main" does not block "main".
            if (Shedules.Count(s => string.Equals(s.Name, (string)value)) >= 1)
                return new ValidationResult(false, "Календарь с таким именем уже существует");

            return ValidationResult.ValidResult;
        }
    }
}
