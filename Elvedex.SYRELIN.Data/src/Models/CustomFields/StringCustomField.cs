/*
 * Custom field that holds a string and writes the text to XML as-is.
 */
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models.CustomFields
{
    public class StringCustomField : BaseCustomField
    {
        private string _value;

        public StringCustomField() : base(CustomFieldType.String)
        {
        }

        public StringCustomField(string value) : base(CustomFieldType.String)
        {
            _value = value;
        }

        [XmlIgnore]
        public override object Value
        {
            get { return _value; }
            set
            {
                // Non-string values, including null, are ignored and leave the current text
                // unchanged. For example, setting 5 keeps the old value.
                var strValue = value as string;
                if (strValue != null) _value = strValue;
            }
        }

        [XmlIgnore]
        public string StringValue
        {
            get { return _value; }
            set { _value = value; }
        }

        [XmlAttribute("value")]
        public override string SerializedValue
        {
            get { return _value; }
            // A null from deserialization becomes an empty string, while StringValue can still
            // store null.
            set { _value = value ?? string.Empty; }
        }
    }
}
