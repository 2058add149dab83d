/*
 * Converts between calendar times and the chart's numeric time units for a TimeScaleType, and can
 * measure days against a WorkTimeSchedule, so that one day unit is that day's working window
 * rather than 24 hours. Minutes and hours map directly to TimeSpans, and months and years use
 * 30-day and 365-day approximations. The day scale splits a span into a fractional first day,
 * whole days and a fractional last day through the private helpers
 * ConvertToFractionalDurationInHours, GetLeadingNonWorkingHours and ConvertToFractionalWorkingDay,
 * which read each day's window from WorkTimeScheduleProvider. When a schedule is given, computed
 * minute and hour endpoints are passed through ConvertToNextWorkingTime, and GetTimeBreaks turns
 * the schedule's working intervals into an ordered boundary list for a view range. The remaining
 * members round times up, measure what is left of a week, month or year, and add lag through the
 * schedule.
 */
using MelleRa.GanttControls.HierarchicalModel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public static class TimeComputingUtils
    {
        /// <summary>
        /// Keeps the same ticks and only relabels Kind; there is no time-zone conversion, so 10:00
        /// Local becomes 10:00 Utc.
        /// </summary>
        public static DateTime ToUtcKind(DateTime dt)
        {
            return new DateTime(dt.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Months and years use calendar arithmetic, so AddMonths clamps to the end of the month
        /// (Jan 31 + 1 month gives Feb 28 or 29); a week is 7 days. Other scale types throw.
        /// </summary>
        internal static DateTime AddTimeScaleUnit(TimeScaleType tsType, DateTime time, int units)
        {
            switch (tsType)
            {
                case TimeScaleType.Years:
                    return time.AddYears(units);
                case TimeScaleType.Months:
                    return time.AddMonths(units);
                case TimeScaleType.Weeks:
                    return time.AddDays(units * 7);
                case TimeScaleType.Days:
                    return time.AddDays(units);
                case TimeScaleType.Hours:
                    return time.AddHours(units);
                case TimeScaleType.Minutes:
                    return time.AddMinutes(units);
                default:
                    throw new Exception(string.Format("Specified tsType:{0} not supported in AddTimeScaleUnit.", tsType));
            }
        }

        /// <summary>
        /// Only years and months as the source use the approximate factors: 365 days, 52 weeks or
        /// 12 months per year, and 30 days or 4 weeks per month. For example, 2 months in Hours is
        /// 2 × 30 × 24 = 1440. Every other source goes to the exact conversion.
        /// </summary>
        internal static double ConvertToApproxUnitsOfBaseType(TimeScaleType baseTimeScaleType, TimeScaleType sourceType, double sourceUnits)
        {
            if (sourceType == TimeScaleType.Years)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 365 * 24 * 60;
                    case TimeScaleType.Hours:
                        return sourceUnits * 365 * 24;
                    case TimeScaleType.Days:
                        return sourceUnits * 365;
                    case TimeScaleType.Weeks:
                        return sourceUnits * 52;
                    case TimeScaleType.Months:
                        return sourceUnits * 12;
                    case TimeScaleType.Years:
                        return sourceUnits;
                }
            }
            else if (sourceType == TimeScaleType.Months)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 30 * 24 * 60;
                    case TimeScaleType.Hours:
                        return sourceUnits * 30 * 24;
                    case TimeScaleType.Days:
                        return sourceUnits * 30;
                    case TimeScaleType.Weeks:
                        return sourceUnits * 4;
                    case TimeScaleType.Months:
                        return sourceUnits;
                    case TimeScaleType.Years:
                        return 1;
                };
            }
            return ConvertToUnitsOfBaseType(baseTimeScaleType, sourceType, sourceUnits);
        }

        /// <summary>
        /// Exact factors among minutes, hours, days and weeks. For example, 36 hours in Days is 36
        /// / 24 = 1.5, and 3 days in Weeks is about 0.43. A month or year source throws
        /// NotSupportedException.
        /// </summary>
        internal static double ConvertToUnitsOfBaseType(TimeScaleType baseTimeScaleType, TimeScaleType sourceType, double sourceUnits)
        {
            if (sourceType == TimeScaleType.Weeks)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 60 * 24 * 7;
                    case TimeScaleType.Hours:
                        return sourceUnits * 24 * 7;
                    case TimeScaleType.Days:
                        return sourceUnits * 7;
                    case TimeScaleType.Weeks:
                        return sourceUnits;
                    case TimeScaleType.Months:
                    case TimeScaleType.Years:
                        return 1;
                }
            }
            else if (sourceType == TimeScaleType.Days)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 60 * 24;
                    case TimeScaleType.Hours:
                        return sourceUnits * 24;
                    case TimeScaleType.Days:
                        return sourceUnits;
                    case TimeScaleType.Weeks:
                        return sourceUnits / 7;
                    case TimeScaleType.Months:
                    case TimeScaleType.Years:
                        return 1;
                }
            }
            else if (sourceType == TimeScaleType.Hours)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits * 60;
                    case TimeScaleType.Hours:
                        return sourceUnits;
                    case TimeScaleType.Days:
                        return sourceUnits / 24;
                    case TimeScaleType.Weeks:
                        return sourceUnits / (24 * 7);
                    case TimeScaleType.Months:
                    case TimeScaleType.Years:
                        return 1;
                }
            }
            else if (sourceType == TimeScaleType.Minutes)
            {
                switch (baseTimeScaleType)
                {
                    case TimeScaleType.Minutes:
                        return sourceUnits;
                    case TimeScaleType.Hours:
                        return sourceUnits / 60;
                    case TimeScaleType.Days:
                        return sourceUnits / (24 * 60);
                    case TimeScaleType.Weeks:
                        return sourceUnits / (24 * 60 * 7);
                    case TimeScaleType.Months:
                    case TimeScaleType.Years:
                        return 1;
                }
            }
            throw new NotSupportedException("Not yet supported 2");
        }

        /// <summary>
        /// Walks back from endTime by the gap between the two unit positions. For minutes and
        /// hours, the wall-clock difference is subtracted, and a schedule, when given, only moves
        /// that result forward to the next working time.
        /// </summary>
        public static DateTime ConvertToStartTimeInBaseScaleType(TimeScaleType baseScaleType, DateTime endTime, double startTimeUnits, double endTimeUnits, WorkTimeSchedule calendar)
        {
            DateTime result;
            switch (baseScaleType)
            {
                case TimeScaleType.Minutes:
                    {
                        result = endTime - TimeSpan.FromMinutes(endTimeUnits - startTimeUnits);
                        if (calendar == null)
                            return result;
                        return calendar.ConvertToNextWorkingTime(result);
                    }
                case TimeScaleType.Hours:
                    {
                        result = endTime - TimeSpan.FromHours(endTimeUnits - startTimeUnits);
                        if (calendar == null)
                            return result;
                        return calendar.ConvertToNextWorkingTime(result);
                    }
                case TimeScaleType.Days:
                    {
                        double startTimeFloorInDays = Math.Floor(startTimeUnits);
                        double endTimeFloorInDays = Math.Floor(endTimeUnits);
                        // Both positions fall in the same whole day, so the gap is subtracted as a
                        // share of endTime's working window; without a calendar, units 3.25 to
                        // 3.75 subtract 12 hours. When the start lies after the end in a different
                        // day, endTime is returned unchanged.
                        if (startTimeFloorInDays == endTimeFloorInDays)
                            return endTime - TimeSpan.FromHours(
                                ConvertToFractionalDurationInHours(endTime.Date, (endTimeUnits - startTimeUnits), calendar));
                        else if (startTimeUnits > endTimeUnits)
                            return endTime;
                        // Each day unit is one calendar day here, so whole days are counted back
                        // from midnight of the end day.
                        DateTime result2 = endTime.Date;
                        // Days from the end day back to the day after the start day. For example,
                        // start 2.5 and end 4.25 give floor(4.25 - 2) - 1 = 1. The loop steps back
                        // one day and the next step another, reaching the start's day. With an
                        // 08:00 to 17:00 window, the result is 08:00 + 0.5 × 9 h = 12:30; without
                        // a calendar it is 12:00.
                        int cumulativeNonWorkingDaysPrior = (int)Math.Floor(endTimeUnits - startTimeFloorInDays) - 1;

                        for (int i = 0; i < cumulativeNonWorkingDaysPrior; i++)
                        {
                            result2 -= TimeSpan.FromDays(1);
                        }
                        // Steps back to the first day and moves from midnight to its working start
                        // before the fractional part of the first day is added.
                        result2 -= TimeSpan.FromDays(1);
                        result2 += GetLeadingNonWorkingHours(result2.Date, calendar);
                        result2 += TimeSpan.FromHours(ConvertToFractionalDurationInHours(result2.Date, startTimeUnits - startTimeFloorInDays, calendar));
                        return result2;
                    }
                default:
                    throw new Exception("Неподдерживаемое значение TimeScaleType = " + baseScaleType.ToString());
            }
        }

        /// <summary>
        /// Mirror of ConvertToStartTimeInBaseScaleType that walks forward from startTime. For
        /// minutes and hours, the gap is added and then, with a schedule, moved to the next working
        /// time.
        /// </summary>
        public static DateTime ConvertToEndTimeInBaseScaleType(TimeScaleType baseScaleType, DateTime startTime, double startTimeUnits, double endTimeUnits, WorkTimeSchedule calendar)
        {
            double startTimeFloorInDays, endTimeFloorInDays;
            switch (baseScaleType)
            {
                case TimeScaleType.Minutes:
                    {
                        if (calendar == null)
                            return startTime + TimeSpan.FromMinutes(endTimeUnits - startTimeUnits);
                        TimeSpan duration = TimeSpan.FromMinutes(endTimeUnits - startTimeUnits);
                        DateTime endTime = startTime + duration;
                        return calendar.ConvertToNextWorkingTime(endTime);
                    }
                case TimeScaleType.Hours:
                    {
                        if (calendar == null)
                            return startTime + TimeSpan.FromHours(endTimeUnits - startTimeUnits);
                        TimeSpan duration = TimeSpan.FromHours(endTimeUnits - startTimeUnits);
                        DateTime endTime = startTime + duration;
                        return calendar.ConvertToNextWorkingTime(endTime);
                    }
                case TimeScaleType.Days:
                    {
                        startTimeFloorInDays = Math.Floor(startTimeUnits);
                        endTimeFloorInDays = Math.Floor(endTimeUnits);
                        // Same whole day: startTime plus the gap as a share of that day's working
                        // window, with no alignment to the window start.
                        if (startTimeFloorInDays == endTimeFloorInDays)
                            return startTime + TimeSpan.FromHours(
                                ConvertToFractionalDurationInHours(startTime, endTimeUnits - startTimeUnits, calendar));
                        // Replaced in both branches below.
                        DateTime result = new DateTime();
                        if (endTimeUnits > startTimeUnits)
                        {
                            result = startTime.Date;
                            // Whole calendar days from the start day to the end day. For example,
                            // start 2.5 and end 4.25 give floor(2.25) = 2. The end day's window
                            // start is then added, plus 0.25 of its length; with 08:00 to 17:00
                            // that is 10:15, and without a calendar it is 06:00.
                            int cumulativeNonWorkingDaysPrior = (int)Math.Floor(endTimeUnits - startTimeFloorInDays);
                            result += TimeSpan.FromDays(cumulativeNonWorkingDaysPrior);
                            result += GetLeadingNonWorkingHours(result.Date, calendar) +
                                TimeSpan.FromHours(ConvertToFractionalDurationInHours(result.Date, endTimeUnits - endTimeFloorInDays, calendar));
                            return result;
                        }
                        else
                        {
                            DateTime result2 = startTime.Date;
                            // End before start in an earlier day: step back ceil(floor(start) -
                            // end) days. For example, start 4.5 and end 2.25 give ceil(1.75) = 2,
                            // landing on day 2, after which 0.25 of that day's window is added.
                            int cumulativeNonWorkingDaysPrior = (int)Math.Ceiling(startTimeFloorInDays - endTimeUnits);
                            result2 -= TimeSpan.FromDays(cumulativeNonWorkingDaysPrior);

                            result2 += GetLeadingNonWorkingHours(result2.Date, calendar) +
                                TimeSpan.FromHours(
                                    ConvertToFractionalDurationInHours(result2.Date, endTimeUnits - endTimeFloorInDays, calendar));

                            return result2;
                        }
                    }
                default:
                    throw new Exception("Not supported yet.");
            }
        }

        /// <summary>
        /// Calendar-free, with a month as 30 days and a year as 365; 1.5 weeks gives 10.5 days.
        /// </summary>
        public static TimeSpan ConvertTimeUnitsToTimeSpan(TimeScaleType scaleType, double timeUnits)
        {
            switch (scaleType)
            {
                case TimeScaleType.Minutes:
                    {
                        return TimeSpan.FromMinutes(timeUnits);
                    }
                case TimeScaleType.Hours:
                    {
                        return TimeSpan.FromHours(timeUnits);
                    }
                case TimeScaleType.Days:
                    {
                        return TimeSpan.FromDays(timeUnits);
                    }
                case TimeScaleType.Months:
                    {
                        return TimeSpan.FromDays(timeUnits * 30);
                    }
                case TimeScaleType.Weeks:
                    {
                        return TimeSpan.FromDays(timeUnits * 7);
                    }
                case TimeScaleType.Years:
                    {
                        return TimeSpan.FromDays(timeUnits * 365);
                    }
                default:
                    throw new Exception(String.Format("Missing case for TimeScaleType: {0} in ConvertTimeUnitsToTimeSpan", scaleType.ToString()));
            }
        }

        /// <summary>
        /// Inverse of ConvertTimeUnitsToTimeSpan with the same factors, so the two round-trip for
        /// every listed scale; 45 days in Months is 1.5.
        /// </summary>
        public static double ConvertTimeSpanToTimeUnits(TimeScaleType baseScaleType, TimeSpan ts)
        {
            switch (baseScaleType)
            {
                case TimeScaleType.Minutes:
                    {
                        return ts.TotalMinutes;
                    }
                case TimeScaleType.Hours:
                    {
                        return ts.TotalHours;
                    }
                case TimeScaleType.Days:
                    {
                        return ts.TotalDays;
                    }
                case TimeScaleType.Months:
                    {
                        return ts.TotalDays / 30.0;
                    }
                case TimeScaleType.Weeks:
                    {
                        return ts.TotalDays / 7.0;
                    }
                case TimeScaleType.Years:
                    {
                        return ts.TotalDays / 365.0;
                    }
                default:
                    throw new Exception(String.Format("Missing case for TimeScaleType: {0} in ConvertTimeSpanToTimeUnits", baseScaleType.ToString()));
            }
        }

        /// <summary>
        /// Working hours covered between two unit positions, anchored at startTime. For minutes and
        /// hours, a schedule's GetEffort measures the span; without one, it is the raw difference
        /// in hours. For days, each partial or whole day counts its share of that day's working
        /// window.
        /// </summary>
        public static double ConvertUnitsInBaseScaleTypeToDurationInHours(TimeScaleType baseScaleType, DateTime startTime, double startTimeUnits, double endTimeUnits, WorkTimeSchedule calendar)
        {
            double result = 0;
            switch (baseScaleType)
            {
                case TimeScaleType.Minutes:
                    {
                        if (calendar == null)
                            return (endTimeUnits - startTimeUnits) / 60.0;
                        DateTime endTime = startTime + TimeSpan.FromMinutes(endTimeUnits - startTimeUnits);
                        return calendar.GetEffort(startTime, endTime).TotalHours;
                    }
                case TimeScaleType.Hours:
                    {
                        if (calendar == null)
                            return (endTimeUnits - startTimeUnits);
                        DateTime endTime = startTime + TimeSpan.FromHours(endTimeUnits - startTimeUnits);
                        return calendar.GetEffort(startTime, endTime).TotalHours;
                    }
                case TimeScaleType.Days:
                    {
                        double startTimeFloorInDays = Math.Floor(startTimeUnits);
                        double endTimeFloorInDays = Math.Floor(endTimeUnits);
                        if (startTimeFloorInDays == endTimeFloorInDays)
                            return ConvertToFractionalDurationInHours(startTime, endTimeUnits - startTimeUnits, calendar);
                        else if (endTimeUnits > startTimeUnits)
                        {
                            DateTime d = startTime.Date;
                            // Forward case: the rest of the first day (1 minus the start's
                            // fraction), each day in between at its full window, then the end's
                            // fraction of the last day. With no calendar, start 2.75 and end 4.5
                            // give 6 + 24 + 12 = 42 hours, which equals (4.5 - 2.75) × 24.
                            result = ConvertToFractionalDurationInHours(d.Date, (1 - (startTimeUnits - startTimeFloorInDays)), calendar);

                            int cumulativeNonWorkingDaysPrior = (int)Math.Floor(endTimeUnits - startTimeFloorInDays) - 1;
                            for (int i = 1; i <= cumulativeNonWorkingDaysPrior; i++)
                            {
                                d += TimeSpan.FromDays(1);
                                result += ConvertToFractionalDurationInHours(d.Date, 1, calendar);
                            }

                            d += TimeSpan.FromDays(1);
                            result += ConvertToFractionalDurationInHours(d.Date, (endTimeUnits - endTimeFloorInDays), calendar);
                        }
                        else
                        {
                            DateTime d = startTime.Date;
                            // Backward case, summed in positive terms and negated at the end. With
                            // no calendar, start 4.5 and end 2.25 give 12 for the first day,
                            // |floor(-1.75) + 1| = 1 whole day of 24, then 0.75 × 24 = 18. The
                            // total of 54 becomes -54.
                            result = ConvertToFractionalDurationInHours(d.Date, (startTimeUnits - startTimeFloorInDays), calendar);

                            int cumulativeNonWorkingDaysPrior = Math.Abs((int)Math.Floor(endTimeUnits - startTimeFloorInDays) + 1);
                            for (int i = 1; i <= cumulativeNonWorkingDaysPrior; i++)
                            {
                                d -= TimeSpan.FromDays(1);
                                result += ConvertToFractionalDurationInHours(d.Date, 1, calendar);
                            }

                            d -= TimeSpan.FromDays(1);
                            result += ConvertToFractionalDurationInHours(d.Date, (1 - (endTimeUnits - endTimeFloorInDays)), calendar);
                            result = -result;
                        }
                        break;
                    }
                default:
                    throw new Exception("Not supported yet.");
            }
            return result;
        }

        /// <summary>
        /// Same measure as ConvertUnitsInBaseScaleTypeToDurationInHours but anchored at endTime.
        /// Minute and hour spans derive their start by subtraction. For days, a start later than
        /// the end in a different day yields 0.
        /// </summary>
        public static double ConvertUnitsInBaseScaleTypeToDurationInHoursByEnd(TimeScaleType baseScaleType, DateTime endTime, double startTimeUnits, double endTimeUnits, WorkTimeSchedule calendar)
        {
            switch (baseScaleType)
            {
                case TimeScaleType.Minutes:
                    {
                        if (calendar == null)
                            return (endTimeUnits - startTimeUnits) / 60.0;
                        DateTime startTime = endTime - TimeSpan.FromMinutes(endTimeUnits - startTimeUnits);
                        return calendar.GetEffort(startTime, endTime).TotalHours;
                    }
                case TimeScaleType.Hours:
                    {
                        if (calendar == null)
                            return (endTimeUnits - startTimeUnits);
                        DateTime startTime = endTime - TimeSpan.FromHours(endTimeUnits - startTimeUnits);
                        return calendar.GetEffort(startTime, endTime).TotalHours;
                    }
                case TimeScaleType.Days:
                    {
                        double startTimeFloorInDays = Math.Floor(startTimeUnits);
                        double endTimeFloorInDays = Math.Floor(endTimeUnits);
                        if (startTimeFloorInDays == endTimeFloorInDays)
                            return ConvertToFractionalDurationInHours(endTime.Date, endTimeUnits - startTimeUnits, calendar);
                        else if (startTimeUnits > endTimeUnits)
                            return 0;
                        DateTime d = endTime.Date;
                        // The end day's fraction comes first, then each day in between at its full
                        // window, then the remainder of the start day. With no calendar, start
                        // 2.75 and end 4.5 give 12 + 24 + 6 = 42 hours.
                        double result = ConvertToFractionalDurationInHours(d, endTimeUnits - endTimeFloorInDays, calendar);

                        int cumulativeNonWorkingDaysPrior = (int)Math.Floor(endTimeUnits - startTimeFloorInDays) - 1;
                        for (int i = 1; i <= cumulativeNonWorkingDaysPrior; i++)
                        {
                            d -= TimeSpan.FromDays(1);
                            result += ConvertToFractionalDurationInHours(d.Date, 1, calendar);
                        }

                        d -= TimeSpan.FromDays(1);
                        result += ConvertToFractionalDurationInHours(d.Date, (1 - (startTimeUnits - startTimeFloorInDays)), calendar);
                        return result;
                    }
                default:
                    throw new Exception("Неподдерживаемое значение TimeScaleType = " + baseScaleType.ToString());
            }
        }

        /// <summary>
        /// Turns two times into units by ordering them, measuring, and negating when they came in
        /// reverse. Minutes and hours ignore the schedule. Days count the covered share of each end
        /// day's working window plus one unit per calendar day in between. Weeks and years divide
        /// the day result by 7 and 365, and months throw.
        /// </summary>
        public static double ConvertToUnitsOfBaseScaleType(TimeScaleType baseScaleType, DateTime left, DateTime right, WorkTimeSchedule schedule)
        {
            bool swapped = left > right;
            double result = 0;
            if (swapped)
            {
                DateTime dt = right;
                right = left;
                left = dt;
            }
            switch (baseScaleType)
            {
                case TimeScaleType.Minutes:
                    result = (right - left).TotalMinutes;
                    break;
                case TimeScaleType.Hours:
                    result = (right - left).TotalHours;
                    break;
                case TimeScaleType.Days:
                    if (right.Date == left.Date)
                    {
                        result = ConvertToFractionalWorkingDay(right.Date, left.TimeOfDay, right.TimeOfDay, schedule);
                    }
                    else
                    {
                        // For example, with no schedule, Mon 18:00 to Wed 06:00 gives 0.25 + (2 -
                        // 1) + 0.25 = 1.5.
                        result = ConvertToFractionalWorkingDay(left.Date, left.TimeOfDay,
                                    TimeSpan.FromHours(24), schedule)
                                    + (right.Date - left.Date).Days - 1
                                    + ConvertToFractionalWorkingDay(right.Date, TimeSpan.Zero,
                                    right.TimeOfDay, schedule);
                    }
                    break;
                case TimeScaleType.Months:
                    throw new ArgumentException("Not supported yet");
                case TimeScaleType.Weeks:
                    result = ConvertToUnitsOfBaseScaleType(TimeScaleType.Days, left, right, schedule) / 7.0;
                    break;
                case TimeScaleType.Years:
                    result = ConvertToUnitsOfBaseScaleType(TimeScaleType.Days, left, right, schedule) / 365.0;
                    break;
            }
            if (swapped)
                result = -result;
            return result;
        }

        /// <summary>
        /// True without a schedule. Otherwise the time counts as working if moving it to the next
        /// working time keeps it inside the same minute, hour, day, week, month or year. On the
        /// Days scale, Saturday 10:00 is working if the next working time is still that Saturday.
        /// </summary>
        public static bool IsWorkingTime(DateTime time, TimeScaleType tsType, WorkTimeSchedule schedule)
        {
            if (schedule != null)
            {
                DateTime result = schedule == null ? time : schedule.ConvertToNextWorkingTime(time);
                switch (tsType)
                {
                    case TimeScaleType.Minutes:
                        return (result.Date == time.Date && result.Hour == time.Hour &&
                            result.Minute == time.Minute);
                    case TimeScaleType.Hours:
                        return (result.Date == time.Date && result.Hour == time.Hour);
                    case TimeScaleType.Days:
                        return (result.Date == time.Date);
                    case TimeScaleType.Weeks:
                        return (FirstDayOfWeek(result) == FirstDayOfWeek(time));
                    case TimeScaleType.Months:
                        return (result.Year == time.Year && result.Month == time.Month);
                    case TimeScaleType.Years:
                        return (result.Year == time.Year);
                    default:
                        return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends boundaries to the caller's list, and the return value tells whether viewStart is
        /// itself working time. A non-positive range adds nothing and returns false. Without a
        /// schedule, only the two ends are added. With one, the list runs from viewStart through
        /// each start and end of work inside the view to viewEnd. For example, with view 06:00 to
        /// 20:00 and intervals 08–12 and 13–17, it adds 06, 08, 12, 13, 17, 20 and returns false.
        /// </summary>
        public static bool GetTimeBreaks(DateTime viewStart, DateTime viewEnd, WorkTimeSchedule schedule, ref List<DateTime> TimeBreaks)
        {
            TimeSpan duration = viewEnd - viewStart;
            if (duration <= TimeSpan.Zero)
                return false;
            if (schedule != null)
            {
                // Working time is recognized by ConvertToNextWorkingTime leaving viewStart
                // unchanged.
                bool isWorkingTime = (schedule.ConvertToNextWorkingTime(viewStart) == viewStart);
                TimeBreaks.Add(viewStart);
                var set = schedule.ConvertToNextWorkingTimeIntervals(viewStart, duration);
                // With no intervals, viewStart has already been added and nothing else follows.
                if (set.Count == 0)
                    return false;
                if (!isWorkingTime)
                {
                    if (set[0].Start < viewEnd)
                        TimeBreaks.Add(set[0].Start);
                }
                int i = 1;
                for (; i < set.Count; i++)
                {
                    // Intervals where one ends exactly where the next starts add no boundary
                    // between them.
                    if (set[i].Start != set[i - 1].End)
                    {
                        if (set[i - 1].End >= viewEnd)
                            break;
                        TimeBreaks.Add(set[i - 1].End);
                        if (set[i].Start >= viewEnd)
                            break;
                        TimeBreaks.Add(set[i].Start);
                    }
                }
                // Reached only when the loop ran to the end without a break; the last interval's
                // end is added if it falls inside the view.
                if (i == set.Count)
                {
                    if (set[i - 1].End < viewEnd)
                        TimeBreaks.Add(set[i - 1].End);
                }
                TimeBreaks.Add(viewEnd);
                return isWorkingTime;
            }
            else
            {
                TimeBreaks.Add(viewStart);
                TimeBreaks.Add(viewEnd);
                return true;
            }
        }

        /// <summary>
        /// Counts the rest of the current day as a fraction. For example, 30 March 12:00 gives 31
        /// March 00:00 minus 30 March 12:00 = 0.5, plus 1 = 1.5.
        /// </summary>
        public static double GetRemainingDaysInMonth(DateTime startDate)
        {
            TimeSpan span;
            DateTime lastDayOfMonth = new DateTime(startDate.Year, startDate.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            lastDayOfMonth = lastDayOfMonth.AddMonths(1);
            span = lastDayOfMonth.AddDays(-1) - startDate;
            return span.TotalDays + 1;
        }

        /// <summary>
        /// Always midnight on the first of the next month, with Kind set to Utc whatever the
        /// input's Kind.
        /// </summary>
        internal static DateTime GetStartOfNextMonth(DateTime startDate)
        {
            DateTime lastDayOfMonth = new DateTime(startDate.Year, startDate.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            return lastDayOfMonth.AddMonths(1);
        }

        /// <summary>
        /// Day number of the month's last day; February 2024 gives 29.
        /// </summary>
        public static int GetDaysInMonth(DateTime startDate)
        {
            DateTime span;
            DateTime lastDayOfMonth = new DateTime(startDate.Year, startDate.Month, 1, 0, 0, 0, DateTimeKind.Utc);
            lastDayOfMonth = lastDayOfMonth.AddMonths(1);
            span = lastDayOfMonth.AddDays(-1);
            return span.Day;
        }

        /// <summary>
        /// Same rule as GetRemainingDaysInMonth over the year; 31 December 06:00 gives -0.25 + 1 =
        /// 0.75.
        /// </summary>
        internal static double GetRemainingDaysInYear(DateTime startDate)
        {
            TimeSpan span;
            DateTime lastDayOfYear = new DateTime(startDate.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            lastDayOfYear = lastDayOfYear.AddYears(1);
            span = lastDayOfYear.AddDays(-1) - startDate;
            return span.TotalDays + 1;
        }

        internal static DateTime GetStartOfNextYear(DateTime startDate)
        {
            DateTime lastDayOfYear = new DateTime(startDate.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return lastDayOfYear.AddYears(1);
        }

        internal static double GetRemainingDaysInWeek(DateTime startTime)
        {
            // The week start comes from the current UI culture here, unlike FirstDayOfWeek below,
            // which always uses Sunday.
            CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentUICulture;
            int count = (int)startTime.DayOfWeek;
            count -= (int)(ci.DateTimeFormat.FirstDayOfWeek);
            // Wraps days before the culture's first day. With a Monday-first culture, Sunday gives
            // -1 + 7 = 6, leaving 1 day, and Wednesday 06:00 gives 7 - 2 - 0.25 = 4.75.
            if (count < 0)
            {
                count = 7 + count;
            }
            // Subtracts the part of today already elapsed.
            return 7 - count - startTime.TimeOfDay.TotalDays;
        }

        internal static DateTime GetStartOfNextWeek(DateTime startDate)
        {
            // CeilToNextDay leaves an exact midnight unchanged and lifts any later time to the
            // following midnight.
            return CeilToNextDay(startDate + TimeSpan.FromDays(GetRemainingDaysInWeek(startDate)));
        }

        internal static int GetRemainingHoursInDay(DateTime startTime)
        {
            // Uses the hour only, so 10:45 gives 14.
            return 24 - startTime.Hour;
        }

        #region Lag
        /// <summary>
        /// Without a schedule, the lag is plain wall-clock time. With one, a zero or positive lag
        /// goes to GetEnd and a negative lag goes to GetStart with its magnitude.
        /// </summary>
        public static DateTime AddLagToStartTime(this DateTime startTime, TimeSpan lag, WorkTimeSchedule schedule)
        {
            if (schedule == null)
                return startTime + lag;
            if (lag >= TimeSpan.Zero)
                return schedule.GetEnd(startTime, lag);
            return schedule.GetStart(startTime, -lag);
        }

        #endregion Lag

        /// <summary>
        /// A day fraction in hours: 24 hours per day without a calendar, otherwise the fraction of
        /// that day's working window length. For example, 0.5 of an 08:00 to 17:00 window is 4.5.
        /// </summary>
        private static double ConvertToFractionalDurationInHours(DateTime day, double fractionalDay, WorkTimeSchedule calendar)
        {
            if (calendar == null)
                return 24 * fractionalDay;
            return calendar.WorkTimeScheduleProvider(day).Duration.TotalHours * fractionalDay;
        }

        /// <summary>
        /// Offset from midnight to the start of the day's working window; an 08:00 start gives 8
        /// hours.
        /// </summary>
        private static TimeSpan GetLeadingNonWorkingHours(DateTime day, WorkTimeSchedule calendar)
        {
            if (calendar == null)
            {
                return TimeSpan.Zero;
            }
            return calendar.WorkTimeScheduleProvider(day.Date).Start - day.Date;
        }

        /// <summary>
        /// Share of the day's working window that lies inside [dayStart, dayEnd], and equal bounds
        /// give 0. Without a calendar, or on a day whose window is empty, it is the plain share of
        /// 24 hours. For example, with window 08–17, 12:00 to 24:00 covers 5 of 9 hours, about
        /// 0.56.
        /// </summary>
        private static double ConvertToFractionalWorkingDay(DateTime day, TimeSpan dayStart, TimeSpan dayEnd, WorkTimeSchedule calendar)
        {
            if (dayStart == dayEnd)
                return 0;
            if (calendar == null)
                return (dayEnd - dayStart).TotalHours / 24;
            TimePeriod dayWindow = new TimePeriod(day + dayStart, day + dayEnd);

            TimeSpan intersection = TimeSpan.Zero;
            TimePeriod workWindow = calendar.WorkTimeScheduleProvider(day);
            if (workWindow.Duration <= TimeSpan.Zero)
            {
                return (double)(dayEnd.Ticks - dayStart.Ticks) / TimeSpan.FromDays(1).Ticks;
            }
            else
            {
                TimePeriod? interval = workWindow.Intersect(dayWindow);
                if (interval != null)
                    intersection += interval.Value.Duration;
                return intersection.TotalHours / workWindow.Duration.TotalHours;
            }
        }

        public static DateTime FirstDayOfWeek(DateTime date)
        {
            // Sunday-based because DayOfWeek.Sunday is 0, with the time stripped: a Wednesday
            // returns the preceding Sunday at 00:00.
            return date.Date - TimeSpan.FromDays((int)date.DayOfWeek);
        }

        public static DateTime CeilToNextDay(DateTime dt)
        {
            // An exact midnight is returned unchanged and keeps its Kind.
            if (dt.Date < dt)
                return dt.Date + TimeSpan.FromDays(1);
            return dt;
        }

        public static DateTime CeilToNextHour(DateTime dt)
        {
            // The truncated value is labeled Utc whatever the input Kind; DateTime comparison
            // ignores Kind.
            DateTime result = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, 0, 0, DateTimeKind.Utc);
            if (result < dt)
                result += TimeSpan.FromHours(1);
            return result;
        }

        public static DateTime CeilToNextMinute(DateTime dt)
        {
            // Any fraction of a second counts, so 10:15:00.5 rounds up to 10:16.
            DateTime result = new DateTime(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, 0, DateTimeKind.Utc);
            if (result < dt)
                result += TimeSpan.FromMinutes(1);
            return result;
        }

        public static DateTime GetMax(DateTime date1, DateTime date2)
        {
            // When the two values are equal, date2 is returned; GetMin below does the same.
            return (date1 > date2 ? date1 : date2);
        }

        public static DateTime GetMin(DateTime date1, DateTime date2)
        {
            return (date1 < date2 ? date1 : date2);
        }
    }
}
