/*
 * Pairs a working-time schedule with an optional exception schedule and adds extension helpers on
 * top of them. GetWorkHours turns the period from CalculateWorkingTime into decimal hours.
 * HasExceptionEx asks the exception schedule about a date. AddException creates the exception
 * schedule on first use, then adds to it.
 */
using System;
using MelleRa.GanttControls.HierarchicalModel;
using Elvedex.SYRELIN.Data.Models.Shedule;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Interfaces
{
    public interface ISchedule
    {
        [XmlIgnore]
        WorkTimeSchedule Schedule { get; }

        ExceptionSchedule ExceptionSchedule { get; set; }

        TimePeriod CalculateWorkingTime(DateTime date);
    }

    public static class ScheduleExtensions
    { 
        public static decimal GetWorkHours(this ISchedule schedule, DateTime date)
        {
            return (decimal)schedule.CalculateWorkingTime(date).Duration.TotalHours;
        }

        public static bool HasExceptionEx(this ISchedule schedule, DateTime date, out TimePeriod periodCollection)
        {
            // With a null schedule or no exception schedule, the method returns false and the out
            // value stays a zero-length period starting at the date.
            periodCollection = new TimePeriod(date, TimeSpan.Zero);
            return schedule?.ExceptionSchedule != null && schedule.ExceptionSchedule.HasException(date, out periodCollection);
        }

        public static TemporaryPeriod AddException(this ISchedule schedule, DateTime starTime, DateTime endTime, int workHours = 0)
        {
            // Created lazily, so callers need not set up an exception schedule before adding the
            // first exception.
            if (schedule.ExceptionSchedule == null)
                schedule.ExceptionSchedule = new ExceptionSchedule();

            return schedule.ExceptionSchedule.AddException(starTime, endTime, workHours);
        }
    }
}
