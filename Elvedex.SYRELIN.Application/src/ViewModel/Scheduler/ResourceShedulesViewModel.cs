/*
 * Builds the data behind a calendar dialog. It wraps the given resources into
 * ResourceSheduleViewModel items and keeps an observable list of calendars with one selected. The
 * private constructor does all setup; the public constructors only choose which of the calendar
 * list, selected resource, parent resource and selected calendar they pass on. When a calendar
 * list is given, each calendar is linked back to that shared list, a deep copy is kept for
 * Restore, and a collection-changed handler keeps the link current as items are added or removed.
 * GetResourceShedulers and GetGlobalResourcePool walk the resource tree recursively to build data
 * models, and SaveSchedulesAsync stores the calendar models and then refreshes the resource cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.ViewModel.ResourceSheet;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.Scheduler
{
    public class ResourceShedulesViewModel : BaseViewModel
    {
        private ObservableCollection<SheduleViewModel> _schedules; 
        /// <summary>
        /// Deep copies of the calendars passed to the constructor, made by cloning each model. It
        /// is filled only when a calendar list was given, and Restore reads from it.
        /// </summary>
        private readonly ObservableCollection<SheduleViewModel> _schedulesBackup;
        private SheduleViewModel _selectedShedule;
        private readonly IScheduleService _scheduleService;
         
        /// <summary>
        /// Top-level resource wrappers in input order. The constructor marks the first one as
        /// selected.
        /// </summary>
        public List<ResourceSheduleViewModel> Resources { get; set; }

        /// <summary>
        /// Set during construction to the last wrapper whose role is GroupCompany, or left null if
        /// there is none.
        /// </summary>
        public ResourceSheduleViewModel CompanyResourceShedule { get; set; }

        /// <summary> Конструктор для всех календарей </summary>        
        public ResourceShedulesViewModel(IEnumerable<Resource> resources, IScheduleService scheduleService)
            : this(resources, null, null, null, null, scheduleService)
        { }

        /// <summary> Конструктор для всех календарей. Используется когда список календарей уже был сформирован </summary>        
        public ResourceShedulesViewModel(IEnumerable<Resource> resources, ObservableCollection<SheduleViewModel> schedules, IScheduleService scheduleService)
            : this(resources, schedules, null, null, null, scheduleService)
        { }

        /// <summary> Конструктор set calendar для выбранного ресурса </summary>        
        public ResourceShedulesViewModel(IEnumerable<Resource> resources, ObservableCollection<SheduleViewModel> schedules, ResourceSheetViewModel selectedResource, ResourceSheetViewModel parentResource, IScheduleService scheduleService)
            : this(resources, schedules, selectedResource, parentResource, null, scheduleService)
        { }

        /// <summary> Конструктор set calendar для выбранного ресурса. Используется когда у ресурса есть список календарей и он уже сформирован </summary>        
        public ResourceShedulesViewModel(IEnumerable<Resource> resources, ObservableCollection<SheduleViewModel> schedules, ResourceSheetViewModel selectedResource, SheduleViewModel selectedSchedule, IScheduleService scheduleService)
            : this(resources, schedules, selectedResource, null, selectedSchedule, scheduleService)
        { }

        /// <summary>
        /// Builds the resource wrappers first. It stops early when no calendar list is given;
        /// otherwise it wires the list, takes the backup, picks a default name and base calendar,
        /// and then chooses the selection.
        /// </summary>
        private ResourceShedulesViewModel(IEnumerable<Resource> resources, ObservableCollection<SheduleViewModel> schedules, ResourceSheetViewModel selectedResource, ResourceSheetViewModel parentResource, SheduleViewModel selectedSchedule, IScheduleService scheduleService)
        {
            Resources = new List<ResourceSheduleViewModel>();
            _schedules = new ObservableCollection<SheduleViewModel>();
            foreach(Resource resource in resources)
            {
                // At this point CompanyResourceShedule holds the company wrapper found among
                // earlier resources, or null. Resources that come before the company item
                // therefore get no company link.
                var resourceShedule = new ResourceSheduleViewModel(resource, CompanyResourceShedule, null);
                if (CompanyResourceShedule != null)
                {
                    resourceShedule.CompanyResourceShedule = CompanyResourceShedule;
                }

                // If several resources have this role, the last one wins.
                if (resourceShedule.RoleId == (int)ResourceRole.GroupCompany)
                {
                    CompanyResourceShedule = resourceShedule;
                }

                Resources.Add(resourceShedule);
            }

            if (Resources.Count > 0)
            {
                Resources[0].IsSelected = true;
            }

            // Without a calendar list, construction ends here. The service, handler, backup and
            // selection stay unset, and Shedules remains the empty collection created above.
            if (schedules == null) { return; }

            _scheduleService = scheduleService;
            Shedules = schedules;
            // Items already in the list raise no Add event, so the loop below links each of them
            // to the list directly.
            Shedules.CollectionChanged += OnCollectionSheduleChanged;
            foreach (var item in Shedules)
            {
                item.Shedules = Shedules;
            }
            _schedulesBackup = new ObservableCollection<SheduleViewModel>();
            foreach (SheduleViewModel sheduleViewModel in schedules)
            {
                // The model is cloned, so edits to the live calendars do not reach the backup.
                _schedulesBackup.Add(new SheduleViewModel((ResourceShedule)sheduleViewModel.Model.Clone()));
            }

            // Example: if a calendar already has the localized "new calendar" name, the default
            // becomes that name followed by " 1".
            SheduleName = SetUniqNameForSelectedShedule(Ru.SYRELIN.Localization.Properties.Resources.NewCalendar);
            BasedOnShedule = Shedules.FirstOrDefault();
            SelectedResource = selectedResource;
            if (selectedSchedule == null)
            {
                if (selectedResource != null)
                {
                    SelectedResourceParent = parentResource;
                    // A new calendar named after the resource, made unique, is added and selected.
                    // Adding it fires the handler, which links it to Shedules.
                    SelectedShedule = new SheduleViewModel { Name = SetUniqNameForSelectedShedule(selectedResource.Name) };
                    Shedules.Add(SelectedShedule);
                    IsNewSelectedResourceScheduleAdded = true;
                }
                else
                {
                    SelectedShedule = Shedules.FirstOrDefault();
                }
            }
            else
            {
                SelectedShedule = selectedSchedule;
            }
        }

        /// <summary>
        /// Returns the name unchanged if no calendar uses it. Otherwise it tries name + " " + 1, 2,
        /// and so on, until it finds a free one. Example: with "A" and "A 1" taken, "A" gives "A
        /// 2"; with "A" and "A 3" taken, it gives "A 1".
        /// </summary>
        public string SetUniqNameForSelectedShedule(string name)
        {
            if (Shedules.All(x => x.Name != name))
            {
                return name;
            }
            var index = 1;
            while (Shedules.Any(x => x.Name == name + " " + index))
            {
                index++;
            }
            return name + " " + index;
        }

        public ResourceSheetViewModel SelectedResource { get; private set; }

        public ResourceSheetViewModel SelectedResourceParent { get; private set; }

        // если выбран ресурс, значит диалог используется для календаря ресурса
        public bool IsAllSchedulesDialog => SelectedResource == null;

        public bool IsSelectedResourceScheduleDialog => !IsAllSchedulesDialog;

        /// <summary>
        /// True only when the constructor created and added a calendar for the selected resource.
        /// </summary>
        public bool IsNewSelectedResourceScheduleAdded { get; private set; }

        #region Календари

        /// <summary> Календари ресурсов </summary>
        public ObservableCollection<SheduleViewModel> Shedules
        {
            get { return _schedules; }
            set
            {
                _schedules = value;
                OnPropertyChanged(nameof(Shedules));
            }
        }

        /// <summary>
        /// The getter returns null while no calendar is selected. The setter dereferences
        /// SelectedShedule, so a calendar must be selected before it is set.
        /// </summary>
        public ObservableCollection<TemporaryPeriodViewModel> TemporaryPeriods
        {
            get { return SelectedShedule?.TemporaryPeriods; }
            set
            {
                SelectedShedule.TemporaryPeriods = value; 
                OnPropertyChanged(nameof(TemporaryPeriods));
            }
        }

        #endregion
        #region Доступ пользователя к данным

        /// <summary>
        /// Each of these permission flags is read from the current user in ResourceCache on every
        /// access, not stored.
        /// </summary>
        public bool CanReadSchedules =>
            ResourceCache.CurrentUserInfo.GetPermission<SchedulesPermission>().CanReadSchedules;

        public bool CanEditSchedules =>
            ResourceCache.CurrentUserInfo.GetPermission<SchedulesPermission>().CanEditSchedules;

        public bool CanReadFinance =>
            ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanReadFinances;

        public bool CanEditFinance =>
            ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanEditFinances;

        #endregion

        /// <summary> Выбранный календарь </summary>
        public SheduleViewModel SelectedShedule
        {
            get { return _selectedShedule; }
            set
            {
                _selectedShedule = value;
                OnPropertyChanged(nameof(SelectedShedule));
                // TemporaryPeriods is derived from the selection, so a change must be raised for
                // it too.
                OnPropertyChanged(nameof(TemporaryPeriods));
            }
        }

        /// <summary> Выбранный календарь, на основе которого создается новый </summary>
        public SheduleViewModel BasedOnShedule { get; set; } 
        
        public string SheduleName { get; set; }

        /// <summary>
        /// Returns a flat list in depth-first pre-order: each resource is followed by all its
        /// descendants before the next sibling.
        /// </summary>
        public List<ResourceShedule> GetResourceShedulers()
        {
            var shedules = new List<ResourceShedule>();
            GetShedules(shedules, Resources, null);
            return shedules;
        }

        /// <summary>
        /// Builds one ResourceShedule per resource and recurses into children. Top-level calls pass
        /// null periods and no parent, so those items get no ParentExceptionSchedule and use their
        /// own working days.
        /// </summary>
        private static void GetShedules(ICollection<ResourceShedule> shedules, IEnumerable<ResourceSheduleViewModel> resources, List<TemporaryPeriod> temporaryPeriods, ResourceShedule parentResourceSchedule = null)
        {
            foreach (var resourceShedule in resources)
            {
                var item = new ResourceShedule
                           {
                               ResourceId = resourceShedule.Id,
                               WorkTime = new List<WorkingDay>(),
                               ExceptionSchedule = new ExceptionSchedule(),
                               IsIndividualCalendar = resourceShedule.IsUseIndividualCalendar,
                               WageRate = resourceShedule.WageRate,
                               InPool = resourceShedule.InPool
                           };
               // Top-level resources and resources that use an individual calendar take their own
               // working days. Every other child copies its parent item's WorkTime through
               // CloneSequence.
               if (parentResourceSchedule == null || resourceShedule.IsUseIndividualCalendar)
               {
                    item.WorkTime = GetCompanyWorkingDay(resourceShedule);
               }
               else
               {
                    item.WorkTime = parentResourceSchedule.WorkTime.CloneSequence();
               }

               item.ExceptionSchedule.TemporaryWorkTime = GetCompanyTemporaryWorkTime(resourceShedule);
                if (temporaryPeriods != null)
                {
                    item.ParentExceptionSchedule = new ExceptionSchedule();
                    item.ParentExceptionSchedule.TemporaryWorkTime.AddRange(temporaryPeriods);
                }
                if (resourceShedule.ChiefSettings != null)
                {
                    item.ChiefSettings = new ChiefSettings{ChiefId = resourceShedule.ChiefSettings.ResourceId};
                }

                shedules.Add(item);
                if (resourceShedule.HasChild)
                {
                    // Children receive this resource's own temporary periods plus the ones it
                    // inherited, so periods build up down the tree. Example: a root with 1 period
                    // and a child with 2 own periods give a grandchild 3 parent periods.
                    List<TemporaryPeriod> childenTemporaryPeriods = null;
                    childenTemporaryPeriods = new List<TemporaryPeriod>();
                    childenTemporaryPeriods.AddRange(item.ExceptionSchedule.TemporaryWorkTime);
                    if (item.ParentExceptionSchedule != null)
                    {
                        childenTemporaryPeriods.AddRange(item.ParentExceptionSchedule.TemporaryWorkTime);
                    }
                    // The item is passed as the parent so that children without an individual
                    // calendar can copy its WorkTime.
                    GetShedules(shedules, resourceShedule.Resources, childenTemporaryPeriods, item);
                }
            }
        }

        /// <summary>
        /// The dictionary is keyed by resource id and covers the whole tree, not just the top
        /// level.
        /// </summary>
        public Dictionary<ResourceId, GlobalResourcePoolRecord> GetGlobalResourcePool()
        {
            var dict = new Dictionary<ResourceId, GlobalResourcePoolRecord>();
            GetGlobalResourcePoolInner(dict, Resources);
            return dict;
        }

        private void GetGlobalResourcePoolInner(Dictionary<ResourceId, GlobalResourcePoolRecord> dict, List<ResourceSheduleViewModel> resources)
        {
            foreach (var resourceShedule in resources)
            {
                // The indexer assignment means a repeated id overwrites the earlier entry instead
                // of throwing.
                dict[resourceShedule.Id] = new GlobalResourcePoolRecord
                {
                    ResourceId = resourceShedule.Id.Serialize(),
                    InPool = resourceShedule.InPool,
                    DismissalDate = resourceShedule.Resource.DismissalDate
                };
                if (resourceShedule.HasChild) GetGlobalResourcePoolInner(dict, resourceShedule.Resources);
            }
        }

        /// <summary> Рабочие дни и смены календаря по умолчанию </summary>
        private static List<WorkingDay> GetCompanyWorkingDay(ResourceSheduleViewModel resourceSheduleViewModel)
        {
            // Each day becomes a new WorkingDay that carries only Day and WorkTime.
            return resourceSheduleViewModel.WorkingDays.Select(workDay => new WorkingDay { Day = workDay.Day, WorkTime = workDay.WorkTime }).ToList();
        }

        /// <summary> Временные рабочие дни и смены календаря по умолчанию </summary>
        private static List<TemporaryPeriod> GetCompanyTemporaryWorkTime(ResourceSheduleViewModel resourceSheduleViewModel)
        {
            var exceptionWorkTime = new List<TemporaryPeriod>();
            foreach (var day in resourceSheduleViewModel.TemporaryWorkTime)
            {
                var temporaryPeriod = new TemporaryPeriod
                                      {
                                          StartTime = day.StartTime,
                                          EndTime = day.EndTime,
                                          WorkTime = day.WorkTime,
                                          Description = day.Description
                                      };
                // The selected day view models are reduced to plain DayOfWeek values on the
                // period.
                foreach (DayOfWeekViewModel item in day.SelectedDays)
                {
                    temporaryPeriod.Days.Add(item.DayOfWeek);
                }

                exceptionWorkTime.Add(temporaryPeriod);
            }

            return exceptionWorkTime;
        }

        /// <summary> Сохраняет в БД все календари </summary>
        public async System.Threading.Tasks.Task SaveSchedulesAsync()
        {
            // Saves the models of every calendar currently in the list, including any added in
            // this dialog.
            var shedules = Shedules.Select(schedule => schedule.Model).ToList();
            await _scheduleService.SaveResourceWorkSchedulesAsync(shedules);
            // The handler is detached once saved, so later changes to the list no longer
            // rebind calendars to it.
            Shedules.CollectionChanged -= OnCollectionSheduleChanged;
            // The cache is refreshed only after the save has been awaited.
            await ResourceCache.RefreshResourcesAsync();
        }

        /// <summary> Восстанавливает сохраненные календари </summary>
        public void Restore()
        {
            // The handler is detached first, so it runs neither for the clear nor for the
            // re-adding. The backup items go back into the same collection instance as they are.
            Shedules.CollectionChanged -= OnCollectionSheduleChanged;
            Shedules.Clear();
            foreach (var sheduleViewModel in _schedulesBackup)
            {
                Shedules.Add(sheduleViewModel);
            }
        }

        public event EventHandler<EventArg<bool>> DeleteSheduleEvent;

        /// <summary>
        /// The argument starts as true, and subscribers may set it to false to cancel. With no
        /// subscribers, the calendar is deleted.
        /// </summary>
        public void OnDeleteShedule()
        {
            var arg = new EventArg<bool>(true);
            DeleteSheduleEvent?.Invoke(this, arg);
            if (arg.Data)
            {
                DeleteShedule();    
            }
        }

        private void DeleteShedule()
        {
            // The calendar to remove is found by Id, not by reference.
            var deleteShedule = Shedules.FirstOrDefault(s => s.Id == SelectedShedule.Id);
            // Selection moves to the first other calendar before removal, so the removed item is
            // not left selected.
            SelectedShedule = Shedules.FirstOrDefault(s => s != deleteShedule);
            Shedules.Remove(deleteShedule);
        }

        /// <summary>
        /// Only Add and Remove are handled: added calendars are linked to the current Shedules, and
        /// removed ones are unlinked. Reset, Replace and Move leave links unchanged.
        /// </summary>
        private void OnCollectionSheduleChanged(object o, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                {
                    foreach (SheduleViewModel item in e.NewItems)
                    {
                        if (item != null)
                        {
                            item.Shedules = this.Shedules;
                        }
                    }
                    break;
                }
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                {
                    foreach (SheduleViewModel item in e.OldItems)
                    {
                        if (item != null)
                        {
                            item.Shedules = null;
                        }
                    }
                    break;
                }
            }
        }
    }
}
