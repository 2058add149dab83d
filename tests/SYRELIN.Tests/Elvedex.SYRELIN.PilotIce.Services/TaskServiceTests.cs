/*
 * Exercises the task service on fresh Pilot services created per test, so no test sees another's
 * tasks. A task is given to the engineer and moved through its states by calls made as the
 * responsible person and as the initiator. Its journal is written through the record service and
 * read back through the journal data source, both keyed by the task id and plan id. Further tests
 * check that only a person can be an executor, that a percent journal keeps its percent but no
 * effort, and that a deadline moved back survives the UTC conversion.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Xunit;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;

namespace SYRELIN.Tests.PilotIceServices
{
    public class TaskServiceTests
    {
        [Fact]
        public async Task TaskGivenForAWorkIsTakenFinishedAndKeepsItsJournal()
        {
            var services = await PilotServices.CreateAsync();
            var taskService = services.Get<ITaskService>();
            var planId = new Id(Guid.NewGuid());
            var workId = Guid.NewGuid();

            var given = await taskService.GiveTaskAsync("Survey", "Survey the site", new ResourceId(services.Engineer.Id, ResourceRole.Resource),
                new DateTime(2024, 3, 29), null, 16, TaskReportType.RealHoursReport, planId.Value.ToString(), workId);
            Assert.Equal(TaskStatus.Hand, given.State);
            Assert.Equal("Egor Engineer", given.ExecutorFullName);
            // A fresh read of the task info must return the work id passed on creation.
            Assert.Equal(workId, (await taskService.GetTaskInfoAsync(given.Id)).WorkId);
            Assert.Equal(new[] { given.Id }, (await taskService.GetAllTasksForPlan(planId)).Select(t => t.Id));

            // Each call is followed by a fresh read, so the asserted state is the stored one:
            // taking gives Start, finishing gives Ready, and the initiator's confirmation gives
            // Finish.
            await taskService.TakeTaskToExecuteAsync(given.Id, "&responsible");
            Assert.Equal(TaskStatus.Start, (await taskService.GetTaskInfoAsync(given.Id)).State);
            await taskService.FinishTaskAsync(given.Id, "&responsible");
            Assert.Equal(TaskStatus.Ready, (await taskService.GetTaskInfoAsync(given.Id)).State);
            await taskService.ConfirmFinishedTaskStateAsync(given.Id, "&initiator");
            Assert.Equal(TaskStatus.Finish, (await taskService.GetTaskInfoAsync(given.Id)).State);

            await services.Get<ITaskRecordService>().CreateTaskJournalRecordAsync(new TaskJournalRecord
            {
                TaskId = given.Id,
                PlanId = planId,
                RecordDate = new DateTime(2024, 3, 5),
                RealEffortHours = 6,
                Description = "Site visit"
            });
            var journal = await services.Get<ITaskJournalDataSource>().GetTaskJournalAsync(given.Id, CancellationToken.None);
            // The journal's planned effort is the task's 16 hours as a TimeSpan, separate from the
            // 6 real hours in its single record.
            Assert.Equal(TimeSpan.FromHours(16), journal.TaskPlannedEffort);
            var record = Assert.Single(journal.TaskJournalRecords);
            Assert.Equal("Site visit", record.Description);
            Assert.Equal(6, record.RealEffortHours);
        }

        [Fact]
        public async Task OnlyAUserCanBeGivenATask()
        {
            var services = await PilotServices.CreateAsync();
            var department = new ResourceId(services.Department.Id, ResourceRole.Department);

            // A department id is not a person, so the service returns null instead of a task and
            // throws nothing.
            Assert.Null(await services.Get<ITaskService>().GiveTaskAsync("Survey", null, department, DateTime.Today, null, 8,
                TaskReportType.RealHoursReport, Guid.NewGuid().ToString(), Guid.NewGuid()));
        }

        /// <summary>
        /// The journal of a percent report is saved with the task's percent but not its real
        /// effort, which only an hours journal writes (the records: 025 PluginTaskJournalMenuTests).
        /// </summary>
        [Fact]
        public async Task PercentJournalIsSavedWithoutItsEffort()
        {
            var services = await PilotServices.CreateAsync();
            var dataSource = services.Get<ITaskJournalDataSource>();
            var task = await services.Get<ITaskService>().GiveTaskAsync("Survey", null,
                new ResourceId(services.Engineer.Id, ResourceRole.Resource), new DateTime(2024, 3, 29), null, 16,
                TaskReportType.RealHoursReport, Guid.NewGuid().ToString(), Guid.NewGuid());

            // The journal of a task given as an hours report is switched to a percent report
            // before saving, with both a percent and a real effort filled in.
            var journal = await dataSource.GetTaskJournalAsync(task.Id, CancellationToken.None);
            journal.TaskReportType = TaskReportType.PercentReport;
            journal.TaskRealEffortHours = 12;
            journal.TaskComplitePercent = 75;
            await dataSource.SaveTaskJournalToDataBaseAsync(task.Id, journal);

            Assert.Equal(75, (await dataSource.GetTaskJournalAsync(task.Id, CancellationToken.None)).TaskComplitePercent);
            // Only the percent is kept: the 12 hours set above are not written, so the task's real
            // effort reads 0.
            Assert.Equal(0, await dataSource.GetTaskRealEffortAsync(task.Id));
        }

        /// <summary>
        /// The deadline is stored in UTC: east of Greenwich a deadline moved one day back falls on the stored
        /// UTC date, and must still be saved.
        /// </summary>
        [Fact]
        public async Task DeadlineMovedADayBackIsSavedEastOfGreenwich()
        {
            // The TZ value is kept so the finally block can restore it. ClearCachedData makes
            // TimeZoneInfo re-read the local zone after the change and again after the restore, so
            // later tests run in their own zone.
            var zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Europe/Moscow");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var services = await PilotServices.CreateAsync();
                var taskService = services.Get<ITaskService>();
                var task = await taskService.GiveTaskAsync("Survey", null, new ResourceId(services.Engineer.Id, ResourceRole.Resource),
                    new DateTime(2024, 3, 29), null, 16, TaskReportType.RealHoursReport, Guid.NewGuid().ToString(), Guid.NewGuid());

                // At UTC+3, local midnight of the new deadline is 21:00 UTC on the day before it,
                // which is the UTC date already stored for the old deadline; the move must still
                // be saved.
                await taskService.SetTaskEndTimeAsync(task.Id, new DateTime(2024, 3, 28));

                // The critical time is stored in UTC, so it is turned back to local time before it
                // is compared with the local deadline.
                Assert.Equal(new DateTime(2024, 3, 28), (await taskService.GetTaskInfoAsync(task.Id)).CriticalTime.Value.ToLocalTime());
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
