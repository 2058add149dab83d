using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels
{
    /// <summary>
    /// The journal of one task: its records and the real effort and percent of completion that the
    /// journal model derives from them by the plan's report type. Every change of a record
    /// recalculates both and raises the two change events.
    /// </summary>
    public class TaskJournalViewModel : BaseViewModel
    {
        private readonly TaskJournal _model;
        private readonly SyrelinUserInfo _currentUserInfo;
        private readonly TaskInfo _task;

        public TaskJournalViewModel(TaskJournal model, SyrelinUserInfo currentUserInfo, TaskInfo task)
        {
            _model = model ?? new TaskJournal();
            _currentUserInfo = currentUserInfo;
            _task = task;
            TaskJournalRecords = new ObservableCollection<TaskJournalRecordViewModel>(
                _model.TaskJournalRecords.OrderBy(r => r.RecordDate).Select(r => new TaskJournalRecordViewModel(r)));
            foreach (var record in TaskJournalRecords)
            {
                record.PropertyChanged += OnRecordPropertyChanged;
            }
            TaskJournalRecords.CollectionChanged += OnRecordsCollectionChanged;
        }

        public event Action TotalEffortChanedEvent;

        public event Action ComplitePercentChangedEvent;

        public ObservableCollection<TaskJournalRecordViewModel> TaskJournalRecords { get; }

        public TaskInfo Task => _task;

        public TaskReportType TaskReportType => _model.TaskReportType;

        public bool AutocalcRealEffortAndProgress
        {
            get => _model.AutocalcRealEffortAndProgress;
            set
            {
                _model.AutocalcRealEffortAndProgress = value;
                Recalculate();
            }
        }

        public double TaskPlannedEffortHours
        {
            get => _model.TaskPlannedEffortHours;
            set
            {
                _model.TaskPlannedEffortHours = value;
                Recalculate();
            }
        }

        public double TaskComplitePercent => _model.TaskComplitePercent;

        public TimeSpan TaskRealEffort => _model.TaskRealEffort;

        /// <summary>
        /// A record may be changed only by the user who made it; finish records by nobody.
        /// </summary>
        public bool CanEdit(TaskJournalRecordViewModel record)
        {
            return record != null && !record.IsFinishRecord && _currentUserInfo != null &&
                   record.CreatorId == _currentUserInfo.PrimaryResourceId;
        }

        /// <summary>
        /// Names come from the resource cache; a creator no longer known keeps the name set
        /// before.
        /// </summary>
        public void InitRecordsCreatorNames()
        {
            foreach (var record in TaskJournalRecords)
            {
                var creator = ResourceCache.GetResourceById(record.CreatorId);
                if (creator != null)
                {
                    record.CreatorName = creator.Name;
                }
            }
        }

        /// <summary>
        /// The model with the records as they stand now; finish records are not part of it.
        /// </summary>
        public TaskJournal GetTaskJournalForSave()
        {
            _model.TaskId = _task?.Id ?? _model.TaskId;
            _model.TaskJournalRecords = TaskJournalRecords.Where(r => !r.IsFinishRecord).Select(r => r.Model).ToList();
            return _model;
        }

        private void OnRecordsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (TaskJournalRecordViewModel record in e.NewItems)
                {
                    // A new record belongs to the current user unless it already names its creator.
                    if (record.CreatorId == default(ResourceId) && !record.IsFinishRecord && _currentUserInfo != null)
                    {
                        record.CreatorId = _currentUserInfo.PrimaryResourceId;
                        record.CreatorName = _currentUserInfo.Name;
                    }
                    record.PropertyChanged += OnRecordPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (TaskJournalRecordViewModel record in e.OldItems)
                {
                    record.PropertyChanged -= OnRecordPropertyChanged;
                    if (!record.IsFinishRecord)
                    {
                        _model.RemovedTaskJournalRecords.Add(record.Model);
                    }
                }
            }
            Recalculate();
        }

        private void OnRecordPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TaskJournalRecordViewModel.RealEffortHours) ||
                e.PropertyName == nameof(TaskJournalRecordViewModel.ComplitePercent) ||
                e.PropertyName == nameof(TaskJournalRecordViewModel.RecordDate))
            {
                Recalculate();
            }
        }

        /// <summary>
        /// The model computes effort and percent from the saved records only.
        /// </summary>
        private void Recalculate()
        {
            _model.TaskJournalRecords = TaskJournalRecords.Where(r => !r.IsFinishRecord).Select(r => r.Model).ToList();
            _model.GetTaskRealEffort();
            _model.GetTaskComplitePercent();
            OnPropertyChanged(nameof(TaskRealEffort));
            OnPropertyChanged(nameof(TaskComplitePercent));
            TotalEffortChanedEvent?.Invoke();
            ComplitePercentChangedEvent?.Invoke();
        }
    }
}
