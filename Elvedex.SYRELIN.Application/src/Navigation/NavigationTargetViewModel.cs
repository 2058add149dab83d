/*
 * Builds the menu navigation commands for one window according to its NavigationType and runs the
 * page changes that those commands trigger. The constructor picks one of three command lists.
 * InitNavigationCommands then wraps that list in a single named CommandGroupViewModel and sets
 * OptionCommands to an empty list. Each command holds a handler from this class that calls
 * NavigationManager (Instance for launcher pages, ConfiguratorInstance for configurator pages) and
 * then raises the IsOptionCommandsNotEmpty notification again. OnNavigatedAsync reloads the
 * current user's permissions; until that happens, the Templates command's canExecute returns
 * false.
 */
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.DashBoard;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Extensions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Ru.SYRELIN.Localization.Properties;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.Application.Navigation
{
    /// <summary>
    /// Цель навигации
    /// </summary>
    public abstract class NavigationTargetViewModel : BaseViewModel, INavigationTarget
    {
        /// <summary>
        /// Fixed at construction; it selects which command list is built and decides
        /// IsMenuButtonVisible.
        /// </summary>
        protected readonly NavigationType _navigationType;

        /// <summary>
        /// The getter of IsOptionCommandsNotEmpty only checks whether this is null;
        /// InitNavigationCommands sets it to true on every constructor path that does not throw.
        /// </summary>
        private bool? _isOptionCommandsNotEmpty;
        private bool _isOptionCommandsShown;
        private bool _showChatNotifications;

        /// <summary>
        /// Null until RefreshPermissions runs, and a null value makes the Templates command's
        /// canExecute return false.
        /// </summary>
        private TemplatesPermission _templatesPermission;
        /// <summary>
        /// Created only for the Launcher list and left null for Configurator and TaskExecution,
        /// which is why RefreshPermissions calls it with a null-conditional.
        /// </summary>
        private PlanListNavigationStateViewModel _templatesNavigationStateViewModel;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="navigationType">Тип навигации</param>
        /// <param name="services">Контейнер для сервисов</param>
        protected NavigationTargetViewModel(NavigationType navigationType, IServiceProvider services)
        {
            _navigationType = navigationType;
            // Must be assigned before the switch, because GetNavigationCommands and
            // GetConfiguratorNavigationCommands resolve IMenuSettingsService from it.
            Services = services;

            // This runs inside the base constructor, so derived constructor bodies have not run
            // yet. The `this is ...` checks in the builders still see the derived runtime type and
            // mark the matching command as current.
            switch (_navigationType)
            {
                case NavigationType.Launcher:
                    InitNavigationCommands(GetNavigationCommands());
                    break;
                case NavigationType.Configurator:
                    InitNavigationCommands(GetConfiguratorNavigationCommands());
                    break;
                case NavigationType.TaskExecution:
                    InitNavigationCommands(GetTaskExecutionNavigationCommands());
                    break;
                default:
                    // Any value other than these three, for example an undefined integer cast to
                    // NavigationType, makes construction fail.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Контейнер сервисов для конкретного окна
        /// </summary>
        public IServiceProvider Services { get; }

        /// <summary>
        /// Тип навигации (модуль)
        /// </summary>
        public NavigationType NavigationType => _navigationType;

        /// <summary>
        /// Список команд навигации
        /// </summary>
        public IEnumerable<NavigationStateViewModel> NavigationCommands { get; private set; }

        /// <summary>
        /// Определяет, видима ли кнопка меню 
        /// </summary>
        public bool IsMenuButtonVisible =>
            _navigationType == NavigationType.Launcher || _navigationType == NavigationType.TaskExecution;

        /// <summary>
        /// Определяет, есть ли дополнительные команды
        /// </summary>
        public bool? IsOptionCommandsNotEmpty
        {
            // Returns true while the backing field is null. Once the field is set, its stored
            // value is not read and the result is whether OptionCommands holds any group, so right
            // after construction this is false.
            get => !_isOptionCommandsNotEmpty.HasValue || OptionCommands.Count != 0;
            set
            {
                _isOptionCommandsNotEmpty = value;
                OnPropertyChanged(nameof(IsOptionCommandsNotEmpty));
            }
        }

        /// <summary>
        /// Показывать ли уведомления в чате
        /// </summary>
        public bool ShowChatNotifications
        {
            get => _showChatNotifications;
            set
            {
                _showChatNotifications = value;
                OnPropertyChanged(nameof(ShowChatNotifications));
            }
        }

        public bool IsOptionCommandsShown
        {
            get => _isOptionCommandsShown;
            set
            {
                // Skips the notification when the value is unchanged, whereas
                // ShowChatNotifications notifies on every set.
                if (_isOptionCommandsShown == value)
                {
                    return;
                }

                _isOptionCommandsShown = value;
                OnPropertyChanged(nameof(IsOptionCommandsShown));
            }
        }

        public List<CommandGroupViewModel> OptionCommands { get; private set; }

        public List<CommandGroupViewModel> CommandGroups { get; private set; }

        /// <summary>
        /// An override that does not await the base call leaves the Templates command's permission
        /// unread.
        /// </summary>
        public virtual async Task OnNavigatedAsync()
        {
            await RefreshPermissions();
        }

        /// <summary>
        /// Инициализация команд навигации
        /// </summary>
        /// <param name="navigationCommands">Список команд навигации</param>
        private void InitNavigationCommands(
            IEnumerable<NavigationStateViewModel> navigationCommands)
        {
            NavigationCommands = navigationCommands;
            // All navigation commands go into one group labelled with the localized Navigation
            // text; Items copies their references into a List<object>.
            var navigationCommandGroup = new CommandGroupViewModel
            {
                Name = Resources.Navigation,
                Items = new List<object>(NavigationCommands)
            };
            CommandGroups = new List<CommandGroupViewModel> { navigationCommandGroup };

            // Starts empty, so IsOptionCommandsNotEmpty reports false until groups are added to
            // this list.
            OptionCommands = new List<CommandGroupViewModel>();
            _isOptionCommandsNotEmpty = true;
        }

        /// <summary>
        /// Получить список команд для меню
        /// </summary>
        /// <returns>Список команд меню</returns>
        private List<NavigationStateViewModel> GetNavigationCommands()
        {
            // IMenuSettingsService must be registered in Services; GetService returns null
            // otherwise, and the icon-name reads below would then throw NullReferenceException.
            var settings = Services.GetService<IMenuSettingsService>();

            // Kept in a field so RefreshPermissions can re-evaluate it. Its canExecute also
            // requires CanReadTemplates and treats a missing permission as false.
            _templatesNavigationStateViewModel = new PlanListNavigationStateViewModel(
                OnNavigateTemplatesAsync, param => CanNavigateNext() && (_templatesPermission?.CanReadTemplates ?? false),
                Resources.Templates, settings.NavigationTemplatesCheckedIconName,
                settings.NavigationTemplatesIconName, false, PlanListNavigationState.Templates);
            // Six entries in menu order: dashboard, plans, effort accounting, templates, archive,
            // basket. Only the first three can start as current, decided by this page's runtime
            // type. The plan-list entries carry the PlanListNavigationState they open.
            return new List<NavigationStateViewModel>
            {
                new NavigationStateViewModel(OnNavigateDashBoardAsync, CanNavigateNext,
                    Resources.DashBoard, settings.DashBoardCheckedIconName, settings.DashBoardIconName,
                    this is DashBoardViewModel),
                new PlanListNavigationStateViewModel(OnNavigatePlanListAsync, CanNavigateNext,
                    ResourceHelper.PlanToProject(Resources.Plans, Resources.PlansNetwork), settings.PlanListCheckedIconName, settings.PlanListIconName,
                    this is PlanListViewModel, PlanListNavigationState.Plans),
                new NavigationStateViewModel(OnNavigateTaskDashBoardAsync, CanNavigateNext,
                    Resources.EAM, settings.EffortAccauntingModuleCheckedIconName,
                    settings.EffortAccauntingModuleIconName, this is TaskMainWindowViewModel),
                _templatesNavigationStateViewModel,
                new PlanListNavigationStateViewModel(OnNavigateArchiveAsync, CanNavigateNext,
                    Resources.Archive, settings.NavigationArchiveCheckedIconName,
                    settings.NavigationArchiveIconName, false, PlanListNavigationState.Arhived),
                new PlanListNavigationStateViewModel(OnNavigateDeletedPlansAsync, CanNavigateNext,
                    Resources.Basket, settings.RecycleBinCheckedIconName,
                    settings.RecycleBinIconName, false, PlanListNavigationState.Deleted),
            };
        }

        /// <summary>
        /// Получить список команд для меню Configurator
        /// </summary>
        /// <returns>Список команд меню</returns>
        private List<NavigationStateViewModel> GetConfiguratorNavigationCommands()
        {
            var settings = Services.GetService<IMenuSettingsService>();

            // Two entries, users and roles, each tagged with NavigationType.Configurator and
            // marked current when this page is the matching view model.
            return new List<NavigationStateViewModel>
            {
                new NavigationStateViewModel(OnNavigateResourcesRolesAsync, CanNavigateNext,
                    Resources.Users, settings.ResourcesRolesCheckedIconName, settings.ResourcesRolesIconName,
                    this is ResourcesRolesViewModel, navigationType: NavigationType.Configurator),
                new NavigationStateViewModel(OnNavigatePermissionsRolesAsync, CanNavigateNext,
                    Resources.Roles, settings.PermissionsRolesCheckedIconName, settings.PermissionsRolesIconName,
                    this is PermissionsRolesViewModel, navigationType: NavigationType.Configurator)
            };
        }

        /// <summary>
        /// Получить список команд меню для модуля выполнения задач
        /// </summary>
        /// <returns>Список команд меню</returns>
        private List<NavigationStateViewModel> GetTaskExecutionNavigationCommands()
        {
            // Empty, so a TaskExecution page gets one Navigation group that has no items.
            return new List<NavigationStateViewModel>();
        }

        /// <summary>
        /// Order matters: user info is refreshed before the permission is read, and the Templates
        /// command is re-evaluated only after the field has changed.
        /// </summary>
        protected virtual async Task RefreshPermissions()
        {
            await ResourceCache.RefreshCurrentUserInfoAsync();

            _templatesPermission = ResourceCache.CurrentUserInfo.GetPermission<TemplatesPermission>();
            // Null-conditional because only Launcher pages create this command.
            _templatesNavigationStateViewModel?.UpdateEnablingState();
        }

        /// <summary>
        /// Перейти к странице со списком планов
        /// </summary>
        protected virtual async Task OnNavigatePlanListAsync()
        {
            // Launcher handlers go through NavigationManager.Instance; the plan-list handlers pass
            // the state that selects which list opens.
            await NavigationManager.Instance.NavigatePlanListAsync(PlanListNavigationState.Plans);
            // Raised after navigation completes so that bindings re-read IsOptionCommandsNotEmpty,
            // which depends on OptionCommands.
            OnPropertyChanged(nameof(IsOptionCommandsNotEmpty));
        }

        /// <summary>
        /// Перейти к панели мониторинга
        /// </summary>
        protected virtual async Task OnNavigateDashBoardAsync()
        {
            // A new DashBoardViewModel is built on each navigation, always as a Launcher page that
            // shares this window's Services.
            await NavigationManager.Instance.NavigateAsync(new DashBoardViewModel(NavigationType.Launcher, Services));
            OnPropertyChanged(nameof(IsOptionCommandsNotEmpty));
        }

        /// <summary>
        /// Перейти к странице со списком шаблонов 
        /// </summary>
        protected virtual async Task OnNavigateTemplatesAsync()
        {
            await NavigationManager.Instance.NavigatePlanListAsync(PlanListNavigationState.Templates);
            OnPropertyChanged(nameof(IsOptionCommandsNotEmpty));
        }

        /// <summary>
        /// Перейти к странице со списком архивных проектов
        /// </summary>
        protected virtual async Task OnNavigateArchiveAsync()
        {
            await NavigationManager.Instance.NavigatePlanListAsync(PlanListNavigationState.Arhived);
            OnPropertyChanged(nameof(IsOptionCommandsNotEmpty));
        }

        /// <summary>
        /// Перейти к странице со списком проектов в корзине
        /// </summary>
        protected virtual async Task OnNavigateDeletedPlansAsync()
        {
            await NavigationManager.Instance.NavigatePlanListAsync(PlanListNavigationState.Deleted);
            OnPropertyChanged(nameof(IsOptionCommandsNotEmpty));
        }

        /// <summary>
        /// Перейти к странице модуля учета затрат труда
        /// </summary>
        protected virtual async Task OnNavigateTaskDashBoardAsync()
        {
            // The task dashboard view model is created asynchronously and awaited before
            // navigation begins.
            await NavigationManager.Instance.NavigateAsync(
                await TaskMainWindowViewModel.CreateAsync(NavigationType.Launcher, Services));
            OnPropertyChanged(nameof(IsOptionCommandsNotEmpty));
        }

        /// <summary>
        /// Перейти к странице управления группами
        /// </summary>
        protected virtual async Task OnNavigateResourcesRolesAsync()
        {
            // Configurator pages navigate through NavigationManager.ConfiguratorInstance rather
            // than Instance.
            await NavigationManager.ConfiguratorInstance
                .NavigateAsync(await ResourcesRolesViewModel.CreateAsync(Services));
            OnPropertyChanged(nameof(IsOptionCommandsNotEmpty));
        }

        /// <summary>
        /// Перейти к странице управления разрешениями
        /// </summary>
        protected virtual async Task OnNavigatePermissionsRolesAsync()
        {
            await NavigationManager.ConfiguratorInstance
                .NavigateAsync(new PermissionsRolesViewModel(Services));
            OnPropertyChanged(nameof(IsOptionCommandsNotEmpty));
        }

        /// <summary>
        /// Every command's canExecute calls this when it is evaluated, so an override is reached,
        /// and returning false disables all commands.
        /// </summary>
        protected virtual bool CanNavigateNext()
        {
            return true;
        }

        /// <summary>
        /// Takes an object parameter so that the method group converts to Predicate&lt;object&gt;;
        /// the argument is ignored.
        /// </summary>
        private bool CanNavigateNext(object obj)
        {
            return CanNavigateNext();
        }
    }
}
