using System;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// Correcting a plan to a date.
    /// </summary>
    [Collection(nameof(ResourceCache))]
    public class CorrectDialogViewModelTests
    {
        /// <summary>
        /// Works not yet started move to the correction date, a started work that would end before
        /// it is stretched to the end of that day, and a finished work keeps its dates.
        /// </summary>
        [Fact]
        public async Task UnstartedWorksMoveStartedOnesStretchFinishedOnesStay()
        {
            var day = TimeSpan.FromHours(8).Ticks;
            ShortPlanViewModel planViewModel = await ShortPlanViewModelTests.PlanAsync(PlanState.Started, null,
                new Work { TaskId = 1, TaskName = "Design", StartTime = new DateTime(2024, 3, 4, 9, 0, 0), DurationTicks = day },
                new Work { TaskId = 2, TaskName = "Survey", StartTime = new DateTime(2024, 3, 1, 9, 0, 0), DurationTicks = day, RealStartTime = new DateTime(2024, 3, 1, 9, 0, 0) },
                new Work { TaskId = 3, TaskName = "Permit", StartTime = new DateTime(2024, 2, 26, 9, 0, 0), DurationTicks = day, RealStartTime = new DateTime(2024, 2, 26, 9, 0, 0), RealEndTime = new DateTime(2024, 2, 26, 18, 0, 0) });
            WorkViewModel Work(string name) => planViewModel.TaskItems.Single(work => work.TaskName == name);
            DateTime permitEnd = Work("Permit").EndTime;

            var dialog = new CorrectDialogViewModel(planViewModel) { CorrectionDate = new DateTime(2024, 3, 11) };
            dialog.CorrectPlan();

            Assert.Equal(new DateTime(2024, 3, 11), dialog.CorrectionDate.Date);
            Assert.Equal(dialog.CorrectionDate, Work("Design").StartTime);
            Assert.True(Work("Design").StartTimeCorrected);
            Assert.Equal(new DateTime(2024, 3, 1, 9, 0, 0), Work("Survey").StartTime);
            Assert.Equal(new DateTime(2024, 3, 11), Work("Survey").EndTime.Date);
            Assert.Equal(new DateTime(2024, 2, 26, 9, 0, 0), Work("Permit").StartTime);
            Assert.Equal(permitEnd, Work("Permit").EndTime);
        }

        /// <summary>
        /// A work not yet started that is planned after the correction date keeps its start; only
        /// the one planned before the date moves to it.
        /// </summary>
        [Fact]
        public async Task UnstartedWorkPlannedAfterTheDateKeepsItsStart()
        {
            var day = TimeSpan.FromHours(8).Ticks;
            ShortPlanViewModel planViewModel = await ShortPlanViewModelTests.PlanAsync(PlanState.Started, null,
                new Work { TaskId = 1, TaskName = "Design", StartTime = new DateTime(2024, 3, 4, 9, 0, 0), DurationTicks = day },
                new Work { TaskId = 2, TaskName = "Assembly", StartTime = new DateTime(2024, 3, 18, 9, 0, 0), DurationTicks = day });
            WorkViewModel Work(string name) => planViewModel.TaskItems.Single(work => work.TaskName == name);

            var dialog = new CorrectDialogViewModel(planViewModel) { CorrectionDate = new DateTime(2024, 3, 11) };
            dialog.CorrectPlan();

            Assert.Equal(dialog.CorrectionDate, Work("Design").StartTime);
            Assert.Equal(new DateTime(2024, 3, 18, 9, 0, 0), Work("Assembly").StartTime);
            Assert.False(Work("Assembly").StartTimeCorrected);
        }
    }
}
