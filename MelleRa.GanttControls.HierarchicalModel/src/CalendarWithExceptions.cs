/*
 * Combines a base calendar with date-specific and weekday-specific overrides to decide whether a
 * date is a holiday and which working times apply. Overrides come either from a definition string
 * cut into working-day, non-working-day and weekday sections, or from prepared lists, and are
 * wrapped in read-only lookups keyed by the date at midnight. IsHoliday and GetWorkingTimes try a
 * working-day exception first, then the weekday entry indexed by DayOfWeek, then the base
 * calendar; IsHoliday also checks non-working exceptions before the weekday entry. ToString writes
 * the sections back in the order the parser reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;
using MelleRa.GanttControls.ModelsUtils;

namespace MelleRa.GanttControls.HierarchicalModel
{
    public class CalendarWithExceptions
    {
        /// <summary>
        /// Keyed by the date at midnight; the string constructor drops from this list any date also
        /// listed as non-working.
        /// </summary>
        public ReadOnlyLookUpList<DateTime,ExceptionDay> WorkingDayExceptions { get; private set; }
        public ReadOnlyLookUpList<DateTime, ExceptionDay> NonWorkingdayExceptions { get; private set; }
        /// <summary>
        /// Seven entries indexed by (int)DayOfWeek, Sunday at 0; an Undefined entry defers that
        /// weekday to BaseCalendar.
        /// </summary>
        public ReadOnlyCollection<WeekDay> ExceptionWeekDays { get; private set; }
        public Calendar BaseCalendar { get; private set; }

        public object Tag { get; set; }

        /// <summary>
        /// ParseExceptionsList fills the three lists through ref and either parses a weekday
        /// section or adds seven Undefined entries, so ExceptionWeekDays has seven items here. Bad
        /// dates or day names throw.
        /// </summary>
        public CalendarWithExceptions(Calendar baseCalendar, string exceptionsDefinitionString)
        {
            BaseCalendar = baseCalendar;

            ExceptionList wdeDays = new ExceptionList();
            ExceptionList nwDays = new ExceptionList();
            List<WeekDay> wkDays = new List<WeekDay>();

            ParseExceptionsList(exceptionsDefinitionString, ref wdeDays, ref nwDays, ref wkDays);

            WorkingDayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(wdeDays);
            NonWorkingdayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(nwDays);
            ExceptionWeekDays = new ReadOnlyCollection<WeekDay>(wkDays);
        }

        /// <summary>
        /// Only the weekday count is checked. Unlike the string path, a date present in both
        /// exception lists stays in both, and IsHoliday then treats it as working because
        /// working-day exceptions are checked first.
        /// </summary>
        public CalendarWithExceptions(Calendar baseCalendar, List<WeekDay> weekDayExceptions, ExceptionList workingDayExceptions, ExceptionList nonWorkingDayExceptions)
        {
            if (weekDayExceptions.Count != 7)
                throw new Exception("weekDayExceptions should be a list of exactly 7 in the call to CalendarWithExceptions constructor.");

            BaseCalendar = baseCalendar;
            WorkingDayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(workingDayExceptions);
            NonWorkingdayExceptions = new ReadOnlyLookUpList<DateTime, ExceptionDay>(nonWorkingDayExceptions);
            ExceptionWeekDays = new ReadOnlyCollection<WeekDay>(weekDayExceptions);
        }

        public bool IsHoliday(DateTime date)
        {
            // For example, a Saturday listed as a working-day exception is not a holiday even if
            // the Saturday weekday entry says NWork.
            if (this.WorkingDayExceptions.ContainsKey(date.Date))
                return false;
            else if (this.NonWorkingdayExceptions.ContainsKey(date.Date))
                return true;
            else
            {
                WeekDay wDay = this.ExceptionWeekDays[(int)date.DayOfWeek];
                if (wDay.IsUndefined == false)
                {
                    if (wDay.IsWorkingDay)
                        return false;
                    else
                        return true;
                }
                else
                    return BaseCalendar.IsHoliday(date);
            }
        }

        /// <summary>
        /// An exception with no periods falls through to the weekday and base times. Non-working
        /// exceptions and holiday status are not consulted here, so callers such as
        /// CreateWorkTimeSchedule check IsHoliday first.
        /// </summary>
        public List<WorkDayWorkingTime> GetWorkingTimes(DateTime date)
        {
            // The lookup indexer returns null for a date with no exception rather than throwing.
            ExceptionDay workingDayException = this.WorkingDayExceptions[date.Date];
            if(workingDayException != null)
            {
                if (workingDayException.TimePeriods.Count > 0)
                    return workingDayException.TimePeriods.ToList();
            }

            WeekDay weekDay = ExceptionWeekDays[(int)date.DayOfWeek];
            // A defined weekday with no working times, such as an NWork day, also falls through to
            // the base calendar's times for that weekday.
            if(weekDay.IsUndefined == false)
            {
                List<WorkDayWorkingTime> workingTimes = ExceptionWeekDays[(int)date.DayOfWeek].WorkingTimes;
                if (workingTimes.Count > 0)
                    return workingTimes;                
            }

            return BaseCalendar.GetWorkDayWorkingTimes(date.DayOfWeek);

        }
        
        /// <summary>
        /// Expects the working-day and non-working-day sections first, in either order, each a
        /// ';'-separated list of exception days, and any WeekDaySpecific section last. An exception
        /// list is replaced only when its marker is present; the weekday list is either replaced or
        /// given seven Undefined entries.
        /// </summary>
        public static void ParseExceptionsList
            (string exceptionsDefinitionString, ref ExceptionList workingDayExceptions, ref ExceptionList nonWorkingdayExceptions, ref List<WeekDay> exceptionWeekDays)
        {
            string[] stringSeparators = new string[] { "WorkDaySpecific", "NonWorkDaySpecific", "WeekDaySpecific" };
            // Holds the section bodies in order of appearance with the markers dropped; the
            // branches below work out which body is which from marker positions.
            string[] tempArray = exceptionsDefinitionString.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
            string[] workingDayExceptionsLine = null;
            string[] nonWorkingdayExceptionsLine = null;

            // WorkDaySpecific occurs inside NonWorkDaySpecific, so the latter is removed from a
            // copy before searching; otherwise IndexOf would find WorkDaySpecific whenever only
            // the non-working marker exists. wkDayLine is then a position in that copy and is only
            // tested against 0 and -1.
            string tempString = exceptionsDefinitionString;
            int nwDayLine = tempString.IndexOf("NonWorkDaySpecific");
            if (nwDayLine != -1)
                tempString = Regex.Replace(exceptionsDefinitionString, "NonWorkDaySpecific", "");
            int wkDayLine = tempString.IndexOf("WorkDaySpecific");

            // A string starting with WorkDaySpecific has the working body first and any
            // non-working body second; otherwise, when the non-working marker exists, the order is
            // reversed.
            if (wkDayLine == 0 && wkDayLine != -1)
            {
                if (tempArray.Length != 0)
                {
                    // Trimming ' ' and ';' from both ends stops a trailing ';' from producing an
                    // empty last entry, which would fail date parsing.
                    workingDayExceptionsLine = tempArray[0].Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });
                    if (nwDayLine != -1)
                    {
                        if (tempArray.Length > 1)
                            nonWorkingdayExceptionsLine = tempArray[1].Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });
                    }
                }
                    
            }
            else if (nwDayLine != -1)
            {
                if (tempArray.Length != 0)
                {
                    nonWorkingdayExceptionsLine = tempArray[0].Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });
                    if (wkDayLine != -1)
                    {
                        if (tempArray.Length > 1)
                            workingDayExceptionsLine = tempArray[1].Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });
                    }
                }
            }

            // Any failure in either section is rethrown as one exception quoting the whole
            // definition string; the inner exception is not kept.
            try
            {
                if (wkDayLine != -1)
                    workingDayExceptions = ParseExceptionDays(workingDayExceptionsLine);

                if (nwDayLine != -1)
                    nonWorkingdayExceptions = ParseExceptionDays(nonWorkingdayExceptionsLine);
            }
            catch (Exception)
            {
                throw new Exception("Invalid Date format encountered in this CalendarWithException definition string: " + exceptionsDefinitionString);
            }

            // A date in both lists is dropped from the working list, so non-working wins;
            // ExceptionList.Remove needs the date to be present, hence the null check.
            foreach (ExceptionDay day_t in nonWorkingdayExceptions)
            {
                if (workingDayExceptions[day_t.Date] != null)
                    workingDayExceptions.Remove(day_t.Date);
            }

            if (exceptionsDefinitionString.IndexOf("WeekDaySpecific") != -1)
            {
                // The weekday body is taken as the last section, so its index equals the number of
                // other sections present: with only a NonWorkDaySpecific section before it,
                // tempArray has two bodies and i is 1.
                int i = 2;
                if (wkDayLine == -1 || nwDayLine == -1)
                    i = 1;
                if (wkDayLine == -1 && nwDayLine == -1)
                    i = 0;
                exceptionWeekDays = ParseWeekDays(tempArray[i]);
            }
            else
            {
                // Without a weekday section every weekday is Undefined, so IsHoliday and
                // GetWorkingTimes defer to the base calendar.
                for (int j = 0; j < 7; j++)
                    exceptionWeekDays.Add(WeekDay.Undefined);
            }
        }

        /// <summary>
        /// Builds a schedule whose per-day delegate returns a zero-length period on holidays,
        /// otherwise one period from the day's first start holding all its working hours.
        /// </summary>
        public static WorkTimeSchedule CreateWorkTimeSchedule
            (CalendarWithExceptions expCalendar)
        {
            WorkTimeSchedule wtSchedule = new WorkTimeSchedule(expCalendar.BaseCalendar.Name, delegate(DateTime date)
            {
                // A holiday yields a zero-length period at the date passed in, time of day
                // included, not at midnight.
                if (expCalendar.IsHoliday(date.Date))
                    return new TimePeriod(date, TimeSpan.Zero);
                else
                {
                    TimePeriodCollection tCollection = new TimePeriodCollection();
                    // The periods follow GetWorkingTimes' precedence: working-day exception,
                    // defined weekday, then base calendar.
                    List<WorkDayWorkingTime> workingTimes = expCalendar.GetWorkingTimes(date.Date);
                    foreach (WorkDayWorkingTime workingTime in workingTimes)
                    {
                        // From and To are both added to midnight of the date.
                        tCollection.Add(new TimePeriod(date.Date + workingTime.From, date.Date + workingTime.To, false));
                    }
                    return new TimePeriod(tCollection.Start, tCollection.Duration);
                }
            }
            );
            return wtSchedule;
        }

        /// <summary>
        /// Each ';'-separated entry is a three-letter day name, matched case-insensitively,
        /// followed by working times or by NWork; for example 'Sat NWork' gives index 6 a
        /// non-working day.
        /// </summary>
        public static List<WeekDay> ParseWeekDays(string weekDaySpecificString)
        {
            string[] weekDayStrings = weekDaySpecificString.Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });

            List<WeekDay> retList = new List<WeekDay>();

            // Days not named in the section stay Undefined and so defer to the base calendar.
            for (int i = 0; i < 7; i++)
                retList.Add(WeekDay.Undefined);

            foreach (string weekString in weekDayStrings)
            {
                string tempString = weekString.Trim();

                // An empty section splits into one empty entry and fails here.
                if (tempString.Length < 3)
                    throw new Exception("Encoutered a day value string: '" + tempString.ToString() + "' that is smaller than 3 days.");

                string dayString = tempString.Substring(0, 3);
                string timePeriodString = tempString.Substring(3);

                WeekDay day;

                if (timePeriodString.Trim(new char[] { ' ' }).ToLower() == "nwork")
                    day = new WeekDay(false);
                else
                {
                    // A bare day name such as 'Mon' becomes a working day over the whole-day text
                    // below.
                    if (timePeriodString == string.Empty)
                    { timePeriodString = "00:00:00 1.00:00:00"; }

                    day = new WeekDay(true, Calendar.GetWorkingTimes(timePeriodString));
                }

                // Indices follow DayOfWeek, Sunday 0 to Saturday 6, matching the lookups in
                // IsHoliday; a day named twice keeps its last entry.
                switch (dayString.ToLower())
                {
                    case "sun":
                        {
                            retList[0] = day;
                            break;
                        }
                    case "mon":
                        {
                            retList[1] = day;
                            break;
                        }
                    case "tue":
                        {
                            retList[2] = day;
                            break;
                        }
                    case "wed":
                        {
                            retList[3] = day;
                            break;
                        }
                    case "thu":
                        {
                            retList[4] = day;
                            break;
                        }
                    case "fri":
                        {
                            retList[5] = day;
                            break;
                        }
                    case "sat":
                        {
                            retList[6] = day;
                            break;
                        }
                    default:
                        {
                            throw new Exception("Invalid day name encountered: '" + dayString + "'. Expected a day name of the form 'SUN', 'MON', etc.");                            
                        }
                }
            }
            return retList;
        }

        /// <summary>
        /// Only the first entry for each date is kept; adding a second with the same date would
        /// make the ExceptionList throw on its duplicate key.
        /// </summary>
        public static ExceptionList ParseExceptionDays(string[] exceptionDays)
        {
            ExceptionList eDays = new ExceptionList();

            foreach (string day in exceptionDays)
            {
                ExceptionDay expDay = ExceptionDay.ParseExceptionDay(day);
                if(expDay != null)
                {
                    if(eDays.ContainsKey(expDay.Date) == false)
                        eDays.Add(expDay);
                }
            }
            return eDays;
        }

        /// <summary>
        /// Day names come from the invariant culture, so output uses names ParseWeekDays accepts.
        /// Undefined weekdays are not written.
        /// </summary>
        public override string ToString()
        {
            string wExceptionss = string.Empty;
            string nwExceptions = string.Empty;
            string wkDayExceptions = string.Empty;
            string retString = string.Empty;

            // Each ExceptionList writes its days as ';'-terminated entries, or an empty string
            // when it has none.
            wExceptionss = (this.WorkingDayExceptions.GetLookUpList() as ExceptionList).ToString();
            nwExceptions = (this.NonWorkingdayExceptions.GetLookUpList() as ExceptionList).ToString();

            // The weekday section is written only if some weekday is defined; the parser restores
            // seven Undefined entries when it is absent.
            if(ExceptionWeekDays.Count(x=>x.IsUndefined == false) > 0)
            {
                wkDayExceptions += " WeekDaySpecific ";
                for (int i = 0; i < this.ExceptionWeekDays.Count; i++)
                {
                    WeekDay wDay = this.ExceptionWeekDays[i];
                    string wDayString = System.Globalization.DateTimeFormatInfo.InvariantInfo.GetDayName((DayOfWeek)i).Substring(0, 3);
                    if (wDay.IsUndefined == false)
                    {
                        if (wDay.IsWorkingDay)
                            wkDayExceptions += string.Format("{0} {1};", wDayString, string.Join(",", wDay.WorkingTimes.Select(t => t.ToString()).ToArray()));
                        else
                            wkDayExceptions += string.Format("{0} NWork;", wDayString);
                    }
                }
            }

            // Sections are appended working, non-working, weekday, the order ParseExceptionsList
            // relies on when it takes the weekday body from the last position.
            if (wExceptionss != string.Empty)
                retString += "WorkDaySpecific " + wExceptionss;
            if (nwExceptions != string.Empty)
                retString += " NonWorkDaySpecific " + nwExceptions;
            if (wkDayExceptions != string.Empty)
                retString += wkDayExceptions;

            return retString.Trim();
        }
    }
}
