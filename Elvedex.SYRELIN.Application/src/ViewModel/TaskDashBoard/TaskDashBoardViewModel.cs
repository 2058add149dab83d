/*
 * Builds a monthly dashboard of the current user's reported work. It loads that user's journal
 * records for one calendar month, sums them into per-task and per-plan totals, builds per-day
 * chart series, and compares hours worked with the hours the user's calendar expects. Callers get
 * an instance only through CreateAsync, which creates the commands and then loads the month of
 * CurrentDate. The month commands shift CurrentDate by one month and reload through Init, which
 * sets IsBusy around the load so the progress bar and command availability follow it. Dispose
 * releases the loaded projects, the loaded tasks and the factory-made commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Common.Async;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    public class TaskDashBoardViewModel : BaseViewModel, IDisposable
    {
        private readonly IServiceProvider _services;
        private readonly ITaskRecordService _taskRecordService;
        private readonly IPlanService _planService;
        private readonly ITaskService _taskService;
        /// <summary>
        /// Null when the resource cache has no resource for the current user; every expected-hours
        /// figure then falls back to 0.
        /// </summary>
        private readonly ResourceShedule _calendar;
        private readonly ResourceId _currentUser;

        /// <summary>
        /// Read again on every access, so a permission change takes effect at the next CanExecute
        /// query of ToNextMonthCommand.
        /// </summary>
        private bool _canReportToFuture =>
            ResourceCache.CurrentUserInfo.GetPermission<FutureEffortsPermission>().CanReportToFuture;

        public IProgressBar ProgressBar { get; set; }

        /// <summary>
        /// Only forwarded to the plan-list navigation; changing it triggers no reload or
        /// notification.
        /// </summary>
        private TimePeriodType _timePeriodType;

        private decimal _workedTotalInMonth;
        private decimal _shouldWorkedCurrentDate;
        private decimal _workedCurrentDate;
        private string _monthStatisticString;
        private ObservableCollection<LastProject> _lastProjects;
        private ObservableCollection<LastTask> _projectTasks;
        private ObservableCollection<ChartDataRecordViewModel> _shouldWorkedCollection;
        private ObservableCollection<ChartPlanRecordViewModel> _chartDataCollection;
        private Dictionary<Id, TaskJournal> _journals;
        private readonly NavigationType _navigationType;
        private bool _isBusy;

        public ObservableCollection<LastProject> LastProjects
        {
            get => _lastProjects;
            set
            {
                _lastProjects = value;
                OnPropertyChanged(nameof(LastProjects));
            }
        }

        public ObservableCollection<LastTask> ProjectTasks
        {
            get => _projectTasks;
            set
            {
                _projectTasks = value;
                OnPropertyChanged(nameof(ProjectTasks));
            }
        }

        public ObservableCollection<ChartDataRecordViewModel> ShouldWorkedCollection
        {
            get => _shouldWorkedCollection;
            set
            {
                _shouldWorkedCollection = value;
                OnPropertyChanged(nameof(ShouldWorkedCollection));
            }
        }

        public ObservableCollection<ChartPlanRecordViewModel> ChartDataCollection
        {
            get => _chartDataCollection;
            set
            {
                _chartDataCollection = value;
                OnPropertyChanged(nameof(ChartDataCollection));
            }
        }

        public decimal WorkedTotalInMonth
        {
            get => _workedTotalInMonth;
            set
            {
                _workedTotalInMonth = value;
                OnPropertyChanged(nameof(WorkedTotalInMonth));
            }
        }

        public decimal ShouldWorkedCurrentDate
        {
            get => _shouldWorkedCurrentDate;
            set
            {
                _shouldWorkedCurrentDate = value;
                OnPropertyChanged(nameof(ShouldWorkedCurrentDate));
                // IsGoodWorked is computed from both hour values, so each setter also notifies it.
                OnPropertyChanged(nameof(IsGoodWorked));
            }
        }

        public decimal WorkedCurrentDate
        {
            get => _workedCurrentDate;
            set
            {
                _workedCurrentDate = value;
                OnPropertyChanged(nameof(WorkedCurrentDate));
                OnPropertyChanged(nameof(IsGoodWorked));
            }
        }

        /// <summary>
        /// True when hours worked meet or exceed the hours expected so far, e.g. 24 expected and 24
        /// worked gives true, 24 expected and 20 worked gives false.
        /// </summary>
        public bool IsGoodWorked => ShouldWorkedCurrentDate <= WorkedCurrentDate;

        public string MonthStatisticString
        {
            get => _monthStatisticString;
            set
            {
                _monthStatisticString = value;
                OnPropertyChanged(nameof(MonthStatisticString));
            }
        }

        /// <summary>
        /// Only its year and month are used by the load; setting it raises no change notification
        /// and does not reload.
        /// </summary>
        public DateTime CurrentDate { get; set; }

        public AsyncRelayCommand ToPreviousMonthCommand { get; set; }
        public AsyncRelayCommand ToNextMonthCommand { get; set; }
        public AsyncRelayCommand NavigationCommand { get; private set; }
        /// <summary>
        /// Keeps track of the commands it creates so Dispose can release them through
        /// DisposeCommands.
        /// </summary>
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        /// <summary>
        /// Private so the only way in is CreateAsync, which guarantees the first month is loaded
        /// before the instance is returned.
        /// </summary>
        private TaskDashBoardViewModel(NavigationType navigationType, IServiceProvider services)
        {
            _services = services;
            _planService = _services.GetService<IPlanService>();
            _taskRecordService = _services.GetService<ITaskRecordService>();
            _taskService = _services.GetService<ITaskService>();
            IResourceCacheProvider resourceCacheProvider = _services.GetService<IResourceCacheProvider>();
            _currentUser = ResourceCache.CurrentUserId;
            _calendar = resourceCacheProvider.GetResourceById(_currentUser)?.Calendar;
            _navigationType = navigationType;

            // The dashboard starts on the month containing today.
            CurrentDate = DateTime.Now;
        }

        public static async Task<TaskDashBoardViewModel> CreateAsync(NavigationType navigationType,
            IServiceProvider services)
        {
            TaskDashBoardViewModel viewModel = new TaskDashBoardViewModel(navigationType, services);
            await viewModel.InitDataAsync();

            return viewModel;
        }

        /// <summary>
        /// The null checks keep existing commands if this runs again. Commands must exist before
        /// Init, because IsBusy calls RaiseAllCommands on them.
        /// </summary>
        private async Task InitDataAsync()
        {
            if (ToPreviousMonthCommand == null)
            {
                ToPreviousMonthCommand =
                    _commandsFactory.CreateAsyncRelayCommand(OnNavigatePreviousMonthAsync, GetType().FullName,
                        nameof(ToPreviousMonthCommand));
            }

            if (ToNextMonthCommand == null)
            {
                ToNextMonthCommand = _commandsFactory.CreateAsyncRelayCommand(OnNavigateNextMonthAsync,
                    CanNavigateNextMonth, GetType().FullName, nameof(ToNextMonthCommand));
            }

            if (NavigationCommand == null)
            {
                // Availability is delegated to the virtual CanNavigateNext; the command parameter
                // is ignored.
                NavigationCommand = _commandsFactory.CreateAsyncRelayCommand(OnNavigationCommand,
                    p => CanNavigateNext(), GetType().FullName, nameof(NavigationCommand));
            }

            await Init(CurrentDate);
        }

        private async Task OnNavigatePreviousMonthAsync()
        {
            // AddMonths clamps the day to the target month's length, e.g. the 31st minus one month
            // from a 30-day month's successor lands on the 30th, which is harmless because only
            // year and month are used.
            CurrentDate = CurrentDate.AddMonths(-1);
            await Init(CurrentDate);
        }

        private async Task OnNavigateNextMonthAsync()
        {
            CurrentDate = CurrentDate.AddMonths(1);
            await Init(CurrentDate);
        }

        /// <summary>
        /// Without the permission, moving forward is allowed only while the shown month is before
        /// the current one, e.g. shown month 4 and current month 5 of the same year gives true,
        /// both 5 gives false. A shown month in an earlier year passes through the year check.
        /// </summary>
        private bool CanNavigateNextMonth()
        {
            if (_canReportToFuture)
            {
                return true;
            }

            if (CurrentDate.Year < DateTime.Now.Year)
            {
                return true;
            }

            return CurrentDate.Month < DateTime.Now.Month;
        }

        /// <summary>
        /// Makes the UI query CanExecute again after a busy change or a reload.
        /// </summary>
        private void RaiseAllCommands()
        {
            NavigationCommand.RaiseCanExecuteChanged();
            ToPreviousMonthCommand.RaiseCanExecuteChanged();
            ToNextMonthCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The setter raises no property notification for IsBusy itself; it only toggles the
        /// progress bar, if one is assigned, and refreshes the commands.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                if (_isBusy)
                {
                    ProgressBar?.ShowProgressBar(null);
                }
                else
                {
                    ProgressBar?.HideProgressBar();
                }

                RaiseAllCommands();
            }
        }

        /// <summary>
        /// The finally block clears IsBusy even when loading throws; the exception still reaches
        /// the caller.
        /// </summary>
        private async Task Init(DateTime date)
        {
            try
            {
                IsBusy = true;
                await InitLastProjectsAndTasks(date);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task InitLastProjectsAndTasks(DateTime date)
        {
            FileLogger.Log("Start initializing", nameof(TaskDashBoardViewModel));

            ObservableCollection<LastProject> lastProjects = new ObservableCollection<LastProject>();
            ObservableCollection<LastTask> projectTasks = new ObservableCollection<LastTask>();

            int daysInMonth = DateTime.DaysInMonth(date.Year, date.Month);

            // dateFrom to dateTo covers the whole month inclusively. For a 30-day month, day 30 at
            // midnight plus one day is the next month's first day, and minus 1 ms gives day 30 at
            // 23:59:59.999.
            DateTime dateFrom = new DateTime(date.Year, date.Month, 1);

            DateTime dateTo = new DateTime(date.Year, date.Month, daysInMonth);
            dateTo = dateTo.AddDays(1);
            dateTo = dateTo.Subtract(TimeSpan.FromMilliseconds(1));

            FileLogger.Log("Start loading task journal records", nameof(TaskDashBoardViewModel));
            List<TaskJournalRecord> lastRecords =
                await _taskRecordService.GetJournalRecordsForDate(dateFrom, dateTo, new[] { ResourceCache.CurrentUserId });
            FileLogger.Log($"End loading task journal records. Total: {lastRecords.Count}", nameof(TaskDashBoardViewModel));

            // Records without a task are left out of ProjectTasks, but they still count toward the
            // plan totals below.
            List<Id> taskIds = lastRecords.Select(x => x.TaskId).Distinct().Where(x => x != Id.Empty).ToList();
            
            FileLogger.Log("Start loading tasks", nameof(TaskDashBoardViewModel));
            // A null result from the service is treated as no tasks found.
            Dictionary<Id, TaskInfo> data = await _taskService.GetTasksInfoAsync(taskIds, true) ?? new Dictionary<Id, TaskInfo>();
            FileLogger.Log($"End loading tasks. Total: {data.Count}", nameof(TaskDashBoardViewModel));
            
            // Each LastTask is built on the thread pool. Its Hours is the sum of RealEffortHours
            // over all of this month's records for that task.
            projectTasks.AddRange(await AsyncHelper.WhenAll(data.Select(task => Task.Run(() => new LastTask(task.Value, _services)
            {
                Hours = lastRecords.Where(x => x.TaskId == task.Key).Sum(y => (decimal)y.RealEffortHours)
            })), 10));

            // Id.Empty is kept in this list so records without a plan form their own project
            // entry; it is filtered out only for the plan-service request.
            List<Id> lastPlanIds = lastRecords.Select(x => x.PlanId).Distinct().ToList();

            ProjectTasks = projectTasks;

            // Clears the displayed projects while the plans load; the filled list is assigned
            // afterwards.
            LastProjects = new ObservableCollection<LastProject>();

            FileLogger.Log($"Start loading plans", nameof(TaskDashBoardViewModel));
            var plans = await _planService.GetPlansDataAsync(lastPlanIds.Where(p => p != Id.Empty).ToArray(), false);
            FileLogger.Log($"End loading plans. Total: {plans.Length}", nameof(TaskDashBoardViewModel));

            foreach (Id planId in lastPlanIds)
            {
                // Plans are matched by comparing SaveId with the string form of the plan id's
                // value.
                Plan plan = plans.FirstOrDefault(p => p.SaveId == planId.Value.ToString());

                // Plan ids the service did not return are skipped. Their records then count
                // neither in the chart nor in WorkedCurrentDate.
                if (plan == null && planId != Id.Empty)
                {
                    continue;
                }

                if (planId == Id.Empty)
                {
                    lastProjects.Add(await LastProject.CreateAsync(planId, Ru.SYRELIN.Localization.Properties.Resources.WithoutPlan, _navigationType, _services));
                }
                else
                {
                    // A plan with a blank project name is skipped as well, so its hours are
                    // excluded in the same way.
                    if (!string.IsNullOrWhiteSpace(plan?.ProjectName))
                    {
                        lastProjects.Add(await LastProject.CreateAsync(planId, plan, plan.ProjectName, _navigationType, _services));
                    }
                }
            }

            LastProjects = lastProjects;

            ObservableCollection<ChartPlanRecordViewModel> chartDataCollection =
                new ObservableCollection<ChartPlanRecordViewModel>();

            ObservableCollection<ChartDataRecordViewModel> workedInMonth =
                new ObservableCollection<ChartDataRecordViewModel>();

            string month = date.ToString("MMM");

            // Reset before summing, so WorkedCurrentDate covers only records whose plan produced a
            // LastProject entry.
            WorkedCurrentDate = 0;

            foreach (LastProject project in LastProjects)
            {
                ChartPlanRecordViewModel projectChartRecord = new ChartPlanRecordViewModel
                {
                    PlanName = project.Name, Data = new ObservableCollection<ChartDataRecordViewModel>()
                };

                List<TaskJournalRecord> lastRecordForPlan = lastRecords.Where(x => x.PlanId == project.Id).ToList();

                // Day labels are the two-digit day, a line break and the culture's abbreviated
                // month, e.g. day 5 gives "05", a newline and the short month name.
                for (int monthDay = 1; monthDay <= daysInMonth; monthDay++)
                {
                    DateTime calculateDate = new DateTime(date.Year, date.Month, monthDay);
                    decimal workedTime = lastRecordForPlan.Where(x => x.RecordDate.Date == calculateDate).Sum(y => (decimal)y.RealEffortHours);

                    WorkedCurrentDate += workedTime;

                    if (workedTime > 0)
                    {
                        // Adds the month's daily hours on top of whatever Hours the project
                        // already holds.
                        project.Hours += workedTime;

                        projectChartRecord.Data.Add(new ChartDataRecordViewModel(monthDay.ToString("D2") + "\n" + month,
                            workedTime));
                    }
                }

                // Projects with no hours in the month get no chart series.
                if (projectChartRecord.Data.Count > 0)
                {
                    chartDataCollection.Add(projectChartRecord);
                }
            }

            MonthStatisticString = date.ToString("MMMM yyyy");

            // ShouldWorkedCurrentDate sums calendar hours for days before today, plus today once
            // it is 14:00 or later. For example, with 8 hours on each of days 1–3 and today being
            // day 3, it is 16 at 10:00 and 24 at 15:00. WorkedTotalInMonth sums calendar hours for
            // the whole month, not recorded hours. A month wholly in the future adds nothing to
            // ShouldWorkedCurrentDate; a past month adds every day.
            ShouldWorkedCurrentDate = 0;
            WorkedTotalInMonth = 0;

            for (int monthDay = 1; monthDay <= daysInMonth; monthDay++)
            {
                DateTime recordDate = new DateTime(date.Year, date.Month, monthDay);

                // Each day's point holds the calendar's expected hours, or 0 without a calendar.
                ChartDataRecordViewModel chartRecord = new ChartDataRecordViewModel(
                    monthDay.ToString("D2") + "\n" + month,
                    _calendar?.GetWorkHours(recordDate) ?? 0);

                workedInMonth.Add(chartRecord);

                if (recordDate < DateTime.Today || (recordDate == DateTime.Today && DateTime.Now.Hour >= 14))
                {
                    ShouldWorkedCurrentDate += _calendar?.GetWorkHours(recordDate) ?? 0;
                }

                WorkedTotalInMonth += _calendar?.GetWorkHours(recordDate) ?? 0;
            }

            ChartDataCollection = chartDataCollection;
            ShouldWorkedCollection = workedInMonth;

            // The entry without a plan is removed only after it has added to the chart and to
            // WorkedCurrentDate. Its hours are therefore counted but not listed.
            LastProject lastProjectWithoutPlan = LastProjects.FirstOrDefault(x => x.Id == Id.Empty);

            if (lastProjectWithoutPlan != null)
            {
                LastProjects.Remove(lastProjectWithoutPlan);
            }

            RaiseAllCommands();

            FileLogger.Log("End initializing", nameof(TaskDashBoardViewModel));
        }

        /// <summary>
        /// Targets of any other type are ignored.
        /// </summary>
        private async Task OnNavigationCommand(object target)
        {
            if (target is ShortPlanViewModel actualPlan)
            {
                await NavigateActualPlanAsync(actualPlan);
            }
            else if (target is FilteredPlanState state)
            {
                await NavigatePlanList(state);
            }
        }

        private async Task NavigateActualPlanAsync(ShortPlanViewModel actualPlan)
        {
            // When the plan update reports failure, navigation is abandoned and nothing opens.
            if (!await PlanUpdater.UpdatePlanAsync(actualPlan, true, _planService, _services.GetService<IDataBaseService>()))
            {
                return;
            }

            PlanViewModel planViewModel = await PlanViewModel.CreateAsync(actualPlan, true,
                NavigationManager.Instance.PlanList, PlanListNavigationState.Plans, _services);

            await NavigationManager.Instance.NavigateAsync(planViewModel, false);
        }

        /// <summary>
        /// Opens the plan list in its Plans state; derived types may override it.
        /// </summary>
        protected virtual Task OnNavigatePlanList()
        {
            return NavigationManager.Instance.NavigatePlanListAsync(PlanListNavigationState.Plans);
        }

        private Task NavigatePlanList(FilteredPlanState state)
        {
            return NavigationManager.Instance.NavigatePlanListAsync(state, TimePeriodType);
        }

        /// <summary>
        /// The setter only stores a changed value and raises no notification.
        /// </summary>
        public TimePeriodType TimePeriodType
        {
            get => _timePeriodType;
            set
            {
                if (_timePeriodType != value)
                {
                    _timePeriodType = value;
                }
            }
        }

        /// <summary>
        /// Always allows navigation here; derived types can override it to restrict
        /// NavigationCommand.
        /// </summary>
        protected virtual bool CanNavigateNext()
        {
            return true;
        }

        /// <summary>
        /// Disposes the items in the currently assigned LastProjects and ProjectTasks collections,
        /// then the commands tracked by the factory.
        /// </summary>
        public void Dispose()
        {
            foreach (var lastProject in LastProjects)
            {
                lastProject.Dispose();
            }

            foreach (var projectTask in ProjectTasks)
            {
                projectTask.Dispose();
            }

            _commandsFactory.DisposeCommands();
        }
    }
}
