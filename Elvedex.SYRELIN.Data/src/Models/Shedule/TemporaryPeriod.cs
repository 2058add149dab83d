/*
 * Represents a dated override of working hours: a date range, an optional set of weekdays inside
 * it, and the hours worked on each matching day. IsDateBelongsToPeriod decides whether a day falls
 * under the period, and ExceptionSchedule uses the first matching period's WorkTime for that day.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Elvedex.SYRELIN.Data.Settings;

namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    /// <summary>
    /// Временные (несловные) рабочие часы
    /// </summary>
    [DebuggerDisplay("StartTime={StartTime}; EndTime={EndTime}; WorkTime={WorkTime}; Days={Days.Count}")]
    public class TemporaryPeriod : ICloneable
    {
        #region Constructors

        /// <summary>
        /// Both ends default to the current moment, so a fresh period covers just today, and the
        /// empty Days collection means every weekday.
        /// </summary>
        public TemporaryPeriod()
        {
            StartTime = DateTime.Now;
            EndTime = DateTime.Now;
            Days = new ObservableCollection<DayOfWeek>();
        }

        #endregion

        #region Fields
        #endregion

        #region Properties

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public ObservableCollection<DayOfWeek> Days { get; set; }
        public double WorkTime { get; set; }
        public string Description { get; set; }
        #endregion

        #region Public methods

        public bool IsDateBelongsToPeriod(DateTime date)
        {
            var tempDateFrom = StartTime;
            var tempDateTo = EndTime;

            // A reversed range is swapped so the check works whichever end was set first.
            if (StartTime.Ticks > EndTime.Ticks)
            {
                tempDateFrom = EndTime;
                tempDateTo = StartTime;
            }

            // Only calendar dates are compared, so times of day are ignored and both ends are
            // inclusive. A period from day 1 at 18:00 to day 3 at 08:00 matches any time on days
            // 1, 2 and 3, provided Days is empty or lists that weekday.
            return tempDateFrom.Date <= date.Date && date.Date <= tempDateTo.Date &&
                   (Days.Contains(date.DayOfWeek) || Days.Count == 0);
        }

        public object Clone()
        {
            return new TemporaryPeriod
            {
                StartTime = StartTime,
                EndTime = EndTime,
                Days = Days != null ? new ObservableCollection<DayOfWeek>(Days) : null,
                WorkTime = WorkTime,
                Description = Description
            };
        }

        public TemporaryPeriod GetCopy()
        {
            return (TemporaryPeriod) Clone();
        }

        public override bool Equals(object obj)
        {
            var another = obj as TemporaryPeriod;

            if (another == null) return false;
            if (!StartTime.Equals(another.StartTime)) return false;
            if (!EndTime.Equals(another.EndTime)) return false;
            // WorkTime is compared within SyrelinDurationAccurancy rather than exactly, but
            // GetHashCode hashes the exact double, so two nearly equal periods can compare equal
            // and still hash differently.
            if (Math.Abs(WorkTime - another.WorkTime) > TimeSpanExtensions.SyrelinDurationAccurancy) return false;
            if (!Days.SequenceEqual(another.Days)) return false;
            if (!string.Equals(Description, another.Description)) return false;
            return true;
        }

        public override int GetHashCode()
        {
            // XOR of the weekday values ignores order, so Days sequences that SequenceEqual
            // accepts always hash alike; a null and an empty Description both contribute 0.
            var daysHashCode = Days.Aggregate(1, (current, dayOfWeek) => current ^ (int) dayOfWeek);
            var descriptionHashCode = String.IsNullOrEmpty(Description) ? 0 : Description.GetHashCode();
            return StartTime.GetHashCode() ^
                   EndTime.GetHashCode() ^
                   daysHashCode ^
                   WorkTime.GetHashCode() ^
                   descriptionHashCode;
        }

        #endregion
    }
}
