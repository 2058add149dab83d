/*
 * Builds a timesheet of task journal records for the users ticked in a tree over a day range,
 * filtered by ticked plans. The constructor picks the current month and ticks the current user,
 * and CreateAsync then runs the first load. A change of users, of period through SetPeriodAsync,
 * or of the calendar selection reloads everything through LoadRecordsAsync. That method fetches
 * records, task subjects and plan names, rebuilds Plans, keeps every row in _allRecords and then
 * filters. A change of plan ticks only re-runs ApplyPlanFilter over the rows already loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    /// <summary>
    /// Timesheet: the journal records of the chosen users over a period of days, one row per
    /// record, limited to the chosen plans, with the total hours of the rows shown and per user.
    /// </summary>
    public class TimeSheetViewModel : BaseViewModel, IDisposable
    {
        private readonly ITaskRecordService _taskRecordService;
        private readonly ITaskService _taskService;
        private readonly IPlanService _planService;
        /// <summary>
        /// Every row of the last load, before plan filtering; Records holds the filtered subset.
        /// </summary>
        private List<ReportingRecordsViewModel> _allRecords = new List<ReportingRecordsViewModel>();
        private Calendar _rangeCalendar;
        private DateTime _periodStart;
        private DateTime _periodEnd;

        private TimeSheetViewModel(IServiceProvider services)
        {
            _taskRecordService = services.GetService<ITaskRecordService>();
            _taskService = services.GetService<ITaskService>();
            _planService = services.GetService<IPlanService>();
            // The tree is built once from the allowed resources and is not rebuilt on reload.
            Users = ResourceCache.AllowedResourcesTree.Select(r => new SelectedUserViewModel(r)).ToList();
            Plans = new ObservableCollection<PlanItem>();
            Records = new ObservableCollection<ReportingRecordsViewModel>();
            // The current month is shown first.
            _periodStart = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            // The start is day 1 of the month, and the end is the day before the next month's day
            // 1, the month's last day.
            _periodEnd = _periodStart.AddMonths(1).AddDays(-1);
            // The user's own hours are shown first.
            foreach (var user in AllUsers().Where(u => u.Model.ResourceId == ResourceCache.CurrentUserId))
            {
                // Every node carrying the current user's id is ticked, at any depth, because
                // AllUsers walks the whole tree.
                user.IsSelected = true;
            }
        }

        public static async Task<TimeSheetViewModel> CreateAsync(IServiceProvider services)
        {
            var viewModel = new TimeSheetViewModel(services);
            // The load is awaited, so the view receives filled Plans and Records.
            await viewModel.LoadRecordsAsync();
            return viewModel;
        }

        /// <summary>
        /// The users' tree (departments hold their employees).
        /// </summary>
        public List<SelectedUserViewModel> Users { get; }

        public ObservableCollection<PlanItem> Plans { get; }

        public ObservableCollection<ReportingRecordsViewModel> Records { get; private set; }

        public DateTime PeriodStart => _periodStart;

        public DateTime PeriodEnd => _periodEnd;

        public string PeriodText => $"{_periodStart:d} - {_periodEnd:d}";

        /// <summary>
        /// Recomputed on each read from the filtered rows.
        /// </summary>
        public double TotalHours => Records.Sum(r => r.Hours);

        /// <summary>
        /// Hours of the shown rows by user name.
        /// </summary>
        public Dictionary<string, double> HoursByUser => Records
            .GroupBy(r => r.UserName ?? string.Empty)
            .ToDictionary(g => g.Key, g => g.Sum(r => r.Hours));

        public RadGridView RadGridView { get; set; }

        /// <summary>
        /// The calendar of the view; choosing a range of days in it loads that period.
        /// </summary>
        public Calendar RangeCalendar
        {
            get => _rangeCalendar;
            set
            {
                // The old calendar is unsubscribed so that only the current one triggers reloads;
                // assigning null just detaches it.
                if (_rangeCalendar != null)
                {
                    _rangeCalendar.SelectedDatesChanged -= OnRangeCalendarSelectedDatesChanged;
                }
                _rangeCalendar = value;
                if (_rangeCalendar != null)
                {
                    _rangeCalendar.SelectedDatesChanged += OnRangeCalendarSelectedDatesChanged;
                }
            }
        }

        /// <summary>
        /// The chosen plans changed: the loaded records are filtered again.
        /// </summary>
        public void UpdateSelectedPlans()
        {
            ApplyPlanFilter();
        }

        /// <summary>
        /// The chosen users changed: their records are loaded again.
        /// </summary>
        public async void UpdateSelectedUsers()
        {
            // Nothing awaits an async void method, so load errors are caught here and passed to
            // the error handler.
            try
            {
                await LoadRecordsAsync();
            }
            catch (Exception e)
            {
                Common.ErrorHandler.HandleError(e);
            }
        }

        public async Task SetPeriodAsync(DateTime start, DateTime end)
        {
            // Times are dropped and a reversed range is swapped: a start on the 10th and an end on
            // the 3rd give the 3rd to the 10th.
            _periodStart = start.Date <= end.Date ? start.Date : end.Date;
            _periodEnd = start.Date <= end.Date ? end.Date : start.Date;
            OnPropertyChanged(nameof(PeriodStart));
            OnPropertyChanged(nameof(PeriodEnd));
            OnPropertyChanged(nameof(PeriodText));
            await LoadRecordsAsync();
        }

        private async void OnRangeCalendarSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // An empty selection leaves the current period and rows as they are.
            if (_rangeCalendar.SelectedDates.Count == 0)
            {
                return;
            }
            try
            {
                // Min and Max span all the selected days, including any gaps between them.
                await SetPeriodAsync(_rangeCalendar.SelectedDates.Min(), _rangeCalendar.SelectedDates.Max());
            }
            catch (Exception exception)
            {
                Common.ErrorHandler.HandleError(exception);
            }
        }

        private IEnumerable<SelectedUserViewModel> AllUsers(IEnumerable<SelectedUserViewModel> roots = null)
        {
            // A depth-first walk with an explicit stack, starting from Users by default. Each node
            // is yielded before its children, which come out in reverse order of their list.
            var stack = new Stack<SelectedUserViewModel>(roots ?? Users);
            while (stack.Count > 0)
            {
                var user = stack.Pop();
                yield return user;
                foreach (var child in user.Resources)
                {
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// Loads the records of the chosen users in the period; the plan list is rebuilt from the
        /// plans met in them, keeping the plans chosen before.
        /// </summary>
        private async Task LoadRecordsAsync()
        {
            // A ticked group takes its people.
            var userIds = AllUsers(AllUsers().Where(u => u.IsSelected)).Select(u => u.Model.ResourceId).Distinct().ToList();
            // With no ticked users nothing is fetched. The end is pushed to the end day's last
            // millisecond so that the whole day is included.
            var records = userIds.Count == 0
                ? new List<TaskJournalRecord>()
                : await _taskRecordService.GetJournalRecordsForDate(_periodStart, _periodEnd.AddDays(1).AddMilliseconds(-1), userIds);

            // Only non-empty task ids are looked up; a record whose task is absent from the result
            // gets no Activity.
            var taskIds = records.Select(r => r.TaskId).Where(id => id != Id.Empty).Distinct().ToList();
            var tasks = taskIds.Count == 0
                ? new Dictionary<Id, TaskInfo>()
                : await _taskService.GetTasksInfoAsync(taskIds, false) ?? new Dictionary<Id, TaskInfo>();
            var planIds = records.Select(r => r.PlanId).Where(id => id != Id.Empty).Distinct().ToArray();
            // Only non-empty plan ids are requested.
            var plans = planIds.Length == 0 ? new Plan[0] : await _planService.GetPlansDataAsync(planIds, false);

            // The unticked ids are kept before clearing, so plans unticked earlier stay unticked
            // and newly met plans come ticked.
            var unchosenPlans = new HashSet<Id>(Plans.Where(p => !p.IsSelected).Select(p => p.Id));
            Plans.Clear();
            // One item per distinct PlanId of the records, including Id.Empty, which is named
            // WithoutPlan. Plans match on SaveId against the id value's string; an unmatched plan
            // gets a null name.
            foreach (var planId in records.Select(r => r.PlanId).Distinct())
            {
                var plan = plans.FirstOrDefault(p => p.SaveId == planId.Value.ToString());
                var name = planId == Id.Empty ? Ru.SYRELIN.Localization.Properties.Resources.WithoutPlan : plan?.ProjectName;
                Plans.Add(new PlanItem(planId, name) { IsSelected = !unchosenPlans.Contains(planId) });
            }

            // First always finds an item, because Plans was just built from these same records'
            // PlanIds.
            _allRecords = records.Select(r => new ReportingRecordsViewModel
            {
                RecordId = r.Id,
                PlanId = r.PlanId,
                RecordDate = r.RecordDate,
                UserName = ResourceCache.GetResourceById(r.RecordCreatorId)?.Name,
                PlanName = Plans.First(p => p.Id == r.PlanId).Name,
                Activity = tasks.TryGetValue(r.TaskId, out var task) ? task.Subject : null,
                Hours = r.RealEffortHours,
                Comment = r.Description
            }).OrderBy(r => r.RecordDate).ToList();

            ApplyPlanFilter();
        }

        private void ApplyPlanFilter()
        {
            var chosen = new HashSet<Id>(Plans.Where(p => p.IsSelected).Select(p => p.Id));
            // A new collection replaces Records, so the notification below makes bindings pick up
            // the new instance.
            Records = new ObservableCollection<ReportingRecordsViewModel>(_allRecords.Where(r => chosen.Contains(r.PlanId)));
            OnPropertyChanged(nameof(Records));
            OnPropertyChanged(nameof(TotalHours));
            OnPropertyChanged(nameof(HoursByUser));
        }

        public void Dispose()
        {
            // Goes through the setter, so the calendar handler is detached.
            RangeCalendar = null;
            RadGridView = null;
            Records.Clear();
            _allRecords.Clear();
        }

        /// <summary>
        /// A plan of the timesheet with its check mark.
        /// </summary>
        public class PlanItem : BaseViewModel
        {
            private bool _isSelected;

            public PlanItem(Id id, string name)
            {
                Id = id;
                Name = name;
            }

            public Id Id { get; }

            public string Name { get; }

            /// <summary>
            /// Setting this does not refilter by itself; UpdateSelectedPlans has to be called
            /// afterwards.
            /// </summary>
            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
