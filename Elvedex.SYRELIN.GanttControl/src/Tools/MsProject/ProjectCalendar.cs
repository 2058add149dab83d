/*
 * Reads project calendars from XML into scheduling objects for the Gantt model. The collection
 * indexes calendars by UID as they are added or removed. For a base calendar, the constructor
 * splits WeekDay elements into regular weekdays and dated exceptions, builds a Calendar from the
 * weekdays and wraps it with working and non-working exception lists. The work-time schedule is
 * built from that on first access and then reused. ProjectWeekDay and ProjectWorkDayWorkingTime
 * turn WeekDay and WorkingTime elements into the model's day and time-range types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Xml.Linq;
using MelleRa.GanttControls.HierarchicalModel;
using WeekDay = MelleRa.GanttControls.HierarchicalModel.WeekDay;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    public class ProjectCalendarCollection : ObservableCollection<ProjectCalendar>
    {
        private readonly Dictionary<int, ProjectCalendar> _dictCalendarsById = new Dictionary<int, ProjectCalendar>();
        public ProjectCalendar GetCalendarById(int id)
        {
            // A missing ID returns null instead of throwing, so callers must check the result.
            if (!_dictCalendarsById.ContainsKey(id))
            {
                return null;
            }
            return _dictCalendarsById[id];
        }
        

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectCalendar res in e.NewItems)
                {
                    // The indexer assignment lets a later calendar with the same ID replace the
                    // earlier one in the lookup without throwing.
                    _dictCalendarsById[res.ID] = res;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectCalendar res in e.OldItems)
                {
                    _dictCalendarsById.Remove(res.ID);
                }
            }

            base.OnCollectionChanged(e);
        }
    }

    public class ProjectCalendar
    {
        private readonly XElement _calendarElem;
        private readonly CalendarWithExceptions _calWithExceptions;
        private WorkTimeSchedule _schedule;
        
        internal ProjectCalendar(XElement calendar)
        {
            _calendarElem = calendar;
            ID = GetUID(_calendarElem);
            // Only base calendars get their days parsed. For other calendars _calWithExceptions
            // stays null, and only ID and the XML-backed properties carry data.
            if (IsBaseCalendar)
            { 
                var weekDays = _calendarElem.Element(Project.ProjectXMLNamespace + "WeekDays").Descendants(Project.ProjectXMLNamespace + "WeekDay");
                var weekDaysList = new List<WeekDay>();
                var workingDays = new ExceptionList();
                var nonWorkingDays = new ExceptionList();
                foreach (var day in weekDays)
                {
                    var dayType = GetWeekDay(day);
                    // A positive DayType marks a regular day of the week. Zero, including a
                    // missing DayType, marks an exception that covers a date range.
                    if (dayType > 0)
                    {
                        var wd = new ProjectWeekDay(day);
                        weekDaysList.Add(wd);
                    }
                    else
                    {
                        var isWorking = ProjectWeekDay.IsDayWorking(day);
                        var exceptionDays = GetDaysRangeInWeekDay(day);
                        var workingTimes = new List<WorkDayWorkingTime>();
                        // Here the WeekDay element itself is searched, and Descendants finds
                        // WorkingTime nodes at any depth below it, whereas ProjectWeekDay passes
                        // its WorkingTimes child.
                        ProjectWeekDay.ParseWorkingTimes(day, workingTimes);
                        foreach (var date in exceptionDays)
                        {
                            // Each date in the range gets its own exception day, keyed by its
                            // short date string and sharing the same working-time list; a range of
                            // the 1st to the 3rd yields three entries.
                            var exDay = new ExceptionDay(date.Date.ToShortDateString(), date, workingTimes);
                            if (isWorking)
                            {
                                workingDays.Add(exDay);
                            }
                            else
                            {
                                nonWorkingDays.Add(exDay);
                            }
                        }
                    }
                }

                var name = "Calendar ID: " + ID;
                var baseCal = new Calendar(ID, weekDaysList, name);
                var wDaysWithExceptions = new List<WeekDay>();
                // Seven Undefined placeholders, one per day of the week, go to
                // CalendarWithExceptions alongside the base calendar.
                for (int i = 0; i < 7; i++)
                {
                    wDaysWithExceptions.Add(WeekDay.Undefined);
                }
                _calWithExceptions = new CalendarWithExceptions(baseCal, wDaysWithExceptions, workingDays, nonWorkingDays);
            }
        }

        public int ID { get; }

        public WorkTimeSchedule Schedule
        {
            get
            {
                // The schedule is built lazily and cached. Since _calWithExceptions is readonly,
                // the cached schedule stays in step with it.
                if (_schedule == null)
                {
                    _schedule = CalendarWithExceptions.CreateWorkTimeSchedule(_calWithExceptions);
                }
                return _schedule;
            }
        }

        private int GetUID(XElement calElem)
        {
            var uidElem = calElem.Element(Project.ProjectXMLNamespace + "UID");
            if (uidElem != null)
            {
                // The explicit cast parses the element text as an int and throws if the text is
                // not a number. A missing UID gives -1.
                return (int)uidElem;
            }
            return -1;
        }

        private int GetWeekDay(XElement weekDayElem)
        {
            var dayTypeElem = weekDayElem.Element(Project.ProjectXMLNamespace + "DayType");
            if (dayTypeElem != null)
            {
                return (int)dayTypeElem;
            }
            return 0;
        }

        /// <summary>
        /// The do-while always adds FromDate, even when ToDate is not after it. ToDate's own day is
        /// included: a FromDate of the 1st and ToDate of the 3rd gives the 1st, 2nd and 3rd.
        /// </summary>
        private List<DateTime> GetDaysRangeInWeekDay(XElement weekDayElem)
        {
            var dates = new List<DateTime>();
            var timePeriodElem = weekDayElem.Element(Project.ProjectXMLNamespace + "TimePeriod");
            if (timePeriodElem == null)
            {
                return dates;
            }
            // Both FromDate and ToDate must be present, because casting a missing element to the
            // non-nullable DateTime throws. The loop compares only dates, so a ToDate time of day
            // does not cut off its last day.
            var fromDateElem = (DateTime)timePeriodElem.Element(Project.ProjectXMLNamespace + "FromDate");
            var toDateElem = (DateTime)timePeriodElem.Element(Project.ProjectXMLNamespace + "ToDate");

            var date = fromDateElem;
            do
            {
                dates.Add(date);
                date += TimeSpan.FromDays(1);
            } 
            while (date.Date <= toDateElem.Date);

            return dates;
        }

        public bool IsBaseCalendar
        {
            get
            {
                var ifBaseCal = _calendarElem.Element(Project.ProjectXMLNamespace + "IsBaseCalendar");
                // A missing IsBaseCalendar element counts as a base calendar. When present, its
                // text is read as an XML boolean, so "1" and "true" both mean yes.
                return ifBaseCal == null || (bool)ifBaseCal;
            }
        }

        public int BaseCalendarID
        {
            get
            {
                var baseElem = _calendarElem.Element(Project.ProjectXMLNamespace + "BaseCalendarUID");
                if (baseElem != null)
                {
                    // -1 stands for no base calendar when BaseCalendarUID is absent.
                    return (int)baseElem;
                }
                return -1;
            }
        }
    }

    public class ProjectWeekDay : WeekDay
    {
        private readonly XElement _weekDay;

        internal ProjectWeekDay(XElement weekDay)
        {
            _weekDay = weekDay;
            IsWorkingDay = IsDayWorking(_weekDay);

            ParseWorkingTimes(_weekDay.Element(Project.ProjectXMLNamespace + "WorkingTimes"), WorkingTimes);
        }

        public static bool IsDayWorking(XElement weekDayElem)
        {
            var isWorkingElem = weekDayElem.Element(Project.ProjectXMLNamespace + "DayWorking");
            if (isWorkingElem == null)
            {
                // A missing DayWorking element is treated as a working day.
                return true;
            }
            return (bool)isWorkingElem;
        }

        public static void ParseWorkingTimes(XElement elem, List<WorkDayWorkingTime> workingTimes)
        {
            if (elem != null)
            {
                var workTimes = elem.Descendants(Project.ProjectXMLNamespace + "WorkingTime");
                foreach (var wt in workTimes)
                {
                    var wdWorkTime = new ProjectWorkDayWorkingTime(wt);
                    // Each WorkingTime element yields exactly one range. Only the 00:00 to 00:00
                    // pair is rewritten, and a range such as 08:00 to 12:00 is kept as read.
                    if (wdWorkTime.From == TimeSpan.Zero && wdWorkTime.From == wdWorkTime.To)
                    {
                        // MSProject hack: 00:00 - 00:00 means that person works 24 hours
                        workingTimes.Add(new WorkDayWorkingTime(new TimeSpan(0,0,0), new TimeSpan(24,0,0)));
                    }
                    else
                    {
                        workingTimes.Add(wdWorkTime);    
                    }
                }
            }
        }
    }

    public class ProjectWorkDayWorkingTime : WorkDayWorkingTime
    {
        internal ProjectWorkDayWorkingTime(XElement workTime)
        {
            var startTimeElem = workTime.Element(Project.ProjectXMLNamespace + "FromTime");
            From = Utils.ToTimeOfDay((string)startTimeElem);
            var endTimeElem = workTime.Element(Project.ProjectXMLNamespace + "ToTime");
            To = Utils.ToTimeOfDay((string)endTimeElem);
        }
        
    }
}
