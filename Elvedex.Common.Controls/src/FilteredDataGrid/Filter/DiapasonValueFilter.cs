using System;

namespace Elvedex.Common.Controls.FilteredDataGrid.Filter
{
    /// <summary>
    /// Passes the values from DownValue to TopValue, both included; a missing bound leaves that
    /// end open. A value of another type, or null, does not pass.
    /// </summary>
    public class DiapasonValueFilter<T> : IItemFilter where T : struct, IComparable<T>
    {
        public DiapasonValueFilter(T? downValue, T? topValue)
        {
            DownValue = downValue;
            TopValue = topValue;
        }

        public T? DownValue { get; private set; }

        public T? TopValue { get; private set; }

        public bool Predicate(object value)
        {
            if (value == null)
            {
                return false;
            }

            T testValue;
            if (value is T)
            {
                testValue = (T)value;
            }
            else if (value is IConvertible)
            {
                // int columns use the decimal range and float columns the double one.
                testValue = (T)Convert.ChangeType(value, typeof(T));
            }
            else
            {
                return false;
            }

            return (!DownValue.HasValue || testValue.CompareTo(DownValue.Value) >= 0)
                   && (!TopValue.HasValue || testValue.CompareTo(TopValue.Value) <= 0);
        }
    }
}
