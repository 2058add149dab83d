namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// WeekDay is a class that encapsulates a day and contains information such as if the day is a working day and what hours it starts and finishes.
    /// </summary>
    /// <remarks>Enables the scheduling engine to calculate when work would occur during a day</remarks>
    public class WeekDay
    {
        /// <summary>
        /// Informs user if this day a working day or a weekend
        /// </summary>
        public bool IsWorkingDay { get; protected set; }

        /// <summary>
        /// Information about the working periods
        /// </summary>
        public List<WorkDayWorkingTime> WorkingTimes { get; protected set; }

        /// <summary>
        /// Used internally to determine if the value was not defined.
        /// </summary>
        public bool IsUndefined { get; private set; }

        /// <summary>
        /// Base constructor for the WeekDay class for production of derived classes.
        /// </summary>
        protected WeekDay()
        {
            IsUndefined = false;

            // Undefined is built through this constructor and sets its flag afterwards.
            WorkingTimes = new List<WorkDayWorkingTime>();
        }

        /// <summary>
        /// Constructor overload method if user does not specify any working hours
        /// </summary>
        /// <param name="isWorkingDay">Boolean to indicate if this day is a working day</param>
        public WeekDay(bool isWorkingDay) : this()
        {
            IsWorkingDay = isWorkingDay;
        }

        /// <summary>
        /// Constructor overload method supplying all information about the working day
        /// </summary>
        /// <param name="isWorkingDay">Tells if the day is a working day</param>
        /// <param name="workingTimes">Working periods of the day</param>
        public WeekDay(bool isWorkingDay, List<WorkDayWorkingTime> workingTimes)
        {
            IsUndefined = false;
            IsWorkingDay = isWorkingDay;
            // The list is stored, not copied; a shared list is changed through every WeekDay
            // holding it.
            WorkingTimes = workingTimes;
        }

        /// <summary>
        /// Creates a clone of this day.
        /// </summary>
        /// <returns></returns>
        public WeekDay Clone()
        {
            // Clone copies the working time entries, but the result is never undefined, even when
            // cloning Undefined.
            WeekDay cloneWeekDay = new WeekDay(IsWorkingDay);

            foreach (var workTime in this.WorkingTimes)
            {
                cloneWeekDay.WorkingTimes.Add(workTime.Clone());
            }

            return cloneWeekDay;
        }

        // Used in weekday exception days calculation.
        public static WeekDay Undefined = new WeekDay { IsUndefined = true, IsWorkingDay = true };
    }

    public class WorkDayWorkingTime
    {
        public TimeSpan From { get; protected set; }
        
        public TimeSpan To { get; protected set; }

        protected WorkDayWorkingTime()
        {
        }

        public WorkDayWorkingTime(TimeSpan from, TimeSpan to)
        {
            From = from;
            To = to;
        }

        public WorkDayWorkingTime Clone()
        {
            return new WorkDayWorkingTime(this.From, this.To);
        }

        public override string ToString()
        {
            // TimeSpan's default format writes 24 hours as "1.00:00:00", which the parser reads
            // back.
            return string.Format("{0} {1}",
                        this.From.ToString(),
                        this.To.ToString());
        }
    }
}
