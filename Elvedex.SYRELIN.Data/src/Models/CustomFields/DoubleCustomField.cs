/*
 * Custom field that holds a double and writes its XML text in the invariant culture.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models.CustomFields
{
    public class DoubleCustomField : BaseCustomField
    {
        private double _value;

        public DoubleCustomField() : base(CustomFieldType.Double)
        {
        }

        public DoubleCustomField(double value) : base(CustomFieldType.Double)
        {
            _value = value;
        }

        [XmlIgnore]
        public override object Value
        {
            get { return _value; }
            set { _value = Convert.ToDouble(value); }
        }

        [XmlAttribute("value")]
        public override string SerializedValue
        {
            get { return _value.ToString(CultureInfo.InvariantCulture); }
            set
            {
                double result;
                // Unparseable or empty text becomes 0 instead of throwing. NumberStyles.Any
                // accepts forms like "1,234.5" that contain a group separator.
                _value = Double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }

        [XmlIgnore]
        public double DoubleValue
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
