using System;

namespace MelleRa.GanttControls.HierarchicalModel
{
    /// <summary>
    /// Represents the time interval of WorkingTimeCalendarBase
    /// </summary>
    public class WorkDayWorkingTime
    {
        /// <summary>
        /// The start time of the interval.
        /// </summary>
        public TimeSpan From { get; protected set; }

        /// <summary>
        /// The end time of the interval.
        /// </summary>
        public TimeSpan To { get; protected set; }

        /// <summary>
        /// Empty constructor.
        /// </summary>
        protected WorkDayWorkingTime()
        {
        }
        /// <summary>
        /// Initializes a new instance of the WorkDayWorkingTime class.
        /// </summary>
        public WorkDayWorkingTime(TimeSpan from, TimeSpan to)
        {
            // The setters are protected, so after construction only a derived class can change the
            // interval.
            From = from;
            To = to;
        }

        /// <summary>
        /// Returns a clone of the working time.
        /// </summary>
        /// <returns>
        /// The <see cref="WorkDayWorkingTime"/>.
        /// </returns>
        public WorkDayWorkingTime Clone()
        {
            // TimeSpan is a value type, so the copy shares no state with this instance.
            return new WorkDayWorkingTime(From, To);
        }

        /// <summary>
        /// Converts the  WorkDayWorkingTime object to a string.
        /// </summary>
        /// <returns>
        /// String representation of the WorkDayWorkingTime object.
        /// </returns>
        public override string ToString()
        {
            // Uses the default TimeSpan format, so 8 to 16 hours prints as "08:00:00 16:00:00".
            return string.Format("{0} {1}", From, To);
        }
    }
}
