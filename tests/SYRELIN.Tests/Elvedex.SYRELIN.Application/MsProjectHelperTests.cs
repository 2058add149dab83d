/*
 * Tests the MS Project calendar export. Each test loads the embedded empty project, or builds a
 * bare document, and calls MsProjectHelper.AddBaseCalendar with a plan schedule; one test then
 * calls AddResourceCalendar per resource. The written Calendar elements are read back through the
 * project namespace and two lookup helpers. The base calendar is added first: it takes UID 1, and
 * the resource calendars point at it through BaseCalendarUID and take the UIDs after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.PilotIce.Services;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class MsProjectHelperTests
    {
        /// <summary>
        /// Every element of the project XML is in this namespace, so each lookup joins it with the
        /// local name; a bare local name would find nothing.
        /// </summary>
        private static readonly XNamespace Msp = "http://schemas.microsoft.com/project";

        /// <summary>
        /// The export (PlanViewModel.AddContentToProject) starts from the embedded empty project.
        /// </summary>
        private static XDocument LoadEmptyProject()
        {
            // The name must match the embedded resource exactly; for an unknown name the stream is
            // null and XDocument.Load throws instead of returning an empty document.
            using (var stream = typeof(MsProjectHelper).Assembly.GetManifestResourceStream("Elvedex.SYRELIN.Application.EmptyProject.xml"))
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>
        /// DayType counts Sunday as 1 through Saturday as 7, so DayOfWeek (Sunday is 0) is shifted
        /// by one: Friday, 5, is looked up as DayType 6. Single throws if the calendar lacks that
        /// day or repeats it.
        /// </summary>
        private static XElement WeekDay(XElement calendar, DayOfWeek day)
        {
            return calendar.Element(Msp + "WeekDays").Elements(Msp + "WeekDay")
                .Single(weekDay => (int)weekDay.Element(Msp + "DayType") == (int)day + 1);
        }

        /// <summary>
        /// Expects a WorkingTimes element and reads only its first WorkingTime; a missing FromTime
        /// or ToTime casts to null.
        /// </summary>
        private static (string From, string To) WorkingTime(XElement parent)
        {
            XElement time = parent.Element(Msp + "WorkingTimes").Element(Msp + "WorkingTime");
            return ((string)time.Element(Msp + "FromTime"), (string)time.Element(Msp + "ToTime"));
        }

        /// <summary>
        /// Export to MS Project: the plan's week becomes the "Standard" base calendar of
        /// the exported file; a working day starts at 08:00, a day over 16 hours at midnight, an
        /// end at 24:00 is written as midnight, and a day without hours is non-working.
        /// </summary>
        [Fact]
        public void PlanWeekBecomesTheStandardBaseCalendarOfTheExport()
        {
            XDocument document = LoadEmptyProject();
            var schedule = new PlanShedule { WorkingDays = WorkingDay.CreateDefaultWorkingWeek() };
            // Friday at 16 hours starts at 08:00 and ends at 08 + 16 = 24:00, written as 00:00:00.
            // Saturday at 20 hours is over 16, so it starts at midnight and ends at 20:00.
            schedule.WorkingDays.Single(day => day.Day == DayOfWeek.Friday).WorkTime = 16;
            schedule.WorkingDays.Single(day => day.Day == DayOfWeek.Saturday).WorkTime = 20;

            MsProjectHelper.AddBaseCalendar(document, schedule);

            XElement calendar = document.Root.Element(Msp + "Calendars").Elements(Msp + "Calendar").Single();
            Assert.Equal("1", (string)calendar.Element(Msp + "UID"));
            Assert.Equal("Standard", (string)calendar.Element(Msp + "Name"));
            Assert.Equal("1", (string)calendar.Element(Msp + "IsBaseCalendar"));
            // The schedule has no exception periods, so no Exceptions element is written at all.
            Assert.Null(calendar.Element(Msp + "Exceptions"));
            Assert.Equal(7, calendar.Element(Msp + "WeekDays").Elements().Count());
            Assert.Equal(("08:00:00", "16:00:00"), WorkingTime(WeekDay(calendar, DayOfWeek.Monday)));
            Assert.Equal(("08:00:00", "00:00:00"), WorkingTime(WeekDay(calendar, DayOfWeek.Friday)));
            Assert.Equal(("00:00:00", "20:00:00"), WorkingTime(WeekDay(calendar, DayOfWeek.Saturday)));
            // A day without hours is marked non-working and carries no WorkingTimes element, not
            // an empty one.
            XElement sunday = WeekDay(calendar, DayOfWeek.Sunday);
            Assert.Equal("0", (string)sunday.Element(Msp + "DayWorking"));
            Assert.Null(sunday.Element(Msp + "WorkingTimes"));
        }

        /// <summary>
        /// Exception periods of the plan calendar are exported as one-occurrence exceptions: a
        /// period without hours is non-working, one with hours gets its working time.
        /// </summary>
        [Fact]
        public void PlanExceptionsAreExportedWithTheirPeriodAndHours()
        {
            XDocument document = LoadEmptyProject();
            var schedule = new PlanShedule { WorkingDays = WorkingDay.CreateDefaultWorkingWeek(), ExceptionSchedule = new ExceptionSchedule() };
            // The first period has no hours, so it is exported as non-working. The second has 16
            // hours, so it runs from 08:00 to 24:00, written as 00:00:00.
            schedule.ExceptionSchedule.AddException(new DateTime(2024, 5, 1), new DateTime(2024, 5, 3));
            schedule.ExceptionSchedule.AddException(new DateTime(2024, 5, 4), new DateTime(2024, 5, 4, 23, 59, 0), 16);

            MsProjectHelper.AddBaseCalendar(document, schedule);

            // Descendants finds the exceptions wherever the export nests them, in document order,
            // which here is the order they were added.
            List<XElement> exceptions = document.Root.Descendants(Msp + "Exception").ToList();
            Assert.Equal(2, exceptions.Count);
            XElement holidays = exceptions[0];
            // The dates are written at midnight in the sortable ISO form, whatever the time of day
            // of the period's end.
            Assert.Equal("2024-05-01T00:00:00", (string)holidays.Element(Msp + "TimePeriod").Element(Msp + "FromDate"));
            Assert.Equal("2024-05-03T00:00:00", (string)holidays.Element(Msp + "TimePeriod").Element(Msp + "ToDate"));
            Assert.Equal("0", (string)holidays.Element(Msp + "DayWorking"));
            Assert.Null(holidays.Element(Msp + "WorkingTimes"));
            Assert.Equal("1", (string)exceptions[1].Element(Msp + "DayWorking"));
            Assert.Equal(("08:00:00", "00:00:00"), WorkingTime(exceptions[1]));
        }

        /// <summary>
        /// Each resource gets its own calendar based on the Standard one; the returned UID is what
        /// the export writes as the resource's CalendarUID.
        /// </summary>
        [Fact]
        public void ResourceCalendarsFollowTheBaseCalendarWithTheirOwnUid()
        {
            XDocument document = LoadEmptyProject();
            MsProjectHelper.AddBaseCalendar(document, new PlanShedule { WorkingDays = WorkingDay.CreateDefaultWorkingWeek() });

            int first = MsProjectHelper.AddResourceCalendar(document, new PilotResource(ResourceRole.Resource) { Name = "Иванов" });
            int second = MsProjectHelper.AddResourceCalendar(document, new PilotResource(ResourceRole.Resource) { Name = "Петров" });

            // The base calendar holds UID 1, so the two resource calendars get 2 and 3 in call
            // order; the last one keeps the resource's name as its own.
            Assert.Equal((2, 3), (first, second));
            XElement calendar = document.Root.Element(Msp + "Calendars").Elements(Msp + "Calendar").Last();
            Assert.Equal("3", (string)calendar.Element(Msp + "UID"));
            Assert.Equal("Петров", (string)calendar.Element(Msp + "Name"));
            Assert.Equal("0", (string)calendar.Element(Msp + "IsBaseCalendar"));
            Assert.Equal("1", (string)calendar.Element(Msp + "BaseCalendarUID"));
        }

        /// <summary>
        /// A document without a Calendars section gets no calendar, and the resource gets UID 0.
        /// </summary>
        [Fact]
        public void DocumentWithoutCalendarsGetsNoCalendars()
        {
            // Without a Calendars section, both calls write nothing, and the resource calendar's
            // UID comes back as 0 for the export to write as CalendarUID.
            var document = new XDocument(new XElement(Msp + "Project", new XElement(Msp + "Tasks")));

            MsProjectHelper.AddBaseCalendar(document, new PlanShedule { WorkingDays = WorkingDay.CreateDefaultWorkingWeek() });
            int uid = MsProjectHelper.AddResourceCalendar(document, new PilotResource(ResourceRole.Resource) { Name = "Иванов" });

            Assert.Equal(0, uid);
            Assert.Empty(document.Root.Descendants(Msp + "Calendar"));
        }
    }
}
