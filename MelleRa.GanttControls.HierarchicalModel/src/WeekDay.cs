using System.Collections.Generic;

namespace MelleRa.GanttControls.HierarchicalModel
{
    /// <summary>
    /// Represents a day of WorkingTimeCalendarBase
    /// </summary>
    public class WeekDay
    {
        /// <summary>
        /// IsWorkingDay property
        /// </summary> 
        public bool IsWorkingDay { get; protected set; }

        /// <summary>
        /// WorkingTimes property
        /// </summary>  
        public List<WorkDayWorkingTime> WorkingTimes { get; protected set; }

        /// <summary>
        /// IsUndefined property
        /// </summary>  
        public bool IsUndefined { get; private set; }

        /// <summary>
        /// Undefined weekday
        /// </summary>
        public static WeekDay Undefined = new WeekDay
        {
            IsUndefined = true,
            IsWorkingDay = true
        };

        /// <summary>
        /// Empty constructor. Initialize the WorkingTimes.
        /// </summary>
        protected WeekDay()
        {
            IsUndefined = false;
            // Starts with an empty list, so a day built this way has no intervals until some are
            // added, as Clone does.
            WorkingTimes = new List<WorkDayWorkingTime>();
        }

        /// <summary>
        ///  Initializes a new instance of the WeekDay class 
        /// </summary>
        public WeekDay(bool isWorkingDay)
            : this()
        {
            IsWorkingDay = isWorkingDay;
        }

        /// <summary>
        ///  Initializes a new instance of the WeekDay class. 
        ///  Set the IsWorkingDay and WorkingTimes properties.
        /// </summary>
        public WeekDay(bool isWorkingDay, List<WorkDayWorkingTime> workingTimes)
        {
            IsUndefined = false;
            IsWorkingDay = isWorkingDay;
            // The list is stored as given, not copied, so later changes by the caller show up in
            // this day.
            WorkingTimes = workingTimes;
        }

        /// <summary>
        /// Clones the week day.
        /// </summary>
        /// <returns>
        /// The <see cref="WeekDay"/>.
        /// </returns>
        public WeekDay Clone()
        {
            // The copy is built through the public constructor, so it always has IsUndefined
            // false, even when Undefined itself is cloned.
            var result = new WeekDay(IsWorkingDay);
            foreach (var item in WorkingTimes)
            {
                result.WorkingTimes.Add(item.Clone());
            }
            return result;
        }
    }
}
