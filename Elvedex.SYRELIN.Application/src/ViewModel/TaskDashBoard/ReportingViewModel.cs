using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    /// <summary>
    /// The current user's effort report for one day: the hours spent on each of the user's tasks.
    /// Rows are saved as task journal records when their edit ends; the task's real effort is then
    /// set to the sum of all its records.
    /// </summary>
    public class ReportingViewModel : BaseViewModel, IDisposable
    {
        private readonly ITaskRecordService _taskRecordService;
        private readonly ITaskService _taskService;
        private readonly ITaskJournalDataSource _taskJournalDataSource;
        private DateTime _selectedDate = DateTime.Today;
        private bool _canDelete = true;

        private ReportingViewModel(IServiceProvider services)
        {
            _taskRecordService = services.GetService<ITaskRecordService>();
            _taskService = services.GetService<ITaskService>();
            _taskJournalDataSource = services.GetService<ITaskJournalDataSource>();
            Records = new ObservableCollection<ReportingRecord>();
            Activities = new List<TaskInfo>();
        }

        public static async Task<ReportingViewModel> CreateAsync(IServiceProvider services)
        {
            var viewModel = new ReportingViewModel(services);
            viewModel.Activities = await viewModel._taskService.GetAllTasksForCurrentUserAsync() ?? new List<TaskInfo>();
            await viewModel.InitReportingRecordsAsync(false);
            return viewModel;
        }

        public IProgressBar ProgressBar { get; set; }

        /// <summary>
        /// The tasks the user may report hours on.
        /// </summary>
        public List<TaskInfo> Activities { get; private set; }

        public ObservableCollection<ReportingRecord> Records { get; }

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                _selectedDate = value.Date;
                OnPropertyChanged(nameof(SelectedDate));
            }
        }

        public bool CanDelete
        {
            get => _canDelete;
            set
            {
                _canDelete = value;
                OnPropertyChanged(nameof(CanDelete));
            }
        }

        /// <summary>
        /// Hours of all rows of the day.
        /// </summary>
        public double TotalHours => Records.Sum(r => r.Hours);

        /// <summary>
        /// Loads the user's records of the selected day; rows of tasks the user no longer has keep
        /// their hours but show no task.
        /// </summary>
        public async Task InitReportingRecordsAsync(bool showProgress)
        {
            if (showProgress)
            {
                ProgressBar?.ShowProgressBar();
            }
            try
            {
                var dayEnd = SelectedDate.AddDays(1).AddMilliseconds(-1);
                var records = await _taskRecordService.GetJournalRecordsForDate(SelectedDate, dayEnd, new[] { ResourceCache.CurrentUserId });
                Records.Clear();
                foreach (var record in records.OrderBy(r => r.AddingDate))
                {
                    Records.Add(new ReportingRecord(record, Activities.FirstOrDefault(a => a.Id == record.TaskId)));
                }
                OnPropertyChanged(nameof(TotalHours));
            }
            finally
            {
                if (showProgress)
                {
                    ProgressBar?.HideProgressBar();
                }
            }
        }

        /// <summary>
        /// A new row of the selected day made by the current user; it is saved when it is valid
        /// and its edit ends.
        /// </summary>
        public Task<ReportingRecord> CreateNewRecordAsync()
        {
            var model = new TaskJournalRecord
            {
                RecordDate = SelectedDate,
                RecordCreatorId = ResourceCache.CurrentUserId
            };
            return Task.FromResult(new ReportingRecord(model, null));
        }

        /// <summary>
        /// Saves the changed valid rows, then sets the real effort of the given task to the sum of
        /// all its journal records.
        /// </summary>
        public async Task UpdateRealEfforts(Id taskId)
        {
            await SaveRecordsAsync();
            await UpdateTaskRealEffortAsync(taskId);
            OnPropertyChanged(nameof(TotalHours));
        }

        /// <summary>
        /// Removes a row; a saved one is also deleted from the journal and its task's effort is
        /// recalculated.
        /// </summary>
        public async Task OnDeleteCommand(object item)
        {
            if (!CanDelete || !(item is ReportingRecord record))
            {
                return;
            }

            Records.Remove(record);
            if (record.IsSaved)
            {
                await _taskRecordService.DeleteTaskJournalRecordAsync(record.Model.Id);
                await UpdateTaskRealEffortAsync(record.Model.TaskId);
            }
            OnPropertyChanged(nameof(TotalHours));
        }

        /// <summary>
        /// Saved rows that were edited into an invalid state are deleted from the journal, since
        /// they could not be saved again.
        /// </summary>
        public async Task DeleteFromDbNotValidRecords()
        {
            foreach (var record in Records.Where(r => r.IsSaved && r.Model.IsModified && !r.IsValid).ToList())
            {
                await _taskRecordService.DeleteTaskJournalRecordAsync(record.Model.Id);
                record.Model.Id = Id.Empty;
                await UpdateTaskRealEffortAsync(record.Model.TaskId);
            }
        }

        private async Task SaveRecordsAsync()
        {
            foreach (var record in Records.Where(r => r.IsValid && (r.Model.IsModified || !r.IsSaved)).ToList())
            {
                if (record.IsSaved)
                {
                    await _taskRecordService.UpdateTaskJournalRecordAsync(record.Model);
                }
                else
                {
                    record.Model.Id = await _taskRecordService.CreateTaskJournalRecordAsync(record.Model);
                }
                record.Model.IsModified = false;
            }
        }

        private async Task UpdateTaskRealEffortAsync(Id taskId)
        {
            if (taskId == Id.Empty)
            {
                return;
            }
            var taskRecords = await _taskRecordService.GetTaskJournalRecords(taskId);
            await _taskJournalDataSource.SaveTaskRealEffortAsync(taskId, taskRecords.Sum(r => r.RealEffortHours));
        }

        public void Dispose()
        {
            ProgressBar = null;
        }
    }
}
