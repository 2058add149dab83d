/*
 * Edits a plan schedule. The constructor loads working days, flags, exception periods and resource
 * schedules from a PlanShedule, then adds rows for used resources that have no schedule yet.
 * GetSchedule builds a new PlanShedule from the edited state. The add, edit and delete commands
 * change the ResourceSchedules rows, and the edit and delete commands act on SelectedItems. The
 * indexer reports a validation message only for IsValidWorkingDays, and Dispose releases every
 * command made by the shared factory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.Data.Settings;
using Elvedex.SYRELIN.WpfTools.Commands;
using Telerik.Windows.Data;

namespace Elvedex.SYRELIN.Application.ViewModel.Scheduler
{
    public class PlanScheduleViewModel : BaseViewModel, IDataErrorInfo, IDisposable
    {
        private readonly IMessageBoxService _messageBoxService;
        /// <summary>
        /// Materialised once in the constructor, so FillUsedResources and CanDeleteResources both
        /// enumerate the same items.
        /// </summary>
        private readonly IEnumerable<Resource> _usedResources;
        /// <summary>
        /// The custom working days, kept even while the default schedule is on, so turning
        /// IsDefaultSchedule off brings these days back.
        /// </summary>
        private readonly List<WorkingDay> _workingDays;

        private ObservableCollection<TemporaryPeriodViewModel> _exceptionPeriods;
        /// <summary>
        /// A single readonly instance, changed in place by the constructor, the delete command and
        /// the add command.
        /// </summary>
        private readonly ObservableCollection<ResourcePlanSheduleViewModel> _resourceSchedules = new ObservableCollection<ResourcePlanSheduleViewModel>();
        private bool _isOkButtonEnabled;
        private bool _isDefaultSchedule;
        private RelayCommand _addResourceSchedulesCommand;

        /// <summary>
        /// All three commands come from this factory, so one DisposeCommands call in Dispose covers
        /// them.
        /// </summary>
        private CommandsFactory _commandsFactory = new CommandsFactory();

        public PlanScheduleViewModel(IMessageBoxService messageBoxService, PlanShedule schedule, IEnumerable<Resource> usedResources)
        {
            _usedResources = usedResources.ToList();
            _messageBoxService = messageBoxService;
            if (schedule == null)
            {
                throw new ArgumentNullException("schedule");
            }
            _workingDays = schedule.WorkingDays.CloneSequence();
            IsDefaultSchedule = schedule.IsDefaultShedule;
            UseResourcesPool = schedule.UseResourcesPool;
            // Starts as valid, so the indexer reports no error until something outside this class
            // sets this to false.
            IsValidWorkingDays = true;
            ExceptionPeriods = schedule.ExceptionSchedule.CreateViewModelsCollection();
            // Saved resource schedules are added first, so FillUsedResources only appends what is
            // missing. For example, if the schedule has A and the used resources are A and B, the
            // rows are A from the schedule and a new row for B.
            schedule.ResourceShedules.ForEach(r => _resourceSchedules.Add(new ResourcePlanSheduleViewModel(r)));
            FillUsedResources();
            // Created empty here; CanEditResources still checks it for null.
            SelectedItems = new ObservableItemCollection<ResourcePlanSheduleViewModel>();

            // Edit and delete share CanEditResources, so both are enabled only when at least one
            // row is selected.
            EditResourceCommand = _commandsFactory.CreateRelayCommand(param => OnEditResourceSchedules(), p => CanEditResources());
            DeleteResourceCommand = _commandsFactory.CreateRelayCommand(p => OnDeleteResources(), p => CanEditResources());
        }

        private void FillUsedResources()
        {
            foreach (Resource usedResource in _usedResources)
            {
                // A match is by Resource.Equals, and rows with no Resource are ignored.
                if (!ResourceSchedules.Any(resSchedule => resSchedule.Resource != null && resSchedule.Resource.Equals(usedResource)))
                {
                    _resourceSchedules.Add(new ResourcePlanSheduleViewModel(usedResource, true));
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; binds before the ||. With one or more rows selected and none of them a
        /// used resource, this returns true without asking. In every other case, including an empty
        /// selection, it asks and returns true only for Yes.
        /// </summary>
        public bool CanDeleteResources()
        {
            return CanEditResources() && SelectedItems.All(
                    item => _usedResources.All(
                        r => r.ResourceId != item.Resource.ResourceId))
                   || _messageBoxService.ShowQuestion(
                       Resources.RemoveResources,
                       ResourceHelper.PlanToProject(
                           Resources.ResourceScheduleRemovingMessage,
                           Resources.ResourceScheduleRemovingMessageNetwork)) == MessageBoxResult.Yes;
        }

        private void OnDeleteResources()
        {
            if (!CanDeleteResources())
            {
                return;
            }
            // Loops over a snapshot of the selection so that removing rows cannot change the
            // sequence being enumerated.
            foreach (var item in SelectedItems.ToList())
            {
                ResourceSchedules.Remove(item);
            }
        }

        /// <summary>
        /// Если включен режим расписания по умолчанию,
        /// то данный метод должен возвращать стандартное расписание
        /// </summary>
        public List<WorkingDay> WorkingDays
        {
            get
            {
                // With the default schedule on, this returns the list from
                // GlobalSettings.DefaultPlanShedule instead of _workingDays, and _workingDays
                // keeps its own days.
                return IsDefaultSchedule ? GlobalSettings.DefaultPlanShedule.WorkingDays : _workingDays;
            }
        }

        public bool UseResourcesPool { get; set; }

        public ObservableCollection<TemporaryPeriodViewModel> ExceptionPeriods
        {
            get
            {
                return _exceptionPeriods;
            }
            private set
            {
                _exceptionPeriods = value;
                OnPropertyChanged("ExceptionPeriods");
            }
        }

        public ObservableCollection<ResourcePlanSheduleViewModel> ResourceSchedules
        {
            get
            {
                return _resourceSchedules;
            }
        }

        public RelayCommand AddResourceSchedulesCommand
        {
            get
            {
                return _addResourceSchedulesCommand ?? (_addResourceSchedulesCommand = _commandsFactory.CreateRelayCommand(OnAddResourceSchedules));
            }
        }

        public RelayCommand EditResourceCommand { get; private set; }

        public RelayCommand DeleteResourceCommand { get; private set; }

        public bool IsDefaultSchedule
        {
            get
            {
                return _isDefaultSchedule;
            }
            set
            {
                // The constructor also goes through this setter. IsCustomScheule and WorkingDays
                // both derive from this flag, so change notifications are raised for them as well.
                _isDefaultSchedule = value;
                OnPropertyChanged("IsCustomScheule");
                OnPropertyChanged("WorkingDays");
                OnPropertyChanged("IsDefaultSchedule");
            }
        }

        public bool IsCustomScheule {
            get
            {
                return !_isDefaultSchedule;
            }
        }

        public bool IsOkButtonEnabled
        {
            get
            {
                return _isOkButtonEnabled;
            }
            set
            {
                _isOkButtonEnabled = value;
                OnPropertyChanged("IsOkButtonEnabled");
            }
        }

        public bool IsValidWorkingDays { get; set; }
        
        /// <summary>
        /// Выбраные элементы в таблице расписаний календарей ресурсов
        /// </summary>
        public ObservableCollection<ResourcePlanSheduleViewModel> SelectedItems { get; private set; }

        #region IDataErrorInfo Members

        public string this[string columnName]
        {
            get
            {
                // Only this column is validated; any other name gets String.Empty, which means no
                // error.
                if (columnName == "IsValidWorkingDays" && !IsValidWorkingDays)
                {
                    // ResourceHelper.PlanToProject picks one of the two localized messages.
                    return ResourceHelper.PlanToProject(
                        Resources.PlanWorkModeCantBeZero,
                        Resources.PlanWorkModeCantBeZeroNetwork);
                }
                return String.Empty;
            }
        }

        public string Error { get; private set; }

        #endregion

        public PlanShedule GetSchedule()
        {
            // Reads the WorkingDays property, so with the default schedule on, the result takes
            // the global default's days rather than _workingDays.
            PlanShedule schedule = new PlanShedule
            {
                IsDefaultShedule = IsDefaultSchedule,
                UseResourcesPool= UseResourcesPool,
                WorkingDays = WorkingDays.CloneSequence(),
                ExceptionSchedule = ExceptionPeriods.CreateExceptionSchedule()
            };
            foreach (var resourceSchedule in ResourceSchedules)
            {
                var resourcePlanSchedule = resourceSchedule.GetResourcePlanShedule();
                // Drops a schedule whose ResourceId is already in the result, so the first row
                // wins. If two rows map to resource R, only the earlier one is kept.
                if (!schedule.ResourceShedules.Any(r => r.ResourceId.Equals(resourcePlanSchedule.ResourceId)))
                {
                    schedule.ResourceShedules.Add(resourcePlanSchedule);
                }
            }
            return schedule;
        }

        private void OnAddResourceSchedules(object obj)
        {
            // A new dialog with an empty view model. Its schedules are saved and merged only when
            // LaunchDialog returns true; false or null leaves the rows as they were.
            ResourcesCalendarDialogViewModel viewModel = new ResourcesCalendarDialogViewModel();
            ResourcesCalendarDialog dialog = new ResourcesCalendarDialog { DataContext = viewModel };
            if (Helper.LaunchDialog.Invoke(dialog) == true)
            {
                viewModel.SaveResourceSchedules();
                foreach (var schedule in viewModel.ResourceSchedules)
                {
                    ResourcePlanSheduleViewModel existingSchedule = ResourceSchedules.FirstOrDefault(rs => rs.Resource.Equals(schedule.Resource));
                    if (existingSchedule != null)
                    {
                        // A schedule for a resource already listed replaces that row by
                        // Resource.Equals. The replacement is appended at the end, so the row
                        // moves to the bottom.
                        ResourceSchedules.Remove(existingSchedule);
                    }
                    ResourceSchedules.Add(schedule);     
                }
            }
        }

        private void OnEditResourceSchedules()
        {
            if ((SelectedItems != null) && (SelectedItems.Count > 0))
            {
                // Opens the dialog on the selected rows with CanChangeResource set to false.
                // Results are copied back into the existing row objects through UpdateFromClone,
                // matched by ResourceId, so the same row instances stay in ResourceSchedules and
                // SelectedItems.
                ResourcesCalendarDialogViewModel viewModel = new ResourcesCalendarDialogViewModel(SelectedItems)
                {
                    CanChangeResource = false
                };

                ResourcesCalendarDialog dialog = new ResourcesCalendarDialog { DataContext = viewModel };
                if (Helper.LaunchDialog.Invoke(dialog) == true)
                {
                    viewModel.SaveResourceSchedules();

                    foreach (var item in SelectedItems)
                    {
                        var newItem = viewModel.ResourceSchedules.FirstOrDefault(rs => rs.Resource.ResourceId == item.Resource.ResourceId);
                        // A selected row with no matching result from the dialog is left
                        // unchanged.
                        if (newItem != null)
                        {
                            item.UpdateFromClone(newItem);
                        }
                    }
                }
            }
        }

        private bool CanEditResources()
        {
            return (SelectedItems != null) && (SelectedItems.Count > 0);
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Releases the commands created through _commandsFactory, including
            // AddResourceSchedulesCommand if it was ever created lazily.
            _commandsFactory.DisposeCommands();
        }

        #endregion
    }
}
