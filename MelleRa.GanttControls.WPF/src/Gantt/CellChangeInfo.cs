/*
 * Records one edit to a property of a data object, reached by a dotted path such as "Owner.Name".
 * The constructor reads and keeps the value at that moment, and GetCurrentValue reads it again
 * later, so the two can be compared. Both reads walk the path by reflection one segment at a time;
 * SetNestedPropValue walks the same path and assigns the last segment.
 */
using System;
using System.Reflection;

namespace MelleRa.Windows.Controls.Gantt
{
    class CellChangeInfo
    {
        private object _oldValue;
        private string _bindingProp;
        private object _dataSource;
        private string _changeLabel;

        /// <summary>
        /// The old value is read here, once, so the object has to be created before the edit is
        /// applied; GetOldValue never reads it again.
        /// </summary>
        public CellChangeInfo(string label, object datasource, string bindingProp)
        {
            _changeLabel = label;
            _bindingProp = bindingProp;
            _dataSource = datasource;
            //cache the old value

            _oldValue = GetPropValue(_dataSource, _bindingProp);
        }

        /// <summary>
        /// A user specific tag to be used for identification purpose.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// The Label fo the change.
        /// </summary>
        public string Label
        {
            get { return _changeLabel; }
        }

        /// <summary>
        /// The Source/Original object holding the up-to-date value.
        /// </summary>
        public Object Source
        {
            get { return _dataSource; }
        }

        /// <summary>
        /// The String representation of the property of the Model Activity
        /// </summary>
        public String Property
        {
            get { return _bindingProp; }
        }
      
        public Object GetCurrentValue()
        {
            return GetPropValue(_dataSource, _bindingProp);
        }

        public Object GetOldValue()
        {
            return _oldValue;
        }

        /// <summary>
        /// For "A.B" it reads property A of obj, then property B of that result. A null step, or a
        /// segment the runtime type has no public property for, ends the walk with null, so callers
        /// cannot tell a broken path from a null value.
        /// </summary>
        private object GetPropValue(object obj, string name)
        {
            foreach (string part in name.Split('.'))
            {
                if (obj == null) { return null; }

                PropertyInfo info = obj.GetType().GetProperty(part);
                if (info == null) { return null; }

                obj = info.GetValue(obj, null);
            }
            return obj;
        }

        /// <summary>
        /// Every segment but the last is read as in GetPropValue, and the last is set on the object
        /// reached, so "A.B" gets source.A and sets its B. A null step or an unknown name returns
        /// without assigning anything.
        /// </summary>
        public static void SetNestedPropValue(object source, string name, object value)
        {
            object obj = source;
            var properties = name.Split('.');
            for (var i = 0; i < properties.Length; i++)
            {
                var property = properties[i];

                if (obj == null) { return; }

                PropertyInfo info = obj.GetType().GetProperty(property);
                if (info == null) { return; }

                if (i < properties.Length - 1)
                {
                    obj = info.GetValue(obj, null);
                }
                else
                {
                    info.SetValue(obj, value, null);
                }
            }
        }
    }
}
