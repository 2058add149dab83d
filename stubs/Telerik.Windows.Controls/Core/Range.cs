// Stand-in for Telerik UI for WPF: Telerik.Windows.Core.Range<T>, a closed range of comparable values, as 023's time-line code uses it.
using System;

namespace Telerik.Windows.Core
{
    public class Range<T> where T : IComparable<T>
    {
        public Range(T value)
            : this(value, value)
        {
        }

        public Range(T start, T end)
        {
            Start = start;
            End = end;
        }

        public T Start { get; }

        public T End { get; }

        public bool ContainsValue(T value)
        {
            return Start.CompareTo(value) <= 0 && End.CompareTo(value) >= 0;
        }

        public bool IntersectsWith(Range<T> other)
        {
            return other != null && Start.CompareTo(other.End) <= 0 && End.CompareTo(other.Start) >= 0;
        }

        public override bool Equals(object obj)
        {
            return obj is Range<T> other && Equals(Start, other.Start) && Equals(End, other.End);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Start, End);
        }
    }
}
