/*
 * Puts a planning module into the Pilot client as buttons on the new-tab page and builds a tab
 * view for each button. BuildNewTabPage adds up to three buttons, and only administrators get the
 * second and third. OnButtonClick maps each button's command string to a method that either
 * reactivates the open tab or builds a fresh view. All three view builders share one
 * dependency-injection collection and provider. InitServiceCollection builds them lazily from the
 * Pilot services received through the MEF importing constructor. An EventSubscriber sends
 * tab-close and unload events to handlers that drop the matching views. CreateSyrelinView can also
 * take a TaskInfo, and then it opens that task's plan and selects its work through
 * OnOpenPlanAsync.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.PilotIce.Common.ViewModels;
using Elvedex.SYRELIN.PilotIce.Common.Views;
using Elvedex.SYRELIN.PilotIce.Configurator.View;
using Elvedex.SYRELIN.PilotIce.Configurator.ViewModel;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

using System.ComponentModel.Composition;

using System.Windows;
using System.Windows.Threading;

using Microsoft.Extensions.DependencyInjection;

using Resources = Ru.SYRELIN.Localization.Properties;
using ConfigHelper = Elvedex.SYRELIN.Application.Helpers.ConfigHelper;

namespace Elvedex.SYRELIN.PilotICE.Integrator.Plugins
{
    /// <summary>
    /// The MEF export as INewTabPage lets the Pilot host find this class and construct it through
    /// the importing constructor below.
    /// </summary>
    [Export(typeof(INewTabPage))]
    public class SyrelinPlugin : INewTabPage
    {
        #region Private fields
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;
        private bool _inFinilizing = false;
        private readonly EventSubscriber _subscriber;

        /// <summary>
        /// Both stay null until the first InitServiceCollection call. A non-null _serviceProvider
        /// marks that both are built, and later calls then reuse them.
        /// </summary>
        IServiceCollection _serviceCollection;
        IServiceProvider _serviceProvider;

        /// <summary>
        /// PluginCloseHandler passes this as the tab title to TabCloseHandler. Every branch there
        /// matches it, so a single call drops all three views.
        /// </summary>
        private const string UnloadPluginKey = "UnloadPluginKey";
        #endregion

        #region Конструктор
        [ImportingConstructor]
        public SyrelinPlugin(IObjectsRepository repository, IObjectModifier modifier, ITabServiceProvider tabServiceProvider, IEventAggregator eventAggregator, IPilotDialogService dialogService, ITaskModifier taskModifier, ILicenseManager licenseManager,
            ISearchService searchService, IFileProvider fileProvider)
        {
            ConfigHelper.SetCultureInThread();

            _repository = repository;
            _modifier = modifier;
            _tabServiceProvider = tabServiceProvider;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;
            _searchService = searchService;
            _fileProvider = fileProvider;

            // The subscriber gets GetPluginNames as a callback rather than a fixed list. All three
            // handlers are attached before Subscribe is called.
            _subscriber = new EventSubscriber(GetPluginNames, eventAggregator);
            _subscriber.PluginLoaded += PluginLoadedHandler;
            _subscriber.TabClose += TabCloseHandler;
            _subscriber.Unloaded += PluginCloseHandler;
            _subscriber.Subscribe();

            // The static Instance lets CreateSyrelinView run without a tab service argument, falling
            // back to this object's provider.
            Instance = this;
        }
        #endregion
        #region Plugin names
        string GetSyrelinPluginName()
        {
            return Constants.PluginName;
        }

        string GetConfiguratorPluginName()
        {
            return Constants.ConfiguratorPluginName;
        }

        string GetObjectManagerPluginName()
        {
            return Constants.ObjectManagerPluginName;
        }

        /// <summary>
        /// Order is main module, configurator, object manager. The same three names are checked in
        /// BuildNewTabPage and TabCloseHandler.
        /// </summary>
        string[] GetPluginNames()
        {
            return new[] { GetSyrelinPluginName(), GetConfiguratorPluginName(), GetObjectManagerPluginName() };
        }
        #endregion

        /// <summary>
        /// Holds the most recently constructed plugin. CreateSyrelinView falls back to its tab
        /// service provider and stores the built main view on it.
        /// </summary>
        public static SyrelinPlugin Instance { get; private set; }
        /// <summary>
        /// True while CreateSyrelinView runs, because its finally clears it. BuildNewTabPage adds
        /// no buttons while it is set.
        /// </summary>
        public static bool PluginIsInitializing { get; private set; }

        /// <summary>
        /// Disposed and set to null when the main tab closes or the plugin unloads.
        /// </summary>
        public MainView MainView { get; private set; }
        private ConfiguratorView _configuratorView;
        private RootExplorerView _rootExplorerView;

        /// <summary>
        /// Добавления кнопки плагина
        /// </summary>
        /// <param name="host"></param>
        public void BuildNewTabPage(INewTabPageHost host)
        {
            // While a main view is being built or the service initializer is running, the new-tab
            // page gets no buttons at all.
            if (PluginIsInitializing || PilotIceServiceInitializer.IsInProgress)
            {
                return;
            }

            ConfigHelper.SetCultureInThread();

            // Open tab titles are read once. A button is added only for a module whose tab is not
            // already open.
            var pluginsList = _tabServiceProvider.GetTabPageTitles().ToList();

            if (!pluginsList.Contains(GetSyrelinPluginName()))
            {
                var name = GetSyrelinPluginName();
                // The second argument is the command string that OnButtonClick switches on. It
                // must stay equal to the case labels there.
                host.AddButton(name, "SYRELIN", Constants.PluginHint,
                    PilotIce.Common.IconLoader.GetIcon("/Resources/plugin_icon.svg"));
            }

            // The `!= true` test treats a null person like a non-admin, so in both cases only the
            // main button is offered.
            if (_repository.GetCurrentPerson()?.IsAdmin != true)
            {
                return;
            }

            if (!pluginsList.Contains(GetConfiguratorPluginName()))
            {
                var name = GetConfiguratorPluginName();
                host.AddButton(name, "SYRELIN Configurator", Constants.ConfiguratorPluginHint,
                    PilotIce.Common.IconLoader.GetIcon("/Resources/plugin_icon.svg"));
            }

            if (!pluginsList.Contains(GetObjectManagerPluginName()))
            {
                var name = GetObjectManagerPluginName();
                host.AddButton(name, "SYRELIN ObjectManager", Constants.ObjectManagerPluginHint,
                    PilotIce.Common.IconLoader.GetIcon("/Resources/plugin_icon.svg"));
            }
        }

        /// <summary>
        /// Обработчик нажатия на кнопку плагина
        /// </summary>
        /// <param name="command"></param>
        public async void OnButtonClick(string command)
        {
            // An async void handler cannot pass exceptions back to the host, so every failure goes
            // to ErrorHandler. An unknown command matches no case and does nothing.
            try
            {
                switch (command)
                {
                    case "SYRELIN":
                        // No task is passed here, so this call only opens or activates the main
                        // tab.
                        await CreateSyrelinView(command, null, _tabServiceProvider);
                        break;
                    case "SYRELIN Configurator":
                        await CreateConfiguratorView();
                        break;
                    case "SYRELIN ObjectManager":
                        await CreateObjectManagerView();
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

        /// <summary>
        /// Создание и добавление в Pilot TabView плагина
        /// </summary>
        public async Task CreateSyrelinView(string command, TaskInfo task = null, ITabServiceProvider tabServiceProvider = null)
        {
            try
            {
                // The flag is set before the command check, so the early return for a wrong
                // command still passes through finally and clears it.
                PluginIsInitializing = true;

                if (command != "SYRELIN")
                {
                    return;
                }

                // If the thread has no synchronization context, a dispatcher-based one is
                // installed so that awaits resume through the dispatcher. The same check is
                // repeated after each await below.
                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }

                // If the caller passes no provider, the one held by the most recently constructed
                // instance is used.
                if (tabServiceProvider == null)
                {
                    tabServiceProvider = Instance._tabServiceProvider;
                }

                var activeTitle = tabServiceProvider.GetActiveTabPageTitle();

                // The active tab is closed only when its title equals the localized title of
                // Pilot's empty new-tab page, so the plugin view takes its place.
                if (activeTitle == Resources.Resources.PilotNewTab)
                {
                    tabServiceProvider.CloseTabPage(activeTitle);
                }

                var pluginsList = tabServiceProvider.GetTabPageTitles().ToList();

                // If the main tab already exists, it is only activated, and a given task is then
                // opened inside the existing view.
                if (pluginsList.Contains(Constants.PluginName))
                {
                    tabServiceProvider.ActivateTabPage(Constants.PluginName);

                    if (task != null)
                    {
                        await OnOpenPlanAsync(task);
                    }
                }
                else
                {
                    FileLogger.PluginLoadLog($"(Open plugin) Открытие окна плагина версии {Assembly.GetAssembly(typeof(SyrelinPlugin)).GetName().Version}");

                    // The navigation cancellation token is reset before a fresh main view is
                    // built.
                    NavigationManager.ResetCancellationToken();

                    if (SynchronizationContext.Current == null)
                    {
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                    }

                    await InitServiceCollection();

                    // The view is built from the shared service collection, which
                    // InitServiceCollection fills on first use.
                    Instance.MainView = await MainView.CreateAsync(_serviceCollection);

                    FileLogger.PluginLoadLog("(Open plugin) Открытие окна плагина завершено");

                    // With a task, navigation to its plan runs before the tab page is opened.
                    if (task != null)
                    {
                        await OnOpenPlanAsync(task);
                    }

                    if (SynchronizationContext.Current == null)
                    {
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                    }

                    tabServiceProvider.OpenTabPage(Constants.PluginName, Instance.MainView, false);
                }
            }
            catch (Exception e)
            {
                // With a task, the exception is rethrown to the caller instead of being shown
                // here. Without one, it is reported through ErrorHandler. In both cases finally
                // still clears the flag.
                if (task != null)
                {
                    throw;
                }

                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }

                ErrorHandler.HandleError(e);
            }
            finally
            {
                PluginIsInitializing = false;
            }
        }

        /// <summary>
        /// Создание и добавление Pilot TabView Конфигуратора планирования
        /// </summary>
        private async Task CreateConfiguratorView()
        {
            // Unlike CreateSyrelinView, this closes the active tab whatever its title.
            var activeTitle = _tabServiceProvider.GetActiveTabPageTitle();
            _tabServiceProvider.CloseTabPage(activeTitle);

            var pluginsList = _tabServiceProvider.GetTabPageTitles().ToList();

            // If a configurator tab is already open, the new tab under the same title shows
            // InstanceErrorView instead of a second configurator.
            if (pluginsList.Contains(Constants.ConfiguratorPluginName))
            {
                _tabServiceProvider.OpenTabPage(Constants.ConfiguratorPluginName, new InstanceErrorView(Constants.ConfiguratorPluginName), false);
            }
            else
            {
                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }

                await InitServiceCollection();
                var viewModel = await ConfiguratorViewModel.CreateAsync(_serviceCollection);

                // The facade is resolved from a provider that is built here from the shared
                // collection.
                _configuratorView = new ConfiguratorView(viewModel, _serviceCollection.BuildServiceProvider().GetService<IAsconApiFacade>());
                _tabServiceProvider.OpenTabPage(Constants.ConfiguratorPluginName, _configuratorView, false);

                // The configurator is launched automatically only when the view model is
                // initialized, the user is an admin and no migration is needed. Otherwise the tab
                // just shows the view.
                if (viewModel.ConfiguratorInitialized && viewModel.IsCurrentUserAdmin && !viewModel.NeedMigrate)
                {
                    await viewModel.LaunchConfiguratorAsync();
                }
            }
        }

        /// <summary>
        /// Создание и добавление Pilot TabView Object Manager
        /// </summary>
        private async Task CreateObjectManagerView()
        {
            var activeTitle = _tabServiceProvider.GetActiveTabPageTitle();
            _tabServiceProvider.CloseTabPage(activeTitle);

            var pluginsList = _tabServiceProvider.GetTabPageTitles().ToList();

            // Same guard against a second instance as in the configurator path.
            if (pluginsList.Contains(Constants.ObjectManagerPluginName))
            {
                _tabServiceProvider.OpenTabPage(Constants.ObjectManagerPluginName, new InstanceErrorView(Constants.ObjectManagerPluginName), false);
            }
            else
            {
                await InitServiceCollection();

                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }

                await InitServiceCollection();

                // Resolved from the cached _serviceProvider that InitServiceCollection set.
                IAsconApiFacade apiFacade = _serviceProvider.GetService<IAsconApiFacade>();

                // Admin rights are checked again through the facade. A non-admin gets a warning,
                // and the method returns before any view model or view is created.
                if (!apiFacade.GetCurrentPerson().IsAdmin)
                {
                    System.Windows.MessageBox.Show(Resources.Resources.DontHaveAdminRole, Resources.Resources.Warning,
                        MessageBoxButton.OK, MessageBoxImage.Warning);

                    _tabServiceProvider.CloseTabPage(Constants.ObjectManagerPluginName);
                    return;
                }

                // The progress indicator runs only while the view model loads. Finally stops it
                // even if CreateAsync throws, and the exception then goes on to OnButtonClick.
                var progressBarService = new ProgressBarTrickService();
                RootExplorerViewModel viewModel;

                try
                {
                    progressBarService.Start(Resources.Resources.Loading);

                    viewModel = await RootExplorerViewModel.CreateAsync(apiFacade);
                }
                finally
                {
                    progressBarService.Stop();
                }

                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }

                _rootExplorerView = new RootExplorerView(viewModel);
                _tabServiceProvider.OpenTabPage(Constants.ObjectManagerPluginName, _rootExplorerView, false);
            }
        }

        #region .ctor     
        /// <summary>
        /// Detaches itself at the end, so a later load event does not attach a second
        /// UnhandledException handler.
        /// </summary>
        async void PluginLoadedHandler(object sender, EventArgs args)
        {
            try
            {
                // Hooks the dispatcher of the thread this handler runs on.
                Dispatcher.CurrentDispatcher.UnhandledException += Dispatcher_UnhandledException;

                // Fills the error dialog's company and product details, the product details being
                // read from this assembly's file.
                ErrorHandling.Dialog.Company = ErrorHandling.Company.Prisarix;
                ErrorHandling.Dialog.Product = ErrorHandling.Product.LoadAssemblyInfo(Assembly.GetExecutingAssembly().Location);
                ConfigHelper.SetCultureInThread();

                _subscriber.PluginLoaded -= PluginLoadedHandler;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }
        #endregion

        #region Events Handlers
        /// <summary>
        /// The tab title in args.Data selects which view to drop, and UnloadPluginKey matches all
        /// three. The object manager view is only dereferenced, not disposed.
        /// </summary>
        void TabCloseHandler(object sender, EventArg<string> args)
        {
            try
            {
                if (args.Data == GetSyrelinPluginName() || args.Data == UnloadPluginKey)
                {
                    // The null-conditional call covers a tab that closes before its view was
                    // created.
                    MainView?.Dispose();
                    MainView = null;
                }

                if (args.Data == GetConfiguratorPluginName() || args.Data == UnloadPluginKey)
                {
                    _configuratorView?.Dispose();
                    _configuratorView = null;
                }

                if (args.Data == GetObjectManagerPluginName() || args.Data == UnloadPluginKey)
                {
                    _rootExplorerView = null;
                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

        /// <summary>
        /// Обработчик события выключения плагина
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        async void PluginCloseHandler(object sender, EventArgs args)
        {
            try
            {
                _inFinilizing = true;
                // Reuses the tab-close path with the unload key, so one call disposes and clears
                // every view.
                TabCloseHandler(sender, new EventArg<string>(UnloadPluginKey));
                PluginIsInitializing = true;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
            finally
            {
                PluginIsInitializing = false;
            }
        }
        #endregion

        /// <summary>
        /// Попытка предотвращения вылета плагина
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            // Setting Handled after reporting stops WPF's default handling of an unhandled
            // dispatcher exception, which would otherwise shut the host application down.
            ErrorHandler.HandleError(args.Exception);
            args.Handled = true;
        }

        #region SHOW PLAN COLUMN 
        /// <summary>
        /// Создание плана по информации работы, полученной при открытии открытой задачи
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private async Task<ShortPlanViewModel> TakeShortPlanViewModelAsync(TaskInfo task)
        {
            //Окрываем план по логике при нажатии строки в журнале
            var services = NavigationManager.Instance.Services;
            // The plan is looked up by PlanId converted to a string. A missing plan yields null,
            // and OnOpenPlanAsync handles that as a denied plan.
            var plan = await services.GetService<IPlanService>().GetPlanAsync(task.PlanId.ToString());

            return plan == null ? null : await ShortPlanViewModel.CreateAsync(plan, services, null, null);
        }

        /// <summary>
        /// Tries the matches in order and returns the first hit: GuidId equal to WorkId, then
        /// OuterTaskId equal to the task Id, then OuterTaskToPlanningId equal to the task Id, then
        /// the name. Returns null if nothing matches.
        /// </summary>
        private WorkViewModel TakeWorkViewModel(ShortPlanViewModel shortPlan, TaskInfo task)
        {
            //Ищем работу с GuidId работы открываемой задачи
            WorkViewModel work = shortPlan.TaskItems.FirstOrDefault(x => x.GuidId == task.WorkId);

            if (work != null)
                return work;

            //Ищем работу с OuterTaskId работы открываемой задачи
            work = shortPlan.TaskItems.FirstOrDefault(x => x.OuterTaskId == task.Id);

            if (work != null)
                return work;

            //Ищем работу с OuterTaskToPlanningId работы открываемой задачи
            work = shortPlan.TaskItems.FirstOrDefault(x => x.OuterTaskToPlanningId == task.Id);
            if (work != null)
                return work;

            // Strips the " [PlanName]" suffix from the subject. For example, subject "Pour slab
            // [Tower A]" with plan name "Tower A" gives "Pour slab", which must equal TaskName
            // exactly.
            string workName = task.Subject.Replace(" [" + task.PlanName + "]", "");
            work = shortPlan.TaskItems.FirstOrDefault(x => x.TaskName == workName);

            return work;
        }

        /// <summary>
        /// Обработка нажатия на активность в Журнале
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        private async Task OnOpenPlanAsync(TaskInfo task)
        {
            var progressBarService = NavigationManager.Instance.Services.GetService<IGlobalProgressBarService>();

            var shortPlan = await TakeShortPlanViewModelAsync(task);

            // Because of `!= false`, a null plan is treated the same as a denied user. Only a
            // non-null plan with IsDeniedFor returning false goes on.
            if (shortPlan?.IsDeniedFor(ResourceCache.CurrentUserId) != false)
            {
                NavigationManager.Instance.Services.GetService<IMessageBoxService>().ShowWarning(Resources.Resources.Warning,
                    ResourceHelper.PlanToProject(Resources.Resources.AccessPlanDenied, Resources.Resources.AccessPlanDeniedNetwork));
                return;
            }

            // Started only after the access check, so the warning path never shows progress.
            progressBarService.Start(null);

            try
            {
                var workViewModel = TakeWorkViewModel(shortPlan, task);

                //Нет работы
                if (workViewModel == null)
                {
                    ShowError();

                    return;
                }

                //Если в сущность записи планирования, который есть другие сущности
                if (workViewModel.IsLinkedPlannigWork)
                {
                    // A linked planning work is swapped for the work whose LinkedPlannigWork
                    // refers to it. If no such work exists, an error is shown.
                    workViewModel = shortPlan.TaskItems.FirstOrDefault(w => w.LinkedPlannigWork == workViewModel);

                    if (workViewModel == null)
                    {
                        ShowError();

                        return;
                    }
                }

                // If the current page already shows the plan with the same SaveId, only the
                // selection changes. Otherwise an open plan is saved before navigating away.
                var plan = NavigationManager.Instance.GetCurrentPageView().GetViewModel() as PlanViewModel;

                if (plan != null)
                {
                    if (plan.PlanInfo.SaveId == shortPlan.SaveId)
                    {
                        if (!plan.SetSelection(workViewModel.GuidId))
                        {
                            ShowError();
                        }

                        return;
                    }

                    await plan.SaveProjectAsync(true);
                }

                await NavigateToPlan(shortPlan, workViewModel);
            }
            catch
            {
                // The exception is rethrown to CreateSyrelinView, which rethrows it again because
                // a task is set.
                progressBarService.Stop();
                throw;
            }
            finally
            {
                progressBarService.Stop();
            }
        }
        #endregion
        #region Services and Commands
        private async Task InitServiceCollection()
        {
            // After the first successful call, the method returns at once, so the admin-based flag
            // is read only when the services are first built.
            if (_serviceProvider != null)
            {
                return;
            }

            // The flag is true only for a current person who is an admin. A null person gives
            // false.
            var isEnterprise = _repository.GetCurrentPerson()?.IsAdmin == true;
            _serviceCollection = await PilotIceServiceInitializer.InitPilotServicesAsync(
                _repository,
                _modifier,
                _dialogService,
                _taskModifier,
                _licenseManager,
                _tabServiceProvider,
                _searchService,
                _fileProvider, isEnterprise);
            _serviceProvider = _serviceCollection.BuildServiceProvider();
        }
        #endregion

        private void ShowError()
        {
            // The global progress bar is stopped before the modal message box appears, so it is
            // not left running behind the box.
            NavigationManager.Instance.Services.GetService<IGlobalProgressBarService>().Stop();
            System.Windows.MessageBox.Show(Resources.Resources.GoToActivityFailed, Resources.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private async Task NavigateToPlan(ShortPlanViewModel shortPlan, WorkViewModel workViewModel)
        {
            // The plan list's command state is refreshed first. The new plan view model then
            // carries the target work's GuidId. The second NavigateAsync argument says whether the
            // current page is already a plan.
            NavigationManager.Instance.PlanList.UpdateChangePlanStateCommand(shortPlan);

            var planViewModel = await PlanViewModel.CreateAsync(shortPlan, true, NavigationManager.Instance.PlanList,
                PlanListNavigationState.Plans, NavigationManager.Instance.Services);
            planViewModel.NavigationWorkGuid = workViewModel.GuidId;
            await NavigationManager.Instance.NavigateAsync(planViewModel,
                NavigationManager.Instance.GetCurrentPageViewModel() is PlanViewModel);
        }
    }
}
