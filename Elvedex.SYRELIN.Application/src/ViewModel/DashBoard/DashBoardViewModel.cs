/*
 * Builds and refreshes a dashboard made of six child panels, a period selector and a navigation
 * command. Navigating to the screen or picking a period runs one cancellable update. The update
 * collects the child works of every actual plan not blocked for the current user, publishes that
 * task through a static property, and passes the list to most panels one after another, while the
 * projects panel updates alongside. The navigation command opens a plan, task list, resource or
 * plan-list view depending on the type of object it receives. Dispose cancels the update before it
 * tears down the panels and the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Application.Async;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    public class DashBoardViewModel : NavigationTargetViewModel, IHaveCancellableActivities, IDisposable
    {
        private readonly IPlanService _planService;

        [NotNull]
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        /// <summary>
        /// Static, so it is shared by every dashboard instance; each UpdateAsync run replaces it
        /// with its own gathering task, and AllWorksTask exposes it so other code can await the
        /// same list.
        /// </summary>
        private static Task<List<WorkViewModel>> _allWorksTask;
        [NotNull]
        private readonly CancellableTask _updateStateTask;

        public DashBoardViewModel(NavigationType navigationType, IServiceProvider services)
            : base(navigationType, services)
        {
            _planService = Services.GetService<IPlanService>();

            // The panels must exist before UpdateChildViewModelPeriodType and the update wrapper
            // below, because both dereference them.
            ProjectsViewModel = new DashBoardProjectsViewModel();
            TasksViewModel = new DashBoardTasksViewModel();
            GraphicViewModel = new DashBoardGraphicViewModel();
            CurrentIniciatorTaskViewModel = new DashBoardCurrentIniciatorTaskViewModel();
            CurrentExecutorTaskViewModel = new DashBoardCurrentExecutorTaskViewModel();
            ResourcesViewModel = new DashBoardResourcesViewModel();

            NavigationCommand = _commandsFactory.CreateAsyncRelayCommand(
                OnNavigateExecutedAsync,
                p => CanNavigateNext(), GetType().FullName,
                commandName: nameof(NavigationCommand));
            // All five period buttons share one callback and tell themselves apart only by
            // Parameter; only the None button starts selected.
            var commands = new CommandGroupViewModel
            {
                Name = Ru.SYRELIN.Localization.Properties.Resources.Period,
                Items = new List<object>
                {
                    new StateViewModel(
                        Ru.SYRELIN.Localization.Properties.Resources.NotDefined1,
                        UpdateTimePeriodAsync,
                        startState: true)
                    {
                        Parameter = TimePeriodType.None
                    },
                    new StateViewModel(
                        Ru.SYRELIN.Localization.Properties.Resources.Week,
                        UpdateTimePeriodAsync)
                    {
                        Parameter = TimePeriodType.Week
                    },
                    new StateViewModel(
                        Ru.SYRELIN.Localization.Properties.Resources.Month,
                        UpdateTimePeriodAsync)
                    {
                        Parameter = TimePeriodType.Month
                    },
                    new StateViewModel(
                        Ru.SYRELIN.Localization.Properties.Resources.Quarter,
                        UpdateTimePeriodAsync)
                    {
                        Parameter = TimePeriodType.Quarter
                    },
                    new StateViewModel(
                        Ru.SYRELIN.Localization.Properties.Resources.Year,
                        UpdateTimePeriodAsync)
                    {
                        Parameter = TimePeriodType.Year
                    }
                }
            };
            // The same group object is placed in both collections, so both show the same buttons
            // and selection.
            CommandGroups.Add(commands);
            OptionCommands.Add(commands);
            // Clears IsProcessedAfterLoading on every plan in the shared actual-plan list each
            // time a dashboard is constructed.
            ResetPlanFlagsForUpdating();

            // Pushes the initial period to the panels before any update has run.
            UpdateChildViewModelPeriodType();
            _updateStateTask = new CancellableTask(UpdateAsync);
        }

        /// <summary>
        /// Cases are tested from top to bottom, so an object that matches several types goes to the
        /// first matching case; a target that matches none is ignored without error.
        /// </summary>
        private async Task OnNavigateExecutedAsync(object target)
        {
            switch (target)
            {
                case ShortPlanViewModel actualPlan:
                    await NavigateActualPlanAsync(actualPlan);
                    break;
                case PlanInfoViewModel finishedPlan:
                    await NavigateFinishedPlanAsync(finishedPlan);
                    break;
                case IEnumerable<WorkViewModel> tasks:
                    await NavigateTaskList(tasks);
                    break;
                case DashBoardResourcesCollection collecion:
                    await NavigateResourcesViewAsync(collecion.ResourceLoadingState);
                    break;
                case FilteredPlanState state:
                    await NavigatePlanListAsync(state);
                    break;
            }
        }

        private async Task NavigatePlanListAsync(FilteredPlanState state)
        {
            // The filtered plan list opens with the dashboard's current period.
            await NavigationManager.Instance.NavigatePlanListAsync(state, TimePeriodType);           
        }

        private async Task NavigateResourcesViewAsync(ResourceLoadingState resourceLoadingState)
        {
            // Uses the resources panel's own TimePeriod, not the dashboard's TimePeriodType.
            var resourceViewModel = await NavigationResourcesLoadViewModel.CreateAsync(resourceLoadingState, ResourcesViewModel.TimePeriod, Services);
            await NavigationManager.Instance.NavigateAsync(resourceViewModel);
        }

        private Task NavigateTaskList(IEnumerable<WorkViewModel> tasks)
        {
            var taskListView = new TasksViewModel(tasks, Services);
            return NavigationManager.Instance.NavigateAsync(taskListView);
        }

        private async Task NavigateActualPlanAsync(ShortPlanViewModel actualPlan)
        {
            // If the plan update reports false, nothing is opened.
            if (!await PlanUpdater.UpdatePlanAsync(actualPlan, true, _planService, Services.GetService<IDataBaseService>()))
            {
                return;
            }
            var planViewModel = await PlanViewModel.CreateAsync(actualPlan, true, NavigationManager.Instance.PlanList, PlanListNavigationState.Plans, Services);
            await NavigationManager.Instance.NavigateAsync(planViewModel);
        }

        private async Task NavigateFinishedPlanAsync(PlanInfoViewModel finishedPlan)
        {
            // A null plan is treated as a deleted plan: a warning with its name is shown and
            // nothing is opened.
            var plan = await _planService.InitPlanFromInfoAsync(finishedPlan.Model);
            if (plan == null)
            {
                PlanUpdater.ShowDeletedPlanWarningMessage(finishedPlan.Name);
                return;
            }
            // Opens finished plans with false in the argument where actual plans pass true.
            var planViewModel = await PlanViewModel.CreateAsync(await ShortPlanViewModel.CreateAsync(plan, Services), false, NavigationManager.Instance.PlanList, PlanListNavigationState.Plans, Services);
            await NavigationManager.Instance.NavigateAsync(planViewModel);
        }

        public override async Task OnNavigatedAsync()
        {
            await base.OnNavigatedAsync();
            // The data is refreshed every time the screen is navigated to.
            await _updateStateTask.ExecuteAsync();
        }

        public DashBoardProjectsViewModel ProjectsViewModel { get; set; }
        public DashBoardTasksViewModel TasksViewModel { get; set; }
        public DashBoardGraphicViewModel GraphicViewModel { get; set; }
        public DashBoardCurrentIniciatorTaskViewModel CurrentIniciatorTaskViewModel { get; set; }
        public DashBoardCurrentExecutorTaskViewModel CurrentExecutorTaskViewModel { get; set; }
        public DashBoardResourcesViewModel ResourcesViewModel { get; set; }

        private TimePeriodType _timePeriodType;
        /// <summary>
        /// The setter pushes the period to the panels only when it changes, but
        /// UpdateTimePeriodAsync reruns the update even when the same period is chosen again.
        /// </summary>
        public TimePeriodType TimePeriodType
        {
            get => _timePeriodType;
            set
            {
                if (_timePeriodType != value)
                {
                    _timePeriodType = value;
                    UpdateChildViewModelPeriodType();
                }
            }
        }

        private void UpdateChildViewModelPeriodType()
        {
            ProjectsViewModel.SetTimePeriod(TimePeriodType);
            TasksViewModel.SetTimePeriod(TimePeriodType);
            GraphicViewModel.SetTimePeriod(TimePeriodType);
            CurrentIniciatorTaskViewModel.SetTimePeriod(TimePeriodType);
            CurrentExecutorTaskViewModel.SetTimePeriod(TimePeriodType);
            ResourcesViewModel.SetTimePeriod(TimePeriodType);
        }

        private void ResetPlanFlagsForUpdating()
        {
            foreach (var plan in PlanListViewModel.ActualPlans)
            {
                plan.IsProcessedAfterLoading = false;
            }
        }

        public AsyncRelayCommand NavigationCommand { get; private set; }

        public static Task<List<WorkViewModel>> AllWorksTask => _allWorksTask;

        /// <summary>
        /// Declared async void because it is the button callback, so every exception has to be
        /// caught inside; an escaped exception would be raised on the synchronization context.
        /// </summary>
        private async void UpdateTimePeriodAsync(StateViewModel sender, object parameter)
        {
#pragma warning disable 4014
            try
            {
                // Unboxing gives null for a null parameter and nothing happens; a parameter of any
                // other type throws InvalidCastException, which goes to ErrorHandler.
                var period = (TimePeriodType?)parameter;
                if (period != null)
                {                  
                    TimePeriodType = period.Value;
                    await _updateStateTask.ExecuteAsync();
                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

        /// <summary>
        /// The gathering starts and is stored first, so AllWorksTask refers to this run's list
        /// before any panel awaits it. The projects panel needs no task list and runs in parallel.
        /// The other panels run on the thread pool in a fixed order once the list is ready, and the
        /// graphic panel receives no token. If the token is already cancelled, Task.Run never
        /// starts the lambda.
        /// </summary>
        private Task UpdateAsync(CancellationToken token)
        {
            var innerTask = GetAllTasksAsync(token);
            _allWorksTask = innerTask;
            return Task.WhenAll(ProjectsViewModel.UpdateAsync(),
                Task.Run(async () =>
                {
                    var taskList = await innerTask;
                    await TasksViewModel.UpdateAsync(taskList, token);
                    await GraphicViewModel.UpdateAsync(taskList);
                    await CurrentIniciatorTaskViewModel.UpdateAsync(taskList, token);
                    await CurrentExecutorTaskViewModel.UpdateAsync(taskList, token);
                    await ResourcesViewModel.UpdateAsync(taskList, token);
                }, token));
        }

        private static async Task<List<WorkViewModel>> GetAllTasksAsync(CancellationToken token)
        {
            // The filtered copy freezes the plan set, so changes to the shared collection during
            // the awaits below do not affect this run.
            var plans = new List<ShortPlanViewModel>(PlanListViewModel.ActualPlans.Where(x => !x.HasCurrentUserBlocked));
            var taskList = new List<Task<List<WorkViewModel>>>(plans.Count);
            foreach (var plan in plans)
            {
                // Each plan's work loading starts here, and the whole batch is awaited together
                // below.
                var getWorkTask = GetWorksAsync(plan);
                taskList.Add(getWorkTask);
                token.ThrowIfCancellationRequested();
            }

            var results = await Common.Async.AsyncHelper.WhenAll(taskList, 10);
            // The first pass only adds up the counts so the result list can be sized exactly; for
            // example, plans with 3, 0 and 5 works give a capacity of 8, and AddRange never has to
            // grow it.
            var totalTaskCount = 0;
            foreach (var workList in results)
            {
                totalTaskCount += workList.Count;
                // Cancellation is checked between items and surfaces as
                // OperationCanceledException.
                token.ThrowIfCancellationRequested();
            }

            var tasks = new List<WorkViewModel>(totalTaskCount);
            foreach (var workList in results)
            {
                tasks.AddRange(workList);
                token.ThrowIfCancellationRequested();
            }

            return tasks;
        }

        private static async Task<List<WorkViewModel>> GetWorksAsync(ShortPlanViewModel plan)
        {
            var works = await plan.GetTaskItemsAsync();
            var onlyTasks = new List<WorkViewModel>(works.Count);
            foreach (var task in works)
            {
                // Items with IsParent set are dropped, so only leaf works reach the panels and the
                // counts.
                if (task.IsParent)
                {
                    continue;
                }
                onlyTasks.Add(task);
            }

            return onlyTasks;
        }

        public Task CancelActivitiesAsync()
        {
            return _updateStateTask?.CancelAsync();
        }

        /// <summary>
        /// Being async void, Dispose returns to its caller at the first await, and the remaining
        /// steps run after the update has been cancelled. The update is cancelled first so the
        /// panels are not refreshed while they are being disposed.
        /// </summary>
        public async void Dispose()
        {
            if (_updateStateTask != null)
            {
                await _updateStateTask.CancelAsync();
            }

            ProjectsViewModel?.Dispose();
            ProjectsViewModel = null;
            TasksViewModel?.Dispose();
            TasksViewModel = null;
            CurrentIniciatorTaskViewModel?.Dispose();
            CurrentIniciatorTaskViewModel = null;
            CurrentExecutorTaskViewModel?.Dispose();
            CurrentExecutorTaskViewModel = null;
            ResourcesViewModel?.Dispose();
            ResourcesViewModel = null;
            if (NavigationCommand != null)
            {
                // Waits for a navigation that is still running before the command is disposed.
                await NavigationCommand.ExecutingTask;
                NavigationCommand.Dispose();
            }

            NavigationCommand = null;
            _commandsFactory?.DisposeCommands();

            // Task.Dispose throws InvalidOperationException on a task that has not completed, so
            // only a task in a final state is disposed.
            if (_allWorksTask != null && (_allWorksTask.Status == System.Threading.Tasks.TaskStatus.RanToCompletion || _allWorksTask.Status == System.Threading.Tasks.TaskStatus.Canceled || _allWorksTask.Status == System.Threading.Tasks.TaskStatus.Faulted))
            {
                _allWorksTask?.Dispose();
            }
        }
    }
}
