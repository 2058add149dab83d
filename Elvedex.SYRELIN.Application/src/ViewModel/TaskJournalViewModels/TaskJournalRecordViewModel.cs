/*
 * Wraps a TaskJournalRecord so the journal edits it in place. Each data setter writes straight to
 * Model and raises a change notification. The date, effort, percent and description setters also
 * set Model.IsModified. The creator's name and the finish flag live only here, not in Model.
 */
using System;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels
{
    /// <summary>
    /// One record of a task journal: date, effort hours, percent and comment of the user who made
    /// it. A finish record ("task was finished") is shown but not saved as a record.
    /// </summary>
    public class TaskJournalRecordViewModel : BaseViewModel
    {
        private string _creatorName;
        private bool _isFinishRecord;

        /// <summary>
        /// A new empty record with a default creator id, which the journal view model replaces with
        /// the current user when the record is added to its collection.
        /// </summary>
        public TaskJournalRecordViewModel()
            : this(new TaskJournalRecord())
        {
        }

        public TaskJournalRecordViewModel(TaskJournalRecord model)
        {
            Model = model;
        }

        public TaskJournalRecord Model { get; }

        public DateTime RecordDate
        {
            get => Model.RecordDate;
            set
            {
                Model.RecordDate = value;
                // The effort, percent and description setters set this flag too, but CreatorId
                // does not.
                Model.IsModified = true;
                // The journal recalculates effort and percent on this name, as it does for
                // RealEffortHours and ComplitePercent.
                OnPropertyChanged(nameof(RecordDate));
            }
        }

        public double RealEffortHours
        {
            get => Model.RealEffortHours;
            set
            {
                Model.RealEffortHours = value;
                Model.IsModified = true;
                OnPropertyChanged(nameof(RealEffortHours));
            }
        }

        public double ComplitePercent
        {
            get => Model.ComplitePercent;
            set
            {
                Model.ComplitePercent = value;
                Model.IsModified = true;
                OnPropertyChanged(nameof(ComplitePercent));
            }
        }

        public string Description
        {
            get => Model.Description;
            set
            {
                Model.Description = value;
                Model.IsModified = true;
                OnPropertyChanged(nameof(Description));
            }
        }

        public ResourceId CreatorId
        {
            get => Model.RecordCreatorId;
            set
            {
                // IsModified is left as it is, so assigning only the creator does not mark the
                // record as changed.
                Model.RecordCreatorId = value;
                OnPropertyChanged(nameof(CreatorId));
            }
        }

        public string CreatorName
        {
            get => _creatorName;
            set
            {
                _creatorName = value;
                OnPropertyChanged(nameof(CreatorName));
            }
        }

        public bool IsFinishRecord
        {
            get => _isFinishRecord;
            set
            {
                _isFinishRecord = value;
                OnPropertyChanged(nameof(IsFinishRecord));
            }
        }
    }
}
