using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using MelleRa.GanttControls.ModelsUtils;
using System.Globalization;

namespace MelleRa.GanttControls.HierarchicalModel
{
    public class Calendar
    {
        #region Data Members
        private ReadOnlyCollection<WeekDay> _weekDays;
        public ExceptionList _holidayList;
        private int id;
        #endregion

        #region Constructors

        /// <summary>
        /// Do not use this constructor, its only to be used by the
        /// serialization provider for internal use
        /// </summary>
        protected Calendar()
        {
        }

        /// <summary>
        /// Constructs a Calendar from a schedule defition string.
        /// </summary>
        /// <param name="scheduleString">
        /// This string should be of the following format
        ///  1 - Up to seven days separated by semicolons. Each day should take the formate Day HH:MM:SS HH:MM:SS,HH:MM:SS HH:MM:SS
        /// example: Mon 09:00:00 13:00:00,14:00:00 17:00:00; Sun 00:00:00 24:00:00. If a day is missing in this string then it
        /// is considered to be non working day. Additionally, if the hours are missing then it is considered to be a 00:00:00-24:00:00 working day.
        /// 2 - (Optional) after the week days are defined, holidays can be added by writing HOL and then
        /// semicolon separated holiday days of the format yyyyMMdd. e.g. HOL20100101;20100502
        /// An example of a complete calendar defition string would be:
        /// "Sun;Mon;Tue;Wed;Thu;HOL 20100101;20100502"
        /// </param>
        public Calendar(string scheduleString)
        {
            // This must run before CreateCalendarFromScheduleString, which adds holidays to the
            // list.
            _holidayList = new ExceptionList();
            _weekDays = new ReadOnlyCollection<WeekDay>(CreateWeekDayList(scheduleString));
            CreateCalendarFromScheduleString(scheduleString);
            // String-built calendars always get ID -1. Only the (id, weekDays, name) constructor
            // sets another value.
            id = -1;
            Name = string.Empty;
        }

        /// <summary>
        /// Constructs a Calendar and gives it a 'CalendarName'
        /// </summary>
        /// <param name="CalendarName">The name of the scheduled used as an identifier.</param>
        /// <param name="scheduleString">
        /// This string should be of the following format
        ///  1 - Up to seven days separated by semicolons. Each day should take the formate Day HH:MM:SS HH:MM:SS,HH:MM:SS HH:MM:SS
        /// example: Mon 09:00:00 13:00:00,14:00:00 17:00:00; Sun 00:00:00 24:00:00. If a day is missing in this string then it
        /// is considered to be non working day. Additionally, if the hours are missing then it is considered to be a 00:00:00-24:00:00 working day.
        /// 2 - (Optional) after the week days are defined, holidays can be added by writing HOL and then
        /// semicolon separated holiday days of the format yyyyMMdd. e.g. HOL20100101;20100502
        /// An example of a complete calendar defition string would be:
        /// "Sun;Mon;Tue;Wed;Thu;HOL 20100101;20100502"
        /// </param>
        public Calendar(string CalendarName, string scheduleString)
            : this(scheduleString)
        {
            Name = CalendarName;
        }

