using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    [Collection(nameof(ResourceCache))]
    public class ReportingViewModelTests
    {
        /// <summary>
        /// Effort reporting: a valid row of the day is saved as a journal record of its
        /// task when its edit ends and the task's real effort becomes the sum of its records; a
        /// row left invalid is not saved; deleting the saved row takes it out of the journal and
        /// the effort again.
        /// </summary>
        [Fact]
        public async Task RowOfTheDayIsSavedToTheTaskJournalAndItsEffort()
        {
            var pilot = await PilotServices.CreateAsync();
            var planId = new Id(Guid.NewGuid());
            var task = await pilot.Get<ITaskService>().GiveTaskAsync("Survey", "Survey the site",
                new ResourceId(pilot.Engineer.Id, ResourceRole.Resource), new DateTime(2024, 3, 29), null, 16,
                TaskReportType.RealHoursReport, planId.Value.ToString(), Guid.NewGuid());
            var viewModel = await ReportingViewModel.CreateAsync(pilot.Services);
            var journal = pilot.Get<ITaskJournalDataSource>();

            var row = await viewModel.CreateNewRecordAsync();
            row.Activity = task;
            row.Hours = 6;
            var unfinished = await viewModel.CreateNewRecordAsync();
            viewModel.Records.Add(row);
            viewModel.Records.Add(unfinished);
            await viewModel.UpdateRealEfforts(task.Id);

            Assert.True(row.IsSaved);
            Assert.False(unfinished.IsSaved);
            var saved = Assert.Single(await pilot.Get<ITaskRecordService>().GetTaskJournalRecords(task.Id));
            Assert.Equal(6, saved.RealEffortHours);
            Assert.Equal(TimeSpan.FromHours(6), (await journal.GetTaskJournalAsync(task.Id, CancellationToken.None)).TaskRealEffort);
            Assert.Equal(6, viewModel.TotalHours);

            await viewModel.OnDeleteCommand(row);
            Assert.Empty(await pilot.Get<ITaskRecordService>().GetTaskJournalRecords(task.Id));
            Assert.Equal(TimeSpan.Zero, (await journal.GetTaskJournalAsync(task.Id, CancellationToken.None)).TaskRealEffort);
        }

        /// <summary>
        /// Leaving the page: only a row the user changed on it and left invalid is deleted
        /// from the journal; saved records of the day that show no task of the user (plan-level
        /// here) or have 0 hours stay. The tab handlers dispose the page's model before the grid's
        /// Unloaded handler deletes, so the rows are still there then.
        /// </summary>
        [Fact]
        public async Task LeavingThePageDeletesOnlyRowsLeftInvalidOnIt()
        {
            var pilot = await PilotServices.CreateAsync();
            var records = pilot.Get<ITaskRecordService>();
            var planId = new Id(Guid.NewGuid());
            var task = await pilot.Get<ITaskService>().GiveTaskAsync("Survey", "Survey the site",
                new ResourceId(pilot.Engineer.Id, ResourceRole.Resource), new DateTime(2024, 3, 29), null, 16,
                TaskReportType.RealHoursReport, planId.Value.ToString(), Guid.NewGuid());
            var planLevel = await records.CreateTaskJournalRecordAsync(new TaskJournalRecord
                { PlanId = planId, RealEffortHours = 2, RecordCreatorId = ResourceCache.CurrentUserId });
            var noHours = await records.CreateTaskJournalRecordAsync(new TaskJournalRecord
                { TaskId = task.Id, PlanId = planId, RecordCreatorId = ResourceCache.CurrentUserId });
            var viewModel = await ReportingViewModel.CreateAsync(pilot.Services);
            Assert.Equal(2, viewModel.Records.Count(r => r.IsSaved && !r.IsValid));

            var row = await viewModel.CreateNewRecordAsync();
            row.Activity = task;
            row.Hours = 6;
            viewModel.Records.Add(row);
            await viewModel.UpdateRealEfforts(task.Id);
            row.Hours = 0;
            viewModel.Dispose();
            await viewModel.DeleteFromDbNotValidRecords();

            var left = await records.GetJournalRecordsForDate(DateTime.Today, DateTime.Today.AddDays(1), new[] { ResourceCache.CurrentUserId });
            Assert.Equal(new[] { planLevel, noHours }.OrderBy(id => id.Value), left.Select(r => r.Id).OrderBy(id => id.Value));
        }
    }
}
