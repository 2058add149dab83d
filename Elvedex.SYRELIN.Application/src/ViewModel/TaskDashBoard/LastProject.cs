/*
 * Represents a recently used plan as a dashboard link with a name, an hour total and a navigation
 * command. Instances come only from the CreateAsync factories. For a non-empty id under Launcher
 * navigation, these await a read-rights check that sets IsActiveLink. The navigation command runs
 * GoToProjectListAsync, which returns at once unless IsActiveLink is true. Otherwise it loads the
 * plan view model, caches it, maps its state and deletion flag to a plan-list section, and asks
 * the shared NavigationManager to open that section. Dispose releases the commands made by the
 * command factory.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View.TaskDashBoard;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;
using RelayCommand = Elvedex.SYRELIN.WpfTools.Commands.RelayCommand;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    public class LastProject : BaseViewModel, IDisposable, IEffortNavigation
    {
        private readonly IUserService _userService;
        private readonly IPlanService _planService;
        private readonly IServiceProvider _services;

        private ShortPlanViewModel _shortPlan;
        private Guid _guid;
        private Id _id;
        private string _name;
        private decimal _hours;

        /// <summary>
        /// Random per instance and set once in the constructor, so two links to the same plan still
        /// differ.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }
        public AsyncRelayCommand NavigationCommand { get; }

        /// <summary>
        /// Character count of Name; throws if Name is null.
        /// </summary>
        public int Count
        {
            get { return Name.Length; }
        }

        public Id Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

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
        /// The private setter raises no notification itself, so CheckUserRightsToPlan raises it
        /// after assigning.
        /// </summary>
        public bool IsActiveLink { get; private set; }

        /// <summary>
        /// Hours in the current culture's number format, then a space and the localized hour word,
        /// e.g. 7.5 gives "7.5 " plus Resources.Hour. Setting Hours does not notify for this
        /// property.
        /// </summary>
        public string HoursString
        {
            get { return Hours + " " + Resources.Hour; }
        }

        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        /// <summary>
        /// Private so callers go through CreateAsync, which can await the rights check that a
        /// constructor cannot. GetService returns null for an unregistered service, so a missing
        /// registration surfaces later as a null field.
        /// </summary>
        private LastProject(IServiceProvider services)
        {
            _services = services;
            _userService = _services.GetService<IUserService>();
            _planService = _services.GetService<IPlanService>();
            // Creating the command through the factory lets Dispose release it.
            NavigationCommand = _commandsFactory.CreateAsyncRelayCommand(GoToProjectListAsync, GetType().FullName, "NavigationCommand", false);
            _guid = Guid.NewGuid();
        }

        /// <summary>
        /// Overload for callers that already hold the Plan, so the rights check uses it instead of
        /// loading it again.
        /// </summary>
        public static async Task<LastProject> CreateAsync(Id id, Plan plan, string name, NavigationType navigationType, IServiceProvider services)
        {
            var lastProject = new LastProject(services)
                              {
                                  Id = id,
                                  Name = name
                              };

            // Outside the planning tab (Launcher) and for an empty id the check is skipped, so
            // IsActiveLink stays false and the navigation command does nothing.
            if (lastProject.Id != Id.Empty && navigationType == NavigationType.Launcher)
            {
                await lastProject.CheckUserRightsToPlan(plan);
            }

            return lastProject;
        }

        /// <summary>
        /// Same as the other overload, except that the rights check loads the plan through the plan
        /// service by Id.
        /// </summary>
        public static async Task<LastProject> CreateAsync(Id id, string name, NavigationType navigationType, IServiceProvider services)
        {
            var lastProject = new LastProject(services)
                              {
                                  Id = id,
                                  Name = name
                              };
            if (lastProject.Id != Id.Empty && navigationType == NavigationType.Launcher)
            {
                await lastProject.CheckUserRightsToPlan();
            }

            return lastProject;
        }

        /// <summary>
        /// When no plan is passed and loading returns null, IsActiveLink keeps its false default,
        /// yet the notification is still raised.
        /// </summary>
        private async Task CheckUserRightsToPlan(Plan plan = null)
        {
            if (plan is null)
            {
                plan = await PlanAsync();
            }

            if (plan != null)
            {
                IsActiveLink = CanReadByCurrentUser(plan);
            }

            OnPropertyChanged("IsActiveLink");
        }

        /// <summary>
        /// An explicit per-user right with a set Access decides alone: readable when the effective
        /// access ranks above Deny. Without one, the current user's assigned roles are merged into
        /// a fresh user info object, and the plan default access permission decides.
        /// </summary>
        public bool CanReadByCurrentUser(Plan plan)
        {
            UserRight userRight = plan.UserRights.GetUserRightForResource(ResourceCache.CurrentUserId);
            if (userRight != null && userRight.Access != null)
            {
                return userRight.GetRealAccess() > AccessLevel.Deny;
            }

            List<Role> assignedRoles = ResourceCache.GetAssignedRole(ResourceCache.CurrentUserId);

            var currentUser = new SyrelinUserInfo();
            currentUser.AggregatePermissions(assignedRoles);

            return currentUser.GetPermission<PlanDefaultAccessPermission>().CanReadPlan;
        }

        /// <summary>
        /// Caches only a found plan. When the service returns null, null is returned and the next
        /// call queries the service again.
        /// </summary>
        private async Task<ShortPlanViewModel> ShortPlanViewModelAsync()
        {
            if (_shortPlan != null)
            {
                return _shortPlan;
            }

            Plan plan = await _planService.GetPlanAsync(Id.Value.ToString());

            _shortPlan = plan is null
                         ? null
                         : await ShortPlanViewModel.CreateAsync(plan, _services);
            return _shortPlan;
        }

        private async Task<Plan> PlanAsync()
        {
            return await _planService.GetPlanAsync(Id.Value.ToString());
        }


        /// <summary>
        /// The deletion check runs after the state switch and overrides it, e.g. a deleted archived
        /// plan opens the Deleted section rather than the archived one.
        /// </summary>
        private async Task GoToProjectListAsync()
        {
            if (!IsActiveLink)
            {
                return;
            }

            ShortPlanViewModel shortPlan = await ShortPlanViewModelAsync();
            // A plan that can no longer be loaded shows a warning and stops without navigating.
            if (shortPlan is null)
            {
                MessageBox.Show(Resources.PlanIsNotExists, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Running, planned and booked plans all open the ordinary plan list; any state not
            // listed also falls back to it.
            var state = PlanListNavigationState.Plans;
            switch (shortPlan.State)
            {
                case PlanState.Started:
                case PlanState.Planned:
                case PlanState.Booked:
                    state = PlanListNavigationState.Plans;
                    break;
                case PlanState.Template:
                    state = PlanListNavigationState.Templates;
                    break;
                case PlanState.Archived:
                    state = PlanListNavigationState.Arhived;
                    break;
            }

            if (shortPlan.IsDeleted)
            {
                state = PlanListNavigationState.Deleted;
            }

            await NavigationManager.Instance.NavigatePlanListAsync(state, shortPlan);
        }

        private async void GoToProjectAsync(object target = null)
        {
            ShortPlanViewModel shortPlan = await ShortPlanViewModelAsync();
            NavigationManager.Instance.PlanList.UpdateChangePlanStateCommand(shortPlan);
            var planViewModel = await PlanViewModel.CreateAsync(shortPlan, true, NavigationManager.Instance.PlanList, PlanListNavigationState.Plans, _services);

            await NavigationManager.Instance.NavigateAsync(planViewModel);
        }

        /// <summary>
        /// Releases every command created by _commandsFactory, including NavigationCommand.
        /// </summary>
        public void Dispose()
        {
            _commandsFactory.DisposeCommands();
        }
    }
}
