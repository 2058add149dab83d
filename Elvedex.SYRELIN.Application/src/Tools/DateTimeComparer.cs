/*
 * Orders nullable DateTime values, treating a missing date as DateTime.MaxValue so that nulls come
 * after every real date in ascending order. The instance comparer and the static CompareDateTime
 * share one implementation.
 */
using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.Tools
{
    public class DateTimeComparer: IComparer<DateTime?>
    {
        private readonly bool _isAscending;

        public DateTimeComparer()
        {
            _isAscending = true;
        }
        public DateTimeComparer(bool isAscending)
        {
            _isAscending = isAscending;
        }

        public int Compare(DateTime? date1, DateTime? date2)
        {
            return CompareDateTime(date1, date2, _isAscending);
        }

        public static int CompareDateTime(DateTime? date1, DateTime? date2, bool isAscending = true)
        {
            var dateTime1 = date1.HasValue ? date1.Value : DateTime.MaxValue;
            var dateTime2 = date2.HasValue ? date2.Value : DateTime.MaxValue;
            var result = DateTime.Compare(dateTime1, dateTime2);
            // Descending order only negates the result, so nulls then come before every real date.
            return isAscending ? result : -result;
        }
    }
}
