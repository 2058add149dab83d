namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// A time range with start and end date.
    /// </summary>
    public struct TimePeriod : IEquatable<TimePeriod>, IComparable<TimePeriod>
    {
        private DateTime _start;
        private TimeSpan _duration;
        private DateTime _end;
        private static TimePeriod _emptyPeriod;
        /// <summary>
        /// Initializes an instance of the <see cref="TimePeriod"/> class.
        /// </summary>
        /// <param name="start">The TimePeriod's start.</param>
        /// <param name="duration">The timespan duration.</param>
        public TimePeriod(DateTime start, TimeSpan duration)
            : this(start, duration, false)
        {
        }

        static TimePeriod ()
        {
            // Empty is read-only and has Start and End at DateTime.MinValue, which is exactly what
            // IsEmpty tests.
            _emptyPeriod = new TimePeriod(DateTime.MinValue, DateTime.MinValue, true);
        }

        /// <summary>
        /// Gets am empty time period.
        /// </summary>
        public static TimePeriod Empty
        {
            get { return _emptyPeriod; }
        }

        /// <summary>
        /// Gets a value indicating whether the current instance represents an empty time period.
        /// </summary>
        public bool IsEmpty
        {
            // Any period with both ends at DateTime.MinValue counts as empty, whatever its
            // IsReadOnly flag.
            get { return this.Start == DateTime.MinValue && this.End ==  DateTime.MinValue; }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="TimePeriod"/> class.
        /// </summary>
        /// <param name="start">The TimePeriod's start.</param>
        /// <param name="finish">The TimePeriod's finish.</param>
        public TimePeriod(DateTime start, DateTime finish)
            : this(start, finish - start)
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="TimePeriod"/> class.
        /// </summary>
        /// <param name="start">The time interval's start.</param>
        /// <param name="end">The time interval's end.</param>
        /// <param name="isReadOnly">A value indicating whether the time interval date can be modified.</param>
        internal TimePeriod(DateTime start, DateTime end, bool isReadOnly)
            : this(start, end - start, isReadOnly)
        {
        }

        /// <summary>
        /// Initializes an instance of the <see cref="TimePeriod"/> class.
        /// </summary>
        /// <param name="start">The TimePeriod's start.</param>
        /// <param name="duration">The timespan duration.</param>
        /// <param name="isReadOnly">A value indicating whether the time interval date can be modified.</param>
        public TimePeriod(DateTime start, TimeSpan duration, bool isReadOnly)
            : this()
        {
            // The duration is clamped so that start + duration stays within DateTime range.
            // Example: start = MaxValue - 1h with duration 2h gives a duration of 1h and End =
            // MaxValue.
            if (duration > TimeSpan.Zero && duration > DateTime.MaxValue - start)
            {
                duration = DateTime.MaxValue - start;
            }
            else if (duration < TimeSpan.Zero && duration < DateTime.MinValue - start)
            {
                duration = DateTime.MinValue - start;
            }

            this._start = start;
            this._duration = duration;
            // End is always derived from start and duration and is never stored on its own. A
            // negative duration gives End before Start.
            this._end = start.Add(duration);
            this.IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// This is an instance method that copies its argument, not this instance. The copy keeps
        /// the IsReadOnly flag.
        /// </summary>
        public TimePeriod Clone(TimePeriod from)
        {
            return new TimePeriod(from.Start, from.End, from.IsReadOnly);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the time interval date cannot be modified.
        /// </summary>
        internal bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the start of the time interval.
        /// </summary>
        [System.ComponentModel.Category("Content")]
        public DateTime Start
        {
            get { return this._start; }

            set
            {
                if (this.IsReadOnly)
                {
                    throw new System.Exception("Cannot set Start on a ReadOnly TimePeriod.");
                }

                // Setting Start moves the whole period and keeps the duration, so End shifts by
                // the same amount.
                if (value != this._start)
                {
                    this._start = value;
                    this._end = this._start.Add(this._duration);
                }
            }
        }

        /// <summary>
        /// Gets or sets the time interval's duration.
        /// </summary>
        [System.ComponentModel.Category("Content")]
        public TimeSpan Duration
        {
            get
            {
                return this._duration;
            }

            set
            {
                if (this.IsReadOnly)
                {
                    throw new System.Exception("Cannot set Duration on a ReadOnly TimePeriod.");
                }

                // The same clamping as in the constructor, so End cannot overflow DateTime.
                if (value > TimeSpan.Zero && value > DateTime.MaxValue - this._start)
                {
                    value = DateTime.MaxValue - this._start;
                }
                else if (value < TimeSpan.Zero && value < DateTime.MinValue - this._start)
                {
                    value = DateTime.MinValue - this._start;
                }

                if (value != this._duration)
                {
                    this._duration = value;
                    this._end = this._start.Add(this._duration);
                }
            }
        }

        /// <summary>
        /// Gets or sets the end of the time interval.
        /// </summary>
        [System.ComponentModel.Category("Content")]
        public DateTime End
        {
            get { return this._end; }

            set
            {
                if (this.IsReadOnly)
                {
                    throw new System.Exception("Cannot set End on a ReadOnly TimePeriod.");
                }

                // Setting End is routed through Duration, so the range clamp applies and Start
                // never changes.
                this.Duration = value - this.Start;
            }
        }

        /// <summary>
        /// Determines if two time intervals are equal.
        /// </summary>
        /// <param name="other">The other one.</param>
        /// <returns>True - Equal, False - Not equal.</returns>
        public bool Equals(TimePeriod other)
        {
            // Equality compares Start and Duration only. IsReadOnly is ignored.
            if (this.Start.Equals(other.Start))
            {
                return this.Duration.Equals(other.Duration);
            }

            return false;
        }

        public int CompareTo(TimePeriod other)
        {
            // Ordering uses Start only, so two periods with the same Start compare equal even when
            // their durations differ.
            return this.Start.CompareTo(other.Start);
        }

        /// <summary>
        /// Gets the time interval representing the intersection of the current interval with the argument interval.
        /// </summary>
        /// <param name="other">The other time interval.</param>
        /// <returns>The intersecting time interval - HasValue if intersecting. Otherwise HasValue is false.</returns>
        public TimePeriod? Intersect(TimePeriod other)
        {
            DateTime otherIntervalStart;
            DateTime otherIntervalEnd;
            DateTime thisIntervalStart;
            DateTime thisIntervalEnd;

            // A reversed period (negative duration) is normalised to low..high before the overlap
            // test.
            if (IsPositiveDuration(this))
            {
                thisIntervalStart = this.Start;
                thisIntervalEnd = this.End;
            }
            else
            {
                thisIntervalStart = this.End;
                thisIntervalEnd = this.Start;
            }

            if (IsPositiveDuration(other))
            {
                otherIntervalStart = other.Start;
                otherIntervalEnd = other.End;
            }
            else
            {
                otherIntervalStart = other.End;
                otherIntervalEnd = other.Start;
            }

            // Touching endpoints count as an intersection and give a zero-length period, not null.
            if (thisIntervalStart > otherIntervalEnd || thisIntervalEnd < otherIntervalStart)
            {
                return null;
            }

            DateTime resultIntervalStart = thisIntervalStart > otherIntervalStart ? thisIntervalStart : otherIntervalStart;
            DateTime resultIntervalEnd = thisIntervalEnd < otherIntervalEnd ? thisIntervalEnd : otherIntervalEnd;

            // The result is reversed only when exactly one operand is reversed. When both are
            // reversed, the result is ascending.
            if (IsPositiveDuration(this) == IsPositiveDuration(other))
            {
                return new TimePeriod(resultIntervalStart, resultIntervalEnd);
            }

            return new TimePeriod(resultIntervalEnd, resultIntervalStart);
        }

        private static bool IsPositiveDuration(TimePeriod tp)
        {
            return tp.Duration >= TimeSpan.Zero;
        }
        /// <summary>
        /// Unions the specified other time interval.
        /// </summary>
        /// <param name="other">The other time interval.</param>
        /// <returns>The resulting time interval from union.</returns>
        public TimePeriod Union(TimePeriod other)
        {
            DateTime otherIntervalStart;
            DateTime otherIntervalEnd;
            DateTime thisIntervalStart;
            DateTime thisIntervalEnd;

            if (IsPositiveDuration(this))
            {
                thisIntervalStart = this.Start;
                thisIntervalEnd = this.End;
            }
            else
            {
                thisIntervalStart = this.End;
                thisIntervalEnd = this.Start;
            }

            if (IsPositiveDuration(other))
            {
                otherIntervalStart = other.Start;
                otherIntervalEnd = other.End;
            }
            else
            {
                otherIntervalStart = other.End;
                otherIntervalEnd = other.Start;
            }

            // Union gives the covering span, even across a gap. Example: 8-10 and 12-14 give 8-14.
            DateTime resultIntervalStart = thisIntervalStart < otherIntervalStart ? thisIntervalStart : otherIntervalStart;
            DateTime resultIntervalEnd = thisIntervalEnd > otherIntervalEnd ? thisIntervalEnd : otherIntervalEnd;

            if (IsPositiveDuration(this) == IsPositiveDuration(other))
            {
                return new TimePeriod(resultIntervalStart, resultIntervalEnd);
            }

            return new TimePeriod(resultIntervalEnd, resultIntervalStart);
        }
    }
}
