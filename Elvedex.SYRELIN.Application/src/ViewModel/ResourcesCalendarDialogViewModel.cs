/*
 * Edits calendar settings such as schedule, load, wage rate and exception periods for one or more
 * resources at once, working on cloned schedule view models. While exactly one schedule is held,
 * every setting getter reads straight from that schedule. With none or several, the getters read
 * the dialog's own fields, falling back to 100 percent load, zero wage and the standard week
 * unless the matching custom flag is set. Every setter stores its value in a field and pushes it
 * into each held schedule, and a CollectionChanged handler mirrors changes of the local
 * exception-period collection into each schedule's collection. SaveResourceSchedules finally
 * writes the effective values into every schedule, and the indexer reports validation messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using Res = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Модель для отображения настроек календаря
    /// </summary>
    public class ResourcesCalendarDialogViewModel : BaseViewModel, IDataErrorInfo
    {
        #region Private member

        /// <summary>
        /// Значение загрузки по умолчанию 100 процентов
        /// </summary>
        private const double DEFAULT_LOAD_PRECENT = 100.0;

        /// <summary>
        /// Стоимость часа по умолчанию 0 р
        /// </summary>
        private const double DEFAULT_WAGE_RATE = 0.0;

        /// <summary>
        /// Список ресурсов для настройки
        /// </summary>
        private List<Resource> _resources;

        /// <summary>
        /// Список временных параметров доступности ресурса
        /// </summary>
        private ObservableCollection<TemporaryPeriodViewModel> _exceptionPeriods;

        /// <summary>
        /// Values of these fields are seen only while the dialog holds none or several schedules;
        /// with exactly one, the getters read that schedule instead.
        /// </summary>
        private bool _canChangeResource;

        /// <summary>
        /// When false, LoadPercent and WorkingDays report the defaults instead of _loadPercent and
        /// _workingDays.
        /// </summary>
        private bool _isCustomSchedule;

        /// <summary>
        /// When false, WageRate reports zero instead of _wageRate.
        /// </summary>
        private bool _isCustomWageRate;

        private bool _isValidWorkingDays;

        private bool _isWorkingMode;

        private double _loadPercent;

        /// <summary>
        /// Kept non-negative by the WageRate setter, which turns -5 into 0.
        /// </summary>
        private double _wageRate;

        private List<WorkingDay> _workingDays;

        /// <summary>
        /// Стандартный график работы ресурса
        /// </summary>
        private static readonly List<WorkingDay> _defaultWorkingDays = WorkingDay.CreateDefaultWorkingWeek();

        #endregion

        #region Creation and destruction

        /// <summary>
        /// Конструктор
        /// </summary>
        public ResourcesCalendarDialogViewModel()
            : this(null)
        {
            // Runs after the chained constructor; the constructor with schedules sets the
            // same flags itself.
            _canChangeResource = true;
            _isValidWorkingDays = true;
            _isWorkingMode = true;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="resourceSchedules">Настраиваемые ресурсы</param>
        public ResourcesCalendarDialogViewModel(IEnumerable<ResourcePlanSheduleViewModel> resourceSchedules)
        {
            // A null argument leaves the dialog with an empty schedule list. The list is assigned
            // first because the setters below iterate it, and with no schedules they only set the
            // fields.
            if (resourceSchedules == null)
            {
                ResourceSchedules = new List<ResourcePlanSheduleViewModel>();
                ExceptionPeriods = new ObservableCollection<TemporaryPeriodViewModel>();
                LoadPercent = DEFAULT_LOAD_PRECENT;
                WorkingDays = _defaultWorkingDays.CloneSequence();
            }
            else
            {
                // Fields are written directly here rather than through the setters, because each
                // setter would push its value into every cloned schedule and overwrite the
                // settings the clones bring with them.
                _exceptionPeriods = new ObservableCollection<TemporaryPeriodViewModel>();
                _exceptionPeriods.CollectionChanged += OnExceptionPeriodsChanged;
                _loadPercent = DEFAULT_LOAD_PRECENT;
                _canChangeResource = true;
                _isValidWorkingDays = true;
                _isWorkingMode = true;
            	_workingDays = _defaultWorkingDays.CloneSequence();
                // Edits are made on the objects returned by Clone, not on the passed-in schedules;
                // results are read back through ResourceSchedules.
                ResourceSchedules = resourceSchedules.Select(rs => (ResourcePlanSheduleViewModel) rs.Clone()).ToList();
                // _resources is set directly, bypassing the Resources setter, which would discard
                // these clones and build fresh schedules, so the change is announced by hand.
                _resources = ResourceSchedules.Select(rs => rs.Resource).ToList();
                OnPropertyChanged("Resources");
                // With none or several schedules, Clear raises a Reset on the local collection.
                // OnExceptionPeriodsChanged answers it by clearing every clone's exception
                // periods, so no resource keeps periods that the shared list does not show.
                if (!IsOnlyOneSelected)
                {
                    _exceptionPeriods.Clear();
                }
            }
        }

        #endregion

        #region IDataErrorInfo interface implementation

        /// <summary>
        /// Returns an empty string when the named property is valid or is not one of the three
        /// checked names.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string res = string.Empty;
                switch (columnName)
                {
                    case "Resources":
                    {
                        if (!HasSelection)
                        {
                            res = Res.ChooseResources;
                        }
                        break;
                    }
                    case "IsValidWorkingDays":
                    {
                        if (!IsValidWorkingDays)
                        {
                            res = Res.WorkTimeCannotBeZero;
                        }
                        break;
                    }
                    case "LoadPercent":
                    {
                        // Only values within 0.01 of zero fail, so 0.005 gives the message while
                        // 0.02 passes.
                        if (Math.Abs(LoadPercent - 0d) < 0.01)
                        {
                            res = Res.PercentMustBeMoreThenZero;
                        }
                        break;
                    }
                }
                return res;
            }
        }

        public string Error { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Предварительно выбранные ресурсы
        /// </summary>
        public List<Resource> Resources
        {
            get { return _resources; }
            set
            {
                // A new list rebuilds ResourceSchedules from scratch: one new schedule per
                // resource, and none for a null or empty list. The new schedules do not get the
                // dialog's current settings here; SaveResourceSchedules writes them later. Going
                // to or from a single resource also switches the getters between that schedule and
                // the fields.
                _resources = value;

                ResourceSchedules.Clear();
                if (HasSelection)
                {
                    Resources.ForEach(r => ResourceSchedules.Add(new ResourcePlanSheduleViewModel(r, false)));
                }
                OnPropertyChanged("HasSelection");
                OnPropertyChanged("CanOverwriteWage");
            }
        }

        public List<ResourcePlanSheduleViewModel> ResourceSchedules
        {
            get; private set;
        }

        /// <summary>
        /// Есть ли выбранные ресурсы
        /// </summary>
        public bool HasSelection
        {
            get { return Resources != null && Resources.Count > 0; }
        }

        public bool CanReadFinance
        {
            // Read from the current user's finance permission on each access; nothing is stored in
            // the view model.
            get { return ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanReadFinances; }
        }

        public bool CanEditFinance
        {
            get { return ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanEditFinances; }
        }

        public bool CanOverwriteWage
        {
            get { return HasSelection && CanEditFinance; }
        }

        /// <summary>
        /// Временные параметры доступности ресурса
        /// </summary>
        public ObservableCollection<TemporaryPeriodViewModel> ExceptionPeriods
        {
            // With one schedule, the UI binds straight to that schedule's own collection.
            // Otherwise it gets the local collection, whose changes the handler copies into each
            // schedule.
            get { return IsOnlyOneSelected ? SelectedResourceSchedule.ExceptionPeriods : _exceptionPeriods; }
            set
            {
                _exceptionPeriods = value;

                if (_exceptionPeriods != null)
                {
                    // Each schedule receives its own new collection filled with the items of
                    // value. The local collection is then subscribed, so that further changes to
                    // it reach every schedule through OnExceptionPeriodsChanged.
                    ResourceSchedules.ForEach(rs => rs.ExceptionPeriods = new ObservableCollection<TemporaryPeriodViewModel>(value));
                    _exceptionPeriods.CollectionChanged += OnExceptionPeriodsChanged;
                }
                else
                {
                    ResourceSchedules.ForEach(rs => rs.ExceptionPeriods = null);
                }
            	OnPropertyChanged("ExceptionPeriods");
            }
        }

        /// <summary>
        /// Доступен ли для редактирования выбор ресурса на проекте
        /// </summary>
        public bool CanChangeResource
        {
            get { return IsOnlyOneSelected ? SelectedResourceSchedule.CanChangeResource : _canChangeResource; }
            set
            {
                _canChangeResource = value;
                ResourceSchedules.ForEach(rs => rs.CanChangeResource = value);
            }
        }

        /// <summary>
        /// Пользовательские настройки
        /// </summary>
        public bool IsCustomSchedule
        {
            get { return IsOnlyOneSelected ? SelectedResourceSchedule.IsCustomSchedule : _isCustomSchedule; }
            set
            {
                _isCustomSchedule = value;

                ResourceSchedules.ForEach(rs => rs.IsCustomSchedule = value);

            	// With several resources, the WorkingDays, LoadPercent and IsWorkingMode getters
            	// read fields or defaults, and WorkingDays and LoadPercent choose between them by
            	// this flag, so all of them are re-announced.
            	OnPropertyChanged("WorkingDays");
            	OnPropertyChanged("LoadPercent");
				OnPropertyChanged("IsWorkingMode");
				OnPropertyChanged("IsCustomSchedule");
            }
        }

        /// <summary>
        /// Пользовательская стоимость часа
        /// </summary>
        public bool IsCustomWageRate
        {
            get { return IsOnlyOneSelected ? SelectedResourceSchedule.IsCustomWageRate : _isCustomWageRate; }
            set
            {
                _isCustomWageRate = value;

                ResourceSchedules.ForEach(rs => rs.IsCustomWageRate = value);

            	// WageRate's getter switches between _wageRate and zero on this flag, so it is
            	// re-announced.
            	OnPropertyChanged("WageRate");
				OnPropertyChanged("IsCustomWageRate");
            }
        }

        /// <summary>
        /// Проверка на корректность выбранно графика работы
        /// </summary>
        public bool IsValidWorkingDays
        {
            get { return IsOnlyOneSelected ? SelectedResourceSchedule.IsValidWorkingDays : _isValidWorkingDays; }
            set
            {
                _isValidWorkingDays = value;
                ResourceSchedules.ForEach(rs => rs.IsValidWorkingDays = value);
            }
        }

        /// <summary>
        /// Рабочий режим, или праздник
        /// </summary>
        public bool IsWorkingMode
        {
            get { return IsOnlyOneSelected ? SelectedResourceSchedule.IsWorkingMode : _isWorkingMode; }
            set
            {
                _isWorkingMode = value;

                ResourceSchedules.ForEach(rs => rs.IsWorkingMode = value);

            	OnPropertyChanged("IsWorkingMode");
            }
        }

        /// <summary>
        /// Загрузка в процентах
        /// </summary>
        public double LoadPercent
        {
            // Example: with two schedules and IsCustomSchedule false, a stored _loadPercent of 50
            // still reads as 100; after IsCustomSchedule is set true it reads 50.
            get { return IsOnlyOneSelected ? SelectedResourceSchedule.LoadPercent : IsCustomSchedule ? _loadPercent : DEFAULT_LOAD_PRECENT; }
            set
            {
                _loadPercent = value;

                ResourceSchedules.ForEach(rs => rs.LoadPercent = value);

            	OnPropertyChanged("LoadPercent");
            }
        }

        /// <summary>
        /// Стоимость часа
        /// </summary>
        public double WageRate
        {
            get { return IsOnlyOneSelected ? SelectedResourceSchedule.WageRate : IsCustomWageRate ? _wageRate : DEFAULT_WAGE_RATE; }
            set
            {
                // Negative input is clamped, so -5 is stored and pushed as 0; the schedules
                // receive the clamped value, not value.
                _wageRate = value < 0 ? 0.0 : value;

                ResourceSchedules.ForEach(rs => rs.WageRate = _wageRate);

            	OnPropertyChanged("WageRate");
            }
        }

        /// <summary>
        /// График работы ресурса
        /// </summary>
        public List<WorkingDay> WorkingDays
        {
            // Without a custom schedule and with none or several schedules held, the static
            // default week is returned itself, not a copy.
            get { return IsOnlyOneSelected ? SelectedResourceSchedule.WorkingDays : IsCustomSchedule ? _workingDays : _defaultWorkingDays; }
            set
            {
                _workingDays = value;

                ResourceSchedules.ForEach(rs => rs.WorkingDays = value);

            	OnPropertyChanged("WorkingDays");
            }
        }

        #endregion

        /// <summary>
        /// Copies the effective settings into every held schedule. Because the values come through
        /// the getters, defaults are written for settings that are not custom: with three schedules
        /// and IsCustomWageRate false, each gets a WageRate of 0 whatever _wageRate holds. With
        /// exactly one schedule, each getter reads that schedule, so its own values are written
        /// back to it.
        /// </summary>
        public void SaveResourceSchedules()
        {

            foreach (var resourceSchedule in ResourceSchedules)
            {
                resourceSchedule.CanChangeResource = CanChangeResource;
                resourceSchedule.IsCustomSchedule = IsCustomSchedule;
                resourceSchedule.IsCustomWageRate = IsCustomWageRate;
                resourceSchedule.IsValidWorkingDays = IsValidWorkingDays;
                resourceSchedule.IsWorkingMode = IsWorkingMode;
                resourceSchedule.LoadPercent = LoadPercent;
                resourceSchedule.WageRate = WageRate;
                resourceSchedule.WorkingDays = WorkingDays;
            }

        }

        private bool IsOnlyOneSelected
        {
            // The count of held schedules decides where every setting getter reads from.
            get { return ResourceSchedules.Count == 1; }
        }

        private ResourcePlanSheduleViewModel SelectedResourceSchedule
        {
            // Null unless exactly one schedule is held; the getters check IsOnlyOneSelected before
            // dereferencing it.
            get { return IsOnlyOneSelected ? ResourceSchedules.First() : null; }
        }

        /// <summary>
        /// Mirrors changes of the local exception-period collection into every held schedule. With
        /// three schedules, adding one period locally adds that same instance to each of the three
        /// schedules' collections, and removing it removes it from all three.
        /// </summary>
        private void OnExceptionPeriodsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (TemporaryPeriodViewModel item in e.NewItems.Cast<TemporaryPeriodViewModel>())
                        {
                            var lockItem = item;
                            ResourceSchedules.ForEach(rs => rs.ExceptionPeriods.Add(lockItem));
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (TemporaryPeriodViewModel item in e.OldItems.Cast<TemporaryPeriodViewModel>())
                        {
                            var lockItem = item;
                            ResourceSchedules.ForEach(rs => rs.ExceptionPeriods.Remove(lockItem));
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Reset:
                    {
                        // Reset carries no old items, so each schedule's collection is cleared
                        // outright; the Clear in the constructor relies on this.
                        ResourceSchedules.ForEach(rs => rs.ExceptionPeriods.Clear());
                    }
                    break;
                // Move and Replace are not mirrored and end in an exception.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
