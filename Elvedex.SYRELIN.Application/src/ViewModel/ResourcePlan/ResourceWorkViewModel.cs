/*
 * Presents one work, together with the resource calendar it is scheduled on, as a row of a
 * resource plan. Most values are read live from the wrapped WorkViewModel, and its change events
 * are forwarded. The end time is computed from the calendar and cached until the start, duration
 * or resource changes. When the work's time changes, the viewmodel builds a copy carrying the new
 * start and duration and raises TimeChanged with the old and new rows. Dispose must be called to
 * detach the handlers that the constructor attaches to the work.
 */
using System;
using System.Linq;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class ResourceWorkViewModel : BaseViewModel, ICloneable, IDisposable
    {
        private readonly WorkViewModel _work;
        private readonly WorkShedule _shedule;
        private string _plan;
        private ResourceViewModel _resource;
        DateTime _storedStartTime;
        TimeSpan _storedDuration;
        DateTime _endTime;
        public bool IsNewParentTask { get; set; }
        public ResourceWorkViewModel(WorkViewModel work, WorkShedule workShedule)
        {
            _work = work;
            _shedule = workShedule;
            // A separate WorkShedule is built so that setting Resource later changes only this
            // row's calendar and not the shared one that was passed in.
            Calendare = new WorkShedule
            {
                Resource = workShedule.Resource,
                PlanShedule = workShedule.PlanShedule
            };
            _work.PropertyChanged += OnWorkPropertyChanged;
            _work.TimeChanged += OnWorkTimeChanged;
        }

        public event Action<ResourceWorkViewModel, ResourceWorkViewModel> TimeChanged;

        public Guid ID
        {
            get { return _work.GuidId; }
        }

        public string Name
        {
            get { return _work.TaskName; }
            set
            {
                _work.TaskName = value;
                OnPropertyChanged("Name");
            }
        }

        public DateTime StartTime
        {
            get { return _work.StartTime; }
            set
            {
                // No notification is raised here. Change notification reaches listeners only when
                // the work raises StartTime and OnWorkPropertyChanged forwards it.
                if (_work.StartTime != value)
                {
                    if (Resource != null && value != DateTime.MinValue)
                    {
                        // With a resource set, the start is moved to the next working time of the
                        // calendar. A MaxValue result is treated as having no working time, and
                        // the start is then left unchanged.
                        value = Calendare.Schedule.ConvertToNextWorkingTime(value);
                    }
                    if (value != DateTime.MaxValue)
                    {
                        _work.StartTime = value;
                    }
                }
            }
        }

        public DateTime EndTime
        {
            get
            {
                // The cached end is recomputed only when the duration or start differs from the
                // values it was computed with.
                if (_storedDuration != RequiredEffort || _storedStartTime != StartTime)
                {
                    _storedDuration = RequiredEffort;
                    _storedStartTime = StartTime;
                    _endTime = Calendare.Schedule.GetEnd(StartTime, _work.Duration, null);
                }

                return _endTime;
            }
        }

        public TimeSpan RequiredEffort
        {
            get { return _work.Duration; }
        }

        public double Effort
        {
          get { return _work.Effort; }
        }
        public double RealEffort
        {
            get {
                return _work.RealEffort.HasValue ? _work.RealEffort.Value.TotalHours : 0;
            }
        }
        public string Plan
        {
            get { return _plan; }
            set
            {
                _plan = value;
                OnPropertyChanged("Plan");
            }
        }

        public int TaskID
        {
            get { return _work.TaskID ; }
        }
        public ResourceViewModel Resource
        {
            get
            {
                return _resource;
            }
            set
            {
                _resource = value;
                Calendare.Resource = value.Resource;
                // MinValue never equals a real duration, so the next EndTime read recomputes
                // against the new resource's calendar.
                _storedDuration = TimeSpan.MinValue;
            }
        }

        public decimal ResourceUse
        {
            get;
            set;
        }

        public WorkShedule Calendare
        {
            get;
            set;
        }

        public bool IsParent
        {
            get { return _work.IsParent; }
        }

        public decimal GetWorkingHours(DateTime date)
        {
            // Only dates from the start date through the end date get hours. At the start date the
            // full calendar hours are reduced by the time before the start, and at the end date by
            // the time after the end. The result is scaled by ResourceUse, which is read as a
            // percentage.
            if (date < StartTime.Date || date > EndTime.Date)
            {
                return 0;
            }

            var hours = Calendare.GetWorkHours(date);
            if (date == StartTime.Date)
            {
                // Days of 16 hours or fewer are taken to begin at 8:00, and longer days to begin
                // at midnight. For example, with 8 hours and a start at 10:30, startHour is 10.5
                // and 8 − 2.5 leaves 5.5 hours.
                var rangeStart = hours <= 16 ? 8 : 0;

                if (StartTime.Hour > rangeStart + hours)
                {
                    return 0;
                }

                var startHour = StartTime.Hour == 0 
                    ? rangeStart 
                    : (StartTime - StartTime.Date).TotalHours;
                hours -= (decimal) (startHour - rangeStart);
            }

            if (date == EndTime.Date)
            {
                var timePeriod = Calendare.Schedule.WorkTimeScheduleProvider(date);
                var endHour = (decimal)EndTime.TimeOfDay.TotalHours;
                // If the calendar period ends on another day, the day is treated as running to
                // 24:00. With a period ending at 17:00 and an end at 15:00, 2 hours are
                // subtracted.
                var calendareEnd = (decimal)(timePeriod.End.Date == EndTime.Date ? timePeriod.End.TimeOfDay.TotalHours : 24);
                hours -= (calendareEnd - endHour);
            }

            // For example, 5.5 hours at a ResourceUse of 50 gives 2.75.
            return hours*ResourceUse/100;
        }

        public void SetResource(ResourceViewModel resource)
        {
            // Unlike the Resource setter, this does not update the calendar or invalidate the
            // cached end time.
            _resource = resource;
        }

        private void OnWorkPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Effort" :
                    OnPropertyChanged("Effort");
                    break;
                case "StartTime":
                    OnPropertyChanged("StartTime");
                    break;
                case "EndTime":
                    OnPropertyChanged("EndTime");
                    break;
            }
        }

        private void OnWorkTimeChanged(DateTime start, TimeSpan required)
        {
            if (TimeChanged != null)
            {
                // Nothing is raised if the work's plan is no longer among the actual plans.
                var plan = PlanListViewModel.ActualPlans.FirstOrDefault(p => p.SaveId == _work.ParentPlan.SaveId);
                if (plan == null)
                {
                    return;
                }

                // A new work with the same id, carrying the changed start and duration, is wrapped
                // with the original schedule. Listeners therefore receive the old row and a
                // proposed replacement, and this row is left unchanged.
                var work = new WorkViewModel(ID, plan) {Duration = required, StartTime = start, TaskID = TaskID};

                var copy = new ResourceWorkViewModel(work, _shedule)
                {
                    ResourceUse = ResourceUse,
                    Plan = Plan
                };
                if (Resource != null)
                {
                    copy.Resource = Resource;
                }

                TimeChanged(this, copy);
            }
        }

        public object Clone()
        {
            // The clone shares this row's work and subscribes to it again, so each clone also
            // needs Dispose. Its StartTime is set before any resource, so no calendar adjustment
            // is applied to it.
            return new ResourceWorkViewModel(_work, Calendare)
            {
                ResourceUse = ResourceUse,
                StartTime = StartTime,
                Plan = Plan
            };
        }

        public void Dispose()
        {
            _work.PropertyChanged -= OnWorkPropertyChanged;
            _work.TimeChanged -= OnWorkTimeChanged;
        }

      
    }
}
