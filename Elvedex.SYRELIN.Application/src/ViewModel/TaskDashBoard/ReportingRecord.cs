using System;
using System.ComponentModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    /// <summary>
    /// One row of the effort report: hours spent on a task on a day, with a comment. The row keeps
    /// the journal record it is saved as; a record that is not valid is not saved.
    /// </summary>
    public class ReportingRecord : BaseViewModel, IDataErrorInfo
    {
        /// <summary>
        /// A day has no more hours than this.
        /// </summary>
        public const double MaxHoursPerDay = 24;

        private TaskInfo _activity;

        public ReportingRecord(TaskJournalRecord model, TaskInfo activity)
        {
            Model = model;
            _activity = activity;
        }

        public TaskJournalRecord Model { get; }

        /// <summary>
        /// The task the hours are spent on; choosing it binds the record to the task and its plan.
        /// </summary>
        public TaskInfo Activity
        {
            get => _activity;
            set
            {
                _activity = value;
                Model.TaskId = value?.Id ?? Id.Empty;
                Model.PlanId = value?.PlanId ?? Id.Empty;
                Model.IsModified = true;
                OnPropertyChanged(nameof(Activity));
                OnPropertyChanged(nameof(PlanName));
            }
        }

        public string PlanName => _activity?.PlanName;

        public DateTime RecordDate
        {
            get => Model.RecordDate;
            set
            {
                Model.RecordDate = value.Date;
                Model.IsModified = true;
                OnPropertyChanged(nameof(RecordDate));
            }
        }

        public double Hours
        {
            get => Model.RealEffortHours;
            set
            {
                Model.RealEffortHours = value;
                Model.IsModified = true;
                OnPropertyChanged(nameof(Hours));
            }
        }

        public string Comment
        {
            get => Model.Description;
            set
            {
                Model.Description = value;
                Model.IsModified = true;
                OnPropertyChanged(nameof(Comment));
            }
        }

        /// <summary>
        /// A record is saved once it has an id in the journal.
        /// </summary>
        public bool IsSaved => Model.Id != Id.Empty;

        public bool IsValid => string.IsNullOrEmpty(this[nameof(Activity)]) && string.IsNullOrEmpty(this[nameof(Hours)]);

        #region IDataErrorInfo

        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(Activity):
                        return Activity == null ? "Необходимо выбрать задачу" : string.Empty;
                    case nameof(Hours):
                        if (Hours <= 0)
                        {
                            return "Количество часов должно быть больше нуля";
                        }
                        return Hours > MaxHoursPerDay ? $"Количество часов не может быть больше {MaxHoursPerDay}" : string.Empty;
                    default:
                        return string.Empty;
                }
            }
        }

        public string Error => IsValid ? string.Empty : (this[nameof(Activity)] + this[nameof(Hours)]);

        #endregion
    }
}
