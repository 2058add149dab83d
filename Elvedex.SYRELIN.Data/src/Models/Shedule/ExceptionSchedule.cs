/*
 * Holds a resource's list of dated exception periods and answers, for a given day, whether one of
 * them overrides the regular calendar. AddException appends periods. HasException scans them in
 * list order and turns the first match into a TimePeriod for that day, and HasExceptionEx lets
 * callers pass a null schedule. Equals, GetHashCode and Clone treat a null list as distinct from
 * an empty one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using MelleRa.GanttControls.HierarchicalModel;

namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    [DebuggerDisplay("TemporaryWorkTimeCount={TemporaryWorkTime.Count};")]
    public class ExceptionSchedule : ICloneable
    {
        /// <summary>
        ///     Временой список рабочих отрезков ресурса.
        ///     Если список null или список.Count==0 то у ресурса нет исключений.
        /// </summary>
        public List<TemporaryPeriod> TemporaryWorkTime
        {
            get { return _temporaryWorkTime; }
            set { _temporaryWorkTime = value; }
        }

        /// <summary>
        /// Creates the list on demand and appends the period without checking for overlaps or
        /// duplicates. The new period's Days is empty, so it applies to every weekday in the range,
        /// and the default of zero hours makes HasException report a day with no working time.
        /// </summary>
        public TemporaryPeriod AddException(DateTime starTime, DateTime endTime, int workHours = 0)
        {
            if (TemporaryWorkTime == null)
            {
                TemporaryWorkTime = new List<TemporaryPeriod>();
            }

            var timePeriod1 = new TemporaryPeriod
            {
                StartTime = starTime,
                EndTime = endTime,
                WorkTime = workHours
            };

            TemporaryWorkTime.Add(timePeriod1);

            return timePeriod1;
        }

        public override bool Equals(object obj)
        {
            var another = obj as ExceptionSchedule;
            if (another == null) return false;

            if (TemporaryWorkTime != null && another.TemporaryWorkTime != null)
            {
                if (!TemporaryWorkTime.SequenceEqual(another.TemporaryWorkTime)) return false;
            }
            else
            {
                if (TemporaryWorkTime == null && another.TemporaryWorkTime != null) return false;
                if (TemporaryWorkTime != null && another.TemporaryWorkTime == null) return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            if (TemporaryWorkTime == null) return 0;

            // XOR over the periods ignores order, so lists that are equal under SequenceEqual
            // always share a hash.
            return TemporaryWorkTime.Aggregate(1, (prevHash, period) => prevHash ^ period.GetHashCode());
        }

        public object Clone()
        {
            var clone = new ExceptionSchedule();

            if (TemporaryWorkTime != null)
            {
                foreach (var temporaryPeriod in TemporaryWorkTime)
                {
                    // The clone's field initializer already supplies an empty list, so Add needs
                    // no null check here.
                    clone.TemporaryWorkTime.Add(temporaryPeriod.GetCopy());
                }
            }
            else
            {
                clone.TemporaryWorkTime = null;
            }

            return clone;
        }

        public ExceptionSchedule GetCopy()
        {
            return (ExceptionSchedule) Clone();
        }

        public bool HasException(DateTime date, out TimePeriod periods)
        {
            // Preset so that every false return hands back a zero-length period starting at date.
            periods = new TimePeriod(date, TimeSpan.Zero);

            if (TemporaryWorkTime == null || TemporaryWorkTime.Count == 0) return false;

            var listExceptionSchedule = TemporaryWorkTime.ToList();

            // Searches a copy of the list; when several periods cover the date, the earliest one
            // in the list wins.
            var exceptionSchedule =
                listExceptionSchedule.FirstOrDefault(period => period != null && period.IsDateBelongsToPeriod(date));

            if (exceptionSchedule == null) return false;

            // A WorkTime below 0.001 hours counts as a whole non-working day: true is returned
            // with the zero-length period, so WorkTime 0 yields no hours rather than falling back
            // to the regular calendar.
            if (Math.Abs(exceptionSchedule.WorkTime) < 0.001) return true;

            periods = TimePeriodExtension.CreateAdjustedTimePeriods(date, exceptionSchedule.WorkTime);
            return true;
        }

        private List<TemporaryPeriod> _temporaryWorkTime = new List<TemporaryPeriod>();
    }

    public static class ExceptionScheduleExtensions
    {
        /// <summary>
        ///     Подсчитывает количество рабочих часов в сутках (с учетом исключений)
        /// </summary>
        /// <param name="date">Интересующая дата</param>
        /// <param name="periods">В эту коллекцию будут помещены все рабочие отрезки схемы</param>
        /// <returns>TRUE - в этот день с учетом исключений у костанта есть рабочее время</returns>
        public static bool HasExceptionEx(this ExceptionSchedule schedule, DateTime date, out TimePeriod periods)
        {
            // Keeps the out value defined when schedule is null and the method returns false.
            periods = new TimePeriod(date, TimeSpan.Zero);

            return schedule != null && schedule.HasException(date, out periods);
        }
    }
}
