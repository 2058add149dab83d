using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels
{
    /// <summary>
    /// The "Properties" page of the work dialog. For one work it holds a copy of the work's
    /// properties, edited in the dialog and written back by SavePropertiesChanges (the executor
    /// through the work's ConstraintedResource). For several works only the initiator and the executor
    /// can be set for all of them; a resource with an empty id means "leave as it is".
    /// </summary>
    public class WorkPropertiesViewModel : BaseViewModel
    {
        private readonly WorkViewModel _work;
        private string _taskName;
        private DateTime _startTime;
        private TimeSpan _effort;
        private double _complitePercent;
        private TimeSpan? _realEffort;
        private DateTime? _realStartTime;
        private DateTime? _realEndTime;
        private Resource _iniciator;
        private Resource _resource;
        private int _priority;
        private bool _isStartTimeBlockedForCorrection;
        private bool _isEndTimeBlockedForCorrection;
        private Resource _selectedActivitiesInitiator;
        private Resource _selectedActivitiesResource;

        /// <summary>
        /// One work.
        /// </summary>
        public WorkPropertiesViewModel(WorkViewModel work, SimplePlanActivity activity, ShortPlanViewModel plan,
            IList<Resource> filteredResources, IPlanActivity selectedActivity)
        {
            _work = work;
            Activity = activity;
            Plan = plan;
            Resources = filteredResources;
            SelectedActivity = selectedActivity;
            IsSingleEdit = true;

            _taskName = work.TaskName;
            _startTime = work.StartTime;
            _effort = TimeSpan.FromHours(work.Effort);
            _complitePercent = work.ComplitePercent;
            _realEffort = work.RealEffort;
            _realStartTime = work.RealStartTime;
            _realEndTime = work.RealEndTime;
            _iniciator = work.Iniciator;
            _resource = work.Resource;
            _priority = work.Priority;
            _isStartTimeBlockedForCorrection = work.IsStartTimeBlockedForCorrection;
            _isEndTimeBlockedForCorrection = work.IsEndTimeBlockedForCorrection;
        }

        /// <summary>
        /// Several works: the initiator and executor they all share are shown, otherwise "leave
        /// as it is".
        /// </summary>
        public WorkPropertiesViewModel(SimplePlanActivity activity, IList<Resource> filteredResources, IList<IPlanActivity> selectedActivities)
        {
            Activity = activity;
            IsSingleEdit = false;

            var works = selectedActivities
                .Select(a => (a as DataBoundPlanActivity)?.DataSource as WorkViewModel)
                .Where(w => w != null)
                .ToList();
            var keep = ResourceExtensions.GetFakeResource(ResourceId.Empty, string.Empty, ResourceRole.Resource);
            // "Leave as it is" stands in the lists, so that the dialog's choice of it is not lost.
            Resources = new[] { keep }.Concat(filteredResources).ToList();
            _selectedActivitiesInitiator = Common(works.Select(w => w.Iniciator)) ?? keep;
            _selectedActivitiesResource = Common(works.Select(w => w.Resource)) ?? keep;
        }

        /// <summary>
        /// Raised when the planned effort changes, so the task journal can recount its percent.
        /// </summary>
        public event Action PlannedEffortChanedEvent;

        public bool IsSingleEdit { get; }

        public SimplePlanActivity Activity { get; }

        public IPlanActivity SelectedActivity { get; }

        public ShortPlanViewModel Plan { get; }

        /// <summary>
        /// The resources that may be chosen as initiator or executor.
        /// </summary>
        public IList<Resource> Resources { get; }

        /// <summary>
        /// The properties may be changed: a work not read-only, or several works.
        /// </summary>
        public bool IsEditable => !IsSingleEdit || !_work.IsReadOnly;

        /// <summary>
        /// The user's rights allow changing the work.
        /// </summary>
        public bool IsEditableForAccess => !IsSingleEdit || _work.CanBeModified;

        /// <summary>
        /// The executor is written back by the single-work save only, as the grid lets it be set.
        /// </summary>
        public bool IsResourceEditable => IsSingleEdit && !_work.IsResourceReadOnly;

        /// <summary>
        /// The effort too, and not for a summary work, whose effort the grid keeps read-only.
        /// </summary>
        public bool IsEffortEditable => IsSingleEdit && !_work.IsEffortReadOnly;

        public string TaskName
        {
            get => _taskName;
            set { _taskName = value; OnPropertyChanged(nameof(TaskName)); }
        }

        public DateTime StartTime
        {
            get => _startTime;
            set { _startTime = value; OnPropertyChanged(nameof(StartTime)); }
        }

        public TimeSpan Effort
        {
            get => _effort;
            set
            {
                if (_effort == value)
                {
                    return;
                }
                _effort = value;
                OnPropertyChanged(nameof(Effort));
                PlannedEffortChanedEvent?.Invoke();
            }
        }

        /// <summary>
        /// The effort in hours, as the page's hours field shows it.
        /// </summary>
        public double EffortHours
        {
            get => Effort.TotalHours;
            set => Effort = TimeSpan.FromHours(value);
        }

        public double ComplitePercent
        {
            get => _complitePercent;
            set { _complitePercent = value; OnPropertyChanged(nameof(ComplitePercent)); }
        }

        public TimeSpan? RealEffort
        {
            get => _realEffort;
            set { _realEffort = value; OnPropertyChanged(nameof(RealEffort)); }
        }

        public DateTime? RealStartTime
        {
            get => _realStartTime;
            set { _realStartTime = value; OnPropertyChanged(nameof(RealStartTime)); }
        }

        public DateTime? RealEndTime
        {
            get => _realEndTime;
            set { _realEndTime = value; OnPropertyChanged(nameof(RealEndTime)); }
        }

        public Resource Iniciator
        {
            get => _iniciator;
            set { _iniciator = value; OnPropertyChanged(nameof(Iniciator)); }
        }

        /// <summary>
        /// The executor of one work.
        /// </summary>
        public Resource Resource
        {
            get => _resource;
            set { _resource = value; OnPropertyChanged(nameof(Resource)); }
        }

        public int Priority
        {
            get => _priority;
            set { _priority = value; OnPropertyChanged(nameof(Priority)); }
        }

        public bool IsStartTimeBlockedForCorrection
        {
            get => _isStartTimeBlockedForCorrection;
            set { _isStartTimeBlockedForCorrection = value; OnPropertyChanged(nameof(IsStartTimeBlockedForCorrection)); }
        }

        public bool IsEndTimeBlockedForCorrection
        {
            get => _isEndTimeBlockedForCorrection;
            set { _isEndTimeBlockedForCorrection = value; OnPropertyChanged(nameof(IsEndTimeBlockedForCorrection)); }
        }

        public Resource SelectedActivitiesInitiator
        {
            get => _selectedActivitiesInitiator;
            set { _selectedActivitiesInitiator = value; OnPropertyChanged(nameof(SelectedActivitiesInitiator)); }
        }

        public Resource SelectedActivitiesResource
        {
            get => _selectedActivitiesResource;
            set { _selectedActivitiesResource = value; OnPropertyChanged(nameof(SelectedActivitiesResource)); }
        }

        /// <summary>
        /// Writes the changed properties back to the work; only values that differ are set, so
        /// an unchanged work raises no change (and no undo step) of its own.
        /// </summary>
        public void SavePropertiesChanges()
        {
            if (!IsSingleEdit)
            {
                return;
            }
            if (_work.TaskName != TaskName)
                _work.TaskName = TaskName;
            if (_work.StartTime != StartTime)
                _work.StartTime = StartTime;
            if (Math.Abs(_work.Effort - Effort.TotalHours) > 0.0001)
                _work.Effort = Effort.TotalHours;
            if (_work.Priority != Priority)
                _work.Priority = Priority;
            if (!Equals(_work.Iniciator, Iniciator))
                _work.Iniciator = Iniciator;
            if (!Equals(_work.ConstraintedResource, Resource))
                _work.ConstraintedResource = Resource;
            if (_work.RealStartTime != RealStartTime)
                _work.RealStartTime = RealStartTime;
            if (_work.RealEndTime != RealEndTime)
                _work.RealEndTime = RealEndTime;
            if (_work.RealEffort != RealEffort)
                _work.RealEffort = RealEffort;
            if (Math.Abs(_work.ComplitePercent - ComplitePercent) > 0.0001)
                _work.ComplitePercent = ComplitePercent;
            if (_work.IsStartTimeBlockedForCorrection != IsStartTimeBlockedForCorrection)
                _work.IsStartTimeBlockedForCorrection = IsStartTimeBlockedForCorrection;
            if (_work.IsEndTimeBlockedForCorrection != IsEndTimeBlockedForCorrection)
                _work.IsEndTimeBlockedForCorrection = IsEndTimeBlockedForCorrection;
        }

        /// <summary>
        /// The resource all the works share, or null when they differ.
        /// </summary>
        private static Resource Common(IEnumerable<Resource> resources)
        {
            var list = resources.ToList();
            var first = list.FirstOrDefault();
            return first != null && list.All(r => r != null && r.ResourceId == first.ResourceId) ? first : null;
        }
    }
}
