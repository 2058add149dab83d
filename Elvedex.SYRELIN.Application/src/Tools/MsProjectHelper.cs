/*
 * Builds and edits parts of an MS Project XML document whose element names are written in the
 * {namespace}localName form. It can add a base calendar built from a plan schedule's week days and
 * temporary exceptions, and add per-resource calendars that refer back to it. It can also look up
 * top-level elements and assignments and append start, finish and progress data from a
 * WorkViewModel. Every lookup goes through the children of the document's root element, so the
 * document must already have a root. AddBaseCalendar should run before AddResourceCalendar,
 * because resource calendars point to BaseCalendarUID 1 and number themselves from the calendars
 * already present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Application.Tools
{
    public static class MsProjectHelper
    {
        /// <summary>
        /// Prefix for every element name built here; joined with a local name it forms the expanded
        /// XName that LINQ to XML converts from a string.
        /// </summary>
        public static string ProjectNamespace = @"{http://schemas.microsoft.com/project}";

        public static void AddBaseCalendar(XDocument document, PlanShedule planSchedule)
        {
            var calendarsElementName = ProjectNamespace + "Calendars";
            // Only direct children of the root are searched; if there is no Calendars element,
            // nothing is added.
            var elementCalendars =
                document.Elements().FirstOrDefault().Elements().FirstOrDefault(e => e.Name == calendarsElementName);
            if (elementCalendars != null)
            {
                var baseCalendar = new XElement(ProjectNamespace + "Calendar");
                // The base calendar always gets UID 1, which AddResourceCalendar uses as
                // BaseCalendarUID.
                baseCalendar.Add(new XElement(ProjectNamespace + "UID", "1"));
                baseCalendar.Add(new XElement(ProjectNamespace + "Name", "Standard"));
                baseCalendar.Add(new XElement(ProjectNamespace + "IsBaseCalendar", "1"));
                baseCalendar.Add(new XElement(ProjectNamespace + "BaseCalendarUID", "-1"));
                var weekDays = new XElement(ProjectNamespace + "WeekDays");
                foreach (var workingDay in planSchedule.WorkingDays)
                {
                    if (workingDay.WorkTime > 0)
                    {
                        // Days longer than 16 hours start at midnight and the others at 08:00. For
                        // example, WorkTime 8 gives 08:00 to 16:00, and WorkTime 20 gives 00:00 to
                        // 20:00.
                        var fromTime = new TimeSpan(0, workingDay.WorkTime > 16 ? 0 : 8, 0, 0);
                        var toHours = fromTime.Hours + workingDay.WorkTime;
                        // Any end of 24 or more becomes 0, written as midnight. For example,
                        // WorkTime 16 gives 8 + 16 = 24, which becomes 00:00:00.
                        if (toHours >= 24)
                        {
                            toHours = 0;
                        }
                        var toTime = TimeSpan.FromHours(toHours);
                        weekDays.Add(CreateWeekDay((int) workingDay.Day, true, fromTime, toTime));
                    }
                    else
                    {
                        weekDays.Add(CreateWeekDay((int) workingDay.Day, false));
                    }
                }
                baseCalendar.Add(weekDays);

                // Exceptions are written only when at least one temporary period exists.
                if(planSchedule.ExceptionSchedule != null && planSchedule.ExceptionSchedule.TemporaryWorkTime.Count > 0)
                {
                    baseCalendar.Add(CreateExceptions(planSchedule.ExceptionSchedule.TemporaryWorkTime));
                }

                elementCalendars.Add(baseCalendar);
            }
        }

        public static int AddResourceCalendar(XDocument document, Resource resource)
        {
            var calendarsElementName = ProjectNamespace + "Calendars";
            var elementCalendars =
                document.Elements().FirstOrDefault().Elements().FirstOrDefault(e => e.Name == calendarsElementName);
            if (elementCalendars != null)
            {
                var resourceCalendar = new XElement(ProjectNamespace + "Calendar");
                // The UID is the count of all child nodes of Calendars plus one, so with only the
                // base calendar present the first resource calendar gets 2.
                var uid = elementCalendars.Nodes().Count() + 1;
                resourceCalendar.Add(new XElement(ProjectNamespace + "UID", uid.ToString()));
                resourceCalendar.Add(new XElement(ProjectNamespace + "Name", resource.Name));
                resourceCalendar.Add(new XElement(ProjectNamespace + "IsBaseCalendar", "0"));
                resourceCalendar.Add(new XElement(ProjectNamespace + "IsBaselineCalendar", "0"));
                resourceCalendar.Add(new XElement(ProjectNamespace + "BaseCalendarUID", "1"));

                elementCalendars.Add(resourceCalendar);

                // Returns the new UID; 0 means no Calendars element was found and nothing was
                // added.
                return uid;
            }

            return 0;
        }

        public static XElement GetXElement(XDocument document, string xName)
        {
            // Uses the same namespace as ProjectNamespace; returns null when the root has no child
            // with this name.
            var elementName = "{http://schemas.microsoft.com/project}" + xName;
            var needeedXElement =
                document.Elements().FirstOrDefault().Elements().FirstOrDefault(e => e.Name == elementName);

            return needeedXElement;
        }

        /// <summary>
        /// Scans the direct children of element and returns the first one whose TaskUID text equals
        /// id written as a decimal string, or null if none matches.
        /// </summary>
        public static XElement GetAssigmentByTaskUID(XElement element, int id)
        {
            foreach (XElement assigmentElement in element.Elements())
            {
                var xTaskUID = assigmentElement.Elements().FirstOrDefault(e => e.Name == "{http://schemas.microsoft.com/project}TaskUID");
                if (xTaskUID != null && xTaskUID.Value == id.ToString())
                {
                    return assigmentElement;
                }
            }

            return null;
        }
        /// <summary>
        /// Only appends child elements, so calling it twice on one assignment adds duplicates;
        /// Finish and Stop both receive EndTime.
        /// </summary>
        public static void UpdateAssignment(XElement assigment, WorkViewModel work)
        {
            assigment.Add(new XElement(ProjectNamespace + "Start", work.StartTime));
            assigment.Add(new XElement(ProjectNamespace + "Finish", work.EndTime));
            assigment.Add(new XElement(ProjectNamespace + "Stop", work.EndTime));
            if (work.RealStartTime.HasValue)
            {
                assigment.Add(new XElement(ProjectNamespace + "ActualStart", work.RealStartTime));
            }
            if (work.RealEndTime.HasValue)
            {
                assigment.Add(new XElement(ProjectNamespace + "ActualFinish", work.RealEndTime));
            }
            if (work.RealEffort.HasValue)
            {
                // Writes an ISO 8601 style duration from whole total hours plus the minute and
                // second components. For example, 1 day 2:30:15 becomes PT26H30M15S.
                var duration = string.Format(@"PT{0}H{1}M{2}S", (int) work.RealEffort.Value.TotalHours, work.RealEffort.Value.Minutes, work.RealEffort.Value.Seconds);
                assigment.Add(new XElement(ProjectNamespace + "ActualDuration", duration));
            }
            // A zero or negative percent is left out.
            if (work.ComplitePercent > 0)
            {
                assigment.Add(new XElement(ProjectNamespace + "PercentWorkComplete", work.ComplitePercent));
            }
        }

        private static XElement CreateWeekDay(int dayType, bool isDayWorking, TimeSpan? fromTime = null, TimeSpan? toTime = null)
        {
            var weekDay = new XElement(ProjectNamespace + "WeekDay");
            // The day value is shifted up by one, so enum value 0 is written as DayType 1.
            weekDay.Add(new XElement(ProjectNamespace + "DayType", dayType + 1));
            // Convert.ToInt16 turns the flag into 1 or 0.
            weekDay.Add(new XElement(ProjectNamespace + "DayWorking", Convert.ToInt16(isDayWorking)));
            if (isDayWorking)
            {
                // For working days both times must be supplied, because .Value on a null TimeSpan?
                // throws InvalidOperationException.
                weekDay.Add(CreateWorkingTimes(fromTime.Value, toTime.Value));
            }

            return weekDay;
        }

        private static XElement CreateWorkingTimes(TimeSpan fromTime, TimeSpan toTime)
        {
            var workingTimes = new XElement(ProjectNamespace + "WorkingTimes");
            var workingTime = new XElement(ProjectNamespace + "WorkingTime");
            // TimeSpan.ToString gives the hh:mm:ss form, for example 08:00:00.
            workingTime.Add(new XElement(ProjectNamespace + "FromTime", fromTime.ToString()));
            workingTime.Add(new XElement(ProjectNamespace + "ToTime", toTime.ToString()));

            workingTimes.Add(workingTime);

            return workingTimes;
        }

        private static XElement CreateTimePeriod(DateTime fromDate, DateTime toDate)
        {
            var workingTimes = new XElement(ProjectNamespace + "TimePeriod");
            // The "s" format is the sortable yyyy-MM-ddTHH:mm:ss pattern without a time zone.
            workingTimes.Add(new XElement(ProjectNamespace + "FromDate", fromDate.ToString("s")));
            workingTimes.Add(new XElement(ProjectNamespace + "ToDate", toDate.ToString("s")));

            return workingTimes;
        }

        private static XElement CreateExceptions(List<TemporaryPeriod> exceptionPeriods)
        {
            var exceptions = new XElement(ProjectNamespace + "Exceptions");

            foreach (var exceptionPeriod in exceptionPeriods)
            {
                var exception = new XElement(ProjectNamespace + "Exception");
                // Each temporary period becomes its own single-occurrence exception with the fixed
                // Name and Type values shown.
                exception.Add(new XElement(ProjectNamespace + "EnteredByOccurrences", "1"));
                exception.Add(CreateTimePeriod(exceptionPeriod.StartTime, exceptionPeriod.EndTime));
                exception.Add(new XElement(ProjectNamespace + "Occurrences", "1"));
                exception.Add(new XElement(ProjectNamespace + "Name", "2"));
                exception.Add(new XElement(ProjectNamespace + "Type", "1"));
                // A positive WorkTime marks the exception as a working day with hours; otherwise
                // it is written as non-working with no WorkingTimes.
                bool isException = exceptionPeriod.WorkTime > 0;
                exception.Add(new XElement(ProjectNamespace + "DayWorking", Convert.ToInt16(isException)));
                if(isException)
                {
                    // Uses the same start rule as week days: 08:00 unless more than 16 hours are
                    // worked.
                    var fromTime = new TimeSpan(0, exceptionPeriod.WorkTime > 16 ? 0 : 8, 0, 0);
                    var toHours = fromTime.Hours + exceptionPeriod.WorkTime;
                    // Unlike the week days, only values within SyrelinDurationAccurancy of 24 wrap to
                    // midnight. For example, 8 + 16 gives 00:00:00.
                    if (Math.Abs(toHours - 24) < TimeSpanExtensions.SyrelinDurationAccurancy)
                    {
                        toHours = 0;
                    }
                    var toTime = TimeSpan.FromHours(toHours);
                    exception.Add(CreateWorkingTimes(fromTime, toTime));
                }               
                exceptions.Add(exception);
            }


            return exceptions;
        }
    }
}
