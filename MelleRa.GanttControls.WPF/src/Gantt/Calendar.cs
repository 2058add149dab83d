namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Data;

    using MelleRa.Windows.Controls.Gantt.Utils;

    public class Calendar
    {
        //A collection of WeekDays populated from the string
        private ReadOnlyCollection<WeekDay> _weekDays;

        //A List of holiday dates populated from the string
        public ExceptionList _holidayList;

        private int id;

        private WorkTimeSchedule _schedule;

        /// <summary>
        /// Base protected constructor for Calendar for production of derived collections
        /// </summary>
        protected Calendar()
        {
        }

        /// <summary>
        /// Constructor overload for use of the scheduling engine - user only supplies a string
        /// </summary>
        /// <param name="scheduleString">String containing the calendar to be parsed</param>
        public Calendar(string scheduleString)
        {
            _holidayList = new ExceptionList();

            // Week days are parsed before the holidays, and a bad week day throws before any
            // holiday is read.
            _weekDays       = new ReadOnlyCollection<WeekDay>(CreateWeekDayList(scheduleString));

            CreateCalendarFromScheduleString(scheduleString);

            // This is an unknown calendar object that is not persisted.
            id = -1;
            Name = string.Empty;
        }

        /// <summary>
        /// Constructor overload for use of the scheduling engine - so user only supplies a string with the name of the calendar
        /// </summary>
        /// <param name="scheduleString">String containing the calendar to be parsed</param>
        /// <param name="CalendarName">String with the name of the claendar</param>
        public Calendar(string CalendarName, string scheduleString) : this(scheduleString)
        {
            Name = CalendarName;
        }

        /// <summary>
        /// Constructor overload to build a calendar with weekday data
        /// </summary>
        /// <param name="id">ID of the calendar</param>
        /// <param name="weekDays">Collection of seven weekdays</param>
        /// <param name="name">Name for calendar</param>
        public Calendar(int id, List<WeekDay> weekDays, string name)
        {
            this._weekDays      = new ReadOnlyCollection<WeekDay>(weekDays);
            this._holidayList   = new ExceptionList();
            this.id = id;
            this.Name = name;
        }

        /// <summary>
        /// List of holiday dates
        /// </summary>
        public ReadOnlyLookUpList<DateTime, ExceptionDay> HolidayList
        {
            get
            {
                return new ReadOnlyLookUpList<DateTime,ExceptionDay>(this._holidayList);
            }
        }

        /// <summary>
        /// The name of the calendar
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Colleciton of readonly seven weekdays
        /// </summary>
        public ReadOnlyCollection<WeekDay> WeekDays
        {
            get
            {
                return _weekDays;
            }
            protected set
            {
                _weekDays = value;
            }
        }

        /// <summary>
        /// The ID of the calendar
        /// </summary>
        public int ID
        {
            get
            {
                return this.id;
            }
            protected set
            {
                id = value;
            }
        }

        public WorkTimeSchedule Schedule
        {
            get
            {
                if (_schedule == null)
                {
                    // The schedule is built once and cached; WeekDays can still be replaced by a
                    // derived class later.
                    _schedule = Calendar.CreateSchedule(this);
                }

                return _schedule;
            }
        }

        public static WorkTimeSchedule CreateSchedule(Calendar calendar)
        {
            return new WorkTimeSchedule(calendar.Name,
                delegate(DateTime date)
                {
                    return (calendar.GetWorkingTimes(date));
                }
            );
        }

        public TimePeriodCollection GetWorkingTimes(DateTime date)
        {
            WeekDay wDay = this.WeekDays[(int)date.DayOfWeek];

            // Null, not an empty collection, marks a day with no work.
            if (this.IsHoliday(date))
            {
                return null;
            }

            TimePeriodCollection periods = new TimePeriodCollection();

            foreach (WorkDayWorkingTime wtime in GetWorkDayWorkingTimes(date.DayOfWeek))
            {
                periods.Add(new TimePeriod(date.Date + wtime.From, date.Date + wtime.To));
            }

            return periods;
        }

        /// <summary>
        /// Gets the working times for a DayOfWeek.
        /// </summary>
        /// <param name="dayOfWeek">DayOfWeek value</param>
        /// <returns>Returns working times as defined in the calendar for this 
        /// DayOfWeek value.</returns>
        public List<WorkDayWorkingTime> GetWorkDayWorkingTimes(DayOfWeek dayOfWeek)
        {
            WeekDay wDay = WeekDays[(int) dayOfWeek];

            if(wDay.WorkingTimes.Count>0)
                return wDay.WorkingTimes;
            // A day with no listed times is treated as working all day, from 0 to 24 hours.
            return new List<WorkDayWorkingTime>(){new WorkDayWorkingTime(TimeSpan.FromHours(0),TimeSpan.FromHours(24))};
        }


        public bool IsHoliday(DateTime date)
        {
            WeekDay wDay = this.WeekDays[(int)date.DayOfWeek];

            // Only the protected constructor leaves the holiday list null; derived classes may
            // rely on this.
            if (_holidayList == null)
            {
                return (!wDay.IsWorkingDay);
            }

            // Return true if weekday is not a work day, or if date is on the holiday list
            return (!wDay.IsWorkingDay || this._holidayList.Contains(date.Date));
        }

        /// <summary>
        /// Static method for parsing a calendar definition string to a work time schedule
        /// </summary>
        /// <param name="scheduleDefitionString">String with the definition of the calendar</param>
        /// <returns>A schedule object</returns>
        public static WorkTimeSchedule CreateSchedule(string scheduleDefitionString)
        {
            return Calendar.CreateSchedule(new Calendar(scheduleDefitionString));
        }

        private void CreateCalendarFromScheduleString(string scheduleDefitionString)
        {
            //Split into the two parts, the working days before HOL and the holidays afterwards
            string[] holidays = null;
            // Everything before "HOL" is week days and everything after it is holidays; text after
            // a second "HOL" is ignored.
            string[] weekDayStrings = scheduleDefitionString.Split(new string[] { "HOL" }, StringSplitOptions.None);

            //We dont need this part
            string[] weekdays = weekDayStrings[0]
                .Trim(new char[] { ' ', ';' })
                .Split(new char[] { ';' });

            //If the HOL substring exists then there are some holiday dates
            if (scheduleDefitionString.Contains("HOL"))
            {
                holidays = weekDayStrings[1]
                    .Trim(new char[] { ' ', ';' })
                    .Split(new char[] { ';' });
            }

            string exceptionName = string.Empty;

            if (holidays != null)
            {
                try
                {
                    foreach (string holidayItem in holidays)
                    {
                        // Kept so the error message can name the entry that failed.
                        exceptionName = holidayItem;
                        // A holiday with a name containing ':' parses to null and is added as
                        // null, which then throws in LookUpList.
                        this._holidayList.Add(ExceptionDay.ParseExceptionDay(holidayItem));
                    }
                }
                catch (Exception)
                {
                    throw new Exception("Invalid " + exceptionName + " Date value encountered in this Calendar definition string: " + scheduleDefitionString);
                }
            }
        }

        private List<WeekDay> CreateWeekDayList(string scheduleDefitionString)
        {
            return ParseWeekDays(scheduleDefitionString.Split(new string[] { "HOL" }, StringSplitOptions.None)[0]);
        }

        public static List<WeekDay> ParseWeekDays(string weekDayString)
        {
            string[] days = weekDayString.Trim(new char[] { ' ', ';' }).Split(new char[] { ';' });
            List<WeekDay> weekDays = new List<WeekDay>();

            for (int i = 0; i < 7; i++)
            {
                // Every day starts as non-working, so only the days listed become working days.
                weekDays.Add(new WeekDay(false));
            }

            if (weekDayString == string.Empty)
            {
                return weekDays;
            }

            foreach (string wdayString in days)
            {
                string dateToken = wdayString.Trim();

                if (dateToken.Length < 3)
                {
                    throw new Exception("Encoutered a day value string: '" + dateToken.ToString() + "' that is smaller than 3 days.");
                }

                string dayString = (string)dateToken.Substring(0, 3);

                switch (dayString.ToLower())
                {
                    case "sun":
                        // The text after the three letters is the time list; an empty rest gives a
                        // full working day.
                        weekDays[(int)DayOfWeek.Sunday] = new WeekDay(true, Calendar.GetWorkingTimes(dateToken.Substring(3)));
                        break;

                    case "mon":
                        weekDays[(int)DayOfWeek.Monday] = new WeekDay(true, Calendar.GetWorkingTimes(dateToken.Substring(3)));
                        break;

                    case "tue":
                        weekDays[(int)DayOfWeek.Tuesday] = new WeekDay(true, Calendar.GetWorkingTimes(dateToken.Substring(3)));
                        break;

                    case "wed":
                        weekDays[(int)DayOfWeek.Wednesday] = new WeekDay(true, Calendar.GetWorkingTimes(dateToken.Substring(3)));
                        break;

                    case "thu":
                        weekDays[(int)DayOfWeek.Thursday] = new WeekDay(true, Calendar.GetWorkingTimes(dateToken.Substring(3)));
                        break;

                    case "fri":
                        weekDays[(int)DayOfWeek.Friday] = new WeekDay(true, Calendar.GetWorkingTimes(dateToken.Substring(3)));
                        break;

                    case "sat":
                        weekDays[(int)DayOfWeek.Saturday] = new WeekDay(true, Calendar.GetWorkingTimes(dateToken.Substring(3)));
                        break;

                    default:
                        throw new Exception("Invalid day name encountered: '" + dayString + "'. Expected a day name of the form 'SUN', 'MON', etc.");
                }
            }

            return weekDays;
        }

        internal static List<WorkDayWorkingTime> GetWorkingTimes(string workingTimesString)
        {   
            List<WorkDayWorkingTime> workingTimeList = new List<WorkDayWorkingTime>();

            if (string.IsNullOrEmpty(workingTimesString))
            {
                // Without a time span the whole day (00:00:00 1.00:00:00)
                // is taken as working time.
                workingTimeList.Add(new WorkDayWorkingTime(new TimeSpan(0, 0, 0), new TimeSpan(24, 0, 0)));

                return workingTimeList;
            }

            // A fixed culture makes time parsing the same on any machine.
            CultureInfo culture = new CultureInfo("en");

            // There can be more than one working time, separated by commas.
            workingTimesString = workingTimesString.Trim();
            string[] workTimes  = workingTimesString.Split(new char[] { ',' });
            
            foreach(string workime in workTimes)
            {
                string worktimeItem = workime.Trim();
                // Each entry needs exactly a start and an end separated by one space, e.g.
                // "09:00:00 17:00:00"; extra parts are ignored.
                string[] fromTo     = worktimeItem.Split(new char[] { ' ' });

                if (fromTo.Length < 2)
                {
                    throw new Exception("Expected 2 time span strings of the form '09:00:00 17:00:00'. Encountered string '" + worktimeItem + "'");
                }

                TimeSpan from;
                if (!TimeSpan.TryParse(fromTo[0], culture.DateTimeFormat, out from))
                {
                    throw new Exception("Cannot parse working time string '" + fromTo[0] + "'. Should be of the format 09:00:00.");
                }

                TimeSpan to;
                if (!TimeSpan.TryParse(fromTo[1], culture.DateTimeFormat, out to))
                {
                    throw new Exception("Cannot parse working time string '" + fromTo[1] + "'. Should be of the format 09:00:00.");
                }

                // An end of "1.00:00:00" (24 hours) is allowed, so a span can reach midnight of
                // the next day.
                if (to <= from)
                {
                    throw new Exception(string.Format("Error in '{0}' syntax. The end time for a day is earlier than the start time.",workingTimesString));
                }

                workingTimeList.Add(new WorkDayWorkingTime(from, to));
            }

            return workingTimeList;
        }

        private string getWorkingTimesString(List<WorkDayWorkingTime> WorkingTimes)
        {   
            string result = string.Empty;

            foreach (WorkDayWorkingTime wTime in WorkingTimes)
            {
                result += wTime.ToString() + ",";
            }

            return result.TrimEnd(new char[]{','});

        }

        public override string ToString()
        {
            string defString = string.Empty;

            for (int i = 0; i < this._weekDays.Count; i++)
            {
                WeekDay dayDescriptor = this._weekDays[i];

                if (dayDescriptor.IsWorkingDay)
                {
                    switch (i)
                    {
                        case 0:
                            defString += "SUN " + getWorkingTimesString(dayDescriptor.WorkingTimes) + ";";
                            break;

                        case 1:
                            defString += "MON " + getWorkingTimesString(dayDescriptor.WorkingTimes) + ";";
                            break;
                           
                        case 2:
                            defString += "TUE " + getWorkingTimesString(dayDescriptor.WorkingTimes) + ";";
                            break;

                        case 3:
                            defString += "WED " + getWorkingTimesString(dayDescriptor.WorkingTimes) + ";";
                            break;

                        case 4:
                            defString += "THU " + getWorkingTimesString(dayDescriptor.WorkingTimes) + ";";
                            break;

                        case 5:
                            defString += "FRI " + getWorkingTimesString(dayDescriptor.WorkingTimes) + ";";
                            break;

                        case 6:
                            defString += "SAT " + getWorkingTimesString(dayDescriptor.WorkingTimes) + ";";
                            break;

                        default:
                            break;
                    }
                }
            }

            if (this._holidayList.Count > 0)
            {
                // No space after the last holiday separator, because the final ';' is trimmed.
                defString += "HOL ";

                foreach (ExceptionDay holidate in this._holidayList)
                {
                    defString += holidate.ToString() + ";";
                }

                defString = defString.TrimEnd(new char[] { ';' });
            }

            return defString;
        }
    }

    /// <summary>
    /// A binding convert between a string and a work time schedule.
    /// 
    /// For the converter to work, the binding should look like this:
    ///   { Binding MyString,
    ///       Converter={StaticResource StrToScheduleConverter}},
    /// </summary>
    public class StringToWorkTimeScheduleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string scheduleDef = (string)value;

            if (string.IsNullOrEmpty(scheduleDef))
            {
                return null;
            }

            return Calendar.CreateSchedule(scheduleDef);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
