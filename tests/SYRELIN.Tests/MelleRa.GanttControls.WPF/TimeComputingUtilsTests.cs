/*
 * Exercises the schedule-aware time helpers. They cover the distance between two times in Days,
 * Weeks and Hours, adding a lag in working time, the working-time test for a moment, and mapping a
 * unit range back to a start time on a custom nine-to-five calendar.
 */
using System;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using Xunit;

namespace SYRELIN.Tests.GanttControls
{
    public class TimeComputingUtilsTests
    {
        // 2024-03-08 is a Friday.
        private static readonly DateTime FridayNoon = new DateTime(2024, 3, 8, 12, 0, 0);
        private static readonly DateTime MondayNoon = new DateTime(2024, 3, 11, 12, 0, 0);

        [Fact]
        public void ChartUnitsCountWorkingShareOfPartDaysAndWholeDaysBetween()
        {
            // Friday 12-16 is half of its 8-hour day, Saturday and Sunday count whole, Monday 8-12
            // is half again.
            Assert.Equal(3.0, TimeComputingUtils.ConvertToUnitsOfBaseScaleType(TimeScaleType.Days, FridayNoon, MondayNoon, WorkTimeSchedule.Schedule8X5), 6);
            // Swapping the arguments gives a negative result, and in weeks the 3 days become 3/7.
            Assert.Equal(-3.0 / 7, TimeComputingUtils.ConvertToUnitsOfBaseScaleType(TimeScaleType.Weeks, MondayNoon, FridayNoon, WorkTimeSchedule.Schedule8X5), 6);
            // In hours, the same span counts the full 72 hours of Friday noon to Monday noon.
            Assert.Equal(72.0, TimeComputingUtils.ConvertToUnitsOfBaseScaleType(TimeScaleType.Hours, FridayNoon, MondayNoon, WorkTimeSchedule.Schedule8X5), 6);
            // The Months scale with a null schedule is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => TimeComputingUtils.ConvertToUnitsOfBaseScaleType(TimeScaleType.Months, FridayNoon, MondayNoon, null));
        }

        [Fact]
        public void LagAndWorkingTimeFollowTheSchedule()
        {
            // Eight working hours from Friday noon are 4 hours on Friday and 4 on Monday morning,
            // with the weekend skipped, so the result is Monday noon.
            Assert.Equal(MondayNoon, TimeComputingUtils.AddLagToStartTime(FridayNoon, TimeSpan.FromHours(8), WorkTimeSchedule.Schedule8X5));
            // Without a schedule, the lag is added as plain clock time.
            Assert.Equal(FridayNoon.AddHours(8), TimeComputingUtils.AddLagToStartTime(FridayNoon, TimeSpan.FromHours(8), null));
            // A Saturday morning falls outside the 8x5 schedule.
            Assert.False(TimeComputingUtils.IsWorkingTime(new DateTime(2024, 3, 9, 10, 0, 0), TimeScaleType.Days, WorkTimeSchedule.Schedule8X5));
            Assert.True(TimeComputingUtils.IsWorkingTime(FridayNoon, TimeScaleType.Days, WorkTimeSchedule.Schedule8X5));
        }

        [Fact]
        public void StartOnAnEarlierDayLandsInsideThatDaysWorkingHours()
        {
            // Each weekday entry gives its day name, the start and end times, and a closing
            // semicolon.
            const string day = " 09:00:00 17:00:00;";
            var nineToFive = new Calendar("Mon" + day + "Tue" + day + "Wed" + day + "Thu" + day + "Fri" + day).Schedule;

            // Units 2.25 to 5.5 end on Friday 15 March, so the start is a quarter into Tuesday 12 March.
            Assert.Equal(new DateTime(2024, 3, 12, 11, 0, 0), TimeComputingUtils.ConvertToStartTimeInBaseScaleType(
                TimeScaleType.Days, new DateTime(2024, 3, 15, 13, 0, 0), 2.25, 5.5, nineToFive));
        }
    }
}
