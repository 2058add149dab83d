/*
 * Checks the working-time arithmetic of the Gantt model against hours counted by hand around one
 * March 2024 weekend and Monday holiday. Calendar parses per-weekday hours, CalendarWithExceptions
 * adds dated working and non-working exceptions plus weekday rules, and CreateWorkTimeSchedule
 * turns that into the schedule whose GetEnd, GetStart, GetEffort and ConvertTo* results are
 * asserted. The same answers are also checked on the built-in 8x5 and 24x5 schedules, together
 * with the interval merging of TimePeriodCollection and the date keying of ExceptionList. One test
 * switches CurrentCulture and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleRa.GanttControls.HierarchicalModel;
using Xunit;

namespace SYRELIN.Tests.HierarchicalModel
{
    public class WorkTimeScheduleTests
    {
        // 2024-03-08 is a Friday; 9 and 10 are the weekend; Monday 11 is a holiday.
        private static readonly DateTime FridayNoon = new DateTime(2024, 3, 8, 12, 0, 0);

        /// <summary>
        /// Each entry is a day name followed by a start and an end time and closed by a semicolon,
        /// giving Monday to Friday eight hours each and no weekend hours.
        /// </summary>
        private static Calendar EightHourWeek()
        {
            const string day = " 08:00:00 16:00:00;";
            return new Calendar("Std", "Mon" + day + "Tue" + day + "Wed" + day + "Thu" + day + "Fri" + day);
        }

        [Fact]
        public void CalendarWithExceptionsSkipsWeekendAndHoliday()
        {
            var calendar = new CalendarWithExceptions(EightHourWeek(), "NonWorkDaySpecific Holiday:2024-03-11");
            var schedule = CalendarWithExceptions.CreateWorkTimeSchedule(calendar);

            // Friday 12:00–16:00 gives 4 h, Saturday, Sunday and the Monday holiday give none, and
            // Tuesday 08:00–16:00 gives the other 8 h, so the end is Tuesday 16:00.
            var end = schedule.GetEnd(FridayNoon, TimeSpan.FromHours(12));

            Assert.Equal(new DateTime(2024, 3, 12, 16, 0, 0), end);
            Assert.Equal(TimeSpan.FromHours(12), schedule.GetEffort(FridayNoon, end));
            // Saturday 10:00 moves past the weekend and the holiday to the first working hour,
            // Tuesday 08:00.
            Assert.Equal(new DateTime(2024, 3, 12, 8, 0, 0), schedule.ConvertToNextWorkingTime(new DateTime(2024, 3, 9, 10, 0, 0)));
            Assert.False(schedule.IsWorkingTime(new DateTime(2024, 3, 11, 10, 0, 0)));
        }

        [Fact]
        public void WorkingDayExceptionAddsItsOwnHours()
        {
            // A working exception carries its date and then its own hours after TimePeriod, and
            // the non-working section follows it in the same string.
            var calendar = new CalendarWithExceptions(EightHourWeek(),
                "WorkDaySpecific 2024-03-09 TimePeriod 08:00:00 12:00:00 NonWorkDaySpecific Holiday:2024-03-11");
            var schedule = CalendarWithExceptions.CreateWorkTimeSchedule(calendar);

            // Friday 4 h, Saturday 08:00-12:00 (4 h), Tuesday 4 h.
            Assert.Equal(new DateTime(2024, 3, 12, 12, 0, 0), schedule.GetEnd(FridayNoon, TimeSpan.FromHours(12)));
        }

        [Fact]
        public void DateInBothExceptionSectionsStaysNonWorking()
        {
            var working = new ExceptionList();
            var nonWorking = new ExceptionList();
            var weekDays = new List<WeekDay>();

            // 2024-03-11 is listed under both sections, and the expected result keeps it only as
            // non-working. The weekday list is indexed by DayOfWeek, so a day with no rule, such
            // as Monday, stays undefined.
            CalendarWithExceptions.ParseExceptionsList(
                "WorkDaySpecific 2024-03-11;2024-03-09 NonWorkDaySpecific 2024-03-11 WeekDaySpecific Fri NWork",
                ref working, ref nonWorking, ref weekDays);

            Assert.False(working.Contains(new DateTime(2024, 3, 11)));
            Assert.True(working.Contains(new DateTime(2024, 3, 9)));
            Assert.True(nonWorking.Contains(new DateTime(2024, 3, 11)));
            Assert.False(weekDays[(int)DayOfWeek.Friday].IsWorkingDay);
            Assert.True(weekDays[(int)DayOfWeek.Monday].IsUndefined);
        }

        [Fact]
        public void CalendarHolidaysAndBadDayNames()
        {
            // A plain Calendar takes holidays as HOL entries. Here Friday gives 4 h, the Monday
            // holiday is skipped and Tuesday gives 8 h.
            var calendar = new Calendar("Mon 08:00:00 16:00:00;Tue 08:00:00 16:00:00;Fri 08:00:00 16:00:00;HOL 2024-03-11");

            Assert.Equal(new DateTime(2024, 3, 12, 16, 0, 0), calendar.Schedule.GetEnd(FridayNoon, TimeSpan.FromHours(12)));
            // An unknown day name makes the constructor throw a plain Exception.
            Assert.Throws<Exception>(() => new Calendar("Mon;Xyz"));
        }

        [Fact]
        public void StandardSchedulesSkipTheWeekend()
        {
            // From Friday noon, 8 h are split between Friday afternoon and Monday morning, ending
            // at Monday noon. On 24x5, a Saturday time moves to Monday midnight.
            Assert.Equal(new DateTime(2024, 3, 11, 12, 0, 0), WorkTimeSchedule.Schedule8X5.GetEnd(FridayNoon, TimeSpan.FromHours(8)));
            Assert.Equal(new DateTime(2024, 3, 11), WorkTimeSchedule.Schedule24X5.ConvertToNextWorkingTime(new DateTime(2024, 3, 9, 12, 0, 0)));
        }

        [Fact]
        public void BackwardStartInsideAWorkingDayKeepsItsHours()
        {
            // Going back 8 h from Tuesday noon uses Tuesday morning and Monday afternoon, so the
            // start is Monday noon.
            Assert.Equal(new DateTime(2024, 3, 11, 12, 0, 0), WorkTimeSchedule.Schedule8X5.GetStart(new DateTime(2024, 3, 12, 12, 0, 0), TimeSpan.FromHours(8)));
        }

        [Fact]
        public void DayWithTwoPeriodsCountsAllItsHours()
        {
            var calendar = new Calendar("Mon 09:00:00 13:00:00,14:00:00 18:00:00;Tue 09:00:00 13:00:00,14:00:00 18:00:00");
            var schedule = CalendarWithExceptions.CreateWorkTimeSchedule(new CalendarWithExceptions(calendar, ""));

            // Tuesday 10:00 plus 4 h uses 3 h until 13:00, skips the break and takes 1 h from
            // 14:00, ending at 14:00.
            Assert.Equal(new DateTime(2024, 3, 12, 14, 0, 0), calendar.Schedule.GetEnd(new DateTime(2024, 3, 12, 10, 0, 0), TimeSpan.FromHours(4)));
            // The whole of Tuesday counts both 4-hour periods.
            Assert.Equal(TimeSpan.FromHours(8), schedule.GetEffort(new DateTime(2024, 3, 12), new DateTime(2024, 3, 13)));
        }

        [Theory]
        // Starts before an interval and reaches over the next one.
        [InlineData("12-14,15-17", 10, 16, "10-17")]
        // Starts at the previous interval's end and overlaps the next one, with and without a tail.
        [InlineData("8-10,11-13", 10, 12, "8-13")]
        [InlineData("8-10,11-13", 10, 14, "8-14")]
        // Starts inside an interval and reaches into or past the next one.
        [InlineData("8-10,11-13", 9, 12, "8-13")]
        [InlineData("8-10,11-13", 9, 14, "8-14")]
        public void AddedPeriodMergesEveryIntervalItReaches(string stored, int from, int to, string merged)
        {
            // Example: stored 8-10 and 11-13 with 10-12 added, which touches the first interval's
            // end and overlaps the second, become the single interval 8-13.
            var day = new DateTime(2024, 3, 11);
            var periods = new TimePeriodCollection();
            foreach (var range in stored.Split(','))
            {
                var hours = range.Split('-');
                periods.Add(new TimePeriod(day.AddHours(int.Parse(hours[0])), day.AddHours(int.Parse(hours[1]))));
            }

            periods.Add(new TimePeriod(day.AddHours(from), day.AddHours(to)));

            Assert.Equal(merged, string.Join(",", periods.Select(p => p.Start.Hour + "-" + p.End.Hour)));
            // Every expected result is one interval, so its duration must equal the span from
            // first start to last finish.
            Assert.Equal(periods.Finish - periods.Start, periods.Duration);
        }

        [Fact]
        public void EffortUpToMidnightTakesNothingFromTheNextDay()
        {
            // Monday 10:00-16:00 only; Tuesday's hours start after the requested end.
            Assert.Equal(TimeSpan.FromHours(6), WorkTimeSchedule.Schedule8X5.GetEffort(new DateTime(2024, 3, 11, 10, 0, 0), new DateTime(2024, 3, 12)));
        }

        [Fact]
        public void WeekDayRulesWrittenInAnotherCultureParseBack()
        {
            // The culture is process-wide for the thread, so it is restored in finally even when
            // an assertion fails.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
                var calendar = new CalendarWithExceptions(EightHourWeek(), "WeekDaySpecific Sat 08:00:00 12:00:00;Fri NWork");

                // ToString writes the weekday rules under ru-RU, and the copy must read them back
                // with Friday non-working and Saturday working.
                var copy = new CalendarWithExceptions(EightHourWeek(), calendar.ToString());

                Assert.False(copy.ExceptionWeekDays[(int)DayOfWeek.Friday].IsWorkingDay);
                Assert.True(copy.ExceptionWeekDays[(int)DayOfWeek.Saturday].IsWorkingDay);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ExceptionDayNameWithColonKeepsItsDate()
        {
            var calendar = new CalendarWithExceptions(EightHourWeek(),
                "WorkDaySpecific Shift: short:2024-03-09 TimePeriod 08:00:00 12:00:00 NonWorkDaySpecific Holiday:2024-03-11");
            var schedule = CalendarWithExceptions.CreateWorkTimeSchedule(calendar);

            // The exception's name keeps its own colons, and only the trailing part is read as the
            // date.
            Assert.Equal("Shift: short", calendar.WorkingDayExceptions[new DateTime(2024, 3, 9)].Name);
            // Friday 4 h, Saturday's exception 08:00-12:00 (4 h) and Tuesday morning (4 h) end at
            // Tuesday noon.
            Assert.Equal(new DateTime(2024, 3, 12, 12, 0, 0), schedule.GetEnd(FridayNoon, TimeSpan.FromHours(12)));
        }

        [Fact]
        public void ExceptionMovedOrReplacedByTheSameDateKeepsItsKey()
        {
            var holidays = new ExceptionList
            {
                new ExceptionDay("A", new DateTime(2024, 3, 8)),
                new ExceptionDay("B", new DateTime(2024, 3, 11))
            };

            // After the move, index 0 holds B (the 11th). Replacing it with C for the same date
            // must leave lookup by date returning C, and A must stay reachable under the 8th.
            holidays.Move(0, 1);
            holidays[0] = new ExceptionDay("C", new DateTime(2024, 3, 11));

            Assert.Equal("C", holidays[new DateTime(2024, 3, 11)].Name);
            Assert.Equal("A", holidays[new DateTime(2024, 3, 8)].Name);
        }

        [Fact]
        public void BackwardSearchWithinALimitFindsTheHoursBeforeTheStart()
        {
            // Wednesday noon back to Tuesday 08:00: Tuesday's 8 h and Wednesday morning's 4 h.
            var periods = WorkTimeSchedule.Schedule8X5.ConvertToPreviousWorkingTimeIntervals(
                new DateTime(2024, 3, 13, 12, 0, 0), TimeSpan.FromHours(100), null, TimeSpan.FromHours(28));

            // A 28 h limit back from Wednesday noon stops at Tuesday 08:00, so only 12 working
            // hours fall inside it. The first interval ends at the start point, so the list runs
            // backward.
            Assert.Equal(TimeSpan.FromHours(12), new TimePeriodCollection(periods).Duration);
            Assert.Equal(new DateTime(2024, 3, 13, 12, 0, 0), periods[0].End);
        }
    }
}
