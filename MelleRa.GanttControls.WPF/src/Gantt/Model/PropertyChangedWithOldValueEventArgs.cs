/*
 * A property-change notice that also carries the previous value, passed to the base arguments
 * together with the property name.
 */
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class PropertyChangedWithOldValueEventArgs : PropertyChangedEventArgs
    {
        public object OldValue { get; private set; }
        public PropertyChangedWithOldValueEventArgs(string name, object oldValue):base(name)
        {
            this.OldValue = oldValue;
        }
    }
}
