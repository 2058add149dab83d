using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel.ResourceSheet;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    [Collection(nameof(ResourceCache))]
    public class ResourceShedulesViewModelTests
    {
        /// <summary>
        /// The global calendars dialog opens on the stored calendars; a calendar added
        /// in it gets a name of its own, a deletion the user refuses keeps the calendar, and on
        /// saving the list is stored in Pilot.
        /// </summary>
        [Fact]
        public async Task AddedCalendarIsStoredAndARefusedDeletionKeepsIt()
        {
            var pilot = await PilotServices.CreateAsync();
            var scheduleService = pilot.Get<IScheduleService>();
            var standard = new SheduleViewModel { Name = "Standard" };
            await scheduleService.SaveResourceWorkSchedulesAsync(new List<ResourceShedule> { standard.Model });

            var stored = await scheduleService.GetResourceWorkSchedulesAsync();
            var viewModel = new ResourceShedulesViewModel(ResourceCache.AllowedResourcesList,
                new ObservableCollection<SheduleViewModel>(stored.Select(schedule => new SheduleViewModel(schedule))), scheduleService);
            Assert.Equal("Standard", viewModel.SelectedShedule.Name);

            var added = new SheduleViewModel { Name = viewModel.SetUniqNameForSelectedShedule("Standard") };
            viewModel.Shedules.Add(added);
            Assert.Equal("Standard 1", added.Name);

            viewModel.SelectedShedule = added;
            viewModel.DeleteSheduleEvent += (sender, args) => args.Data = false;
            viewModel.OnDeleteShedule();
            Assert.Equal(2, viewModel.Shedules.Count);

            await viewModel.SaveSchedulesAsync();
            var saved = await scheduleService.GetResourceWorkSchedulesAsync();
            Assert.Equal(new[] { "Standard", "Standard 1" }, saved.Select(schedule => schedule.Name));
            Assert.Contains(saved, schedule => schedule.Id == added.Id);
        }

        /// <summary>
        /// On a database with no calendar yet the dialog opens with none selected, and the
        /// first calendar added in it is stored.
        /// </summary>
        [Fact]
        public async Task FirstCalendarIsAddedWhereThereIsNone()
        {
            var scheduleService = (await PilotServices.CreateAsync()).Get<IScheduleService>();
            var viewModel = new ResourceShedulesViewModel(ResourceCache.AllowedResourcesList,
                new ObservableCollection<SheduleViewModel>((await scheduleService.GetResourceWorkSchedulesAsync()).Select(schedule => new SheduleViewModel(schedule))), scheduleService);
            Assert.Null(viewModel.SelectedShedule);

            viewModel.Shedules.Add(new SheduleViewModel { Id = Guid.NewGuid(), Name = viewModel.SheduleName });
            await viewModel.SaveSchedulesAsync();

            Assert.Equal(new[] { viewModel.SheduleName }, (await scheduleService.GetResourceWorkSchedulesAsync()).Select(schedule => schedule.Name));
        }

        /// <summary>
        /// A period whose start is set to an earlier hour of its end day keeps its end,
        /// and the calendar's exceptions take it so.
        /// </summary>
        [Fact]
        public void PeriodStartOnItsEndDayKeepsTheEnd()
        {
            var period = new TemporaryPeriodViewModel { EndTime = new DateTime(2024, 3, 11, 18, 0, 0) };
            period.StartTime = new DateTime(2024, 3, 11, 9, 0, 0);

            ExceptionSchedule exceptions = new ObservableCollection<TemporaryPeriodViewModel> { period }.CreateExceptionSchedule();

            Assert.Equal(new DateTime(2024, 3, 11, 18, 0, 0), exceptions.TemporaryWorkTime.Single().EndTime);
        }

        [Fact]
        public async Task DeletingTheFirstCalendarSelectsTheNextOne()
        {
            var scheduleService = (await PilotServices.CreateAsync()).Get<IScheduleService>();
            var standard = new SheduleViewModel { Id = Guid.NewGuid(), Name = "Standard" };
            var shift = new SheduleViewModel { Id = Guid.NewGuid(), Name = "Shift" };
            var viewModel = new ResourceShedulesViewModel(ResourceCache.AllowedResourcesList,
                new ObservableCollection<SheduleViewModel> { standard, shift }, scheduleService);

            viewModel.SelectedShedule = standard;
            viewModel.OnDeleteShedule();

            Assert.Equal(new[] { shift }, viewModel.Shedules);
            Assert.Same(shift, viewModel.SelectedShedule);
        }
    }
}
