using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels
{
    /// <summary>
    /// Вкладка «Работа» диалога свойств: правки держатся здесь и во временной активности Activity
    /// (назначения ресурсов) и переносятся в работу только в SavePropertiesChanges. При выделении
    /// нескольких работ правятся только инициатор и исполнитель всех работ сразу; пустой
    /// идентификатор у них значит «не менять».
    /// </summary>
    public class WorkPropertiesViewModel : BaseViewModel
    {
        private readonly WorkViewModel _work;
        private readonly IList<IPlanActivity> _selectedActivities;
        private string _taskName;
        private DateTime _startTime;
        private TimeSpan _effort;
        private double _complitePercent;
        private TimeSpan? _realEffort;
        private bool _isStartTimeBlockedForCorrection;
        private bool _isEndTimeBlockedForCorrection;
        private Resource _iniciator;
        private Resource _executor;

        /// <summary>
        /// Свойства нескольких выделенных работ.
        /// </summary>
        public WorkPropertiesViewModel(SimplePlanActivity activity, IList<Resource> filteredResources, IList<IPlanActivity> selectedActivities)
        {
            Activity = activity;
            Resources = filteredResources;
            _selectedActivities = selectedActivities;
            List<WorkViewModel> works = SelectedWorks.ToList();
            Plan = works.FirstOrDefault()?.ParentPlan;
            SelectedActivitiesInitiator = GetCommonResource(works.Select(work => work.Iniciator));
            SelectedActivitiesResource = GetCommonResource(works.Select(work => work.ConstraintedResource));
        }

        /// <summary>
        /// Свойства одной работы.
        /// </summary>
        public WorkPropertiesViewModel(WorkViewModel work, SimplePlanActivity activity, ShortPlanViewModel plan, IList<Resource> filteredResources, IPlanActivity selectedActivity)
        {
            _work = work;
            Activity = activity;
            Plan = plan;
            Resources = filteredResources;
            _selectedActivities = new List<IPlanActivity> { selectedActivity };
            _taskName = work.TaskName;
            _startTime = work.StartTime;
            _effort = work.RequiredEffort;
            _complitePercent = work.ComplitePercent;
            _realEffort = work.RealEffort;
            _isStartTimeBlockedForCorrection = work.IsStartTimeBlockedForCorrection;
            _isEndTimeBlockedForCorrection = work.IsEndTimeBlockedForCorrection;
            _iniciator = work.Iniciator;
            _executor = work.ConstraintedResource;
        }

        /// <summary>
        /// Меняется плановая трудоёмкость.
        /// </summary>
        public event Action PlannedEffortChanedEvent;

        public SimplePlanActivity Activity { get; }

        public ShortPlanViewModel Plan { get; }

        /// <summary>
        /// Ресурсы для выбора инициатора и исполнителя.
        /// </summary>
        public IList<Resource> Resources { get; }

        public bool IsSingleEdit => _work != null;

        /// <summary>
        /// Свойства можно менять: ни одна из работ не только для чтения.
        /// </summary>
        public bool IsEditable => SelectedWorks.All(work => !work.IsReadOnly);

        /// <summary>
        /// Права текущего пользователя позволяют менять все работы.
        /// </summary>
        public bool IsEditableForAccess => SelectedWorks.All(work => work.CanBeModified);

        public string TaskName
        {
            get { return _taskName; }
            set
            {
                _taskName = value;
                OnPropertyChanged();
            }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan Effort
        {
            get { return _effort; }
            set
            {
                if (_effort == value)
                {
                    return;
                }

                _effort = value;
                OnPropertyChanged();
                PlannedEffortChanedEvent?.Invoke();
            }
        }

        public double ComplitePercent
        {
            get { return _complitePercent; }
            set
            {
                _complitePercent = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? RealEffort
        {
            get { return _realEffort; }
            set
            {
                _realEffort = value;
                OnPropertyChanged();
            }
        }

        public bool IsStartTimeBlockedForCorrection
        {
            get { return _isStartTimeBlockedForCorrection; }
            set
            {
                _isStartTimeBlockedForCorrection = value;
                OnPropertyChanged();
            }
        }

        public bool IsEndTimeBlockedForCorrection
        {
            get { return _isEndTimeBlockedForCorrection; }
            set
            {
                _isEndTimeBlockedForCorrection = value;
                OnPropertyChanged();
            }
        }

        public Resource Iniciator
        {
            get { return _iniciator; }
            set
            {
                _iniciator = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Исполнитель работы.
        /// </summary>
        public Resource Executor
        {
            get { return _executor; }
            set
            {
                _executor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Общий инициатор выделенных работ (пустой идентификатор — у работ разные инициаторы).
        /// </summary>
        public Resource SelectedActivitiesInitiator { get; set; }

        /// <summary>
        /// Общий исполнитель выделенных работ (пустой идентификатор — у работ разные исполнители).
        /// </summary>
        public Resource SelectedActivitiesResource { get; set; }

        private IEnumerable<WorkViewModel> SelectedWorks =>
            _selectedActivities.Select(activity => activity.GetDataSource());

        /// <summary>
        /// Переносит правки в работу: сначала исполнитель и инициатор, затем сроки, трудоёмкость
        /// и итоги выполнения. Новый старт становится и предпочтительным.
        /// </summary>
        public void SavePropertiesChanges()
        {
            if (_work == null)
            {
                return;
            }

            if (_work.TaskName != TaskName)
            {
                _work.TaskName = TaskName;
            }

            if (_work.Iniciator != Iniciator)
            {
                _work.Iniciator = Iniciator;
            }

            if (_work.ConstraintedResource != Executor)
            {
                _work.ConstraintedResource = Executor;
            }

            if (_work.StartTime != StartTime)
            {
                _work.StartTime = StartTime;
                _work.PreferredStartTime = StartTime;
            }

            if (_work.RequiredEffort != Effort)
            {
                _work.RequiredEffort = Effort;
            }

            _work.IsStartTimeBlockedForCorrection = IsStartTimeBlockedForCorrection;
            _work.IsEndTimeBlockedForCorrection = IsEndTimeBlockedForCorrection;

            if (_work.ComplitePercent != ComplitePercent)
            {
                _work.ComplitePercent = ComplitePercent;
            }

            if (_work.RealEffort != RealEffort)
            {
                _work.RealEffort = RealEffort;
            }
        }

        private static Resource GetCommonResource(IEnumerable<Resource> resources)
        {
            List<Resource> distinct = resources.Distinct().ToList();
            return distinct.Count == 1 && distinct[0] != null
                ? distinct[0]
                : ResourceExtensions.GetFakeResource(ResourceId.Empty, string.Empty, ResourceRole.None);
        }
    }
}
