/*
 * Edits a TemporaryPeriod: work time and description read and write the Model directly, start and
 * end are kept in fields that stay ordered by date, and the selected days are mirrored into
 * Model.Days through a CollectionChanged handler. GetModelCopy builds a fresh period from the
 * current view-model values, and the extension class converts between an ExceptionSchedule and a
 * collection of these view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Elvedex.SYRELIN.Data.Models.Shedule;
using System.Linq;
using System.Linq.Expressions;

namespace Elvedex.SYRELIN.Application.ViewModel.Scheduler
{
    public class TemporaryPeriodViewModel : BaseViewModel
    {
        private DateTime _startTime;
        private DateTime _endTime;
        private ObservableCollection<DayOfWeekViewModel> _selectedDays = new ObservableCollection<DayOfWeekViewModel>();

        public TemporaryPeriodViewModel()
        {
            StartTime = DateTime.Now;
            EndTime = DateTime.Now;
            Model = new TemporaryPeriod
            {
                StartTime = DateTime.Now,
                EndTime = DateTime.Now
            };
            foreach (var day in _selectedDays)
            {
                Model.Days.Add(day.DayOfWeek);
            }
            // All seven days start selected. The handler is attached only afterwards, so filling
            // the collection raises no Add events.
            _selectedDays = new ObservableCollection<DayOfWeekViewModel>(DayHelper.GetDays());
            // The handler belongs to this collection instance; a collection assigned later through
            // SelectedDays is not mirrored.
            SelectedDays.CollectionChanged += SelectedDaysOnCollectionChanged;
        }

        public TemporaryPeriodViewModel(TemporaryPeriod temporaryPeriod)
        {
            // This is the given period itself, not a copy, so WorkTime and Description edits
            // change the caller's object.
            Model = temporaryPeriod;
            InitializeViewModel(temporaryPeriod);
        }

        public TemporaryPeriod Model { get; set; }
        public DateTime StartTime
        {
            get => _startTime;
            set
            {
                _startTime = value;

                // Only dates are compared. With the end on day 5, setting the start to day 7 10:00
                // moves the end to day 7 10:00, and that EndTime assignment leaves the start as it
                // is.
                if (EndTime.Date < _startTime.Date)
                {
                    EndTime = _startTime;
                }

                OnPropertyChanged(() => StartTime);
            }
        }

        public DateTime EndTime
        {
            get => _endTime;
            set
            {
                _endTime = value;
                // The start's date, at midnight, is compared with the full end value. With the
                // start on day 7, setting the end to day 6 18:00 moves the start to day 6 18:00.
                if (StartTime.Date > _endTime)
                {
                    StartTime = _endTime;
                }

                OnPropertyChanged(() => EndTime);
            }
        }

        public double WorkTime
        {
            get => Model.WorkTime;
            set => Model.WorkTime = value;
        }

        public string Description
        {
            get => Model.Description;
            set => Model.Description = value;
        }

        public ObservableCollection<DayOfWeekViewModel> SelectedDays
        {
            get => _selectedDays;
            set => _selectedDays = value;
        }

        public string SelectedDaysString
        {
            get
            {
                if (SelectedDays == null)
                {
                    return string.Empty;
                }

                var result = string.Empty;
                // Names are joined by commas with no space, in selection order, so two days give
                // "A,B"; no selection gives an empty string.
                for (var i = 0; i < SelectedDays.Count; i++)
                {
                    if (i != 0)
                    {
                        result += ",";
                    }
                    result += SelectedDays[i].Name;
                }

                return result;
            }
        }

        private void SelectedDaysOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are mirrored; Replace, Move and Reset, including Clear, leave
            // Model.Days unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (DayOfWeekViewModel item in e.NewItems)
                    {
                        Model.Days.Add(item.DayOfWeek);
                    }

                    OnPropertyChanged(nameof(SelectedDays));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (DayOfWeekViewModel item in e.OldItems)
                    {
                        Model.Days.Remove(item.DayOfWeek);
                    }

                    OnPropertyChanged(nameof(SelectedDays));
                    break;
            }
        }

        private void InitializeViewModel(TemporaryPeriod temporaryPeriod)
        {
            // Start is set first, which moves the still-default end up to it; the next line then
            // applies the stored end.
            StartTime = temporaryPeriod.StartTime;
            EndTime = temporaryPeriod.EndTime;
            WorkTime = temporaryPeriod.WorkTime;
            Description = temporaryPeriod.Description;

            // A period with no stored days shows all seven as selected. Otherwise each stored day
            // is mapped to its shared entry, and an invalid value throws.
            if (temporaryPeriod.Days.Count == 0)
            {
                _selectedDays = new ObservableCollection<DayOfWeekViewModel>(DayHelper.GetDays());
            }
            else
            {
                foreach (var dayOfWeek in temporaryPeriod.Days)
                {
                    _selectedDays.Add(DayHelper.ConvertFromDayWeek(dayOfWeek));
                }
            }

            // Subscribing after the collection is filled keeps the days just added from being
            // written into Model.Days a second time.
            SelectedDays.CollectionChanged += SelectedDaysOnCollectionChanged;
        }

        public TemporaryPeriod GetModelCopy()
        {
            var result = new TemporaryPeriod
            {
                StartTime = StartTime,
                EndTime = EndTime,
                WorkTime = WorkTime,
                Description = Description
            };

            // Days come from SelectedDays, not Model.Days, in selection order.
            foreach (var day in SelectedDays)
            {
                result.Days.Add(day.DayOfWeek);
            }

            return result;
        }
    }

    public static class TemporaryPeriodViewModelExtensions
    {
        public static ObservableCollection<TemporaryPeriodViewModel> CreateViewModelsCollection(this ExceptionSchedule schedule)
        {
            var viewModels = new ObservableCollection<TemporaryPeriodViewModel>();
            // A null schedule or list yields an empty collection.
            if (schedule == null || schedule.TemporaryWorkTime == null)
            {
                return viewModels;
            }

            foreach (var viewModel in schedule.TemporaryWorkTime.Select(temporaryWorkTime =>
                new TemporaryPeriodViewModel(temporaryWorkTime)))
            {
                viewModels.Add(viewModel);
            }

            return viewModels;
        }

        public static ExceptionSchedule CreateExceptionSchedule(this ObservableCollection<TemporaryPeriodViewModel> viewModels)
        {
            // No periods give null rather than an empty schedule. Otherwise each period is added
            // as a GetModelCopy result, not as the view model's own Model.
            if (viewModels == null || viewModels.Count == 0)
            {
                return null;
            }

            var schedule = new ExceptionSchedule();
            foreach (var viewModel in viewModels)
            {
                schedule.TemporaryWorkTime.Add(viewModel.GetModelCopy());
            }

            return schedule;
        }
    }
}
