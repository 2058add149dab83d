/*
 * Calendar helpers over DateTime: cutting to midnight, matching planned start and end times to
 * real ones by calendar day, finding week boundaries, picking the later or earlier of two values,
 * and the first and last days of the current year. RoundToDays is what the two adjusting methods
 * compare with.
 */
using System;
using System.Globalization;

namespace Elvedex.SYRELIN.Common.Extensions
{
    public static class DateTimeExtendion
    {
        public static DateTime RoundToDays(this DateTime date)
        {
            // Drops the time of day, and the result has Unspecified kind whatever the input's
            // kind.
            return new DateTime(date.Year, date.Month, date.Day);
        }

        public static DateTime GetAdjustedEndTime(this DateTime planedEndTime, DateTime realEndTime)
        {
            var adjustedEndTime = RoundToDays(realEndTime); // округляем реальную дату окончания до дней.

            // The same calendar day keeps the planned value with its time; otherwise the result is
            // midnight after the real end day, so a planned day 10 at 14:00 with a real end on day
            // 12 at 09:30 gives day 13 at 00:00.
            return RoundToDays(planedEndTime) == adjustedEndTime ? planedEndTime : adjustedEndTime.AddDays(1);
        }

        public static DateTime GetAdjustedStartTime(DateTime planneStartTime, DateTime realStartTime)
        {
            var adjustedTime = RoundToDays(realStartTime);

            // Unlike the end, a differing day yields midnight of the real start day itself, not
            // the next day.
            return RoundToDays(planneStartTime) == adjustedTime ? planneStartTime : adjustedTime;
        }

        public static DateTime GetStartOfWeek(this DateTime dt)
        {
            var firstDayOfWeek = DateTimeFormatInfo.CurrentInfo == null
                ? DayOfWeek.Monday
                : DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;

            // With Monday as the first day, a Sunday gives 0 - 1 = -1, which becomes 6, so the
            // result is six days back.
            var diff = (int)dt.DayOfWeek - (int)firstDayOfWeek;

            if (diff < 0)
            {
                diff += 7;
            }

            return dt.AddDays(-1 * diff).Date;
        }

        public static DateTime GetMonday(this DateTime date)
        {
            // Keeps the time of day, and a Monday is returned as is; GetSunday mirrors this,
            // walking forward.
            while (date.DayOfWeek != DayOfWeek.Monday)
            {
                date = date.AddDays(-1);
            }

            return date;
        }

        public static DateTime GetSunday(this DateTime date)
        {
            while (date.DayOfWeek != DayOfWeek.Sunday)
            {
                date = date.AddDays(1);
            }

            return date;
        }

        /// <summary>
        /// Возвращает большее значение из указанных.
        /// </summary>
        /// <param name="date1">Дата 1</param>
        /// <param name="date2">Дата 2</param>
        /// <returns>Большее из двух значений.</returns>
        public static DateTime GetMax(DateTime date1, DateTime date2)
        {
            // On equal values date2 is returned, and GetMin does the same.
            return date1 > date2 ? date1 : date2;
        }

        /// <summary>
        /// Возвращает меньшее значение из указанных.
        /// </summary>
        /// <param name="date1">Дата 1</param>
        /// <param name="date2">Дата 2</param>
        /// <returns>Меньшее из двух значений.</returns>
        public static DateTime GetMin(DateTime date1, DateTime date2)
        {
            return date1 < date2 ? date1 : date2;
        }

        public static DateTime GetCurrentYearEndDay()
        {
            return new DateTime(DateTime.Today.Year, 12, 31);
        }

        public static DateTime GetCurrentYearStartDay()
        {
            return new DateTime(DateTime.Today.Year, 1, 1);
        }
    }
}
