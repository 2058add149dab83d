using System;
using System.Collections.Generic;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Keeps added periods merged and in ascending order, with running Start, Finish and total
    /// Duration.
    /// </summary>
    public class TimePeriodCollection : IEnumerable<TimePeriod>
    {
        private List<TimePeriod> _intervals;
        private DateTime _start;
        private TimeSpan _duration;
        private DateTime _end;

        /// <summary>
        /// Initializes an instance of the TimePeriodCollection class.
        /// </summary>
        public TimePeriodCollection()
        {
            this._intervals = new List<TimePeriod>();
            // Start begins at MaxValue and Finish at MinValue, so the first Add sets both. An
            // empty collection reports these sentinels.
            this._start = DateTime.MaxValue;
            this._duration = TimeSpan.Zero;
            this._end = DateTime.MinValue;
        }

        /// <summary>
        /// Initializes an instance of the TimePeriodCollection class.
        /// </summary>
        /// <param name="initialValues">The initial time intervals.</param>
        public TimePeriodCollection(IEnumerable<TimePeriod> initialValues)
            : this()
        {
            if (initialValues != null)
            {
                this.AddRange(initialValues);
            }
        }

        /// <summary>
        /// Add a new interval and consolidate in the collection.
        /// </summary>
        /// <param name="timePeriod">The new interval.</param>
        public void Add(TimePeriod timePeriod)
        {
            // This sets the flag on the local copy only, because TimePeriod is a struct.
            timePeriod.IsReadOnly = true;

            // A reversed period is stored the right way round, so every stored interval has a
            // non-negative duration.
            if (timePeriod.Duration < TimeSpan.Zero)
            {
                timePeriod = new TimePeriod(timePeriod.End, timePeriod.Start, true);
            }

            // A period starting at or after the current Finish skips the scan and is appended at
            // the end.
            if (timePeriod.Start < this._end)
            {
                // To overlap or not to overlap - that's the question...
                for (int i = 0; i < this.Count; i++)
                {
                    TimePeriod interval = this._intervals[i];

                    // in case the interval is before...
                    if (timePeriod.End < interval.Start)
                    {
                        // ... insert before
                        this._intervals.Insert(i, timePeriod);

                        if (timePeriod.Start < this._start)
                        {
                            this._start = timePeriod.Start;
                        }

                        // The new interval lies fully before this one, so it is inserted without
                        // merging.
                        this._duration += timePeriod.Duration;

                        return;
                    }
                    else if (timePeriod.Start < interval.Start)
                    {
                        // A beginning overlap means a merge with the current and previous interval
                        TimePeriod? previousInterval = i > 0 ? (TimePeriod?)this._intervals[i - 1] : null;

                        // This branch merges the previous and current stored intervals with
                        // timePeriod, and adds the union again so that further intervals are absorbed.
                        if (previousInterval.HasValue && (timePeriod.Start <= previousInterval.Value.End))
                        {
                            // merge with previous
                            // and all intervals up to and including the one that overlaps with new one
                            TimePeriod newInterval = interval.Union(previousInterval.Value).Union(timePeriod);
                            this._intervals.RemoveAt(i);
                            this._intervals.RemoveAt(i - 1);
                            // The durations of both removed intervals are taken off; adding the
                            // union counts its duration again.
                            this._duration -= interval.Duration + previousInterval.Value.Duration;
                            this.Add(newInterval);

                            if (newInterval.End > this._end)
                            {
                                this._end = newInterval.End;
                            }

                            return;
                        }
                        else
                        {
                            TimePeriod newInterval = interval.Union(timePeriod);
                            this._intervals.RemoveAt(i);

                            if (newInterval.Start < this._start)
                            {
                                this._start = newInterval.Start;
                            }

                            this._duration -= interval.Duration;
                            this.Add(newInterval);

                            if (newInterval.End > this._end)
                            {
                                this._end = newInterval.End;
                            }

                            return;
                        }
                    }
                    else if (timePeriod.Start < interval.End)
                    {
                        // A full overlap means merge with the current interval, but look for further overlaps for merging
                        TimePeriod? nextInterval = i < this.Count - 1 ? (TimePeriod?)this._intervals[i + 1] : null;

                        // Only the next stored interval is checked here; the union is added again,
                        // which merges any later intervals it spans.
                        if (nextInterval.HasValue && (timePeriod.End >= nextInterval.Value.Start))
                        {
                            // merge with the next overlapping interval
                            TimePeriod newInterval = interval.Union(nextInterval.Value).Union(timePeriod);
                            this._intervals.RemoveAt(i);
                            this._intervals.RemoveAt(i);
                            this._duration -= interval.Duration + nextInterval.Value.Duration;
                            this.Add(newInterval);

                            if (newInterval.End > this._end)
                            {
                                this._end = newInterval.End;
                            }

                            return;
                        }
                        else
                        {
                            // merge with current
                            TimePeriod newInterval = interval.Union(timePeriod);
                            this._intervals[i] = newInterval;
                            this._duration += newInterval.Duration - interval.Duration;

                            if (newInterval.End > this._end)
                            {
                                this._end = newInterval.End;
                            }

                            return;
                        }
                    }
                }
            }

            // If we are here it's simply a new start
            this._intervals.Add(timePeriod);

            if (timePeriod.Start < this._start)
            {
                this._start = timePeriod.Start;
            }

            this._duration += timePeriod.Duration;
            // Finish is set directly, because this branch is reached only when the new period
            // starts at or after the old Finish.
            this._end = timePeriod.End;
        }

        /// <summary>
        /// Add intervals and consolidate in the collection.
        /// </summary>
        /// <param name="timeIntervals">The intervals to add.</param>
        public void AddRange(IEnumerable<TimePeriod> timeIntervals)
        {
            foreach (TimePeriod interval in timeIntervals)
            {
                this.Add(interval);
            }
        }

        /// <summary>
        /// Gets an enumerator that allows for iteration over the elements in the collection.
        /// </summary>
        /// <returns>
        /// A IEnumerator used to iterate over the elements of the collection.
        /// </returns>
        public IEnumerator<TimePeriod> GetEnumerator()
        {
            return this._intervals.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator for this collection.
        /// </summary>
        /// <returns>The enumerator.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Ascending and Descending sort by Start. After the merges above, stored order is normally
        /// ascending already.
        /// </summary>
        public IEnumerable<TimePeriod> Ascending 
        {
            get
            {
                return from interval in this._intervals
                       orderby interval.Start
                       select interval;
            }
        }

        public int Count 
        {
            get { return this._intervals.Count; }
        }

        public IEnumerable<TimePeriod> Descending 
        {
            get 
            {
                return from interval in this._intervals
                       orderby interval.Start descending
                       select interval;
            }
        }

        public TimeSpan Duration 
        {
            get { return this._duration; }
        }

        public DateTime Finish 
        {   
            get { return this._end; }
        }

        public TimePeriod this[int index] 
        {
            get { return this._intervals[index]; }
        }

        public DateTime Start 
        {
            get { return this._start; }
        }
    }
}