        public Calendar(int id, List<WeekDay> weekDays, string name)
        {
            // ReadOnlyCollection wraps the caller's list without copying it, so later changes to
            // that list show through WeekDays.
            _weekDays = new ReadOnlyCollection<WeekDay>(weekDays);
            _holidayList = new ExceptionList();
            this.id = id;
            Name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a read-only list of holiday dates
        /// </summary>
        public ReadOnlyLookUpList<DateTime, ExceptionDay> HolidayList
        {
            // Each call returns a new read-only wrapper over the same holiday list.
            get { return new ReadOnlyLookUpList<DateTime, ExceptionDay>(_holidayList); }
        }

        /// <summary>
        /// Gets the name of the calendar
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets a read-only collection which represents the defintion
        /// of the calendars working week. 
        /// </summary>
        public ReadOnlyCollection<WeekDay> WeekDays
        {
            get { return _weekDays; }
            protected set
            {
                _weekDays = value;
            }
        }

        /// <summary>
        /// Gets the unique ID of the Calendar
        /// </summary>
        public int ID 
        {
            get { return id;}
            protected set { id = value; }
        }
        #endregion

        #region Methods

        private WorkTimeSchedule _schedule = null;
        public WorkTimeSchedule Schedule
        {
            get
            {
                // The schedule is built once and reused. It captures Name at creation, so a later
                // Name change is not reflected in it.
                if (_schedule == null)
                    _schedule = CreateSchedule(this);
                return _schedule;
            }
        }

        public static WorkTimeSchedule CreateSchedule(Calendar calendar)
        {
            return new WorkTimeSchedule(calendar.Name, new WorkTimeScheduleProvider(calendar.GetWorkingTimes));
        }

        public TimePeriod GetWorkingTimes(DateTime date)
        {
            // Holidays and non-working days give a zero-length period starting at the passed date,
            // including its time of day, not at midnight.
            if (IsHoliday(date))
                return new TimePeriod(date, TimeSpan.Zero);

            TimePeriodCollection timePeriodCollection = new TimePeriodCollection();
            var workingTimes = GetWorkDayWorkingTimes(date.DayOfWeek);
            foreach (var wt in workingTimes)
            {
                timePeriodCollection.Add(new TimePeriod(date.Date + wt.From,
                    date.Date + wt.To));
            }
            return new TimePeriod(timePeriodCollection.Start, timePeriodCollection.Duration);
        }

        public List<WorkDayWorkingTime> GetWorkDayWorkingTimes(DayOfWeek dayOfWeek)
        {
            // WeekDays is indexed by (int)DayOfWeek, so it must hold exactly seven entries ordered
            // Sunday (0) to Saturday (6). ParseWeekDays builds it in that order; a list passed to
            // the (id, weekDays, name) constructor must follow the same order.
            var wd = WeekDays[(int)dayOfWeek];
            if(wd.WorkingTimes.Count>0)
                return wd.WorkingTimes;

            // A working day with no explicit ranges counts as a full 0–24 hour day.
            return new List<WorkDayWorkingTime>{new WorkDayWorkingTime(TimeSpan.FromHours(0),TimeSpan.FromHours(24))};
        }

        public bool IsHoliday(DateTime date)
        {
            var wd = WeekDays[(int)date.DayOfWeek];
            // The list is null only for instances made by the protected constructor. In that case
            // only the weekday definition decides.
            if(_holidayList == null)
                return !wd.IsWorkingDay;

            // Holiday lookup uses date.Date, so the time of day never affects the result.
            return !wd.IsWorkingDay || _holidayList.Contains(date.Date);
        }

        public static WorkTimeSchedule CreateSchedule(string scheduleDefitionString)
        {
            Calendar cal = new Calendar(scheduleDefitionString);
            return CreateSchedule(cal);
        }

        private void CreateCalendarFromScheduleString(string scheduleDefitionString)
        {

            // Only the text between the first and second "HOL" is read as holidays, and the match
            // is case-sensitive. Trimming ' ' and ';' lets both "HOL20100101" and "HOL 20100101;"
            // parse.
            string[] calendarParts = scheduleDefitionString.Split(new string[] { "HOL" }, StringSplitOptions.None);
            string[] scheduleDays = null;

            if (scheduleDefitionString.Contains("HOL"))
                scheduleDays = calendarParts[1].Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });

            string dayString = string.Empty;
            if (scheduleDays != null)
            {
                try
                {
                    foreach (string d in scheduleDays)
                    {
                        // This keeps the failing entry for the error message. The original
                        // exception is replaced, so its own message is lost.
                        dayString = d;
                        _holidayList.Add(ExceptionDay.ParseExceptionDay(d));
                    }
                }
                catch (Exception)
                {
                    throw new Exception("Invalid " + dayString + " Date value encountered in this Calendar definition string: " + scheduleDefitionString);
                }
            }
        }

        private List<WeekDay> CreateWeekDayList(string scheduleDefitionString)
        {
            string[] calendarParts = scheduleDefitionString.Split(new string[] { "HOL" }, StringSplitOptions.None);
            return ParseWeekDays(calendarParts[0]);
        }

