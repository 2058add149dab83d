/*
 * Wraps one dashboard task as a link whose id, name and active state are computed from the held
 * TaskInfo on each read. The constructor resolves the plan and task services, creates the
 * navigation command and a per-instance Guid, and stores the task info. Running the command hands
 * the task's id and state to the task service's NavigateTaskAsync. Dispose releases the commands
 * the factory created.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Application.View.TaskDashBoard;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Navigation;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    public class LastTask : BaseViewModel, IDisposable, IEffortNavigation
    {
        private readonly IServiceProvider _services;
        private readonly IPlanService _planService;
        private readonly ITaskService _taskService;

        private Guid _guid;
        [NotNull] public AsyncRelayCommand NavigationCommand { get; }
        /// <summary>
        /// Character count of Name, which is recomputed from TaskInfo on each read.
        /// </summary>
        public int Count => Name.Length;

        public Id Id => _taskInfo.Id;

        /// <summary>
        /// True when the current user either initiated the task or is its assigned resource.
        /// </summary>
        public bool IsActiveLink => TaskInfo.IniciatorId == ResourceCache.CurrentUserId ||
                                    TaskInfo.ResourceId == ResourceCache.CurrentUserId;

        /// <summary>
        /// Subject joined by " - " to the description looked up for the current state, e.g. subject
        /// "Review" with a state described as "Open" gives "Review - Open".
        /// </summary>
        public string Name => _taskInfo.Subject + " - " + TaskInfo.GetStatusToolTipDescriptionDictionary()[_taskInfo.State];

        /// <summary>
        /// Only TaskInfo is notified on assignment. Bound Id, Name and IsActiveLink values are not
        /// refreshed, although their getters read the new value.
        /// </summary>
        public TaskInfo TaskInfo
        {
            get => _taskInfo;
            set
            {
                _taskInfo = value;
                OnPropertyChanged("TaskInfo");
            }
        }

        private decimal _hours;

        public decimal Hours
        {
            get => _hours;
            set
            {
                _hours = value;
                OnPropertyChanged("Hours");
            }
        }

        /// <summary>
        /// Hours plus a space and the localized hour word; changing Hours does not notify for this
        /// property.
        /// </summary>
        public string HoursString => Hours + " " + Resources.Hour;

        [NotNull]
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        public Guid Guid => _guid;

        private TaskInfo _taskInfo;
        private string _name;

        /// <summary>
        /// Id and Name dereference the task info, so it must not be null. GetService leaves a
        /// service field null when it is not registered.
        /// </summary>
        public LastTask([NotNull] TaskInfo taskInfo, IServiceProvider services)
        {
            _services = services;
            _planService = _services.GetService<IPlanService>();
            _taskService = _services.GetService<ITaskService>();
            NavigationCommand = _commandsFactory.CreateAsyncRelayCommand(GoToTaskAsync, GetType().FullName, "NavigationCommand", false);
            _guid = Guid.NewGuid();
            _taskInfo = taskInfo;
        }

        private async Task<ShortPlanViewModel> ShortPlanViewModelAsync()
        {
            return await ShortPlanViewModel.CreateAsync(await _planService.GetPlanAsync(Id.ToString()), _services);
        }

        /// <summary>
        /// Prefers the plan item whose OuterTaskId matches this task's id, then falls back to a
        /// match on OuterTaskToPlanningId; returns null when neither matches.
        /// </summary>
        private async Task<WorkViewModel> TakeWorkViewModelAsync(ShortPlanViewModel shortPlan)
        {
            var planItems = await shortPlan.GetTaskItemsAsync();
            var currentByOuterTaskId = planItems.FirstOrDefault(x => x.OuterTaskId == _taskInfo.Id) ??

                                       planItems.FirstOrDefault(x => x.OuterTaskToPlanningId == _taskInfo.Id);

            return currentByOuterTaskId;
        }

        private async void GoToProjectAsync(object target = null)
        {
            var shortPlan = await ShortPlanViewModelAsync();
            var workViewModel = await TakeWorkViewModelAsync(shortPlan);
            if (workViewModel is null)
            {
                return;
            }

            NavigationManager.Instance.PlanList.UpdateChangePlanStateCommand(shortPlan);

            var planViewModel = await PlanViewModel.CreateAsync(shortPlan, true, NavigationManager.Instance.PlanList, PlanListNavigationState.Plans, NavigationManager.Instance.Services);

            planViewModel.NavigationWorkGuid = workViewModel.GuidId;
            await NavigationManager.Instance.NavigateAsync(planViewModel);
        }

        /// <summary>
        /// Passes the task's current state along with its id; no IsActiveLink check is made before
        /// navigating.
        /// </summary>
        private async Task GoToTaskAsync()
        {
            await _taskService.NavigateTaskAsync(_taskInfo.Id, _taskInfo.State);
        }

        /// <summary>
        /// Releases the commands made by _commandsFactory, including NavigationCommand.
        /// </summary>
        public void Dispose()
        {
            _commandsFactory.DisposeCommands();
        }
    }
}
