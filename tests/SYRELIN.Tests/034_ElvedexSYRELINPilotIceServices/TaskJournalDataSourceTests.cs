using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class TaskJournalDataSourceTests
    {
        /// <summary>
        /// Job 5.1: the journal the dialog hands back on closing is saved with its new, changed and
        /// removed records and the task's percent; real effort only for an hours journal.
        /// </summary>
        [Fact]
        public async Task JournalFromTheDialogIsSavedWithItsRecordsPercentAndEffort()
        {
            var services = await PilotServices.CreateAsync();
            var dataSource = services.Get<ITaskJournalDataSource>();
            var task = await services.Get<ITaskService>().GiveTaskAsync("Survey", null,
                new ResourceId(services.Engineer.Id, ResourceRole.Resource), new DateTime(2024, 3, 29), null, 16,
                TaskReportType.RealHoursReport, Guid.NewGuid().ToString(), Guid.NewGuid());

            var journal = await dataSource.GetTaskJournalAsync(task.Id, CancellationToken.None);
            journal.TaskJournalRecords.Add(new TaskJournalRecord { TaskId = task.Id, RecordDate = new DateTime(2024, 3, 5), RealEffortHours = 6, Description = "Site visit" });
            journal.TaskJournalRecords.Add(new TaskJournalRecord { TaskId = task.Id, RecordDate = new DateTime(2024, 3, 6), RealEffortHours = 2, Description = "Report" });
            journal.TaskRealEffortHours = 8;
            journal.TaskComplitePercent = 50;
            await dataSource.SaveTaskJournalToDataBaseAsync(task.Id, journal);

            journal = await dataSource.GetTaskJournalAsync(task.Id, CancellationToken.None);
            Assert.Equal(new[] { "Report", "Site visit" }, journal.TaskJournalRecords.Select(r => r.Description).OrderBy(d => d));
            Assert.Equal(8, journal.TaskRealEffortHours);
            Assert.Equal(50, journal.TaskComplitePercent);

            var report = journal.TaskJournalRecords.Single(r => r.Description == "Report");
            journal.TaskJournalRecords.Remove(report);
            journal.RemovedTaskJournalRecords.Add(report);
            var visit = journal.TaskJournalRecords.Single();
            visit.Description = "Site visit and survey";
            visit.IsModified = true;
            journal.TaskReportType = TaskReportType.PercentReport;
            journal.TaskRealEffortHours = 12;
            journal.TaskComplitePercent = 75;
            await dataSource.SaveTaskJournalToDataBaseAsync(task.Id, journal);

            journal = await dataSource.GetTaskJournalAsync(task.Id, CancellationToken.None);
            Assert.Equal("Site visit and survey", Assert.Single(journal.TaskJournalRecords).Description);
            Assert.Equal(75, journal.TaskComplitePercent);
            Assert.Equal(8, await dataSource.GetTaskRealEffortAsync(task.Id));
        }
    }
}
