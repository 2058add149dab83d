/*
 * Wraps a ResourceShedule for editing and validation, passing most properties straight to the
 * model. The temporary periods are kept twice: as view models in TemporaryPeriods and as models in
 * the schedule's exception schedule. TemporaryPeriodsOnCollectionChanged mirrors additions and
 * removals from the first into the second. Loading from a model fills the view list before
 * subscribing, so existing periods are not added to the model again. The indexer supplies
 * IDataErrorInfo messages for the name and the working-days flag, and checks name uniqueness
 * against the Shedules collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourceSheet
{
    /// <summary>
    /// Базовая модель графика работы
    /// </summary>
    public class SheduleViewModel : BaseViewModel, IDataErrorInfo
    {
        private ResourceShedule _shedule;
        private ObservableCollection<TemporaryPeriodViewModel> _temporaryPeriods;
        public SheduleViewModel()
        {
            // A new schedule gets a fresh Guid, is marked individual and not base, and starts with
            // new exception schedules and chief settings.
            _shedule = new ResourceShedule
            {
                Id = Guid.NewGuid(),
                Name = "Новый календарь",
                IsIndividualCalendar = true,
                IsBaseCalendar = false,
                ExceptionSchedule = new ExceptionSchedule(),
                ParentExceptionSchedule = new ExceptionSchedule(),
                ChiefSettings = new ChiefSettings()
            };
            IsValidWorkingDays = true;
            // InitWorkTime runs only for new schedules; a schedule passed in keeps its own working
            // time.
            _shedule.InitWorkTime();
            _temporaryPeriods = new ObservableCollection<TemporaryPeriodViewModel>();
            // The collection starts empty, so subscribing straight away mirrors every later
            // addition into the new schedule.
            TemporaryPeriods.CollectionChanged += TemporaryPeriodsOnCollectionChanged;
        }

        public SheduleViewModel(ResourceShedule shedule)
        {
            _shedule = shedule;
            IsValidWorkingDays = true;
            _temporaryPeriods = new ObservableCollection<TemporaryPeriodViewModel>();
            // Fills the view list from the model and then subscribes.
            RefreshTemporaryPeriods();
        }

        public ResourceShedule Model
        {
            get { return _shedule; }
            set
            {
                _shedule = value;
                // Unsubscribing first keeps Clear from reaching the handler.
                // RefreshTemporaryPeriods subscribes again at its end, so the handler stays
                // attached exactly once. No property change is raised here.
                TemporaryPeriods.CollectionChanged -= TemporaryPeriodsOnCollectionChanged;
                TemporaryPeriods.Clear();
                RefreshTemporaryPeriods();
            }
        }

        /// <summary>
        /// Идентификатор графика
        /// </summary>
        public Guid Id
        {
            get { return _shedule.Id; }
            set { _shedule.Id = value; }
        }

        /// <summary>
        /// Название графика
        /// </summary>
        public string Name
        {
            get { return _shedule.Name; }
            set
            {
                // A null name is ignored and leaves the old name in place.
                if (value == null) return;
                _shedule.Name = value;
                OnPropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// График рабочих дней
        /// </summary>
        public List<WorkingDay> WorkingDays
        {
            get { return _shedule.WorkTime; }
            set
            {
                _shedule.WorkTime = value;
                OnPropertyChanged(() => WorkingDays);
            }
        }

        /// <summary>
        /// указывает на корректность
        /// рабочих часов
        /// </summary>
        public bool IsValidWorkingDays { get; set; }

        /// <summary>
        /// Коллекция временных отток с особым графиком работы
        /// </summary>
        public ObservableCollection<TemporaryPeriodViewModel> TemporaryPeriods
        {
            get { return _temporaryPeriods; }
            set
            {
                // Moves the handler from the old collection to the new one, so only the current
                // collection writes into the model. Items already in a replacement collection are
                // not copied into the model.
                if (_temporaryPeriods != null)
                    _temporaryPeriods.CollectionChanged -= TemporaryPeriodsOnCollectionChanged;
                _temporaryPeriods = value;
                if (_temporaryPeriods != null)
                    _temporaryPeriods.CollectionChanged += TemporaryPeriodsOnCollectionChanged;
                OnPropertyChanged(() => TemporaryPeriods);
            }
        }


        /// <summary>
        /// Является ли календарь базовым
        /// </summary>
        public bool IsBaseCalendar
        {
            get { return _shedule.IsBaseCalendar; }
            set { _shedule.IsBaseCalendar = value; }
        }

        /// <summary>
        /// Является ли календарь индивидуальным
        /// </summary>
        public bool IsIndividualCalendar
        {
            get { return _shedule.IsIndividualCalendar; }
            set { _shedule.IsIndividualCalendar = value; }
        }

        /// <summary>
        /// расписание исключений
        /// </summary>
        public ExceptionSchedule ExceptionSchedule
        {
            get { return _shedule.ExceptionSchedule; }
            set { _shedule.ExceptionSchedule = value; }
        }

        /// <summary>
        /// параметры ГИП-а
        /// </summary>
        public ChiefSettings ChiefSettings
        {
            get { return _shedule.ChiefSettings; }
            set { _shedule.ChiefSettings = value; }
        }

        /// <summary>
        /// расписание исключений родительского календаря
        /// </summary>
        public ExceptionSchedule ParentExceptionSchedule
        {
            get { return _shedule.ParentExceptionSchedule; }
            set { _shedule.ParentExceptionSchedule = value; }
        }

        /// <summary>
        /// признак, показывающий принадлежит ли график
        /// пользователю или системе
        /// </summary>
        public bool IsNotBasic
        {
            // Negation of IsBaseCalendar; neither property raises a property change.
            get { return !IsBaseCalendar; }
        }


        /// <summary>
        /// инициализировать список особых периодов
        /// </summary>
        private void RefreshTemporaryPeriods()
        {
            // With no exception schedule the view list stays empty, but the handler is still
            // attached.
            if (_shedule.ExceptionSchedule != null)
            {
                foreach (var temporaryPeriod in _shedule.ExceptionSchedule.TemporaryWorkTime)
                {
                    _temporaryPeriods.Add(new TemporaryPeriodViewModel(temporaryPeriod));
                }
            }

            // Subscribing only after the loop keeps the periods just read from the model from
            // being added to it a second time.
            TemporaryPeriods.CollectionChanged += TemporaryPeriodsOnCollectionChanged;
        }

        /// <summary>
        /// обработчик событий на добавление и удаление временного периода
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TemporaryPeriodsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Created lazily, so schedules loaded without one can still take new periods.
            if (_shedule.ExceptionSchedule == null)
                _shedule.ExceptionSchedule = new ExceptionSchedule();
            // Only Add and Remove are mirrored. Replace, Move and Reset leave the model's list
            // unchanged, so clearing TemporaryPeriods does not empty it.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TemporaryPeriodViewModel item in e.NewItems)
                    {
                        _shedule.ExceptionSchedule.TemporaryWorkTime.Add(item.Model);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (TemporaryPeriodViewModel item in e.OldItems)
                    {
                        _shedule.ExceptionSchedule.TemporaryWorkTime.Remove(item.Model);
                    }
                    break;
            }
        }

        public string this[string columnName]
        {
            get
            {
                if (columnName == nameof(Name))
                {
                    if (string.IsNullOrWhiteSpace(Name))
                        return "Имя календаря не может быть пустым";
                    // More than one match counts as a duplicate, so a single schedule with this
                    // name passes. When Shedules is null the check is skipped.
                    if (Shedules != null && Shedules.Count(x => x.Name == Name) > 1)
                        return "Календарь с таким именем уже существует";
                }

                if (columnName == nameof(IsValidWorkingDays))
                {
                    // The flag is set true by both constructors and is changed only from outside;
                    // when it is false this message is returned.
                    if (!IsValidWorkingDays)
                        return "Рабочий режим ресурса не может быть равным 0 часам";
                }

                // An empty string tells the binding that the column is valid.
                return string.Empty;
            }
        }

        public string Error { get; private set; }

        /// <summary>
        /// Sibling schedules used only for the duplicate-name check in the indexer; it stays null
        /// unless assigned from outside.
        /// </summary>
        public ObservableCollection<SheduleViewModel> Shedules;
    }
}
