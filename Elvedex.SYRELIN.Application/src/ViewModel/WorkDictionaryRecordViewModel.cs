/*
 * Wraps a WorkDictionaryRecord for editing. The record's own fields are exposed as properties, and
 * the selection flag lives only in this object. At construction the record's UserRights list is
 * replaced with a filtered copy, and the shared resource list is kept for choosing the author or
 * executor. GetWorkDictionaryRecord hands back the same record instance, so edits made here show
 * up in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class WorkDictionaryRecordViewModel : BaseViewModel
    {
        private readonly WorkDictionaryRecord _record;
        private bool _isSelectedWork;

        public WorkDictionaryRecordViewModel(WorkDictionaryRecord record, IEnumerable<Resource> resources)
        {
            // A null record is rejected at once because every property reads from it.
            if (record == null) throw new ArgumentNullException("record");

            _record = record;
            InitWorkUserRights();

            Resources = resources;
        }

        public string Name
        {
            get { return _record.Name; }
            set { _record.Name = value; }
        }

        public TimeSpan Effort
        {
            // The record stores effort as a number of hours; 1.5 is shown as 1 h 30 min, and
            // setting 45 minutes stores 0.75.
            get { return TimeSpan.FromHours(_record.Effort); }
            set { _record.Effort = value.TotalHours; }
        }

        public Resource Author
        {
            get { return _record.Author; }
            set
            {
                _record.Author = value;
                OnPropertyChanged("Author");
            }
        }

        public Resource Executor
        {
            get { return _record.Executor; }
            set { _record.Executor = value; }
        }

        public IEnumerable<Resource> Resources { get; private set; }

        public bool IsSelectedWork
        {
            get { return _isSelectedWork; }
            set
            {
                if (_isSelectedWork != value)
                {
                    _isSelectedWork = value;
                    OnPropertyChanged(() => IsSelectedWork);
                }
            }
        }

        public List<UserRight> UserRights
        {
            get { return _record.UserRights; }
            set { _record.UserRights = value; }
        }

        public WorkDictionaryRecord GetWorkDictionaryRecord()
        {
            return _record;
        }

        /// <summary>
        /// Writes back through the UserRights setter, so the record's list is replaced. Rights
        /// whose Access is null are dropped, and a missing list becomes an empty one.
        /// </summary>
        private void InitWorkUserRights()
        {
            UserRights = _record.UserRights != null ? _record.UserRights.Where(p => p.Access != null).ToList()
                : new List<UserRight>();
        }
    }
}
