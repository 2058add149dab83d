using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.Scheduler
{
    /// <summary>
    /// A resource's calendar in a plan: its working days (or a load percent of the plan calendar),
    /// its exception periods and its wage rate. A row made for a resource used in the plan that
    /// has no calendar of its own starts with the default working week at full load.
    /// </summary>
    public class ResourcePlanSheduleViewModel : BaseViewModel, ICloneable
    {
        private Resource _resource;
        private List<WorkingDay> _workingDays;
        private ObservableCollection<TemporaryPeriodViewModel> _exceptionPeriods;
        private double _loadPercent;
        private double _wageRate;
        private bool _isWorkingMode;
        private bool _isCustomSchedule;
        private bool _isCustomWageRate;
        private bool _isValidWorkingDays = true;
        private bool _canChangeResource = true;

        public ResourcePlanSheduleViewModel(ResourcePlanShedule model)
        {
            _resource = ResourceCache.GetResourceById(model.ResourceId);
            _workingDays = (model.WorkingDays ?? WorkingDay.CreateDefaultWorkingWeek()).CloneSequence();
            _exceptionPeriods = model.ExceptionSchedule.CreateViewModelsCollection();
            _loadPercent = model.LoadPercent;
            _wageRate = model.WageRate;
            _isWorkingMode = model.Mode == SheduleMode.Working;
            _isCustomSchedule = model.IsCustomSchedule;
            _isCustomWageRate = model.IsCustomWageRate;
        }

        public ResourcePlanSheduleViewModel(Resource resource, bool isUsedResource)
        {
            _resource = resource;
            IsUsedResource = isUsedResource;
            _workingDays = WorkingDay.CreateDefaultWorkingWeek();
            _exceptionPeriods = new ObservableCollection<TemporaryPeriodViewModel>();
            _loadPercent = 100.0;
            _isWorkingMode = true;
        }

        /// <summary>
        /// The row stands for a resource that works in the plan.
        /// </summary>
        public bool IsUsedResource { get; private set; }

        public Resource Resource
        {
            get => _resource;
            set { _resource = value; OnPropertyChanged(nameof(Resource)); }
        }

        public string ResourceName => _resource?.Name;

        public List<WorkingDay> WorkingDays
        {
            get => _workingDays;
            set { _workingDays = value; OnPropertyChanged(nameof(WorkingDays)); }
        }

        public ObservableCollection<TemporaryPeriodViewModel> ExceptionPeriods
        {
            get => _exceptionPeriods;
            set { _exceptionPeriods = value ?? new ObservableCollection<TemporaryPeriodViewModel>(); OnPropertyChanged(nameof(ExceptionPeriods)); }
        }

        public double LoadPercent
        {
            get => _loadPercent;
            set { _loadPercent = value; OnPropertyChanged(nameof(LoadPercent)); }
        }

        public double WageRate
        {
            get => _wageRate;
            set { _wageRate = value; OnPropertyChanged(nameof(WageRate)); }
        }

        /// <summary>
        /// True: the resource works by its own working days; false: by a load percent of the plan
        /// calendar.
        /// </summary>
        public bool IsWorkingMode
        {
            get => _isWorkingMode;
            set { _isWorkingMode = value; OnPropertyChanged(nameof(IsWorkingMode)); }
        }

        public bool IsCustomSchedule
        {
            get => _isCustomSchedule;
            set { _isCustomSchedule = value; OnPropertyChanged(nameof(IsCustomSchedule)); }
        }

        public bool IsCustomWageRate
        {
            get => _isCustomWageRate;
            set { _isCustomWageRate = value; OnPropertyChanged(nameof(IsCustomWageRate)); }
        }

        public bool IsValidWorkingDays
        {
            get => _isValidWorkingDays;
            set { _isValidWorkingDays = value; OnPropertyChanged(nameof(IsValidWorkingDays)); }
        }

        public bool CanChangeResource
        {
            get => _canChangeResource;
            set { _canChangeResource = value; OnPropertyChanged(nameof(CanChangeResource)); }
        }

        /// <summary>
        /// The model saved in the plan's calendar.
        /// </summary>
        public ResourcePlanShedule GetResourcePlanShedule()
        {
            return new ResourcePlanShedule(WorkingDays.CloneSequence())
            {
                ResourceId = _resource?.ResourceId ?? default(ResourceId),
                Mode = IsWorkingMode ? SheduleMode.Working : SheduleMode.LoadPercent,
                LoadPercent = LoadPercent,
                WageRate = WageRate,
                IsCustomSchedule = IsCustomSchedule,
                IsCustomWageRate = IsCustomWageRate,
                ExceptionSchedule = ExceptionPeriods.CreateExceptionSchedule()
            };
        }

        /// <summary>
        /// A copy to edit in the dialog; the working days and the list of periods are copied, the
        /// periods themselves are shared.
        /// </summary>
        public object Clone()
        {
            var clone = (ResourcePlanSheduleViewModel)MemberwiseClone();
            clone._workingDays = _workingDays.CloneSequence();
            clone._exceptionPeriods = new ObservableCollection<TemporaryPeriodViewModel>(_exceptionPeriods);
            return clone;
        }

        /// <summary>
        /// Takes the edited values of a copy made by Clone.
        /// </summary>
        public void UpdateFromClone(ResourcePlanSheduleViewModel clone)
        {
            Resource = clone.Resource;
            WorkingDays = clone.WorkingDays.CloneSequence();
            ExceptionPeriods = new ObservableCollection<TemporaryPeriodViewModel>(clone.ExceptionPeriods);
            LoadPercent = clone.LoadPercent;
            WageRate = clone.WageRate;
            IsWorkingMode = clone.IsWorkingMode;
            IsCustomSchedule = clone.IsCustomSchedule;
            IsCustomWageRate = clone.IsCustomWageRate;
            IsValidWorkingDays = clone.IsValidWorkingDays;
            CanChangeResource = clone.CanChangeResource;
        }
    }
}
