/*
 * Builds an editable copy of a ResourceShedule: the default working week when it has no work time,
 * otherwise its entries in a new list, plus one TemporaryPeriodViewModel per stored temporary
 * period. Chief settings are optional and report IsChiefSet changes. The parameterless constructor
 * leaves every member null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Elvedex.SYRELIN.Data.Models.Shedule;
using System.Collections.ObjectModel;

namespace Elvedex.SYRELIN.Application.ViewModel.Scheduler
{
    public class ResourceWorkSheduleViewModel : BaseViewModel
    {
        private ObservableCollection<TemporaryPeriodViewModel> _temporaryWorkTime;
        private ChiefSettingsViewModel _chiefSettingsViewModel;
        private List<WorkingDay> _workingDays;

        public ResourceWorkSheduleViewModel()
        {
        }


        public ResourceWorkSheduleViewModel(ResourceShedule resourceShedule)
        {
            WorkingDays = resourceShedule.WorkTime.Count == 0
                ? WorkingDay.CreateDefaultWorkingWeek()
                : new List<WorkingDay>(resourceShedule.WorkTime);
            _temporaryWorkTime = new ObservableCollection<TemporaryPeriodViewModel>();
            // ExceptionSchedule and its list must be non-null here. Each view model keeps the
            // stored period as its Model, so edits to work time and description write into it.
            foreach (var viewModel in resourceShedule.ExceptionSchedule.TemporaryWorkTime.Select(temporaryWorkTime =>
                new TemporaryPeriodViewModel(temporaryWorkTime)))
            {
                _temporaryWorkTime.Add(viewModel);
            }
        }

        public List<WorkingDay> WorkingDays
        {
            get => _workingDays;
            // Assignment raises no change notification.
            set => _workingDays = value;
        }

        public ObservableCollection<TemporaryPeriodViewModel> TemporaryWorkTime
        {
            get => _temporaryWorkTime;
            set => _temporaryWorkTime = value;
        }

        public ChiefSettingsViewModel ChiefSettings
        {
            get => _chiefSettingsViewModel;
            set
            {
                _chiefSettingsViewModel = value;
                // Subscribes on every assignment; a null value clears the chief.
                if (_chiefSettingsViewModel == null)
                    return;
                // Only ResourceId changes are forwarded, as IsChiefSet; handlers on earlier
                // objects are not removed.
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

        /// <summary>
        /// This is null both when no settings exist and when no chief is chosen.
        /// </summary>
        public Data.Models.ResourceId? ChiefId => ChiefSettings == null ? default(Data.Models.ResourceId?) : ChiefSettings.ResourceId;

        public bool IsChiefSet => ChiefSettings != null ? ChiefSettings.ResourceId.HasValue : false;
    }
}
