/*
 * Layers date-specific and weekday-specific overrides over a base Calendar and turns the result
 * into a WorkTimeSchedule. A definition string with WorkDaySpecific, NonWorkDaySpecific and
 * WeekDaySpecific sections is split by ParseExceptionsList into two date-keyed exception lists and
 * seven weekday slots, which the constructor wraps as read-only views. IsHoliday decides a date by
 * checking working exceptions, then non-working exceptions, then defined exception weekdays, then
 * the base calendar. GetWorkingTimes resolves spans in a similar order. CreateWorkTimeSchedule
 * always asks IsHoliday before GetWorkingTimes, and ToString writes the sections back in the order
 * the parser expects.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using MelleRa.Windows.Controls.Gantt.Utils;

    /// <summary>
    /// A calendar object that has additional definitions that over-ride
    /// the definitions in the base calendar.
    /// </summary>
    public class CalendarWithExceptions
    {
        /// <summary>
        /// A list of exception days that are working days.
        ///
        /// If other exception rules conflict with this
        /// definition, this will take precedence.
        /// </summary>
        public ReadOnlyLookUpList<DateTime, ExceptionDay> WorkingDayExceptions { get; private set; }

        /// <summary>
        /// A list of exception days that are non-working days.
        ///
        /// If other exception rules conflict with this
        /// definition, this definition will take precedence.
        /// </summary>
        public ReadOnlyLookUpList<DateTime, ExceptionDay> NonWorkingdayExceptions { get; private set; }

        /// <summary>
        /// 7 item array of days (SUN = 0, MON = 1, TUE = 2, etc)
        ///
        /// Days that are undefined (WeekDay.Undefined) means
        /// that the week day definition is not to be taken from this
        /// collection but from the base calendar object (BaseCalendar).
        /// </summary>
        public ReadOnlyCollection<WeekDay> ExceptionWeekDays { get; private set; }

        /// <summary>
        /// Base calendar that defines the work days and work times if
        /// the exception rules cannot be found for that date.
        /// </summary>
        public Calendar BaseCalendar { get; private set; }

        public object Tag { get; set; }

        public CalendarWithExceptions(Calendar baseCalendar, string exceptionsDefinitionString)
        {
            BaseCalendar = baseCalendar;

            ExceptionList workExceptions = new ExceptionList();
            ExceptionList nonWorkExceptions = new ExceptionList();
            List<WeekDay> excepWeekDays = new List<WeekDay>();

            // A malformed date anywhere in the string surfaces here as one exception quoting the
            // whole definition; bad weekday names or times throw from ParseWeekDays with their own
            // messages.
            ParseExceptionsList(exceptionsDefinitionString, ref workExceptions, ref nonWorkExceptions, ref excepWeekDays);

            WorkingDayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(workExceptions);
            NonWorkingdayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(nonWorkExceptions);
            ExceptionWeekDays = new ReadOnlyCollection<WeekDay>(excepWeekDays);
        }

        /// <summary>
        /// Builds the calendar from ready-made parts without parsing. The weekday list must hold
        /// exactly seven entries indexed by DayOfWeek. The exception lists are wrapped rather than
        /// copied, so later changes through the caller's references show through. No overlap check
        /// is made here, so a date in both lists counts as working under IsHoliday's first rule.
        /// </summary>
        public CalendarWithExceptions(Calendar baseCalendar, List<WeekDay> weekDayExceptions, ExceptionList workingDayExceptions, ExceptionList nonWorkingDayExceptions)
        {
            if (weekDayExceptions.Count != 7)
            {
                throw new Exception("weekDayExceptions should be a list of exactly 7 in the call to CalendarWithExceptions constructor.");
            }

            BaseCalendar = baseCalendar;

            WorkingDayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(workingDayExceptions);
            NonWorkingdayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(nonWorkingDayExceptions);
            ExceptionWeekDays = new ReadOnlyCollection<WeekDay>(weekDayExceptions);
        }

        /// <summary>
        /// Returns true if this day is determined to be a holiday according to
        /// the rules outlined in the ExceptionDay class remarks.
        /// </summary>
        /// <param name="date">Date to be determined</param>
        /// <returns>Returns true if this day is a holiday, false otherwise.</returns>
        public bool IsHoliday(DateTime date)
        {
            // Rule (1)
            if (this.WorkingDayExceptions.ContainsKey(date.Date))
            {
                return false;
            }

            // Rule (2)
            if (this.NonWorkingdayExceptions.ContainsKey(date.Date))
            {
                return true;
            }

            // Rule (3)
            WeekDay excepWeekDay = this.ExceptionWeekDays[(int) date.DayOfWeek];

            // Only a weekday the exception section actually named decides here; an Undefined slot
            // falls through to the base calendar even though its IsWorkingDay is true.
            if (!excepWeekDay.IsUndefined)
            {
                if (!excepWeekDay.IsWorkingDay)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }

            // Rule (4)
            return BaseCalendar.IsHoliday(date);
        }

        /// <summary>
        /// Returns the spans of a date without checking whether it is a holiday, so callers must
        /// ask IsHoliday first. A working-day exception wins only if it carries its own TimePeriod
        /// spans; the non-working list is not consulted. Example: an exception with TimePeriod
        /// 08:00:00 12:00:00 returns that one span even when the base weekday runs 09:00 to 17:00.
        /// </summary>
        public List<WorkDayWorkingTime> GetWorkingTimes(DateTime date)
        {
            // Get the working time
            ExceptionDay exepDay = this.WorkingDayExceptions[date.Date];

            // There are specific working time assigned to this day, so we cannot
            // use the information in the ExceptionWeekDays collection.
            if (exepDay != null && exepDay.TimePeriods.Count > 0)
            {
                // ToList copies the read-only spans into a new list, whereas the weekday branch
                // below returns the weekday's own list instance.
                return exepDay.TimePeriods.ToList();
            }
            else if (!ExceptionWeekDays[(int)date.DayOfWeek].IsUndefined)
            {
                // A weekday marked NWork has no spans and falls through to the base calendar here;
                // IsHoliday still reports that date as non-working.
                List<WorkDayWorkingTime> workDayTimes = this.ExceptionWeekDays[(int)date.DayOfWeek].WorkingTimes;

                if (workDayTimes.Count > 0)
                {
                    return workDayTimes;
                }
            }
            
            // Get the time from the base calendar.
            return BaseCalendar.GetWorkDayWorkingTimes(date.DayOfWeek);
        }

        /// <summary>
        /// Sections are told apart by position. The working section counts as first only when the
        /// string begins exactly with WorkDaySpecific, and WeekDaySpecific must follow both date
        /// sections. A marker that is absent leaves its ref list as the caller passed it.
        /// </summary>
        public static void ParseExceptionsList(string exceptionsDefinitionString,
                                                ref ExceptionList workingDayExceptions,
                                                ref ExceptionList nonWorkingdayExceptions,
                                                ref List<WeekDay> exceptionWeekDays)
        {   
            // RemoveEmptyEntries drops the empty piece before a leading marker: 'WorkDaySpecific
            // a; NonWorkDaySpecific b' gives [' a; ', ' b'], so index 0 is the first section's
            // body.
            string[] exceptions = exceptionsDefinitionString
                .Split(new string[] { "WorkDaySpecific", "NonWorkDaySpecific", "WeekDaySpecific" },
                    StringSplitOptions.RemoveEmptyEntries);

            string[] workDayExcepStrings = null;
            string[] nonWorkDayExcepStrings = null;

            // "NonWorkDaySpecific" contains "WorkDaySpecific", so it is removed
            // before searching for the working day section.
            string s2 = exceptionsDefinitionString;
            int idxNW2 = s2.IndexOf("NonWorkDaySpecific");

            if (idxNW2 != -1)
            {
                s2 = Regex.Replace(exceptionsDefinitionString, "NonWorkDaySpecific", "");
            }

            int idxWN = s2.IndexOf("WorkDaySpecific");

            // Working section first: index 0 holds working days, index 1 the non-working days when
            // that marker also appears; otherwise the non-working section is taken as first.
            if (idxWN == 0 && idxWN != -1)
            {
                if (exceptions.Length != 0)
                {
                    workDayExcepStrings = exceptions[0].Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });

                    if (idxNW2 != -1 && exceptions.Length > 1)
                    {
                        nonWorkDayExcepStrings = exceptions[1].Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });
                    }
                }
            }
            else if (idxNW2 != -1 && exceptions.Length != 0)
            {
                nonWorkDayExcepStrings = exceptions[0].Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });

                if (idxWN != -1 && exceptions.Length > 1)
                {
                    workDayExcepStrings = exceptions[1].Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });
                }
            }

            try
            {
                if (idxWN != -1)
                {
                    workingDayExceptions = ParseExceptionDays(workDayExcepStrings);
                }

                if (idxNW2 != -1)
                {
                    nonWorkingdayExceptions = ParseExceptionDays(nonWorkDayExcepStrings);
                }
            }
            catch (Exception)
            {
                // Date errors from ExceptionDay.ParseExceptionDay are replaced by one message; the
                // original exception is not attached.
                throw new Exception("Invalid Date format encountered in this CalendarWithException definition string: " + exceptionsDefinitionString);
            }

            // If a date is listed in both the workday and non-workday
            // lists, the non-Workday lists will take precedent, i.e.
            // to remove the date from the workday list.
            foreach (ExceptionDay excepDay in nonWorkingdayExceptions)
            {
                if (workingDayExceptions[excepDay.Date] != null)
                {
                    workingDayExceptions.Remove(excepDay.Date);
                }
            }

            // The weekday section's index equals the number of date markers found: 2 with both, 1
            // with one, 0 with neither.
            if (exceptionsDefinitionString.IndexOf("WeekDaySpecific") != -1)
            {
                int weekDayIdx = 2;

                if (idxWN == -1 || idxNW2 == -1)
                {
                    weekDayIdx = 1;
                }

                if (idxWN == -1 && idxNW2 == -1)
                {
                    weekDayIdx = 0;
                }

                string weekDayString = exceptions[weekDayIdx];
                exceptionWeekDays = ParseWeekDays(weekDayString);
            }
            else
            {
                // All seven slots Undefined leaves every weekday to the base calendar; entries are
                // appended, so the list passed in must start empty to end with seven.
                for (int i = 0; i < 7; i++)
                {
                    exceptionWeekDays.Add(WeekDay.Undefined);
                }
            }
        }

        /// <summary>
        /// The delegate evaluates each date when called, reading the calendar's lists at that
        /// moment, and uses only the date part. A holiday yields null rather than an empty
        /// collection; otherwise a span 08:00:00 to 12:00:00 becomes midnight plus 8 hours to
        /// midnight plus 12 hours.
        /// </summary>
        public static WorkTimeSchedule CreateWorkTimeSchedule(CalendarWithExceptions expCalendar)
        {
            return new WorkTimeSchedule(expCalendar.BaseCalendar.Name,
                delegate(DateTime date)
                {
                    if (expCalendar.IsHoliday(date.Date))
                    {
                        return null;
                    }

                    TimePeriodCollection periods = new TimePeriodCollection();

                    foreach (WorkDayWorkingTime wtime in expCalendar.GetWorkingTimes(date.Date))
                    {
                        periods.Add(new TimePeriod(date.Date + wtime.From, date.Date + wtime.To, false));
                    }

                    return periods;
                }
            );
        }

        /// <summary>
        /// Parses a body such as 'SAT NWork; MON 08:00:00 12:00:00,13:00:00 17:00:00' into seven
        /// slots indexed by DayOfWeek. Unnamed days stay Undefined; a day named twice keeps its
        /// last entry. An empty body throws, since its single token is shorter than three
        /// characters.
        /// </summary>
        public static List<WeekDay> ParseWeekDays(string weekDaySpecificString)
        {   
            string[] days           = weekDaySpecificString.Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });
            List<WeekDay> weekDays  = new List<WeekDay>();

            for (int i = 0; i < 7; i++)
            {
                weekDays.Add(WeekDay.Undefined);
            }

            foreach (string weekDayString in days)
            {
                string dateToken = weekDayString.Trim();

                if (dateToken.Length < 3)
                {
                    throw new Exception("Encoutered a day value string: '" + dateToken.ToString() + "' that is smaller than 3 days.");
                }

                string dayString = (string) dateToken.Substring(0, 3);
                string timeString = (string) dateToken.Substring(3);

                WeekDay weekDay = null;

                if (timeString.Trim(new char[] { ' ' }).ToLower() == "nwork")
                {
                    weekDay = new WeekDay(false);
                }
                else
                {
                    if (timeString == string.Empty)
                    {
                        // A bare day name means the whole day; '1.00:00:00' is the TimeSpan text
                        // for 24 hours.
                        timeString = "00:00:00 1.00:00:00";
                    }
                    // Calendar.GetWorkingTimes splits on ',' into 'from to' pairs and throws when
                    // a pair is incomplete, unparsable or ends no later than it starts.
                    weekDay = new WeekDay(true, Calendar.GetWorkingTimes(timeString));
                }

                switch(dayString.ToLower())
                {
                    case "sun":
                        weekDays[(int) System.DayOfWeek.Sunday] = weekDay;
                        break;

                    case "mon":
                        weekDays[(int) System.DayOfWeek.Monday] = weekDay;
                        break;

                    case "tue":
                        weekDays[(int) System.DayOfWeek.Tuesday] = weekDay;
                        break;

                    case "wed":
                        weekDays[(int) System.DayOfWeek.Wednesday] = weekDay;
                        break;

                    case "thu":
                        weekDays[(int) System.DayOfWeek.Thursday] = weekDay;
                        break;

                    case "fri":
                        weekDays[(int) System.DayOfWeek.Friday] = weekDay;
                        break;

                    case "sat":
                        weekDays[(int) System.DayOfWeek.Saturday] = weekDay;
                        break;

                    default:
                        throw new Exception("Invalid day name encountered: '" + dayString + "'. Expected a day name of the form 'SUN', 'MON', etc.");
                }
            }

            return weekDays;
        }

        // Exception can be thrown by ExceptionDay.ParseExceptionDay.
        // This method does not catch them to allow caller to
        // determine how to handle exceptions.
        public static ExceptionList ParseExceptionDays(string[] exceptionDays)
        {
            ExceptionList result = new ExceptionList();

            foreach (string tok in exceptionDays)
            {
                ExceptionDay exepDay = ExceptionDay.ParseExceptionDay(tok);

                // Skipping repeated dates keeps the first entry for a date, so of two tokens
                // naming A and B for the same day only A stays, and ExceptionList never sees a
                // duplicate key.
                if (exepDay != null && !result.ContainsKey(exepDay.Date))
                {
                    result.Add(exepDay);
                }
            }

            return result;
        }

        /// <summary>
        /// WorkDaySpecific comes first so the trimmed result starts with it, then
        /// NonWorkDaySpecific, then WeekDaySpecific. Empty date lists are left out, and the weekday
        /// section appears only when some slot is defined.
        /// </summary>
        public override string ToString()
        {
            string calendarString = string.Empty;
            string workdayExceptionString = string.Empty;
            string nonWorkdayExceptionString = string.Empty;
            string excepWeekDayString = string.Empty;

            string result = string.Empty;

            // calendarString receives the working-day list and workdayExceptionString the
            // non-working list; each ends with ';'.
            calendarString = (WorkingDayExceptions.GetLookUpList() as ExceptionList).ToString();
            workdayExceptionString = (NonWorkingdayExceptions.GetLookUpList() as ExceptionList).ToString();

            if (ExceptionWeekDays.Where(x => !x.IsUndefined).Count() > 0)
            {
                excepWeekDayString += " WeekDaySpecific ";

                for (int i = 0; i < ExceptionWeekDays.Count; i++)
                {
                    WeekDay weekday = ExceptionWeekDays[i];
                    // Day names come from the invariant culture, so the three letters match
                    // the parser's "sun" to "sat".
                    string weekdayString = DateTimeFormatInfo.InvariantInfo.GetDayName((System.DayOfWeek)i).Substring(0, 3);

                    if (!weekday.IsUndefined)
                    {
                        if (weekday.IsWorkingDay)
                        {
                            // Spans are joined with ',', e.g. 'MON 08:00:00 12:00:00,13:00:00
                            // 17:00:00;', which ParseWeekDays reads back.
                            excepWeekDayString += string.Format("{0} {1};",
                                            weekdayString,
                                            string.Join(",", weekday.WorkingTimes.Select(t => t.ToString()).ToArray()));
                        }
                        else
                        {
                            excepWeekDayString += string.Format("{0} NWork;", weekdayString);
                        }
                    }
                }
            }

            if (calendarString != string.Empty)
            {
                result += "WorkDaySpecific " + calendarString;
            }

            if (workdayExceptionString != string.Empty)
            {
                result += " NonWorkDaySpecific " + workdayExceptionString;
            }

            if (excepWeekDayString != string.Empty)
            {
                result += excepWeekDayString;
            }

            // Trim drops the leading space left when the first emitted section is not
            // WorkDaySpecific.
            return result.Trim();

        }
    }
}
