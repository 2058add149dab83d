/*
 * Base for typed custom field values, serialized to XML as a guid attribute and a string value
 * attribute, with double and string subclasses registered through XmlInclude. Id and FieldType
 * stay out of XML, and each subclass sets FieldType through the protected constructor.
 * ChangeCustomFieldType converts a field between the two kinds and keeps its GuidId.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Data.Models.CustomFields
{
    [Serializable]
    [XmlInclude(typeof(DoubleCustomField))]
    [XmlInclude(typeof(StringCustomField))]
    public abstract class BaseCustomField : ISyrelinSerializable
    {
        /// <summary>
        /// Leaves FieldType at its default, String, until a subclass constructor sets it.
        /// </summary>
        public BaseCustomField()
        {
        }

        protected BaseCustomField(CustomFieldType fieldType)
        {
            FieldType = fieldType;
        }

        [XmlIgnore]
        public Id Id { get; set; }

        /// <summary>
        /// Тип поля
        /// </summary>
        [XmlIgnore]
        public CustomFieldType FieldType { get; set; }

        [XmlAttribute("guidid")] public Guid GuidId { get; set; }

        [XmlIgnore]
        public abstract object Value { get; set; }

        [XmlAttribute("value")]
        public abstract string SerializedValue { get; set; }

        public BaseCustomField Clone()
        {
            // Makes a shallow copy, so reference members are shared with the original.
            return MemberwiseClone() as BaseCustomField;
        }

        public static BaseCustomField ChangeCustomFieldType(BaseCustomField field, CustomFieldType newType)
        {
            // A matching type returns the same instance, not a copy.
            if (newType == field.FieldType)
                return field;

            switch (newType)
            {
                case CustomFieldType.String:
                    if (field.FieldType == CustomFieldType.Double && field is DoubleCustomField &&
                        newType == CustomFieldType.String)
                    {
                        // Uses the current culture, so 2.5 can become "2,5" under a culture that
                        // uses a comma as the decimal separator.
                        return new StringCustomField(((DoubleCustomField) field).DoubleValue.ToString(
                                CultureInfo.CurrentCulture))
                        {GuidId = field.GuidId};
                    }
                    break;
                case CustomFieldType.Double:
                    if (field.FieldType == CustomFieldType.String && field is StringCustomField &&
                        newType == CustomFieldType.Double)
                    {
                        double result = 0;

                        // Parses with the current culture. Text that fails, such as "abc", falls
                        // through to return null.
                        if (
                            Double.TryParse((field as StringCustomField).StringValue,
                                out result))
                        {
                                return new DoubleCustomField(result) { GuidId = field.GuidId };
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("newType", newType, null);
            }

            return null;
        }
    }
}
