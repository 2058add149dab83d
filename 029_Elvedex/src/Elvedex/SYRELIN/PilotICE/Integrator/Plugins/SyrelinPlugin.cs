/*
 * Adds a SYRELIN launch button to the Pilot host's new-tab page and opens the plugin's main view
 * in its own tab when that button is clicked. On the host's plugin-loaded event it sets up error
 * reporting, culture and Pilot services. On tab close or unload it disposes the main view.
 * OnButtonClickAsync can also take a task: it opens the task's plan and selects the matching work,
 * reusing the plan page if it is already shown. The static Instance and PluginIsInicializing are
 * shared by every caller. Services are always ready before MainView is created.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Ascon.Pilot.SDK;
using Ascon.Pilot.Theme.ColorScheme;
using Microsoft.Practices.ServiceLocation;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.PilotIce.Common;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.PilotICE.Integrator;
using Company = Elvedex.SYRELIN.ErrorHandling.Company;
using Product = Elvedex.SYRELIN.ErrorHandling.Product;
using ResourceHelper = Elvedex.SYRELIN.Common.Helpers.ResourceHelper;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;
using Elvedex.SYRELIN.PilotIce.Services;

namespace Elvedex.SYRELIN.PilotICE.Integrator.Plugins
{
    /// <summary>
    /// MEF finds the class through this export as an INewTabPage and builds it with the importing
    /// constructor.
    /// </summary>
    [Export(typeof (INewTabPage))]
    public class SyrelinPlugin : INewTabPage
    {
        /// <summary>
        /// Host services kept only to be handed unchanged to PilotIceServiceInitializer.
        /// </summary>
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly ISearchService _searchService;
        /// <summary>
        /// Receives host events; the GetPluginName callback gives it the plugin's name.
        /// </summary>
        private readonly EventSubscriber _subscriber;

        /// <summary>
        /// Runs once per AppDomain before the first instance is used, so the color scheme is set
        /// before any view is built.
        /// </summary>
        static SyrelinPlugin()
        {
            ColorScheme.Initialize(Color.FromArgb(255, 78, 156, 201));
        }

        [ImportingConstructor]
        public SyrelinPlugin(IObjectsRepository repository, IObjectModifier modifier, ITabServiceProvider tabServiceProvider,
            IEventAggregator eventAggregator, IPilotDialogService dialogService, ITaskModifier taskModifier, ILicenseManager licenseManager, ISearchService searchService)
        {
            _repository = repository;
            _modifier = modifier;
            _tabServiceProvider = tabServiceProvider;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;
            _searchService = searchService;
            // All three handlers are attached before Subscribe, so they are in place once the
            // subscription starts.
            _subscriber = new EventSubscriber(GetPluginName, eventAggregator);
            _subscriber.PluginLoaded += PluginLoadedHandler;
            _subscriber.TabClose += PluginCloseHandler;
            _subscriber.Unloaded += PluginCloseHandler;
            _subscriber.Subscribe();

            // Each construction overwrites Instance, and OnButtonClickAsync falls back to
            // Instance's tab provider when none is passed.
            Instance = this;
        }

        private string GetPluginName()
        {
            return Constants.PluginName;
        }

        public static SyrelinPlugin Instance { get; private set; }
        public MainView MainView { get; private set; }

        #region INewTabPage Members

        public void BuildNewTabPage(INewTabPageHost host)
        {
            // No button is offered while an opening is in progress or the plugin tab already
            // exists, which keeps one plugin tab at a time.
            if (PluginIsInicializing) return;
            if (_tabServiceProvider.GetTabPageTitles().Contains(Constants.PluginName)) return;
            var syrelinPluginButtonId = Constants.PluginName;
            host.AddButton(syrelinPluginButtonId, "SYRELIN", Constants.PluginHint, IconLoader.GetIcon("/Resources/plugin_icon.svg"));
        }

        /// <summary>
        /// With no task, OnButtonClickAsync catches every exception itself, so nothing escapes this
        /// async void.
        /// </summary>
        public async void OnButtonClick(string command)
        {
            await OnButtonClickAsync(command);
        }

        /// <summary>
        /// command "SYRELIN" is the only command acted on; any other value does nothing. A non-null
        /// task also opens its plan and selects its work after the view is ready.
        /// </summary>
        public async Task OnButtonClickAsync(string command, TaskInfo task = null, ITabServiceProvider tabServiceProvider = null)
        {
            try
            {
                // Set for the whole call and cleared in finally, also on the early return for an
                // already open tab and on exceptions.
                PluginIsInicializing = true;

                if (command == "SYRELIN")                                                               // запуск плагина при нажатии на иконку плагина в панели
                {
                    // Callers such as the task menu may pass their own provider; otherwise the one
                    // imported by Instance is used.
                    if (tabServiceProvider == null)                                                 // получение экземпляра ITabServiceProvider для открытия вкладки на переднем плане
                        tabServiceProvider = Instance._tabServiceProvider;
                    var curTabPageTitle = tabServiceProvider.GetActiveTabPageTitle();               // если текущая вкладка - вкладка Новая
                    if (curTabPageTitle == Resources.PilotNewTab)                                   // уничтожение ее перед открытием плагина
                        tabServiceProvider.CloseTabPage(curTabPageTitle);

                    // An existing tab is only brought to the front, with optional navigation to
                    // the task. MainView is not rebuilt.
                    if (tabServiceProvider.GetTabPageTitles().Contains(Constants.PluginName))
                    {                                                                               // если вкладка плагина уже открыта - показать её и не выполнять загрузку 
                        tabServiceProvider.ActivateTabPage(Constants.PluginName);
                        if (task != null)
                            await OnOpenPlanAsync(task);
                        return;
                    }

                    FileLogger.PluginLoadLog($"(Open plugin) Открытие окна плагина");

                    // The navigation cancellation token is reset before a new load starts.
                    NavigationManager.ResetCancellationToken();
                    if (SynchronizationContext.Current == null)                                     // запуск плагина через toolBarTray_ContextMenuOpening в таске
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());               // устанавливать здесь очень важно - иначе главное окно плагина не инициализируется
                    // Awaits the initialization already started by PluginLoadedHandler if there is
                    // one; otherwise starts it now with this instance's services.
                    if (PilotIceServiceInitializer.InitPilotServicesTask != null)
                        await PilotIceServiceInitializer.InitPilotServicesTask;
                    else
                        await PilotIceServiceInitializer.InitPilotServicesAsync(_repository, _modifier, _dialogService, _taskModifier, _licenseManager, _tabServiceProvider, _searchService);
                    // Builds the edition string "PilotICE Enterprise", which is sent with the
                    // assembly version.
                    var version = "PilotICE";
                    version += " Enterprise";
                    UserDataSender.SendRequest(null, Assembly.GetAssembly(typeof(SyrelinPlugin)).GetName().Version, version);

                    // Created only after services are initialized and stored on Instance, which
                    // may differ from this object.
                    Instance.MainView = await MainView.CreateAsync();
                    FileLogger.PluginLoadLog($"(Open plugin) Открытие окна плагина завершено");

                    // Navigation to the task's work happens before the tab is opened.
                    if (task != null)
                        await OnOpenPlanAsync(task);

                    // Checked again so a dispatcher synchronization context is present when the
                    // tab page is opened.
                    if (SynchronizationContext.Current == null)                                     // запуск плагина через toolBarTray_ContextMenuOpening в таске
                        SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                    tabServiceProvider.OpenTabPage(Constants.PluginName, Instance.MainView, false);
                }
            }
            catch (Exception e)                                                                     // при нажатии на кнопку в меню задач
            {
                // When called for a task, the caller gets the exception; a plain button click
                // reports it through ErrorHandler instead.
                if (task != null)
                    throw;
                ErrorHandler.HandleError(e);
            }
            finally
            {
                PluginIsInicializing = false;
            }
        }

        #endregion

        /// <summary>
        /// Static, so BuildNewTabPage on any instance sees an opening in progress.
        /// </summary>
        public static bool PluginIsInicializing { get; private set; }
        private async void PluginLoadedHandler(object sender, EventArgs args)
        {
            try
            {
                // Attaches to the dispatcher of the thread raising the load event.
                Dispatcher.CurrentDispatcher.UnhandledException += Dispatcher_UnhandledException;
                Dialog.Company = Company.Ascon;
                Dialog.Product = Product.LoadAssemblyInfo(Assembly.GetExecutingAssembly().Location);
                ConfigHelper.SetCultureInThread();

                // If this throws, the handler stays subscribed, and the next PluginLoaded event
                // tries initialization again.
                await PilotIceServiceInitializer.InitPilotServicesAsync(_repository, _modifier, _dialogService, _taskModifier, _licenseManager, _tabServiceProvider, _searchService);

                // Removed only after success, so initialization is not repeated after a load that
                // worked.
                _subscriber.PluginLoaded -= PluginLoadedHandler;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

        /// <summary>
        /// Both TabClose and Unloaded lead here.
        /// </summary>
        private void PluginCloseHandler(object sender, EventArgs args)
        {
            try
            {
                // Setting MainView to null makes a second call do nothing and lets the next click
                // build a fresh view.
                MainView?.Dispose();
                MainView = null;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

        /// <summary>
        /// Every exception from the hooked dispatcher is reported, then marked handled so the
        /// dispatcher keeps running.
        /// </summary>
        private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            var err = args.Exception;
            ErrorHandler.HandleError(err);
            args.Handled = true;
        }

        private async Task<ShortPlanViewModel> TakeShortPlanViewModelAsync(TaskInfo task)
        {
            // The plan service takes the plan id as a string.
            var plan = await ServiceLocator.Current.GetInstance<IPlanService>().GetPlanAsync(task.PlanId.ToString());
            var shortPlan = await ShortPlanViewModel.CreateAsync(plan);
            return shortPlan;
        }

        /// <summary>
        /// Looks for the task's work in a fixed order: work GUID, outer task id, outer-to-planning
        /// id, then the task name. It returns null if none of them match.
        /// </summary>
        private WorkViewModel TakeWorkViewModel(ShortPlanViewModel shortPlan, TaskInfo task)
        {
            var workViewModel = shortPlan.TaskItems.FirstOrDefault(x => x.GuidId == task.WorkId);
            if (workViewModel != null) return workViewModel;

            workViewModel = shortPlan.TaskItems.FirstOrDefault(x => x.OuterTaskId == task.Id);
            if (workViewModel != null)
            {
                return workViewModel;
            }

            workViewModel = shortPlan.TaskItems.FirstOrDefault(x => x.OuterTaskToPlanningId == task.Id);
            if (workViewModel != null) return workViewModel;

            // Drops the " [plan name]" suffix; for example Subject "Pump check [Plan A]" with
            // PlanName "Plan A" gives "Pump check".
            var workName = task.Subject.Replace(" [" + task.PlanName + "]", "");
            workViewModel = shortPlan.TaskItems.FirstOrDefault(x => x.TaskName == workName); // случай, если отчет по работе создавал линк на работу плана по аппаратке другого НГДУ
            return workViewModel;
        }

        private async Task OnOpenPlanAsync(TaskInfo task)
        {
            var globalProgressBarService = ServiceLocator.Current.GetInstance<IGlobalProgressBarService>();
            var shortPlan = await TakeShortPlanViewModelAsync(task);

            // A missing plan or one denied to the current user only shows a warning. The progress
            // bar is never started.
            if (shortPlan == null || shortPlan.IsDeniedFor(ResourceCache.CurrentUserId))
            {
                ServiceLocator.Current.GetInstance<IMessageBoxService>().ShowWarning(Resources.Warning,
                ResourceHelper.PlanToProject(Resources.AccessPlanDenied, Resources.AccessPlanDeniedNetwork));
                return;
            }

            globalProgressBarService.Start();
            try
            {
                var workViewModel = TakeWorkViewModel(shortPlan, task);

                // A plan with no matching work gets a failure message and no navigation.
                if (workViewModel == null)
                {
                    ShowError();
                    return;
                }

                // If the current page already shows this plan (same SaveId), the work is only
                // selected there. Any other open plan is saved before the new one is opened.
                if (NavigationManager.Instanse.GetCurrentPageView().GetViewModel() is PlanViewModel plan)
                {
                    if (plan.PlanInfo.SaveId == shortPlan.SaveId)
                    {
                        if (!plan.SetSelection(workViewModel.GuidId))
                            ShowError();
                        return;
                    }
                    await plan.SaveProjectAsync(true);
                }
                await NavigateToPlan(shortPlan, workViewModel);
            }
            catch
            {
                globalProgressBarService.Stop();
                throw;
            }
            finally
            {
                globalProgressBarService.Stop();
            }
        }

        private void ShowError()
        {
            MessageBox.Show(Resources.GoToActivityFailed, Resources.Warning, MessageBoxButton.OK,
                MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Refreshes the plan list's change-state command for this plan, then builds a plan view
        /// model. It then navigates to that view model.
        /// </summary>
        private async Task NavigateToPlan(ShortPlanViewModel shortPlan, WorkViewModel workViewModel)
        {
            NavigationManager.Instanse.PlanList.UpdateChangePlanStateCommand(shortPlan);
            var planViewModel = await PlanViewModel.CreateAsync(shortPlan, true, NavigationManager.Instanse.PlanList);
            // Holds the GUID of the work to select once the plan page is shown.
            planViewModel.NavigationWorkGuid = workViewModel.GuidId;
            // The second argument is true when the page being left is itself a plan.
            await NavigationManager.Instanse.NavigateAsync(planViewModel, NavigationManager.Instanse.GetCurrentPageViewModel() is PlanViewModel);
        }
    }
}