        public static List<WeekDay> ParseWeekDays(string weekDayString)
        {
            string[] days = weekDayString.Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });
            List<WeekDay> weekDays = new List<WeekDay>();
            for (int i = 0; i < 7; i++)
                weekDays.Add(new WeekDay(false));
            // Only an exactly empty string returns early with all seven days non-working.
            // Whitespace or ";" alone reaches the loop as "" and fails the length check.
            if (weekDayString == string.Empty)
                return weekDays;
            foreach (var d in days)
            {
                string dt = d.Trim();
                if (dt.Length < 3)
                    throw new Exception("Encoutered a day value string: '" + dt.ToString() + "' that is smaller than 3 days.");

                // Only the first three letters, in any case, name the day, and everything after
                // them is read as working times. "Monday 09:00:00 17:00:00" therefore tries to
                // parse "day" as a time and throws. If a day is repeated, the later entry
                // overwrites the earlier one.
                string dayString = dt.Substring(0, 3);
                switch (dayString.ToLower())
                {
                    case "sun":
                        // For "Sun" alone, Substring(3) is empty, so GetWorkingTimes returns a
                        // 0–24 hour day.
                        weekDays[0] = new WeekDay(true, GetWorkingTimes(dt.Substring(3)));
                        break;
                    case "mon":
                        weekDays[1] = new WeekDay(true, GetWorkingTimes(dt.Substring(3)));
                        break;
                    case "tue":
                        weekDays[2] = new WeekDay(true, GetWorkingTimes(dt.Substring(3)));
                        break;
                    case "wed":
                        weekDays[3] = new WeekDay(true, GetWorkingTimes(dt.Substring(3)));
                        break;
                    case "thu":
                        weekDays[4] = new WeekDay(true, GetWorkingTimes(dt.Substring(3)));
                        break;
                    case "fri":
                        weekDays[5] = new WeekDay(true, GetWorkingTimes(dt.Substring(3)));
                        break;
                    case "sat":
                        weekDays[6] = new WeekDay(true, GetWorkingTimes(dt.Substring(3)));
                        break;
                    default:
                        throw new Exception("Invalid day name encountered: '" + dayString + "'. Expected a day name of the form 'SUN', 'MON', etc.");
                }
            }
            return weekDays;
        }

        internal static List<WorkDayWorkingTime> GetWorkingTimes(string workingTimesString)
        {
            List<WorkDayWorkingTime> workTimes = new List<WorkDayWorkingTime>();
            if (string.IsNullOrEmpty(workingTimesString))
                workTimes.Add(new WorkDayWorkingTime(new TimeSpan(0, 0, 0), new TimeSpan(24, 0, 0)));
            else
            {
                // A fixed "en" culture keeps time parsing independent of the machine's regional
                // settings.
                System.Globalization.CultureInfo info = new System.Globalization.CultureInfo("en");
                workingTimesString = workingTimesString.Trim();
                string[] timeSpans = workingTimesString.Split(',');
                foreach (string timeSpanString in timeSpans)
                {
                    string t = timeSpanString.Trim();
                    // Start and end must be separated by exactly one space. "09:00:00  17:00:00"
                    // splits into ["09:00:00", "", "17:00:00"], and the empty second token fails
                    // to parse. Tokens after the second are ignored.
                    string[] from2to = t.Split(' ');
                    if (from2to.Length < 2)
                        throw new Exception("Expected 2 time span strings of the form '09:00:00 17:00:00'. Encountered string '" + t + "'");

                    TimeSpan tsStart;
                    if (!TimeSpan.TryParse(from2to[0], info.DateTimeFormat, out tsStart))
                        throw new Exception("Cannot parse working time string '" + from2to[0] + "'. Should be of the format 09:00:00.");

                    TimeSpan tsEnd;
                    if (!TimeSpan.TryParse(from2to[1], info.DateTimeFormat, out tsEnd))
                        throw new Exception("Cannot parse working time string '" + from2to[1] + "'. Should be of the format 09:00:00.");

                    // End must be strictly later than start, so zero-length ranges and ranges
                    // crossing midnight are rejected.
                    if (tsEnd <= tsStart)
                        throw new Exception(string.Format("Error in '{0}' syntax. The end time for a day is earlier than the start time.", workingTimesString));

                    workTimes.Add( new WorkDayWorkingTime(tsStart,tsEnd));
                }
            }
            return workTimes;
        }

        private string getWorkingTimesString(List<WorkDayWorkingTime> WorkingTimes)
        {
            string retVal = string.Empty;
            foreach (var t in WorkingTimes)
            {
                retVal += t.ToString() + ",";
            }
            return retVal.TrimEnd(new char[] { ',' });
        }

        /// <summary>
        /// Days are written Sunday to Saturday in upper case, which ParseWeekDays accepts because
        /// it ignores case. Non-working days are omitted, and the parser also treats them as
        /// non-working.
        /// </summary>
        public override string ToString()
        {
            string retVal = string.Empty;

            for (int i = 0; i < _weekDays.Count; i++)
            {
                var wt = _weekDays[i];
                if (wt.IsWorkingDay)
                {
                    switch (i)
                    {
                        case 0:
                            retVal += "SUN " + getWorkingTimesString(wt.WorkingTimes) + ";";
                            break;
                        case 1:
                            retVal += "MON " + getWorkingTimesString(wt.WorkingTimes) + ";";
                            break;
                        case 2:
                            retVal += "TUE " + getWorkingTimesString(wt.WorkingTimes) + ";";
                            break;
                        case 3:
                            retVal += "WED " + getWorkingTimesString(wt.WorkingTimes) + ";";
                            break;
                        case 4:
                            retVal += "THU " + getWorkingTimesString(wt.WorkingTimes) + ";";
                            break;
                        case 5:
                            retVal += "FRI " + getWorkingTimesString(wt.WorkingTimes) + ";";
                            break;
                        case 6:
                            retVal += "SAT " + getWorkingTimesString(wt.WorkingTimes) + ";";
                            break;
                    }
                }
            }
            if (_holidayList.Count > 0)
            {
                retVal += "HOL ";
                foreach (var t in _holidayList)
                {
                    retVal += t.ToString() + ";";
                }
                // The trailing ';' is removed only when holidays follow. Otherwise the string ends
                // with the last day's ';', which ParseWeekDays trims when reading it back.
                retVal = retVal.TrimEnd(new char[] { ';' });
            }
            return retVal;
        }

        #endregion
    }
}
