/*
 * Answers working-time questions from a per-day provider delegate that maps a date to its working
 * TimePeriod: end and start dates for a given effort, effort between two dates, and the next or
 * previous working moment. Most queries funnel into GetResolvedIntervals, which clamps negative
 * inputs, looks up a per-instance cache keyed by TaskResolutionInfo, and otherwise asks
 * CalendarDatesHolder for the intervals before storing the read-only result. The two built-in
 * schedules use static providers that memoize each day's period in static dictionaries under a
 * lock. Replacing the provider or turning caching off clears the caches, so results from the old
 * settings are not reused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelleRa.GanttControls.HierarchicalModel {
    public class WorkTimeSchedule {
        /// <summary>
        /// Per-day results of EightHoursByFiveDaysScheduleProvider, keyed by midnight and shared by
        /// every instance.
        /// </summary>
        static readonly Dictionary<DateTime, TimePeriod> CachedStdWorkingTimes = new Dictionary<DateTime, TimePeriod>();
        /// <summary>
        /// Per-day results of TwentyFourByFiveScheduleProvider, keyed by midnight.
        /// </summary>
        static readonly Dictionary<DateTime, TimePeriod> CachedContWorkingTimes = new Dictionary<DateTime, TimePeriod>();
        static int callcount;
        /// <summary>
        /// Default search window of 36,500 days, also used in place of TimeSpan.MaxValue so the
        /// dates holder is not given an unbounded search.
        /// </summary>
        public static TimeSpan SearchBreakTimeSpan = TimeSpan.FromDays(100*365);

        string _name;
        WorkTimeScheduleProvider _scheduleProvider;
        static WorkTimeSchedule _standardSchedule;
        static WorkTimeSchedule _continuousSchedule;
        CalendarDatesHolder _datesHolder;
        /// <summary>
        /// Guarded by _cachedResolvedIntervalsLocker; emptied by ClearCache.
        /// </summary>
        readonly Dictionary<TaskResolutionInfo, ReadOnlyCollection<TimePeriod>> _cachedResolvedIntervals = new Dictionary<TaskResolutionInfo, ReadOnlyCollection<TimePeriod>>();
        readonly object _cachedResolvedIntervalsLocker = new object();
        bool _cachingEnabled = true;
        /// <summary>
        /// Gives each instance a stable identity that TaskResolutionInfo.CompareTo uses to order
        /// calendars.
        /// </summary>
        Guid _guid = Guid.NewGuid();

        public WorkTimeSchedule(string name, WorkTimeScheduleProvider scheduleProvider) {
            _name = name;
            // A null provider fails here rather than later, when the dates holder is first used.
            _scheduleProvider = scheduleProvider ?? throw new ArgumentNullException(nameof(scheduleProvider), @"The specified CalendarProvider delegate cannot be null.");
            _datesHolder = new CalendarDatesHolder(_scheduleProvider);
        }

        /// <summary>
        /// Cache key holding every argument of one GetResolvedIntervals call.
        /// </summary>
        struct TaskResolutionInfo : IComparable<TaskResolutionInfo>, IEquatable<TaskResolutionInfo> {
            readonly DateTime _start;
            readonly TimeSpan _duration;
            readonly WorkTimeSchedule[] _calendars;
            readonly TimeSpan _searchDuration;
            readonly bool _isForward;

            public TaskResolutionInfo(DateTime start, TimeSpan duration,
                WorkTimeSchedule[] calendars, TimeSpan searchDuration, bool isForward) {
                _start = start;
                _duration = duration;
                _calendars = calendars;
                _searchDuration = searchDuration;
                _isForward = isForward;
            }

            /// <summary>
            /// Orders by start, duration, calendars, search window and then direction. Calendars
            /// are compared only when both arrays are non-null: by length first, then element by
            /// element by _guid, with a null element sorting before a non-null one.
            /// </summary>
            public int CompareTo(TaskResolutionInfo other) {
                var res = 0;
                if(res == 0) res = _start.CompareTo(other._start);
                if(res == 0) res = _duration.CompareTo(other._duration);
                if(res == 0 && _calendars != null && other._calendars != null) {
                    res = _calendars.Length.CompareTo(other._calendars.Length);
                    if(res == 0)
                        for(var i = 0; i < _calendars.Length; ++i) {
                            WorkTimeSchedule c = _calendars[i],
                                oc = other._calendars[i];
                            if(c == oc) continue;
                            if(c != null && oc != null) res = c._guid.CompareTo(oc._guid); else res = c == null ? -1 : 1;
                            if(res != 0) break;
                        }
                }
                if(res == 0) res = _searchDuration.CompareTo(other._searchDuration);
                if(res == 0) res = _isForward.CompareTo(other._isForward);
                return res;
            }

            /// <summary>
            /// The calendars array is compared with object.Equals, so two keys are equal only when
            /// they hold the same array instance or both hold null; equal contents in different
            /// arrays do not match.
            /// </summary>
            public bool Equals(TaskResolutionInfo other) {
                return Equals(_calendars, other._calendars) && _duration.Equals(other._duration) && _searchDuration.Equals(other._searchDuration) && _start.Equals(other._start) && _isForward == other._isForward;
            }

            public override bool Equals(object obj) {
                return obj is TaskResolutionInfo && Equals((TaskResolutionInfo)obj);
            }

            public override int GetHashCode() {
                unchecked {
                    // Uses the array's reference hash, consistent with Equals above; 397 mixes in
                    // each further field.
                    var hashCode = _calendars != null ? _calendars.GetHashCode() : 1;
                    hashCode = (hashCode*397) ^ _duration.GetHashCode();
                    hashCode = (hashCode*397) ^ _searchDuration.GetHashCode();
                    hashCode = (hashCode*397) ^ _start.GetHashCode();
                    hashCode = (hashCode*397) ^ _isForward.GetHashCode();
                    return hashCode;
                }
            }

            public static bool operator ==(TaskResolutionInfo left, TaskResolutionInfo right) {
                return left.Equals(right);
            }

            public static bool operator !=(TaskResolutionInfo left, TaskResolutionInfo right) {
                return !left.Equals(right);
            }
        }

        ReadOnlyCollection<TimePeriod> GetResolvedIntervals(DateTime start,
            TimeSpan requiredWorkEffort, WorkTimeSchedule[] schedules, TimeSpan maxSearchEffort, bool forward) {
            // Negative inputs are treated as zero, and the clamped values form the cache key, so
            // -1h and 0 share one entry.
            if(requiredWorkEffort < TimeSpan.Zero)
                requiredWorkEffort = TimeSpan.Zero;
            if(maxSearchEffort < TimeSpan.Zero)
                maxSearchEffort = TimeSpan.Zero;

            var prevvalues = IsCachingEnabled ? (new TaskResolutionInfo(start, requiredWorkEffort, schedules, maxSearchEffort, forward)) : (TaskResolutionInfo?)null;
            if(prevvalues != null)
                lock(_cachedResolvedIntervalsLocker) {
                    var key = prevvalues.Value;
                    if(_cachedResolvedIntervals.ContainsKey(key))
                        return _cachedResolvedIntervals[key];
                }
            // A zero effort at exactly midnight means the whole day's effort: a Monday at 00:00 on
            // the 8x5 schedule becomes 8 hours. This happens after the cache lookup, so the key
            // still holds zero.
            if(requiredWorkEffort == TimeSpan.Zero && start.Date == start)
                requiredWorkEffort = TimeSpan.FromHours(_datesHolder.GetEffortFromCalendar(start));

            var resolvedIntervals = new List<TimePeriod>();
            // && binds tighter than ||: when start is already at the limit in the search
            // direction, an empty list is returned and cached.
            if(forward && start >= DateTime.MaxValue || !forward && start <= DateTime.MinValue)
                return ResolvedIntervalsResult(resolvedIntervals, prevvalues);
            // When the effort cannot fit in the window, only the work found within maxSearchEffort
            // is returned. GetEffort(start, finish) relies on this by passing TimeSpan.MaxValue as
            // effort and finish - start as the window.
            if(requiredWorkEffort > maxSearchEffort) {
                resolvedIntervals.AddRange(_datesHolder.GetEffort(start, maxSearchEffort, forward));
                return ResolvedIntervalsResult(resolvedIntervals, prevvalues);
            }
            // Only reachable when the effort is at most the window, so a MaxValue window is capped
            // at SearchBreakTimeSpan before searching.
            if(maxSearchEffort == TimeSpan.MaxValue)
                maxSearchEffort = SearchBreakTimeSpan;
            var intervals = _datesHolder.GetResolvedInterval(start, requiredWorkEffort, forward, maxSearchEffort);
            resolvedIntervals.AddRange(intervals);
            return ResolvedIntervalsResult(resolvedIntervals, prevvalues);
        }

        
        /// <summary>
        /// Wraps the list and, when a key is given (caching enabled), stores the result so later
        /// identical calls return the same instance.
        /// </summary>
        ReadOnlyCollection<TimePeriod> ResolvedIntervalsResult(List<TimePeriod> resolvedIntervals, TaskResolutionInfo? cachedValue) {
            var result = new ReadOnlyCollection<TimePeriod>(resolvedIntervals);
            if(cachedValue == null) return result;
            lock(_cachedResolvedIntervalsLocker) {
                var key = cachedValue.Value;
                _cachedResolvedIntervals[key] = result;
            }
            return result;
        }

        public void ClearCache() {
            _datesHolder.ClearCache();
            lock(_cachedResolvedIntervalsLocker) {
                _cachedResolvedIntervals.Clear();
            }
        }

        /// <summary>
        /// Weekdays are a full 24-hour period from midnight; weekends are zero-length. The static
        /// dictionary is filled under a lock.
        /// </summary>
        public static TimePeriod TwentyFourByFiveScheduleProvider(DateTime date) {
            // Dropping the time of day lets every moment of a date share one cache entry.
            date = date.Date;
            
            lock(CachedContWorkingTimes) {
            if (CachedContWorkingTimes.ContainsKey(date))
                return CachedContWorkingTimes[date];
                
            if(date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday) {
                var val = new TimePeriod(date.Date, TimeSpan.FromDays(1));
                CachedContWorkingTimes.Add(date, val);
            } else {
                CachedContWorkingTimes.Add(date, new TimePeriod(date, TimeSpan.Zero));
            }

            return CachedContWorkingTimes[date];
            }
        }

        public static TimePeriod EightHoursByFiveDaysScheduleProvider(DateTime date) {
            date = date.Date;

            lock(CachedStdWorkingTimes) {
            if (CachedStdWorkingTimes.ContainsKey(date))
                return CachedStdWorkingTimes[date];
                
            callcount++;

            if(date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday) {
                // Weekdays run from 08:00 to 16:00; for example, a Wednesday gives the period
                // Wednesday 08:00 lasting 8 hours.
                var val = new TimePeriod(date.AddHours(8), TimeSpan.FromHours(8));
                CachedStdWorkingTimes.Add(date, val);
            } else {
                CachedStdWorkingTimes.Add(date, new TimePeriod(date, TimeSpan.Zero));
            }

            return CachedStdWorkingTimes[date];
            }
        }

        public double GetEffort(DateTime day) {
            // Bypasses the dates holder and its caches and asks the provider directly.
            return _scheduleProvider(day).Duration.TotalHours;
        }

        public TimeSpan GetEffort(DateTime start, DateTime finish, WorkTimeSchedule[] schedules = null) {
            // If finish is before start, the window clamps to zero and the result is the effort of
            // a zero-length window.
            var res = new TimePeriodCollection(ConvertToNextWorkingTimeIntervals(start, TimeSpan.MaxValue, schedules, finish - start));
            return res.Duration;
        }

        /// <summary>
        /// The finish of the intervals holding the effort; with the default 36,500-day window, a
        /// larger effort returns only the work found inside the window.
        /// </summary>
        public DateTime GetEnd(DateTime start, TimeSpan effort, WorkTimeSchedule[] schedules = null) {
            var res = new TimePeriodCollection(ConvertToNextWorkingTimeIntervals(start, effort, schedules));
            return res.Finish;
        }

        public DateTime ConvertToNextWorkingTime(DateTime dateTime) {
            return _datesHolder.ShiftDateToWorkingDay(dateTime, true);
        }

        public DateTime ConvertToNextWorkingTime(DateTime dateTime, WorkTimeSchedule[] schedules) {
            var intervals = ConvertToNextWorkingTimeIntervals(dateTime, TimeSpan.Zero, schedules);
            // A zero effort yields the first working moment; DateTime.MaxValue signals none found.
            return intervals.Count > 0 ? intervals[0].Start : DateTime.MaxValue;
        }

        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start,
            TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules = null) {
            return ConvertToNextWorkingTimeIntervals(start, requiredWorkDuration, schedules, SearchBreakTimeSpan);
        }

        public ReadOnlyCollection<TimePeriod> ConvertToNextWorkingTimeIntervals(DateTime start,
            TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules, TimeSpan maxSearchDuration) {
            return GetResolvedIntervals(start, requiredWorkDuration, schedules, maxSearchDuration, true);
        }

        public DateTime ConvertToPreviousWorkingTime(DateTime dateTime) {
            return _datesHolder.ShiftDateToWorkingDay(dateTime, false);
        }

        public DateTime ConverToPreviousWorkingTime(DateTime dateTime, WorkTimeSchedule[] schedules) {
            var intervals = ConvertToPreviousWorkingTimeIntervals(dateTime, TimeSpan.Zero, schedules);
            // DateTime.MinValue signals that no earlier working time was found.
            return intervals.Count > 0 ? intervals[0].Start : DateTime.MinValue;
        }

        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start,
            TimeSpan requiredWorkDuration) {
            return ConvertToPreviousWorkingTimeIntervals(start, requiredWorkDuration, null);
        }

        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start,
            TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules) {
            return ConvertToPreviousWorkingTimeIntervals(start, requiredWorkDuration, schedules, SearchBreakTimeSpan);
        }

        public ReadOnlyCollection<TimePeriod> ConvertToPreviousWorkingTimeIntervals(DateTime start,
            TimeSpan requiredWorkDuration, WorkTimeSchedule[] schedules, TimeSpan maxSearchDuration) {
            return GetResolvedIntervals(start, requiredWorkDuration, schedules, maxSearchDuration, false);
        }

        public DateTime GetStart(DateTime finish, TimeSpan effort, WorkTimeSchedule[] schedules = null) {
            // Searches backwards from finish, so the earliest interval gives the start.
            var res = new TimePeriodCollection(ConvertToPreviousWorkingTimeIntervals(finish, effort, schedules));
            return res.Start;
        }

        public bool IsWorkingTime(DateTime dateTime) {
            // True when shifting forward stays on the same calendar date as the input.
            return ConvertToNextWorkingTime(dateTime).Date == dateTime.Date;
        }

        public override string ToString() {
            return Name ?? string.Empty;
        }

        public string Name {
            get { return _name; }
            internal set { _name = value; }
        }

        /// <summary>
        /// Created on first access and then reused.
        /// </summary>
        public static WorkTimeSchedule Schedule24X5 { get { return _continuousSchedule ?? (_continuousSchedule = new WorkTimeSchedule("24X5 Schedule", TwentyFourByFiveScheduleProvider)); } }

        public WorkTimeScheduleProvider WorkTimeScheduleProvider {
            get { return _scheduleProvider; }
            // The dates holder is rebuilt for the new provider and cached intervals are discarded,
            // since they were computed from the old provider.
            internal set { _scheduleProvider = value; _datesHolder = new CalendarDatesHolder(value); ClearCache(); }
        }

        public bool IsCachingEnabled {
            get { return _cachingEnabled; }
            set {
                _cachingEnabled = value;
                // While caching is off, GetResolvedIntervals builds no key, so nothing is read
                // from or stored in the interval cache.
                if(!IsCachingEnabled) ClearCache();
            }
        }

        public static WorkTimeSchedule Schedule8X5 { get { return _standardSchedule ?? (_standardSchedule = new WorkTimeSchedule("8X5 Schedule", EightHoursByFiveDaysScheduleProvider)); } }

        public TimeSpan GetTimeLag(DateTime firstDate, DateTime secondDate) {
            // Positive when secondDate is later and negative when it is earlier; equal dates give
            // the effort of a zero-length window.
            return secondDate > firstDate ? GetEffort(firstDate, secondDate) : -GetEffort(secondDate, firstDate);
        }
    }
}
