/*
 * Builds custom field models and their view models, and converts a field view model between the
 * string and double types. Creation goes from a type or a model to the matching view model by
 * switching on FieldType. A type change builds a fresh view model that keeps the old GuidId and Id
 * value, then carries the old value across: doubles are formatted as text, and text is parsed as a
 * double. TypeDictionary maps localized display names to the two field types.
 */
using Ru.SYRELIN.Localization.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;

namespace Elvedex.SYRELIN.Application.ViewModel.CustomFields {
    public static class CustomFieldsHelper {
        public static BaseCustomField CreateCustomField(string value, Guid id) {
            return new StringCustomField(value) { GuidId = id };
        }

        public static BaseCustomField CreateCustomField(double value, Guid id) {
            return new DoubleCustomField(value) { GuidId = id };
        }

        /// <summary>
        /// Picks the view model by the model's FieldType and casts to the matching concrete model;
        /// a model whose FieldType is neither String nor Double throws.
        /// </summary>
        public static CustomFieldViewModel CreateCustomFieldViewModel(BaseCustomField customField) {
            switch (customField.FieldType) {
                case CustomFieldType.String:
                    return new StringCustomFieldViewModel((StringCustomField) customField);
                case CustomFieldType.Double:
                    return new DoubleCustomFieldViewModel((DoubleCustomField) customField);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static CustomFieldViewModel CreateCustomFieldViewModel(CustomFieldType type, Guid guid) {
            // Any type other than Double yields an empty string model, so the switch below only
            // ever sees String or Double.
            var model = type == CustomFieldType.Double ? CreateCustomField(0d, guid) : CreateCustomField(string.Empty, guid);

            switch (model.FieldType) {
                case CustomFieldType.String:
                    return new StringCustomFieldViewModel((StringCustomField) model);
                case CustomFieldType.Double:
                    return new DoubleCustomFieldViewModel((DoubleCustomField) model);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static Dictionary<string, CustomFieldType> TypeDictionary {
            get {
                // A new dictionary is built on every get, keyed by localized resource text.
                return new Dictionary<string, CustomFieldType> {
                    {Resources.StringType, CustomFieldType.String},
                    {Resources.DoubleType, CustomFieldType.Double}
                };
            }
        }

        public static CustomFieldViewModel ChangeTaskItemsCustomFieldsType(CustomFieldViewModel field, CustomFieldType newType) {
            // The new field keeps the old GuidId, and its Id is a new Id holding the same Value,
            // so the identity carries over to the converted field.
            var newField = CreateCustomFieldViewModel(newType, field.GuidId);
            newField.Model.Id = new Id(field.Model.Id.Value);

            // When the type does not change, the original instance is returned and the view model
            // built above is discarded.
            if (newType == field.FieldType) {
                return field;
            }

            switch (newType) {
                case CustomFieldType.String:
                    // Double to string uses the current culture, so 3.5 becomes "3,5" under a
                    // culture with a comma decimal separator.
                    if (field.FieldType == CustomFieldType.Double && newField is StringCustomFieldViewModel && field is DoubleCustomFieldViewModel) {
                        (newField as StringCustomFieldViewModel).StringValue = (field as DoubleCustomFieldViewModel).DoubleValue.ToString(CultureInfo.CurrentCulture);
                    }

                    break;

                case CustomFieldType.Double:
                    if (field.FieldType == CustomFieldType.String && newField is DoubleCustomFieldViewModel && field is StringCustomFieldViewModel) {
                        var value = 0d;

                        // The parse uses the current culture; if it fails, for example on "abc",
                        // the new field keeps the 0 it was created with.
                        if (double.TryParse((field as StringCustomFieldViewModel).StringValue, out value)) {
                            (newField as DoubleCustomFieldViewModel).DoubleValue = value;
                        }
                    }

                    break;

                default:
                    // An unknown newType only fails here, because CreateCustomFieldViewModel above
                    // falls back to a string field instead of throwing.
                    throw new ArgumentOutOfRangeException(nameof(newType), newType, null);
            }

            return newField;
        }
    }
}
