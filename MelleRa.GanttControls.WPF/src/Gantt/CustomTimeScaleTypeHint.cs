/*
 * Names the built-in time scale type and the unit count that a Custom header counts as.
 * TimeScaleHeaderDefinition's comparison operators use it to order custom headers against
 * predefined ones. Equality compares both values, and Clone copies them into a new instance.
 */
using System;
using System.Xml.Serialization;

namespace MelleRa.Windows.Controls.Gantt
{
    public class CustomTimeScaleTypeHint
    {
        private TimeScaleType _equivalentType;

        [XmlIgnore]
        public TimeScaleType EquivalentType
        {
            get { return _equivalentType; }
            set
            {
                // The Custom check runs only when the value changes, so assigning the current
                // value again never throws.
                if (_equivalentType != value)
                {
                    if (value == TimeScaleType.Custom) throw new Exception("Cannot specify TimeScaleType.Custom in CustomTimeScaleTypeHint constructor.");
                    _equivalentType = value;
                }
            }
        }

        /// <summary>
        /// There is no range check, so zero or negative counts are stored as given and later
        /// compared as plain integers.
        /// </summary>
        [XmlIgnore]
        public int EquivalentUnits { get; set; }



        public CustomTimeScaleTypeHint() { }

        public CustomTimeScaleTypeHint(int units, TimeScaleType equivalentType)
        {
            EquivalentType = equivalentType;
            EquivalentUnits = units;
        }

        public CustomTimeScaleTypeHint Clone()
        {
            // Goes through the EquivalentType setter, so copying a source that holds a valid type
            // does not throw.
            CustomTimeScaleTypeHint result = new CustomTimeScaleTypeHint { EquivalentType = this.EquivalentType, EquivalentUnits = this.EquivalentUnits };

            return result;
        }

        public static bool operator ==(CustomTimeScaleTypeHint left, CustomTimeScaleTypeHint right)
        {
            // Casting to object keeps these null checks from calling this operator recursively.
            if ((object)left == null && (object)right == null) return true;
            if ((object)left == null || (object)right == null) return false;

            if (left.EquivalentType != right.EquivalentType) return false;
            if (left.EquivalentUnits != right.EquivalentUnits) return false;

            return true;
        }

        public static bool operator !=(CustomTimeScaleTypeHint left, CustomTimeScaleTypeHint right)
        {
            return !(left == right);
        }
    }
}
