/*
 * Represents a span as a start and a signed duration, keeping a cached end equal to start plus
 * duration after every change. Constructors and the Duration setter clamp the duration so the end
 * stays within DateTime's range, and setters throw while IsReadOnly is set. Intersect and Union
 * reorder each operand to earliest-to-latest before combining; the result runs forward when both
 * operands share a direction and backward otherwise. Equality compares start and duration;
 * ordering compares start only.
 */
using System;
using System.Linq;

namespace MelleRa.GanttControls.HierarchicalModel
{
    public struct TimePeriod : IEquatable<TimePeriod>, IComparable<TimePeriod>
    {
        public TimePeriod(DateTime start, TimeSpan duration)
            : this(start, duration, false)
        {}

        /// <summary>
        /// Empty is read-only and starts and ends at DateTime.MinValue; IsEmpty is also true for
        /// default(TimePeriod) and any writable zero-length period at MinValue, since it checks
        /// only Start and End.
        /// </summary>
        private static TimePeriod _emptyPeriod;
        static TimePeriod()
        {
            _emptyPeriod = new TimePeriod(DateTime.MinValue, DateTime.MinValue, true);
        }

        public static TimePeriod Empty
        {
            get { return _emptyPeriod; }
        }

        public bool IsEmpty
        {
            get { return (Start == DateTime.MinValue) && (End == DateTime.MinValue); }
        }

        /// <summary>
        /// A finish before start gives a negative duration rather than an error.
        /// </summary>
        public TimePeriod(DateTime start, DateTime finish)
            : this(start, finish - start){}

        internal TimePeriod(DateTime start, DateTime end, bool isReadOnly)
            : 
            this(start, end-start, isReadOnly)
        {}

        /// <summary>
        /// Chaining to this() zero-fills every field, which the struct needs before it may set the
        /// auto-property IsReadOnly. Clamping example: a start one hour before DateTime.MaxValue
        /// with a two-hour duration is stored as one hour, ending at MaxValue.
        /// </summary>
        public TimePeriod(DateTime start, TimeSpan duration, bool isReadOnly)
            : this()
        {
            if (duration > TimeSpan.Zero && duration > (DateTime.MaxValue - start))
            {
                duration = DateTime.MaxValue - start;
            }
            else if(duration < TimeSpan.Zero && duration < (DateTime.MinValue - start))
            {
                duration = DateTime.MinValue - start;
            }
            _start = start;
            _duration = duration;

            _end = start.Add(duration);
            IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// Copies from the argument, not from this instance; the duration is recomputed as End
        /// minus Start and the read-only flag is kept.
        /// </summary>
        public TimePeriod Clone(TimePeriod from)
        {
            return new TimePeriod(from.Start, from.End, from.IsReadOnly);
        }

        /// <summary>
        /// Being a field of the struct, the flag travels with every copy.
        /// </summary>
        internal bool IsReadOnly { get; set; }

        DateTime _start;
        [System.ComponentModel.Category("Content")]
        public DateTime Start
        {
            get { return _start; }
            set
            {
                if (IsReadOnly)
                    throw new Exception("Cannot set Start on a ReadOnly TimePeriod.");
                if (value != _start)
                {
                    // Moving the start keeps the duration and shifts the end by the same amount.
                    _start = value;
                    _end = _start.Add(_duration);
                }
            }
        }

        TimeSpan _duration;
        [System.ComponentModel.Category("Content")]
        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                if (IsReadOnly)
                    throw new Exception("Cannot set Duration on a ReadOnly TimePeriod.");
                // Same clamp as the constructor, measured from the current start.
                if (value > TimeSpan.Zero && value > (DateTime.MaxValue - _start))
                {
                    value = DateTime.MaxValue - _start;
                }
                else if(value < TimeSpan.Zero && value < (DateTime.MinValue - _start))
                {
                    value = DateTime.MinValue - _start;
                }
                if (value != _duration)
                {
                    _duration = value;
                    _end = _start.Add(_duration);
                }
            }
        }

        DateTime _end;
        [System.ComponentModel.Category("Content")]
        public DateTime End
        {
            get { return _end; }
            set
            {
                if (IsReadOnly)
                    throw new Exception("Cannot set End on a ReadOnly TimePeriod.");
                // Start stays fixed and the duration absorbs the change; an End before Start makes
                // the duration negative.
                Duration = value - Start;
            }
        }

        public bool Equals(TimePeriod other)
        {
            // IsReadOnly is ignored, and End follows from the compared fields.
            return Start.Equals(other.Start) && Duration.Equals(other.Duration);
        }

        public int CompareTo(TimePeriod other)
        {
            // Two periods with the same start but different lengths compare as 0 here while Equals
            // returns false.
            return Start.CompareTo(other.Start);
        }

        public TimePeriod? Intersect(TimePeriod other)
        {
            DateTime start;
            DateTime end;

            DateTime thisStart;
            DateTime thisEnd;

            if (IsPositiveDuration(this))
            {
                thisStart = this.Start;
                thisEnd = this.End;
            }
            else
            {
                thisStart = this.End;
                thisEnd = this.Start;
            }

            if (IsPositiveDuration(other))
            {
                start = other.Start;
                end = other.End;
            }
            else
            {
                start = other.End;
                end = other.Start;
            }
            // Touching periods, one ending where the other starts, pass this test and give a
            // zero-length result; only a real gap returns null.
            if (thisStart > end || thisEnd < start)
            {
                return null;
            }
            DateTime tmpStart = (thisStart > start) ? thisStart : start;
            DateTime tmpEnd = (thisEnd < end) ? thisEnd : end;

            // Example: this from hour 10 to 12 and other from 11 to 13 give a period at 11 lasting
            // one hour; if other were stored backward, from 13 with minus two hours, the result
            // would start at 12 with minus one hour. Start is assigned before Duration so the
            // clamp uses the new start.
            if (IsPositiveDuration(this) == IsPositiveDuration(other))
                return new TimePeriod
                {
                    Start = tmpStart,
                    Duration = tmpEnd - tmpStart
                };
            else
                return new TimePeriod
                {
                    Start = tmpEnd,
                    Duration = tmpStart - tmpEnd
                };
        }

        /// <summary>
        /// Zero counts as positive, so a zero-length period takes the forward branches.
        /// </summary>
        static bool IsPositiveDuration(TimePeriod tp)
        {
            return tp.Duration >= TimeSpan.Zero;
        }

        public TimePeriod Union(TimePeriod other)
        {
            DateTime start;
            DateTime end;

            DateTime thisStart;
            DateTime thisEnd;

            if (IsPositiveDuration(this))
            {
                thisStart = this.Start;
                thisEnd = this.End;
            }
            else
            {
                thisStart = this.End;
                thisEnd = this.Start;
            }

            if (IsPositiveDuration(other))
            {
                start = other.Start;
                end = other.End;
            }
            else
            {
                start = other.End;
                end = other.Start;
            }

            // The span runs from the earliest start to the latest end even when the periods are
            // apart: hours 8 to 9 and 10 to 11 give 8 to 11, three hours including the gap.
            DateTime tmpStart = (thisStart < start) ? thisStart : start;
            DateTime tmpEnd = (thisEnd > end) ? thisEnd : end;

            if (IsPositiveDuration(this) == IsPositiveDuration(other))
                return new TimePeriod
                {
                    Start = tmpStart,
                    Duration = tmpEnd - tmpStart
                };
            else
                return new TimePeriod
                {
                    Start = tmpEnd,
                    Duration = tmpStart - tmpEnd
                };

        }
    }
}
