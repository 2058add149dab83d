/*
 * Turns a work-time schedule into concrete working periods. The provider delegate supplies only a
 * number of working hours per date, and AdjustedStartTime places them within the day: a midnight
 * day of 16 hours or less starts at 08:00, and longer days start at midnight. The resulting
 * per-date periods are cached under a lock until ClearCache is called. ShiftDateToWorkingDay moves
 * a moment onto working time in either direction, recursing one day at a time over days with no
 * work. The public GetResolvedInterval walks days from a start until an amount of effort is used
 * or a search window ends, while GetEffort turns a start and a span of calendar time into periods
 * through the private range overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ru.SYRELIN.Localization.Properties;

namespace MelleRa.GanttControls.HierarchicalModel
{
    /// <summary>
    /// The date adjuster.
    /// </summary>
    public class CalendarDatesHolder
    {
        #region Fields

        /// <summary>
        /// The _schedule provider.
        /// </summary>
        private readonly WorkTimeScheduleProvider _scheduleProvider;

        /// <summary>
        /// The _resolved intervals lock.
        /// </summary>
        private readonly object _lockIntegratedEffort = new object();

        /// <summary>
        /// The _resolved intervals.
        /// </summary>
        private readonly Dictionary<DateTime, TimePeriod> _resolvedIntervals = new Dictionary<DateTime, TimePeriod>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarDatesHolder"/> class.
        /// </summary>
        /// <param name="scheduleProvider">
        /// The schedule provider.
        /// </param>
        public CalendarDatesHolder(WorkTimeScheduleProvider scheduleProvider)
        {
            _scheduleProvider = scheduleProvider;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Очищает кэш вычисленных рабочих интервалов.
        /// </summary>
        public void ClearCache()
        {
            // The lock guards the per-date cache shared with GetEffortHoursPeriod. Cached periods
            // are reused until this runs, so a change in what the schedule provider returns is not
            // seen for dates already resolved.
            lock (_lockIntegratedEffort)
            {
                _resolvedIntervals.Clear();
            }
        }

        /// <summary>
        /// Возвращает рабочий интервал указанного дня (с кэшированием).
        /// </summary>
        /// <param name="currentDate"></param>
        /// <returns></returns>
        private TimePeriod GetEffortHoursPeriod(DateTime currentDate)
        {
            // Lookup and insert happen under one lock, so each key is computed at most once. The
            // key is the exact DateTime passed, so a date with a time of day gets its own entry.
            // For a midnight key with 8 calendar hours, the stored period runs 08:00–16:00. A day
            // over 24 hours throws in CreateAdjustedTimePeriod, and nothing is stored.
            lock (_lockIntegratedEffort)
            {
                TimePeriod result;
                if (_resolvedIntervals.TryGetValue(currentDate, out result))
                    return result;

                return _resolvedIntervals[currentDate] = CreateAdjustedTimePeriod(currentDate, GetEffortFromCalendar(currentDate));
            }
        }
        /// <summary>
        /// Calculates the time interval of the work according to a given date.
        /// </summary>
        /// <param name="date">
        /// The given date.
        /// </param>
        /// <returns>
        /// The number of working hours.
        /// </returns>
        public double GetEffortFromCalendar(DateTime date)
        {
            // Only the duration of what the provider returns is used; where the hours fall in the
            // day is decided by AdjustedStartTime.
            return _scheduleProvider(date).Duration.TotalHours;
        }


        /// <summary>
        /// Returns periods in walk order, nearest to the start first. If the search window ends
        /// before all effort is placed, the list holds only what fit. The sign of effort is
        /// ignored, because direction comes only from forward. A MinValue start yields an empty
        /// list.
        /// </summary>
        public List<TimePeriod> GetResolvedInterval(DateTime startDate, TimeSpan effort, bool forward, TimeSpan searchPeriod)
        {
            List<TimePeriod> resolvedIntervals = new List<TimePeriod>();
            if (startDate == DateTime.MinValue)
            {
                return resolvedIntervals;
            }

            // The start is first moved onto working time in the walk direction, so the first day's
            // remainder is measured from a real working moment.
            startDate = ShiftDateToWorkingDay(startDate, forward);
            var direction = forward ? 1 : -1;
            var normalizedEffort = TimeSpan.FromHours(Math.Abs(effort.TotalHours));

            // searchDate is an exclusive bound on the day loop below.
            var searchDate = (startDate + (forward ? searchPeriod : -searchPeriod)).Date;

            var workTimeInInitialDay = GetEffortHoursPeriod(startDate.Date).Duration.TotalHours;

            double hoursInThisDay;
            // If the start day has no work and the effort is under 24 hours, the whole effort is
            // treated as fitting that day, so one period from the start is returned below.
            if (workTimeInInitialDay <= 0 && normalizedEffort.TotalHours < 24)
                hoursInThisDay = normalizedEffort.TotalHours;
            else if (direction > 0)
                hoursInThisDay = workTimeInInitialDay - direction * Math.Abs((startDate - AdjustedStartTime(startDate.Date, workTimeInInitialDay)).TotalHours);
            else
                hoursInThisDay = (startDate - AdjustedStartTime(startDate.Date, workTimeInInitialDay)).TotalHours;

            // Worked example on 08:00–16:00 days. Forward from 10:00 with 10 hours gives 8 − 2 =
            // 6, so 10:00–16:00 is added and 4 hours remain, which the loop takes as 08:00–12:00
            // of the next day. Backward from 14:00 gives 6 hours (08:00–14:00), then 12:00–16:00
            // of the previous day.
            if (hoursInThisDay > 0)
            {
                if (hoursInThisDay < normalizedEffort.TotalHours)
                {
                    if (direction > 0)
                    {
                        resolvedIntervals.Add(CreateAdjustedTimePeriod(startDate, hoursInThisDay));
                    }
                    else
                    {
                        resolvedIntervals.Add(new TimePeriod(startDate - TimeSpan.FromHours(hoursInThisDay), TimeSpan.FromHours(hoursInThisDay)));
                    }
                    normalizedEffort -= TimeSpan.FromHours(hoursInThisDay);
                }
                else
                {
                    // When the effort fits the start day, the period runs forward from the start,
                    // or backward it ends at the start. Zero effort also lands here and gives one
                    // zero-length period.
                    resolvedIntervals.Add(direction > 0 ? CreateAdjustedTimePeriod(startDate, normalizedEffort.TotalHours) : CreateAdjustedTimePeriod(startDate.Add(-normalizedEffort), normalizedEffort.TotalHours));
                    return resolvedIntervals;
                }
            }
            // If the start day contributed nothing, the loop begins on that same day so its
            // working time is still considered.
            DateTime iteratorDate = resolvedIntervals.Any() ? (startDate.Date).AddDays(direction) : startDate.Date;
            for (DateTime currentDate = iteratorDate; forward ? currentDate < searchDate : currentDate > searchDate; currentDate = currentDate.AddDays(direction))
            {
                TimePeriod currentPeriod = GetEffortHoursPeriod(currentDate);
                // A day with too little work is taken whole, and a day with none adds a
                // zero-length period.
                if (currentPeriod.Duration < normalizedEffort)//если в текущий день не набирается нужное кол-во часов
                {
                    resolvedIntervals.Add(currentPeriod);
                    normalizedEffort -= currentPeriod.Duration;
                }
                else
                {
                    if (direction > 0)
                    {
                        // On the start day, the actual start is kept instead of the day's usual
                        // start.
                        resolvedIntervals.Add(CreateAdjustedTimePeriod(currentDate == startDate.Date ? startDate : currentDate, normalizedEffort.TotalHours));
                    }
                    else
                    {
                        // Backward, the final period ends at the day's working end and reaches
                        // back only as far as the remaining effort.
                        resolvedIntervals.Add(new TimePeriod(currentPeriod.End - normalizedEffort, normalizedEffort));
                    }
                    return resolvedIntervals;
                }
            }
            return resolvedIntervals;
        }

        /// <summary>
        /// Forward returns the next working moment at or after startDate; backward returns the last
        /// one at or before it. Callers leave baseStartDate at its default, and recursive calls
        /// carry the first start in it.
        /// </summary>
        public DateTime ShiftDateToWorkingDay(DateTime startDate, bool forward = true, DateTime baseStartDate = default(DateTime))
        {
            var effort = GetEffortFromCalendar(startDate.Date);
            // Backward, midnight is read as the previous day's end. If that day runs 24 hours,
            // midnight is kept. Otherwise the start steps back one minute, so the checks below
            // treat it as late evening of that day.
            if (!forward && effort > 0 && startDate == startDate.Date && effort < 16 && baseStartDate == default(DateTime))
            {
                DateTime firstPeriodEndData = startDate.Date;
                var prevDayEffortFromCalendar = GetEffortFromCalendar(firstPeriodEndData.AddDays(-1));
                if (prevDayEffortFromCalendar >= 24)
                    effort = 24;
                else
                {
                    startDate = startDate.AddMinutes(-1);
                    effort = GetEffortFromCalendar(startDate.Date);
                }
            }

            var adjustedStartTime = AdjustedStartTime(startDate.Date, effort);
            // Forward, a start already at the day's working start is kept. An earlier start on the
            // first call jumps to that working start, for example 06:00 on an 8-hour day gives
            // 08:00.
            if (forward && effort > 0 && startDate == adjustedStartTime)
                return startDate;
            else if (forward && effort > 0 && startDate < adjustedStartTime && baseStartDate == default(DateTime))
            {
                return AdjustedStartTime(startDate.Date, effort);
            }
            else if (!forward && effort > 0 && startDate == adjustedStartTime.AddHours(effort))
                return startDate;
            else if (!forward && effort > 0 && startDate == adjustedStartTime)
            {
                // Backward from a day's working start goes to the previous day's end. With an
                // 8-hour Monday, Tuesday 08:00 gives Monday 16:00. A Monday with no work recurses
                // one more day back at the same clock time.
                var prevDayEffortFromCalendar = GetEffortFromCalendar(startDate.Date.AddDays(-1));
                if (prevDayEffortFromCalendar <= 0)
                    return ShiftDateToWorkingDay(startDate.AddDays(-1), false, baseStartDate);
                if (prevDayEffortFromCalendar >= 24 || Math.Abs(prevDayEffortFromCalendar - 16) < 0.001)
                {
                    return startDate;
                }
                else
                {
                    DateTime lastPeriodStartDate = startDate.Date;
                    lastPeriodStartDate = AdjustedStartTime(lastPeriodStartDate.AddDays(-1), prevDayEffortFromCalendar);
                    return lastPeriodStartDate.AddHours(prevDayEffortFromCalendar);
                }
            }

            if (_scheduleProvider == null)
                return startDate;

            // Once the search is more than 3650 days from the first start, the date reached is
            // returned as is, which bounds the recursion over long stretches without work.
            if (baseStartDate != default(DateTime) && Math.Abs((startDate - baseStartDate).TotalDays) > 365 * 10)
            {
                return startDate;
            }

            baseStartDate = baseStartDate == default(DateTime) ? startDate : baseStartDate;

            // A day with no work, a forward start at the day's end, or a backward start before the
            // day's start moves on to the next midnight or to 23:59 of the previous day. For an
            // 8-hour day, forward from 16:00, AdjustedStartTime gives 08:00 because 16:00 + 8 h
            // crosses midnight, and 08:00 + 8 h equals the start.
            if (effort <= 0 || (forward && AdjustedStartTime(startDate, effort).AddHours(effort) == startDate) || (!forward && startDate < AdjustedStartTime(startDate.Date, effort)))
            {
                return !forward ? ShiftDateToWorkingDay(startDate.Date.AddMinutes(-1), false, baseStartDate) : ShiftDateToWorkingDay(startDate.Date.AddDays(1), true, baseStartDate);
            }
            // firstPeriod is the day's usual period. lastPeriod is placed from the start itself,
            // so it begins at the start when the hours fit before midnight.
            var firstPeriod = CreateAdjustedTimePeriod(startDate.Date, effort);
            var lastPeriod = CreateAdjustedTimePeriod(startDate, effort);

            // A start inside working time is kept, for example 10:00 on an 08:00–16:00 day.
            if (firstPeriod.End >= startDate && lastPeriod.Start <= startDate && effort > 0)
            {
                return startDate;
            }
            if ((firstPeriod.End <= startDate || lastPeriod.End <= startDate) && forward || (firstPeriod.Start > startDate || lastPeriod.Start > startDate) && !forward)
            {
                return !forward ? ShiftDateToWorkingDay(startDate.Date.AddMinutes(-1), false, baseStartDate) : ShiftDateToWorkingDay(startDate.Date.AddDays(1), true, baseStartDate);
            }
            if (!forward && effort > 16)
                lastPeriod = CreateAdjustedTimePeriod(startDate.Date, effort);

            if (forward && lastPeriod.Start < startDate)
                return startDate;

            // Backward from 17:00 on an 8-hour day ends here with 16:00, the end of the day's
            // period.
            return forward ? lastPeriod.Start : lastPeriod.End;
        }

        /// <summary>
        /// Covers the first day's remainder from startDate, then each working day strictly between
        /// the two dates (days without work are left out), then a part of the end date. A start and
        /// end on the same date give one period of their difference.
        /// </summary>
        private List<TimePeriod> GetResolvedInterval(DateTime startDate, DateTime endDate, bool forward)
        {
            List<TimePeriod> resolvedIntervals = new List<TimePeriod>();
            if (endDate == DateTime.MinValue)
            {
                return resolvedIntervals;
            }

            if (startDate.Date == endDate.Date)
            {
                resolvedIntervals.Add(CreateAdjustedTimePeriod(startDate, (endDate - startDate).TotalHours));
                return resolvedIntervals;
            }

            var effortInFirstDay = GetEffortFromCalendar(startDate.Date);
            // Forward on an 8-hour day from 10:00, this gives 8 − 2 = 6 hours. A negative result
            // is clamped to zero below.
            var firstDayWorkingHours = effortInFirstDay - (forward ? 1 : -1) * Math.Abs((AdjustedStartTime(startDate.Date, effortInFirstDay) - startDate).TotalHours);
            resolvedIntervals.Add(CreateAdjustedTimePeriod(startDate, firstDayWorkingHours < 0 ? 0 : firstDayWorkingHours));

            for (var currentDate = startDate.Date.AddDays(forward ? 1 : -1); forward ? currentDate < endDate.Date : currentDate > endDate.Date; currentDate = currentDate.AddDays(forward ? 1 : -1))
            {
                TimePeriod workHouresOnCurrDate = GetEffortHoursPeriod(currentDate);
                if (workHouresOnCurrDate.Duration > TimeSpan.Zero)
                    resolvedIntervals.Add(workHouresOnCurrDate);
            }

            // The last part's length is endDate's clock time, measured from midnight and placed by
            // AdjustedStartTime. For this reason GetEffort pulls late end times back 8 hours
            // before calling here.
            if (GetEffortFromCalendar(endDate) > 0)
            {
                var prevDayPeriod = GetEffortHoursPeriod(endDate.AddDays(-1));
                var lastDayPeriod = GetEffortHoursPeriod(endDate);
                // A midnight end adds an empty period, so no work of the end date is counted.
                resolvedIntervals.Add(endDate.Date == endDate
                    ? (prevDayPeriod.Duration.TotalHours >= 24 || Math.Abs(prevDayPeriod.Duration.TotalHours - 16) < 0.001
                        ? TimePeriod.Empty
                        : TimePeriod.Empty)
                    : CreateAdjustedTimePeriod(endDate.Date, (endDate - endDate.Date).TotalHours));
            }
            return resolvedIntervals;
        }

        /// <summary>
        /// Returns the working periods inside a span of calendar time. The backward case is
        /// resolved as the forward span ending at startDate.
        /// </summary>
        public List<TimePeriod> GetEffort(DateTime startDate, TimeSpan duration, bool forward)
        {
            // Backward, the span before startDate is read forward from its far end, and its
            // periods are given nearest first, as the backward resolver gives them.
            if (!forward)
            {
                var periods = GetEffort(startDate - duration, duration, true);
                periods.Reverse();
                return periods;
            }

            var endTime = startDate + (forward ? duration : -duration);
            double endDateEffort = GetEffortFromCalendar(endTime.Date);
            double startDateEffort = GetEffortFromCalendar(startDate.Date);

            // A non-working start is moved forward.
            if (startDateEffort <= 0)
            {
                startDate = ShiftDateToWorkingDay(startDate);
                startDateEffort = GetEffortFromCalendar(startDate.Date);
            }

            // Zero durations and starts shifted past the end land here and get a single
            // zero-length period.
            if (endTime <= startDate)
            {
                return GetResolvedInterval(startDate, startDate, forward);
            }

            var adjustedStartDateStartTime = AdjustedStartTime(startDate.Date, startDateEffort);
            var adjustedWorkingTimeEndDate = AdjustedStartTime(endTime.Date, GetEffortFromCalendar(endTime));

            var adjustedStartDateInterval = CreateAdjustedTimePeriod(startDate.Date, startDateEffort);

            // A midnight start is read as the day's working start, for example 08:00.
            if (startDate == startDate.Date)
                startDate = adjustedStartDateStartTime;

            // With 8-hour days, a start of Monday 08:00 and 2 days give an end of Wednesday 08:00,
            // which is not after Wednesday's working start. Shifting Wednesday's midnight backward
            // yields Tuesday 16:00, so the span ends with Tuesday's work.
            if (adjustedWorkingTimeEndDate >= endTime && duration.Days >= 1 && adjustedStartDateInterval.End > startDate)
            {
                var shiftedDate = ShiftDateToWorkingDay(endTime.Date, false);
                if (shiftedDate == endTime.Date)
                {
                    var endDateWorkTime = GetEffortFromCalendar(shiftedDate.AddDays(-1));
                    // When the previous day runs 24 or 16 hours, midnight is already its end, so
                    // that previous date is used.
                    if (Math.Abs(endDateWorkTime - 24) < 0.001 || Math.Abs(endDateWorkTime - 16) < 0.001)
                    {
                        shiftedDate = shiftedDate.Date.AddDays(-1);
                    }
                }
                // The new end is never earlier than the start.
                shiftedDate = shiftedDate >= startDate ? shiftedDate : startDate;
                endDateEffort = GetEffortFromCalendar(shiftedDate);
                endTime = CreateAdjustedTimePeriod(shiftedDate, endDateEffort).End;
            }

            // If the end day's hours cover the whole span, the moments are resolved directly.
            if (endDateEffort >= Math.Abs((endTime - startDate).TotalHours))
            {
                return GetResolvedInterval(startDate, endTime, forward);
            }
            var endDateFraction = endTime - endTime.Date;
            // The last part is measured from midnight but placed from 08:00, so a clock end past
            // 08:00 on a day of 16 hours or less is moved back 8 hours. Continuing the example,
            // Tuesday 16:00 becomes 08:00, which yields Tuesday 08:00–16:00 after Monday
            // 08:00–16:00.
            if (endDateFraction.TotalHours > 8 && endDateEffort <= 16)
            {
                endTime = endTime.AddHours(forward ? -8 : 8);
            }

            return GetResolvedInterval(startDate, endTime, forward);
        }

        private TimePeriod CreateAdjustedTimePeriod(DateTime startTime, double hoursDuration)
        {
            // Hours must lie from 0 to 24 inclusive. Anything outside this range throws
            // ArgumentOutOfRangeException, which propagates through every caller here.
            if (hoursDuration < 0)
            {
                throw new ArgumentOutOfRangeException(Resources.WorkTimeCannotBeNegative);
            }
            if (hoursDuration > 24)
            {
                throw new ArgumentOutOfRangeException(Resources.WorkTimeMoreThen24);
            }
            var adjStartTime = AdjustedStartTime(startTime, hoursDuration);
            var timeSpan = TimeSpan.FromHours(hoursDuration);
            return new TimePeriod(adjStartTime, timeSpan);
        }

        /// <summary>
        /// A midnight start with 16 hours or less moves to 08:00. A later start whose hours end on
        /// the same date is kept (10:00 with 6 h). Over 16 hours keeps the start (midnight with 24
        /// h). Otherwise the period moves to 08:00 of that date (20:00 with 6 h gives 08:00).
        /// </summary>
        private DateTime AdjustedStartTime(DateTime startTime, double hoursDuration)
        {
            return hoursDuration <= 16 && startTime.Date == startTime && startTime.Date < DateTime.MaxValue
                ? startTime.AddHours(8)
                : startTime.AddHours(hoursDuration).Date == startTime.Date || hoursDuration > 16 ? startTime : startTime.Date.AddHours(8);
        }
        #endregion
    }
}
