namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>
    /// Represents a exception working or non-working day.
    /// 
    /// The rules for determining how work and non-work days are determined in the context 
    /// of a calendar is as follows.
    /// 
    /// 1) If the date falls in the WorkingDayExceptions list, it is as a working day.
    /// 2) If the date falls in the NonWorkingExceptions days list, it is a non-working day.
    /// 3) If the week day of the date (i.e. Monday, Tuesday, etc) falls in the list of
    ///    configured exception week days, then it is a working/non-working day according
    ///    to the definition of that week day.
    /// 4) For any other date, it is deemed as a working or non-working day according to the
    ///    configuration of the base exception calendar object.
    /// </summary>
    public class ExceptionDay
    {
        /// <summary>
        /// Construct an exception day.
        /// </summary>
        /// <param name="name">Name of exception day</param>
        /// <param name="date">Date</param>
        public ExceptionDay(string name, DateTime date)
        {
            Name = name;
            // The time of day is dropped so the date can serve as the lookup key in an
            // ExceptionList; two values on the same day always collide.
            Date = date.Date;
            // An empty list means the working times come from the week day or base calendar, not
            // that the day has no working time.
            TimePeriods = new ReadOnlyCollection<WorkDayWorkingTime>(new List<WorkDayWorkingTime>());
        }

        /// <summary>
        /// Construct an exception day.
        /// </summary>
        /// <param name="name">Name of exception day</param>
        /// <param name="date">Date</param>
        /// <param name="timePeriods">List of working times specific to this exception day.</param>
        public ExceptionDay(string name, DateTime date, List<WorkDayWorkingTime> timePeriods) : this(name, date)
        {
            // The list is wrapped, not copied, so later changes to the caller's list show through
            // this collection.
            TimePeriods = new ReadOnlyCollection<WorkDayWorkingTime>(timePeriods);
        }

        /// <summary>
        /// A list of working times specific to this exception day. If this
        /// collection is empty, the working times for this exception day
        /// can be deemed to be the parent calendar working times as defined by
        /// the CalendarWithExceptions.BaseCalendar.WeekDays configuration.
        /// 
        /// WeekDay configurations that are undefined (e.g. CalendarWithExceptions.BaseCalendar.WeekDays[0]
        /// may have undefined values) must be excluded from the consideration,
        /// and the base Calendar configuration is to be used instead.
        /// </summary>
        public ReadOnlyCollection<WorkDayWorkingTime> TimePeriods { get; private set; }

        /// <summary>
        /// Name of this exception day, which can be empty.
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// Date objects that have their Date values used, not the Time fractions.
        /// </summary>
        public DateTime Date { get; internal set; }

        /// <summary>
        /// Parse a exception day definition string into a ExceptionDay object.
        /// </summary>
        /// <param name="excepDayString"></param>
        /// <returns></returns>
        public static ExceptionDay ParseExceptionDay(string excepDayString)
        {
            ExceptionDay excepDay  = null;
            string name         = string.Empty;
            DateTime date       = DateTime.MinValue;

            // Splits on the word "TimePeriod", so "Xmas:2020-12-25 TimePeriod 09:00:00 12:00:00"
            // gives the day part and the time part.
            string[] tokens     = excepDayString.Split(new string[] { "TimePeriod" }, StringSplitOptions.None);
            // A name containing ':' yields more than two parts; the last part is the date and the
            // rest is rejoined as the name.
            string[] dayStrings = tokens[0].Split(new char[] { ':' });

            if (dayStrings.Length >= 2)
            {
                // DateTime.Parse uses the current culture, so ambiguous day and month orders
                // depend on the machine.
                date        = DateTime.Parse(dayStrings[dayStrings.Length - 1]).Date;
                name        = string.Join(":", dayStrings, 0, dayStrings.Length - 1);
                excepDay    = new ExceptionDay(name, date);
            }
            else if (dayStrings.Length == 1)
            {
                date        = DateTime.Parse(dayStrings[0]).Date;
                excepDay    = new ExceptionDay(string.Empty, date);
            }

            if (tokens.Length == 2)
            {
                // Replaces the object built above, so the name and date must already be set by one
                // of the branches.
                excepDay = new ExceptionDay(name, date, Calendar.GetWorkingTimes(tokens[1]));
            }
            
            return excepDay;
        }

        /// <summary>
        /// Convert this object into a string representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string result = string.Empty;
            string timePeriodString = string.Empty;

            if (TimePeriods.Count > 0)
            {
                // The leading space and keyword mirror the split in ParseExceptionDay, so the
                // output can be parsed back.
                timePeriodString += " TimePeriod " + string.Join(",", TimePeriods.Select(t => t.ToString()).ToArray());
            }

            // Year, month and day order is fixed here so the written date does not depend on the
            // current culture's order.
            string dayString = Date.ToString("yyyy-M-d");

            // An empty name writes no ':' so the parser takes the single-part branch.
            if (Name == string.Empty)
            {
                result = string.Format("{0}{1}", dayString, timePeriodString);
            }
            else
            {
                result = string.Format("{0}:{1}{2}", Name, dayString, timePeriodString);
            }

            return result;
        }
    }
}
