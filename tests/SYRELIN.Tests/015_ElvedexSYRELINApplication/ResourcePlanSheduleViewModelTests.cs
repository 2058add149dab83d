using System;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class ResourcePlanSheduleViewModelTests
    {
        /// <summary>
        /// Job 4.3: a resource calendar read from the plan comes back unchanged in the plan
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
    }
}
