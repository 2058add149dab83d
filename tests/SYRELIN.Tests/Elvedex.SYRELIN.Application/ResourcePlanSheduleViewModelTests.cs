using System;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class ResourcePlanSheduleViewModelTests
    {
        /// <summary>
        /// A resource calendar read from the plan comes back unchanged in the plan
        /// calendar, and edits made on a dialog copy reach the row only through UpdateFromClone.
        /// </summary>
        [Fact]
        public void CalendarRoundTripsAndDialogCopyIsIndependent()
        {
            var model = new ResourcePlanShedule(WorkingDay.CreateDefaultWorkingWeek())
            {
                ResourceId = new ResourceId(3, ResourceRole.Resource),
                Mode = SheduleMode.LoadPercent,
                LoadPercent = 50,
                WageRate = 12.5,
                IsCustomSchedule = true
            };
            var row = new ResourcePlanSheduleViewModel(model);

            var saved = row.GetResourcePlanShedule();
            Assert.Equal(SheduleMode.LoadPercent, saved.Mode);
            Assert.Equal(50, saved.LoadPercent);
            Assert.Equal(12.5, saved.WageRate);
            Assert.True(saved.IsCustomSchedule);
            Assert.Equal(model.WorkingDays.Select(d => (d.Day, d.WorkTime)), saved.WorkingDays.Select(d => (d.Day, d.WorkTime)));
            Assert.Null(saved.ExceptionSchedule);

            var copy = (ResourcePlanSheduleViewModel)row.Clone();
            copy.LoadPercent = 80;
            copy.WorkingDays[0].WorkTime = 1;
            Assert.Equal(50, row.LoadPercent);
            Assert.NotEqual(1, row.WorkingDays[0].WorkTime);

            row.UpdateFromClone(copy);
            Assert.Equal(80, row.GetResourcePlanShedule().LoadPercent);
            Assert.Equal(1, row.GetResourcePlanShedule().WorkingDays[0].WorkTime);
        }

        /// <summary>
        /// Calendars of two resources edited together in the dialog have valid working
        /// days and are saved in working mode, as the dialog shows them.
        /// </summary>
        [Fact]
        public void CalendarsEditedTogetherAreSavedInWorkingMode()
        {
            var rows = new[] { 3, 4 }.Select(id => new ResourcePlanSheduleViewModel(new ResourcePlanShedule(WorkingDay.CreateDefaultWorkingWeek())
            {
                ResourceId = new ResourceId(id, ResourceRole.Resource),
                Mode = SheduleMode.Working
            })).ToList();
            var dialog = new ResourcesCalendarDialogViewModel(rows);

            Assert.Equal(string.Empty, dialog[nameof(ResourcesCalendarDialogViewModel.IsValidWorkingDays)]);
            dialog.SaveResourceSchedules();

            Assert.All(dialog.ResourceSchedules, schedule => Assert.Equal(SheduleMode.Working, schedule.GetResourcePlanShedule().Mode));
        }
    }
}
