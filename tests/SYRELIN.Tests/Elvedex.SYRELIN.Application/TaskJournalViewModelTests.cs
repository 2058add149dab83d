using System;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class TaskJournalViewModelTests
    {
        private static readonly ResourceId Me = new ResourceId(7, ResourceRole.Resource);
        private static readonly ResourceId Other = new ResourceId(8, ResourceRole.Resource);

        private static TaskJournal Journal(TaskReportType type, params (ResourceId creator, double hours, double percent, int day)[] records)
        {
            var journal = new TaskJournal { TaskReportType = type, TaskPlannedEffortHours = 40 };
            foreach (var r in records)
            {
                journal.TaskJournalRecords.Add(new TaskJournalRecord
                {
                    Id = new Id(Guid.NewGuid()),
                    RecordCreatorId = r.creator,
                    RealEffortHours = r.hours,
                    ComplitePercent = r.percent,
                    RecordDate = new DateTime(2024, 3, r.day)
                });
            }
            return journal;
        }

        private static TaskJournalViewModel ViewModel(TaskJournal journal)
        {
            var user = new SyrelinUserInfo { PrimaryResourceId = Me, Name = "Me" };
            return new TaskJournalViewModel(journal, user, new TaskInfo { Id = new Id(Guid.NewGuid()) });
        }

        /// <summary>
        /// A record added in the journal dialog belongs to the current user, the real
        /// effort becomes the sum of the hours and the work dialog hears of it; the journal saved
        /// holds the new record.
        /// </summary>
        [Fact]
        public void AddedRecordIsTheUsersAndRaisesTheEffortToTheSumOfHours()
        {
            var viewModel = ViewModel(Journal(TaskReportType.RealHoursReport, (Other, 3, 0, 1)));
            var effortChanges = 0;
            viewModel.TotalEffortChanedEvent += () => effortChanges++;

            var record = new TaskJournalRecordViewModel { RecordDate = new DateTime(2024, 3, 2), RealEffortHours = 5 };
            viewModel.TaskJournalRecords.Add(record);

            Assert.Equal(Me, record.CreatorId);
            Assert.Equal(TimeSpan.FromHours(8), viewModel.TaskRealEffort);
            Assert.Equal(20, viewModel.TaskComplitePercent);
            Assert.Equal(1, effortChanges);
            Assert.Contains(record.Model, viewModel.GetTaskJournalForSave().TaskJournalRecords);
        }

        /// <summary>
        /// Changing the hours of a record recalculates; a removed record goes to the removed list
        /// of the saved journal, and finish records are never saved as records.
        /// </summary>
        [Fact]
        public void EditRemoveAndFinishRecordsShapeTheSavedJournal()
        {
            var viewModel = ViewModel(Journal(TaskReportType.RealHoursReport, (Me, 3, 0, 1), (Me, 4, 0, 2)));
            viewModel.TaskJournalRecords[0].RealEffortHours = 6;
            Assert.Equal(TimeSpan.FromHours(10), viewModel.TaskRealEffort);

            var removed = viewModel.TaskJournalRecords[1];
            viewModel.TaskJournalRecords.Remove(removed);
            viewModel.TaskJournalRecords.Add(new TaskJournalRecordViewModel { IsFinishRecord = true, RealEffortHours = 100 });

            var saved = viewModel.GetTaskJournalForSave();
            Assert.Equal(TimeSpan.FromHours(6), viewModel.TaskRealEffort);
            Assert.Single(saved.TaskJournalRecords);
            Assert.Contains(removed.Model, saved.RemovedTaskJournalRecords);
        }

        /// <summary>
        /// In percent reporting the latest day's highest percent is the task's percent; a record
        /// can be edited only by its creator.
        /// </summary>
        [Fact]
        public void PercentReportTakesTheLatestDayAndOnlyCreatorsMayEdit()
        {
            var viewModel = ViewModel(Journal(TaskReportType.PercentReport, (Me, 1, 30, 1), (Other, 1, 45, 2), (Me, 1, 40, 2)));
            viewModel.TaskPlannedEffortHours = 40;

            Assert.Equal(45, viewModel.TaskComplitePercent);
            var mine = viewModel.TaskJournalRecords.First(r => r.CreatorId == Me);
            var others = viewModel.TaskJournalRecords.First(r => r.CreatorId == Other);
            Assert.True(viewModel.CanEdit(mine));
            Assert.False(viewModel.CanEdit(others));
        }
    }
}
