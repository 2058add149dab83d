using System;
using System.Collections.Generic;
using System.Linq;
using MelleRa.GanttControls.HierarchicalModel;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    /// <summary>
    /// Рабочий период дня из числа рабочих часов, placed the way the Gantt calendar places it.
    /// </summary>
    public static class TimePeriodExtension
    {
        /// <summary>
        /// The hours of the week day that the date falls on; a day missing from the list has none.
        /// </summary>
        public static TimePeriod CreateAdjustedTimePeriods(IEnumerable<WorkingDay> workingDays, DateTime date)
        {
            var workingDay = workingDays?.FirstOrDefault(day => day.Day == date.DayOfWeek);
            return CreateAdjustedTimePeriods(date.Date, workingDay?.WorkTime ?? 0);
        }

        /// <summary>
        /// Throws for hours outside 0 to 24. Days of 16 hours or less start at 08:00, longer days
        /// at midnight; for example, (midnight, 8) gives 08:00 to 16:00.
        /// </summary>
        public static TimePeriod CreateAdjustedTimePeriods(DateTime date, double hoursDuration)
        {
            if (hoursDuration < 0)
            {
                throw new ArgumentOutOfRangeException(Resources.WorkTimeCannotBeNegative);
            }
            if (hoursDuration > 24)
            {
                throw new ArgumentOutOfRangeException(Resources.WorkTimeMoreThen24);
            }

            var startTime = hoursDuration <= 16 && date.Date == date && date.Date < DateTime.MaxValue
                ? date.AddHours(8)
                : date.AddHours(hoursDuration).Date == date.Date || hoursDuration > 16 ? date : date.Date.AddHours(8);
            return new TimePeriod(startTime, TimeSpan.FromHours(hoursDuration));
        }
    }
}
