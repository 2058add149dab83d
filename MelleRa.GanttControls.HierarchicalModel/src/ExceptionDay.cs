/*
 * Represents one named exception date with optional working-time periods and converts it to and
 * from the text used in calendar definition strings. ParseExceptionDay reads the name, date and
 * periods, and ToString writes them back in the same name:date TimePeriod layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace MelleRa.GanttControls.HierarchicalModel
{
    public class ExceptionDay
    {
        /// <summary>
        /// The date is cut to midnight so it matches lookups made with date.Date; the period list
        /// starts empty.
        /// </summary>
        public ExceptionDay(string name, DateTime date)
        {
            Name = name;
            Date = date.Date;
            TimePeriods = new ReadOnlyCollection<WorkDayWorkingTime>(new List<WorkDayWorkingTime>());
        }

        /// <summary>
        /// The read-only collection wraps the given list without copying, so later changes to that
        /// list show through.
        /// </summary>
        public ExceptionDay(string name, DateTime date, List<WorkDayWorkingTime> timePeriods)
        :
            this(name, date)
        {
            TimePeriods = new ReadOnlyCollection<WorkDayWorkingTime>(timePeriods);
        }

        public ReadOnlyCollection<WorkDayWorkingTime> TimePeriods { get; private set; }
        
        public string Name { get; internal set; }
        public DateTime Date { get; internal set; }

        /// <summary>
        /// Form is "[name:]date[TimePeriod times]". The date is the part after the last ':', so a
        /// name may contain ':'. DateTime.Parse uses the current culture.
        /// </summary>
        public static ExceptionDay ParseExceptionDay(string excepDayString)
        {
            ExceptionDay retDay = null;
            string ExceptionName = string.Empty;
            DateTime ExceptionDate = DateTime.MinValue;

            // Text after the 'TimePeriod' marker holds the periods; they are read only when the
            // marker occurs exactly once.
            string[] excepTimePeriods = excepDayString.Split(new string[] { "TimePeriod" }, StringSplitOptions.None);

            string[] nameAndDate = excepTimePeriods[0].Split(new char[] { ':' });

            // For 'Name:D TimePeriod p', nameAndDate holds 'Name' and 'D ', so the name is 'Name'
            // and the periods come from ' p'.
            if (nameAndDate.Length >= 2)
            {
                ExceptionDate = DateTime.Parse(nameAndDate[nameAndDate.Length - 1]).Date;
                ExceptionName = string.Join(":", nameAndDate, 0, nameAndDate.Length - 1);
                retDay = new ExceptionDay(ExceptionName, ExceptionDate);
            }
            else if (nameAndDate.Length == 1)
            {
                ExceptionDate = DateTime.Parse(nameAndDate[0]).Date;
                retDay = new ExceptionDay(string.Empty, ExceptionDate);
            }
                
            if (excepTimePeriods.Length == 2)
            {
                // Rebuilds the day with its periods, keeping the name and date found above.
                retDay = new ExceptionDay(ExceptionName, ExceptionDate, Calendar.GetWorkingTimes(excepTimePeriods[1]));
            }

            return retDay;
        }

        public override string ToString()
        {
            string exceptionString = string.Empty;
            string timePeriodsString = string.Empty;

            if (TimePeriods.Count > 0)
            {
                timePeriodsString += " TimePeriod " + string.Join(",", TimePeriods.Select(t => t.ToString()).ToArray());
            }

            // The custom format contains no ':', so the parser's split on the last ':' isolates
            // the date after any name.
            string date = Date.ToString("yyyy-M-d");

            if (Name == string.Empty)
                exceptionString = string.Format("{0}{1}", date, timePeriodsString);
            else
                exceptionString = string.Format("{0}:{1}{2}", Name, date, timePeriodsString);

            return exceptionString;
        }

    }
}
