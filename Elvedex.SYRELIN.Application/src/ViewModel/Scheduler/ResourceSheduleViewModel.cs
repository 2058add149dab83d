/*
 * Wraps a Resource for editing its work schedule and, for resources with children, builds a tree
 * of these view models in which every child points back to its department and to the same company
 * instance. Pool membership is kept consistent across the tree: setting InPool pushes the value
 * down to every descendant and then up through the departments. Working days are inherited from
 * the department unless an individual calendar is used, and a company-group role always uses its
 * own. IsValidWorkingDays starts true and is reported through IDataErrorInfo when it is false.
 */
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Ru.SYRELIN.Localization;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Elvedex.SYRELIN.Application.ViewModel.Scheduler
{
    public class ResourceSheduleViewModel : BaseViewModel, IDataErrorInfo
    {
        private Resource _resource;
        private System.Collections.ObjectModel.ObservableCollection<TemporaryPeriodViewModel> _temporaryWorkTime;
        private ChiefSettingsViewModel _chiefSettingsViewModel;
        private List<WorkingDay> _workingDays;
        private double _wageRate;

        private bool _isUseIndividualCalendar;

        /// <summary>
        /// Resource and its Calendar must be non-null. The two links are assigned before
        /// InitChildResources because each child receives the company reference this instance was
        /// given, and this instance as its department.
        /// </summary>
        public ResourceSheduleViewModel(Resource resource, ResourceSheduleViewModel companyResourceShedule = null, ResourceSheduleViewModel parentResourceShedule = null)
        {
            _resource = resource;
            _isUseIndividualCalendar = resource.Calendar.IsIndividualCalendar;
            CompanyResourceShedule = companyResourceShedule;
            DepartmentResourceShedule = parentResourceShedule;
            IsValidWorkingDays = true;
            InitResourceWorkTimes(resource);
            // Without children, Resources and ChiefSettings stay null, so ChiefId is null,
            // IsChiefSet is false and NonGroupResources is null.
            if (resource.HasChild)
            {
                InitChildResources(resource);
            }
        }

        public ResourceId Id => _resource.ResourceId;

        public bool InPool
        {
            get => _resource.InPool;
            // Each child's own setter runs, so the value reaches the whole subtree, and each child
            // also repeats the upward check against this instance.
            set
            {
                _resource.InPool = value;
                if (Resources != null)
                {
                    SetUsedResourceInGlobalPoolForChilResources(Resources, _resource.InPool);
                }

                if (DepartmentResourceShedule != null)
                {
                    SetUsedResourceInGlobalPoolForParentResource(DepartmentResourceShedule, _resource.InPool);
                }

                OnPropertyChanged("InPool");
            }
        }

        public string Name => _resource.Name;

        public string Description => _resource.Description;
        public string Group => _resource.Department;

        public int RoleId => _resource.RoleId;

        public double WageRate
        {
            get => _wageRate;
            set
            {
                // Negative values are stored as 0, so -5 becomes 0. The value lives only in this
                // field, which the constructor seeds from the resource.
                _wageRate = value < 0 ? 0 : value;
                OnPropertyChanged("WageRate");
            }
        }

        public List<ResourceSheduleViewModel> Resources { get; set; }
        public List<ResourceSheduleViewModel> NonGroupResources
        {
            get
            {
                if (Resources != null)
                {
                    return Resources.Where(x => x.RoleId != (int)ResourceRole.GroupCompany && x.RoleId != (int)ResourceRole.Department).ToList();
                }

                return null;
            }
        }
        public bool IsSelected { get; set; }

        public bool HasChild => Resources != null && Resources.Count > 0;

        public bool HasNonGroupChilds => HasChild && Resources.Any(x => x.RoleId != (int)ResourceRole.GroupCompany && x.RoleId != (int)ResourceRole.Department);

        public Resource Resource { get => _resource; set => _resource = value; }
        public bool IsValidWorkingDays { get; set; }
        public List<WorkingDay> WorkingDays
        {
            // Without an individual calendar this returns the department's list, which may itself
            // be inherited from further up; it falls back to its own list only when there is no
            // department. The setter always writes its own list, so an assignment shows here only
            // once IsUseIndividualCalendar is true.
            get => IsUseIndividualCalendar ? _workingDays : DepartmentResourceShedule?.WorkingDays ?? _workingDays;

            set
            {
                _workingDays = value;
                OnPropertyChanged(() => WorkingDays);
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<TemporaryPeriodViewModel> TemporaryWorkTime
        {
            get => _temporaryWorkTime;
            set => _temporaryWorkTime = value;
        }

        public ChiefSettingsViewModel ChiefSettings
        {
            get => _chiefSettingsViewModel;
            // The value must be non-null. A ResourceId change on the assigned object is forwarded
            // as an IsChiefSet change, and handlers added to earlier objects remain attached.
            set
            {
                _chiefSettingsViewModel = value;
                _chiefSettingsViewModel.PropertyChanged += (sender, e) =>
                {
                    switch (e.PropertyName)
                    {
                        case "ResourceId":
                            OnPropertyChanged(() => IsChiefSet);
                            break;
                        default:
                            break;
                    }
                };
            }
        }

        public ResourceId? ChiefId => ChiefSettings == null ? default(ResourceId?) : ChiefSettings.ResourceId;

        public bool IsChiefSet => ChiefSettings != null ? ChiefSettings.ResourceId.HasValue : false;

        public bool IsUseIndividualCalendar
        {
            // A company-group role always reports true, whatever the stored flag. The setter also
            // raises WorkingDays because that getter depends on this flag.
            get => RoleId == (int)ResourceRole.GroupCompany ? true : _isUseIndividualCalendar;
            set
            {
                _isUseIndividualCalendar = value;
                OnPropertyChanged(() => IsUseIndividualCalendar);
                OnPropertyChanged(() => WorkingDays);
            }
        }

        public bool ShowCheckBoxUseIndividualCalendar => RoleId != (int)ResourceRole.GroupCompany;

        public string this[string columnName]
        {
            get
            {
                // Only the IsValidWorkingDays column can return a message; every other column, and
                // a valid state, return an empty string, meaning no error.
                switch (columnName)
                {
                    case "IsValidWorkingDays":
                        if (!IsValidWorkingDays)
                        {
                            return ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanWorkModeCantBeZero, Ru.SYRELIN.Localization.Properties.Resources.PlanWorkModeCantBeZeroNetwork);
                        }
                        break;
                }

                return string.Empty;
            }
        }

        public string Error { get; private set; }

        /// <summary>
        ///     Ссылка на ресурс предприятия
        /// </summary>
        public ResourceSheduleViewModel CompanyResourceShedule { get; set; }

        /// <summary>
        ///     Ссылка на ресурс отдела
        /// </summary>
        public ResourceSheduleViewModel DepartmentResourceShedule { get; set; }

        private void InitResourceWorkTimes(Resource resource)
        {
            // An empty calendar week becomes the default week. Otherwise a new list is built from
            // each entry's Clone result, so adding or removing days leaves the calendar's list
            // unchanged.
            WorkingDays = resource.Calendar.WorkTime.Count == 0
                ? WorkingDay.CreateDefaultWorkingWeek()
                : new List<WorkingDay>(resource.Calendar.WorkTime.Select(w => (WorkingDay)w.Clone()));
            _temporaryWorkTime = resource.Calendar.ExceptionSchedule.CreateViewModelsCollection();
            // The rate goes through the setter, so a negative stored rate is shown as 0.
            WageRate = _resource.WageRate;
        }

        private void InitChildResources(Resource resource)
        {
            // Each child runs this constructor in turn, so the whole subtree is built here.
            // ChiefSettings is created even when the calendar holds no chief settings.
            Resources = resource.Resources.Select(r => new ResourceSheduleViewModel(r, CompanyResourceShedule, this)).ToList();
            ChiefSettings = new ChiefSettingsViewModel();
            if (resource.Calendar.ChiefSettings != null)
            {
                ChiefSettings.ResourceId = resource.Calendar.ChiefSettings.ChiefId;
            }

        }

        private void SetUsedResourceInGlobalPoolForChilResources(List<ResourceSheduleViewModel> childResources, bool isUsedResourceInGlobalPool)
        {
            foreach (var childResource in childResources)
            {
                childResource.InPool = isUsedResourceInGlobalPool;
            }
        }

        private void SetUsedResourceInGlobalPoolForParentResource(ResourceSheduleViewModel parentResourceSchedule, bool isUsedResourceInGlobalPool)
        {
            // Going up, the department's Resource is changed directly rather than through its
            // InPool setter, so its other children keep their values.
            if (isUsedResourceInGlobalPool)
            {
                // Если помечаем галочку, то устанавливаем галочку и у всех родительских отделов.
                if (parentResourceSchedule.Resource.InPool == false)
                {
                    parentResourceSchedule.Resource.InPool = true;
                    parentResourceSchedule.UpdateIsUsedResourceInGlobalPool();
                }
            }
            else
            {
                // Если снимаем галочку, то проверяем были ли проставлены галочки на всех ресурсах выбранного отдела.
                // Если галочки проставлены только на некоторых ресурсах, то ничего не делаем, если же обнаружили,
                // что галочка снята с последнего ресурса, то снимаем галочку и у данного отдела.
                var noResourceInPool = parentResourceSchedule.Resources.All(r => r.InPool == false);
                // For example, with children A and B in the pool, clearing A leaves the department
                // set because B is still in it; clearing B then clears the department.
                if (noResourceInPool)
                {
                    parentResourceSchedule.Resource.InPool = false;
                    parentResourceSchedule.UpdateIsUsedResourceInGlobalPool();
                }
            }

            // This runs for each ancestor whether or not this level changed.
            if (parentResourceSchedule.DepartmentResourceShedule != null)
            {
                // Если отдел, в котором находится ресурс, также включен в отдел,
                // то пометка тоже должна быть отдана родительскому отделу.
                SetUsedResourceInGlobalPoolForParentResource(parentResourceSchedule.DepartmentResourceShedule, isUsedResourceInGlobalPool);
            }
        }

        /// <summary>
        /// Raises InPool for a department whose model flag was written directly.
        /// </summary>
        private void UpdateIsUsedResourceInGlobalPool()
        {
            OnPropertyChanged("InPool");
        }
    }
}
