/*
 * Turns a per-day working-time provider into scheduling answers: the next or previous working
 * instant, the end or start reached after a given effort, and the working effort between two
 * dates. Every query goes through GetResolvedIntervals, which walks day by day from the start
 * date, forward or backward, asks the provider for that day's intervals, clips them to a search
 * window, optionally narrows them by other schedules, and trims the last one so the total equals
 * the requested effort. Results are memoised per instance in a locked dictionary keyed by the
 * request. Changing the provider or disabling caching clears that dictionary, and the two built-in
 * providers keep static per-date caches of their day intervals.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt
{
    public class WorkTimeSchedule
    {
        private string name;
        private WorkTimeScheduleProvider scheduleProvider;

        /// <summary>
        /// A null provider throws ArgumentNullException here, so every later call can invoke the
        /// provider without a null check; a null name is allowed and makes ToString return an empty
        /// string.
        /// </summary>
        public WorkTimeSchedule(string name, WorkTimeScheduleProvider scheduleProvider)
        {
            this.name = name;
            this.scheduleProvider = scheduleProvider ?? throw new ArgumentNullException("dayCalendarProvider", "The specified CalendarProvider delegate cannot be null.");
        }

        /// <summary>
        /// Returns the working intervals that together cover requiredWorkEffort, starting at start
        /// and going forward or backward, but never beyond maxSearchEffort from start. Backward
        /// results have negative durations, with Start later than End. A zero required effort
        /// returns at most one zero-length interval marking the first working instant, and a
        /// TimeSpan.MaxValue effort returns all working time inside the search window.
        /// </summary>
        private ReadOnlyCollection<TimePeriod> GetResolvedIntervals(DateTime start, TimeSpan requiredWorkEffort, WorkTimeSchedule[] schedules, TimeSpan maxSearchEffort, bool forward)
        {
            if (requiredWorkEffort < TimeSpan.Zero)
            {
                requiredWorkEffort = TimeSpan.Zero;
            }

            if (maxSearchEffort < TimeSpan.Zero)
            {
                maxSearchEffort = TimeSpan.Zero;
            }

            // The key is built after clamping, so a negative effort or search length shares its
            // cache entry with the zero-valued request.
            TaskResolutionInfo? cacheKey = IsCachingEnabled ? (TaskResolutionInfo?)new TaskResolutionInfo(start, requiredWorkEffort, schedules, maxSearchEffort, forward) : null;

            if (cacheKey.HasValue)
            {
                lock (this._cachedResolvedIntervals)
                {
                    TaskResolutionInfo key = cacheKey.Value;

                    if (this._cachedResolvedIntervals.ContainsKey(key))
                    {
                        return this._cachedResolvedIntervals[key];
                    }
                }
            }
            
            List<TimePeriod> resolvedIntervals = new List<TimePeriod>();

            // initialize effort without rest time
            TimeSpan effort = requiredWorkEffort;
            // include rest time now
            TimePeriod searchInterval = new TimePeriod(start, forward ? maxSearchEffort : -maxSearchEffort);

            // to prevent overflow when adding days
            if ((forward && start >= DateTime.MaxValue) || (!forward && start <= DateTime.MinValue))
            {
                // A start already at DateTime.MaxValue (forward) or DateTime.MinValue (backward)
                // yields an empty result, and that empty result is cached too.
                return ResolvedIntervalsResult(resolvedIntervals, cacheKey);
            }

            // floor to the date time to see really what effort is left when we find the end
            if (!object.Equals(start, start.Date))
            {
                // searchInterval was built before this line, so it still begins at the caller's
                // exact time; the floored value only drives the day walk and the window checks
                // below.
                start = start.Date;
            }

            DateTime date = start.Date;
            // Effort never drops below zero because each interval is capped to what remains, so
            // the loop ends through one of the breaks or returns inside it.
            while (effort >= TimeSpan.Zero)
            {
                // check for overflow
                if (forward && date > DateTime.MaxValue.AddDays(-1))
                {
                    break;
                }

                // check for underflow
                if (!forward && date < DateTime.MinValue.AddDays(1))
                {
                    break;
                }

                // check for maximum search period
                if (forward && date - start > maxSearchEffort)
                {
                    break;
                }

                // Backward, with the same 2-day window, one day is subtracted first: Jan 10 gives
                // -1 day, Jan 9 gives 0, Jan 8 gives 1, Jan 7 gives 2, and Jan 6 breaks.
                if (!forward && (start - date).Subtract(TimeSpan.FromDays(1)) > maxSearchEffort)
                {
                    break;
                }

                // The provider is called with a midnight date; a null result means the day has no
                // working time and the walk moves on to the next day.
                TimePeriodCollection dayIntervals = this.WorkTimeScheduleProvider(date);

                if (dayIntervals != null)
                {
                    // check for overflow
                    if (date > DateTime.MaxValue.AddDays(-1))
                    {
                        break;
                    }

                    // A provider's intervals must lie within [date, date + 1 day]; a full-day
                    // interval ending exactly at the next midnight still passes.
                    if (dayIntervals.Start < date || dayIntervals.Finish > date.AddDays(1))
                    {
                        throw new InvalidOperationException("CalendarProvider must provide time intervals that start and finish on the specified date.");
                    }

                    // Forward walks the day's intervals earliest first and backward walks them
                    // latest first, so the effort is consumed nearest to the start.
                    foreach (TimePeriod interval in forward ? dayIntervals.Ascending : dayIntervals.Descending)
                    {
                        // On the start day, intervals ending at or before the exact start time are
                        // skipped forward; an interval that straddles the start is kept and
                        // clipped by the intersection below.
                        if (forward && interval.End <= searchInterval.Start)
                        {
                            continue;
                        }
                        else if (!forward && interval.Start >= searchInterval.Start)
                        {
                            continue;
                        }

                        // Backward, searchInterval has a negative duration, so Intersect returns
                        // the overlap reversed; for Fri 08:00–16:00 searched back from Sat 10:00
                        // this is Start Fri 16:00, End Fri 08:00, Duration -8h.
                        TimePeriod? inInterval = interval.Intersect(searchInterval);

                        // check if we're getting out of our search range
                        if (!inInterval.HasValue)
                        {
                            // Once a day interval leaves the search window, every later interval
                            // in this direction lies further outside it, so the intervals found so
                            // far are returned.
                            return ResolvedIntervalsResult(resolvedIntervals, cacheKey);
                        }

                        // we are still in the search range, maybe the time period needs to be broken/shortened
                        // because it matches another work time range (e.g. two different calendar intervals)
                        List<TimePeriod> subinterval = new List<TimePeriod>();
                        subinterval.Add(inInterval.Value);

                        if (schedules != null)
                        {
                            foreach (WorkTimeSchedule calendar in schedules)
                            {
                                if (calendar != null)
                                {
                                    List<TimePeriod> newSubIntervals = new List<TimePeriod>();

                                    foreach (TimePeriod i in subinterval)
                                    {
                                        // Each piece is resolved again against the other schedule,
                                        // without further schedules, searching only the piece's
                                        // absolute length in the same direction; what survives is
                                        // working time common to this schedule and every listed
                                        // schedule.
                                        newSubIntervals.AddRange(calendar.GetResolvedIntervals(i.Start, TimeSpan.MaxValue, null, i.Duration >= TimeSpan.Zero ? i.Duration : -i.Duration, forward));
                                    }

                                    subinterval = newSubIntervals;
                                }
                            }
                        }

                        foreach (TimePeriod i in subinterval)
                        {
                            TimePeriod cappedInterval = i;

                            // special case, when the time period is zero duration, there might be more timespans to be included
                            if (cappedInterval.Duration == TimeSpan.Zero && requiredWorkEffort > TimeSpan.Zero)
                            {
                                continue;
                            }

                            // cap time period's duration to the found effort duration remaining
                            if ((forward && cappedInterval.Duration > effort) || (!forward && cappedInterval.Duration < -effort))
                            {
                                // cappedInterval is a struct copy of i, so setting its Duration
                                // goes through the TimePeriod setter, which recomputes End without
                                // touching the piece it came from.
                                cappedInterval.Duration = cappedInterval.Duration >= TimeSpan.Zero ? effort : -effort;
                            }

                            // Only add non zero duration intervals
                            if (cappedInterval.Duration != TimeSpan.Zero || requiredWorkEffort == TimeSpan.Zero)
                            {
                                resolvedIntervals.Add(cappedInterval);
                            }

                            // reduce found duration from the remaining effort
                            effort -= forward ? cappedInterval.Duration : -cappedInterval.Duration;

                            // if there is nothing remaining, we're done
                            if (requiredWorkEffort == TimeSpan.Zero || effort == TimeSpan.Zero)
                            {
                                return ResolvedIntervalsResult(resolvedIntervals, cacheKey);
                            }
                        }
                    }
                }

                // Move to the next day
                date = date.AddDays(forward ? 1 : -1);
            }

            return ResolvedIntervalsResult(resolvedIntervals, cacheKey);
        }

        /// <summary>
        /// Wraps the list in a ReadOnlyCollection and, when a key is given, stores that same
        /// instance in the cache, so later identical requests return the shared object.
        /// </summary>
        private ReadOnlyCollection<TimePeriod> ResolvedIntervalsResult(List<TimePeriod> resolvedIntervals, TaskResolutionInfo? cachedValue)
        {
            ReadOnlyCollection<TimePeriod> result = new ReadOnlyCollection<TimePeriod>(resolvedIntervals);

            if (!cachedValue.HasValue)
            {
                return result;
            }

            lock (this._cachedResolvedIntervals)
            {
                TaskResolutionInfo key = cachedValue.Value;
                // The lookup and the insert take separate locks, so another thread may have stored
                // the same key meanwhile; the indexer overwrites it with an equal result.
                this._cachedResolvedIntervals[key] = result;
            }

            return result;
        }

        public void ClearCache()
        {
            lock (this._cachedResolvedIntervals)
            {
                this._cachedResolvedIntervals.Clear();
            }
        }

        /// <summary>
        /// Weekdays get one interval covering the whole day, from midnight to the next midnight;
        /// Saturdays and Sundays map to null, which means no working time. Each date is computed
        /// once and then served from the static dictionary.
        /// </summary>
        public static TimePeriodCollection TwentyFourByFiveScheduleProvider(DateTime date)
        {
            date = date.Date;

            // The static per-date caches are locked, so concurrent callers share them safely.
            lock (_cachedContWorkingTimes)
            {
                if (!_cachedContWorkingTimes.ContainsKey(date))
                {
                    if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                    {
                        TimePeriodCollection intervals = new TimePeriodCollection();
                        intervals.Add(new TimePeriod(date.Date, TimeSpan.FromDays(1)));
                        _cachedContWorkingTimes.Add(date, intervals);
                    }
                    else
                    {
                        _cachedContWorkingTimes.Add(date, null);
                    }
                }

                return _cachedContWorkingTimes[date];
            }
        }

        /// <summary>
        /// Weekdays get one interval from 08:00 to 16:00; weekends map to null. Results are kept
        /// per date in a static dictionary shared by all instances.
        /// </summary>
        public static TimePeriodCollection EightHoursByFiveDaysScheduleProvider(DateTime date)
        {
            date = date.Date;

            lock (_cachedStdWorkingTimes)
            {
                if (!_cachedStdWorkingTimes.ContainsKey(date))
                {
                    if (date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday)
                    {
                        TimePeriodCollection intervals = new TimePeriodCollection();
                        intervals.Add(new TimePeriod(date.AddHours(8), TimeSpan.FromHours(8)));
                        _cachedStdWorkingTimes.Add(date, intervals);
                    }
                    else
                    {
                        _cachedStdWorkingTimes.Add(date, null);
                    }
                }

                return _cachedStdWorkingTimes[date];
            }
        }

        public TimeSpan GetEffort(DateTime start, DateTime finish)
        {
            return this.GetEffort(start, finish, null);
        }

        /// <summary>
        /// The effort is the total working time between the two dates: the effort is unbounded and
        /// the search window is finish - start. A finish before start gives a negative window,
        /// which is clamped to zero and yields TimeSpan.Zero.
        /// </summary>
        public TimeSpan GetEffort(DateTime start, DateTime finish, WorkTimeSchedule[] schedules)
        {
            TimePeriodCollection intervals = new TimePeriodCollection(this.ConvertToNextWorkingTimeIntervals(start, TimeSpan.MaxValue, schedules, finish - start));
            return intervals.Duration;
        }

        public DateTime GetEnd(DateTime start, TimeSpan effort)
        {
            return this.GetEnd(start, effort, null);
        }

        public DateTime GetEnd(DateTime start, TimeSpan effort, WorkTimeSchedule[] schedules)
        {
            // Finish of the merged collection is the end of the last working piece; when nothing
            // is found, the empty collection reports DateTime.MinValue.
            TimePeriodCollection intervals = new TimePeriodCollection(this.ConvertToNextWorkingTimeIntervals(start, effort, schedules));
            return intervals.Finish;
        }

        public DateTime ConvertToNextWorkingTime(DateTime dateTime)
        {
            return this.ConvertToNextWorkingTime(dateTime, null);
        }

        /// <summary>
        /// A zero-effort forward resolution returns a zero-length interval at the first working
        /// instant at or after dateTime. Example with the 8x5 schedule: Saturday 10:00 skips
        /// Saturday and Sunday (null) and returns Monday 08:00. DateTime.MaxValue means none was
        /// found in the default search window.
        /// </summary>
        public DateTime ConvertToNextWorkingTime(DateTime dateTime, WorkTimeSchedule[] schedules)
        {
            ReadOnlyCollection<TimePeriod> a = this.ConvertToNextWorkingTimeIntervals(dateTime, TimeSpan.Zero, schedules);

            if (a.Count > 0)
            {
                return a[0].Start;
            }
            else
            {
                return DateTime.MaxValue;
            }
        }

        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration)
        {
            return this.ConvertToNextWorkingTimeIntervals(start, requiredWorkDuration, null);
        }

        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules)
        {
            return this.ConvertToNextWorkingTimeIntervals(start, requiredWorkDuration, schedules, WorkTimeSchedule.SearchBreakTimeSpan);
        }

        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules, TimeSpan maxSearchDuration)
        {
            return this.GetResolvedIntervals(start, requiredWorkDuration, schedules, maxSearchDuration, true);
        }

        public DateTime ConverToPreviousWorkingTime(DateTime dateTime)
        {
            return this.ConverToPreviousWorkingTime(dateTime, null);
        }

        /// <summary>
        /// The backward zero-effort result starts at the later end of the working interval. Example
        /// with the 8x5 schedule: from Saturday 10:00 the Friday 08:00–16:00 interval becomes a
        /// zero-length period at Friday 16:00, which is returned. DateTime.MinValue means none was
        /// found.
        /// </summary>
        public DateTime ConverToPreviousWorkingTime(DateTime dateTime, WorkTimeSchedule[] schedules)
        {
            ReadOnlyCollection<TimePeriod> a = this.ConvertToPreviousWorkingTimeIntervals(dateTime, TimeSpan.Zero, schedules);

            if (a.Count > 0)
            {
                return a[0].Start;
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration)
        {
            return this.ConvertToPreviousWorkingTimeIntervals(start, requiredWorkDuration, null);
        }

        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules)
        {
            return this.ConvertToPreviousWorkingTimeIntervals(start, requiredWorkDuration, schedules, WorkTimeSchedule.SearchBreakTimeSpan);
        }

        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start, TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules, TimeSpan maxSearchDuration)
        {
            return this.GetResolvedIntervals(start, requiredWorkDuration, schedules, maxSearchDuration, false);
        }

        public DateTime GetStart(DateTime finish, TimeSpan effort)
        {
            return this.GetStart(finish, effort, null);
        }

        /// <summary>
        /// The backward pieces have negative durations, but TimePeriodCollection.Add flips them, so
        /// Start is the earliest working moment reached; an empty result reports DateTime.MaxValue.
        /// </summary>
        public DateTime GetStart(DateTime finish, TimeSpan effort, WorkTimeSchedule[] schedules)
        {
            TimePeriodCollection intervals = new TimePeriodCollection(this.ConvertToPreviousWorkingTimeIntervals(finish, effort, schedules));
            return intervals.Start;
        }

        /// <summary>
        /// True when dateTime lies inside a working interval. An instant exactly at an interval's
        /// end is not working time, because forward resolution skips intervals ending at or before
        /// the start.
        /// </summary>
        public bool IsWorkingTime(DateTime dateTime)
        {
            return this.ConvertToNextWorkingTime(dateTime) == dateTime;
        }

        public override string ToString()
        {
            if (this.Name == null)
            {
                return string.Empty;
            }

            return this.Name.ToString();
        }

        #region properties

        /// <summary>
        /// Cache key holding every input of a resolution request: start, effort, extra schedules,
        /// search length and direction.
        /// </summary>
        private struct TaskResolutionInfo : IComparable<TaskResolutionInfo>
        {
            private DateTime _start;
            private TimeSpan _duration;
            private WorkTimeSchedule[] _calendars;
            private TimeSpan _searchDuration;
            private bool isForward;

            public TaskResolutionInfo(DateTime start, TimeSpan duration, WorkTimeSchedule[] calendars, TimeSpan searchDuration, bool isForward)
            {
                this._start = start;
                this._duration = duration;
                this._calendars = calendars;
                this._searchDuration = searchDuration;
                this.isForward = isForward;
            }

            /// <summary>
            /// Orders keys field by field: start, then effort, then the schedule arrays, then
            /// search length, then direction. The arrays are compared only when both are non-null,
            /// first by length and then element by element, where the same reference is equal, two
            /// schedules compare by their _guid, and a null element sorts first.
            /// </summary>
            public int CompareTo(TaskResolutionInfo other)
            {
                int result = 0;

                if (result == 0)
                {
                    result = this._start.CompareTo(other._start);
                }

                if (result == 0)
                {
                    result = this._duration.CompareTo(other._duration);
                }

                if (result == 0 && this._calendars != null && other._calendars != null)
                {
                    result = this._calendars.Length.CompareTo(other._calendars.Length);

                    if (result == 0)
                    {
                        for (int index = 0; index < this._calendars.Length; index++)
                        {
                            WorkTimeSchedule thisCalendar = this._calendars[index];
                            WorkTimeSchedule otherCalendar = other._calendars[index];

                            if (!ReferenceEquals(thisCalendar, otherCalendar))
                            {
                                if (thisCalendar != null && otherCalendar != null)
                                {
                                    result = thisCalendar._guid.CompareTo(otherCalendar._guid);
                                }
                                else
                                {
                                    result = thisCalendar == null ? -1 : 1;
                                }

                                if (result != 0)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                if (result == 0)
                {
                    result = this._searchDuration.CompareTo(other._searchDuration);
                }

                if (result == 0)
                {
                    result = this.isForward.CompareTo(other.isForward);
                }

                return result;
            }
        }

        /// <summary>
        /// Static per-date caches for the 8x5 and 24x5 providers; a null value records a day
        /// without working time.
        /// </summary>
        private static Dictionary<DateTime, TimePeriodCollection> _cachedStdWorkingTimes = new Dictionary<DateTime, TimePeriodCollection>();
        private static Dictionary<DateTime, TimePeriodCollection> _cachedContWorkingTimes = new Dictionary<DateTime, TimePeriodCollection>();

        private static WorkTimeSchedule _standardSchedule;

        /// <summary>
        /// Gets the name of the work time schedule.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            internal set
            {
                this.name = value;
            }
        }

        private static WorkTimeSchedule _continuousSchedule;
        /// <summary>
        /// Created on first access and reused afterwards, so all callers share one instance and its
        /// resolution cache.
        /// </summary>
        public static WorkTimeSchedule Schedule24X5
        {
            get
            {
                if (_continuousSchedule == null)
                {
                    _continuousSchedule = new WorkTimeSchedule("24X5 Schedule", new WorkTimeScheduleProvider(TwentyFourByFiveScheduleProvider));
                }

                return _continuousSchedule;
            }
        }

        /// <summary>
        /// Gets or sets the calendar provider used to compute scheduling.
        /// </summary>
        public WorkTimeScheduleProvider WorkTimeScheduleProvider
        {
            get { return this.scheduleProvider; }

            // Cached results depend on the provider, so replacing it clears them.
            internal set { this.scheduleProvider = value; this.ClearCache(); }
        }

        /// <summary>
        /// Gets or sets the caching behavior.
        /// </summary>
        public bool IsCachingEnabled
        {
            get
            {
                return this._cachingEnabled;
            }

            // Disabling caching clears stored results; enabling it starts again from an empty
            // cache.
            set
            {
                this._cachingEnabled = value;

                if (!this.IsCachingEnabled)
                {
                    this.ClearCache();
                }
            }
        }

        /// <summary>
        /// Default search window of 3650 days, used by the overloads without an explicit search
        /// length. The cache key includes the search length, so changing this value yields new keys
        /// instead of hits on earlier results.
        /// </summary>
        public static TimeSpan SearchBreakTimeSpan = TimeSpan.FromDays(365 * 10);
        private Dictionary<TaskResolutionInfo, ReadOnlyCollection<TimePeriod>> _cachedResolvedIntervals = new Dictionary<TaskResolutionInfo, ReadOnlyCollection<TimePeriod>>();
        private bool _cachingEnabled = true;
        /// <summary>
        /// Per-instance identifier used by TaskResolutionInfo.CompareTo to order two different
        /// schedules.
        /// </summary>
        private Guid _guid = Guid.NewGuid();

        public static WorkTimeSchedule Schedule8X5
        {
            get
            {
                if (_standardSchedule == null)
                {
                    _standardSchedule = new WorkTimeSchedule("8X5 Schedule", new WorkTimeScheduleProvider(EightHoursByFiveDaysScheduleProvider));
                }

                return _standardSchedule;
            }
        }

        #endregion properties

        /// <summary>
        /// The lag is signed by date order: the effort from the earlier to the later date, negated
        /// when secondDate is not after firstDate. Example with the 8x5 schedule: Monday 09:00 to
        /// Monday 11:00 gives 2h, and the reverse order gives -2h.
        /// </summary>
        public TimeSpan GetTimeLag(DateTime firstDate, DateTime secondDate)
        {
            if (secondDate > firstDate)
            {
                return this.GetEffort(firstDate, secondDate);
            }
            else
            {
                return -this.GetEffort(secondDate, firstDate);
            }
        }
    }
}
