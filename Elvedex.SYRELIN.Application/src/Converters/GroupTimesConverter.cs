/*
 * Sorts dates into named relative periods such as today, tomorrow, this week or last month, and
 * returns localized names. GetTimeGroupName compares a date with midnight of the current day and
 * returns the first period that matches. CompareTimeIntervals orders these names by their place in
 * a fixed list that is built on first use. The single Instanse serves as the converter, and
 * converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Collections.Generic;
using Elvedex.SYRELIN.Common.Extensions;

namespace Elvedex.SYRELIN.Application.Converters
{
    /// <summary>
    /// Конвертер для определения группы по времени для задания
    /// </summary>
    public class GroupTimesConverter : IValueConverter
    {
        /// <summary>
        /// Group names are read from the localization resources once, when the type is initialized,
        /// and are then matched as plain strings.
        /// </summary>
        public static readonly string TimeGroupToday = Ru.SYRELIN.Localization.Properties.Resources.Today;
        public static readonly string TimeGroupTomorrow = Ru.SYRELIN.Localization.Properties.Resources.Tomorrow;
        public static readonly string TimeGroupThisWeek = Ru.SYRELIN.Localization.Properties.Resources.ThisWeek;
        public static readonly string TimeGroupNextWeek = Ru.SYRELIN.Localization.Properties.Resources.NextWeek;
        public static readonly string TimeGroupThisMonth = Ru.SYRELIN.Localization.Properties.Resources.ThisMonth;
        public static readonly string TimeGroupNextMonth = Ru.SYRELIN.Localization.Properties.Resources.NextMonth;
        public static readonly string TimeGroupInFuture = Ru.SYRELIN.Localization.Properties.Resources.InFuture;

        public static readonly string TimeGroupYesterday = Ru.SYRELIN.Localization.Properties.Resources.Yesterday;
        public static readonly string TimeGroupLastWeek = Ru.SYRELIN.Localization.Properties.Resources.LastWeek;
        public static readonly string TimeGroupLastMonth = Ru.SYRELIN.Localization.Properties.Resources.LastMonth;
        public static readonly string TimeGroupInPast = Ru.SYRELIN.Localization.Properties.Resources.InPast;

        public static readonly string TimeGroupUnknown = Ru.SYRELIN.Localization.Properties.Resources.Unknown;

        /// <summary>
        /// Filled on the first read of SortedTimeGroups.
        /// </summary>
        private static List<string> _sortedTimeGroups;

        private static readonly GroupTimesConverter _instanse = new GroupTimesConverter();

        private GroupTimesConverter() { }

        public static GroupTimesConverter Instanse
        {
            get { return _instanse; }
        }

        /// <summary>
        /// A date with no value falls into the Unknown group.
        /// </summary>
        public static string GetTimeGroupName(DateTime? value)
        {
            if (!value.HasValue)
            {
                return TimeGroupUnknown;
            }
            return GetTimeGroupName(value.Value);
        }

        public static string GetTimeGroupName(DateTime value)
        {
            // Every comparison is made against midnight of the current day.
            DateTime currentTime = DateTime.Today;
            // Only values from today's midnight up to, but not including, tomorrow's midnight skip
            // this branch and become Today. For example, with today the 10th, a value of 18:00 on
            // the 10th is Today.
            if (value < DateTime.Today || value.AddDays(-1d) >= DateTime.Today)
            {
                if (value > currentTime)
                {
                    // Here value is at least tomorrow's midnight, so the first test is always
                    // true. The second test keeps values before midnight two days ahead: with
                    // today the 10th, 23:00 on the 11th is Tomorrow, but 00:00 on the 12th is not.
                    if (value.AddDays(1d) > currentTime && value.AddDays(-2d) < currentTime)
                    {
                        return TimeGroupTomorrow;
                    }
                    // Dates whose GetStartOfWeek results match count as the same week, so later
                    // days of this week group as this week.
                    if (value.GetStartOfWeek() == currentTime.GetStartOfWeek())
                    {
                        return TimeGroupThisWeek;
                    }
                    // The next week is the one whose start, moved back seven days, equals the
                    // start of the current week.
                    if (value.GetStartOfWeek().AddDays(-7d) == currentTime.GetStartOfWeek())
                    {
                        return TimeGroupNextWeek;
                    }
                    if (value.Month == currentTime.Month && value.Year == currentTime.Year)
                    {
                        return TimeGroupThisMonth;
                    }
                    // The second test covers the year wrap: a current month of 12 and a value in
                    // month 1 of the following year give NextMonth.
                    if (((value.Month - 1) == currentTime.Month && value.Year == currentTime.Year)
                        || (value.Month == 1 && currentTime.Month == 12 && (value.Year - 1) == currentTime.Year))
                    {
                        return TimeGroupNextMonth;
                    }
                    return TimeGroupInFuture;
                }
                // Past values reaching here are before today's midnight; those at most one day
                // earlier are Yesterday.
                if (value.AddDays(1d) >= currentTime)
                {
                    return TimeGroupYesterday;
                }
                // Earlier days of the current week, before yesterday, group as this week, just as
                // later days do.
                if (value.GetStartOfWeek() == currentTime.GetStartOfWeek())
                {
                    return TimeGroupThisWeek;
                }
                // The previous week is the one whose start, moved forward seven days, equals the
                // start of the current week.
                if (value.GetStartOfWeek().AddDays(7d) == currentTime.GetStartOfWeek())
                {
                    return TimeGroupLastWeek;
                }
                if (value.Month == currentTime.Month && value.Year == currentTime.Year)
                {
                    return TimeGroupThisMonth;
                }
                // This mirrors the next-month test: a current month of 1 and a value in month 12
                // of the previous year give LastMonth.
                if (((value.Month + 1) == currentTime.Month && value.Year == currentTime.Year)
                    || (value.Month == 12 && currentTime.Month == 1 && (value.Year + 1) == currentTime.Year))
                {
                    return TimeGroupLastMonth;
                }
                return TimeGroupInPast;
            }
            else
            {
                return TimeGroupToday;
            }
        }

        /// <summary>
        /// Orders group names by their position in SortedTimeGroups rather than alphabetically.
        /// Names equal when case is ignored give 0 first. Otherwise IndexOf matches exactly, and
        /// any name not found ranks with Unknown at the end. For example, Today (0) against
        /// Yesterday (7) gives -1, or 1 when isAscending is false.
        /// </summary>
        public static int CompareTimeIntervals(string interval1, string interval2, bool isAscending = true)
        {
            if (string.Compare(interval1, interval2, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return 0;
            }

            var index1 = SortedTimeGroups.IndexOf(interval1);
            if (index1 < 0)
            {
                index1 = SortedTimeGroups.Count - 1;
            }

            var index2 = SortedTimeGroups.IndexOf(interval2);
            if (index2 < 0)
            {
                index2 = SortedTimeGroups.Count - 1;
            }

            // Two different unlisted names both map to the last index, so they compare as equal.
            if (index1 == index2)
            {
                return 0;
            }

            var result = index1 > index2 ? 1 : -1;
            return isAscending ? result : -result;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a DateTime, including null, shows Unknown.
            if (value == null || !(value is DateTime))
            {
                return TimeGroupUnknown;
            }

            return GetTimeGroupName((DateTime)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static List<string> SortedTimeGroups
        {
            get
            {
                if (_sortedTimeGroups == null)
                {
                    // The list order is the sort order: today, then future periods from nearest to
                    // farthest, then past periods from nearest to farthest, and Unknown last.
                    _sortedTimeGroups = new List<string>
                                            {
                                                TimeGroupToday,
                                                TimeGroupTomorrow,
                                                TimeGroupThisWeek,
                                                TimeGroupNextWeek,
                                                TimeGroupThisMonth,
                                                TimeGroupNextMonth,
                                                TimeGroupInFuture,
                                                TimeGroupYesterday,
                                                TimeGroupLastWeek,
                                                TimeGroupLastMonth,
                                                TimeGroupInPast,
                                                TimeGroupUnknown
                                            };
                }
                return _sortedTimeGroups;
            }
        }
        #endregion

    }
}
