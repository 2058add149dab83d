/*
 * Adds a button to the host's new-tab page and, on click, opens a progress reporter tab built from
 * plugin services. The constructor stores the host services and subscribes to load, tab-close and
 * unload events. The click handler builds the service collection once, creates MainView from it
 * and opens that view as a tab titled with the plugin name. Only one such tab is allowed: the
 * button is left out while one is open, and a click that still finds one opens an error view.
 * Closing the tab or unloading the plugin disposes the current view.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Ascon.Pilot.SDK;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.PilotICE.ProgressReporter.View;
using Elvedex.SYRELIN.PilotIce.Common;
using Elvedex.SYRELIN.PilotIce.Common.Views;
using Elvedex.SYRELIN.PilotIce.Services;
using ConfigHelper = Elvedex.SYRELIN.Application.Helpers.ConfigHelper;

namespace Elvedex.SYRELIN.PilotIce.ProgressReporter.Plugins
{
    [Export(typeof(INewTabPage))]
    public class ConfiguratorPlugin : INewTabPage
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;
        private readonly EventSubscriber _subscriber;

        private IServiceCollection _serviceCollection;
        private IServiceProvider _serviceProvider;
        private MainView _progressReporterView;
        private bool _inFinilizing = false;

        [ImportingConstructor]
        public ConfiguratorPlugin(IObjectsRepository repository,
            IObjectModifier modifier,
            ITabServiceProvider tabServiceProvider, 
            IEventAggregator eventAggregator, 
            IPilotDialogService dialogService, 
            ITaskModifier taskModifier,
            ILicenseManager licenseManager,
            ISearchService searchService,
            IFileProvider fileProvider)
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

            // The subscriber gets the name list as a callback rather than a value, and the
            // handlers are attached before Subscribe so that events raised right after subscribing
            // reach them.
            _subscriber = new EventSubscriber(GetPluginNames, eventAggregator);
            _subscriber.PluginLoaded += PluginLoadedHandler;
            _subscriber.TabClose += TabCloseHandler;
            _subscriber.Unloaded += PluginCloseHandler;
            _subscriber.Subscribe();
        }

        private string GetPluginName()
        {
            return Constants.PluginName;
        }

        private string[] GetPluginNames()
        {
            return new[] { GetPluginName() };
        }

        private async Task InitServiceCollection()
        {
            // Services are built at most once per plugin instance. Later clicks reuse the stored
            // collection, and MainView receives that collection rather than this provider.
            if(_serviceProvider != null)
                return;

            // A missing current person counts as not an admin.
            var isAdmin = _repository.GetCurrentPerson()?.IsAdmin ?? false;

            _serviceCollection = await PilotIceServiceInitializer.InitPilotServicesAsync(
                _repository,
                _modifier,
                _dialogService,
                _taskModifier,
                _licenseManager,
                _tabServiceProvider,
                _searchService,
                _fileProvider,
                isAdmin);

            _serviceProvider = _serviceCollection.BuildServiceProvider();
        }

        public void BuildNewTabPage(INewTabPageHost host)
        {
            // While the shared service initializer is still running, no button is added to this
            // page.
            if (PilotIceServiceInitializer.IsInProgress)
            {
                return;
            }

            ConfigHelper.SetCultureInThread();

            // Tabs are matched by title, so this check and the one in OnButtonClick rely on
            // PluginName telling the reporter tab apart from the others.
            if (_tabServiceProvider.GetTabPageTitles().Contains(Constants.PluginName))
            {
                // Вкладка уже открыта
                return;
            }

            host.AddButton(Constants.PluginName, Constants.PluginCommand, Constants.PluginHint, IconLoader.GetIcon("/Resources/progressReporter_icon.svg"));
        }

        /// <summary>
        /// The method is async void, so every failure, including those after the awaits, has to be
        /// caught here and passed to ErrorHandler; an escaping exception would have no caller to
        /// reach.
        /// </summary>
        public async void OnButtonClick(string command)
        {
            try
            {
                if (command != Constants.PluginCommand)
                {
                    return;
                }

                // The active tab is closed before the title check. If the active tab was the
                // reporter itself, it is gone by the time of the check, so an existing reporter
                // tab is found only when it was not the active one.
                var tabTitle = _tabServiceProvider.GetActiveTabPageTitle();
                _tabServiceProvider.CloseTabPage(tabTitle);

                if (_tabServiceProvider.GetTabPageTitles().Contains(Constants.PluginName))
                {
                    // A second instance is refused: the error view opens under the same title
                    // instead of a new reporter.
                    _tabServiceProvider.OpenTabPage(Constants.PluginName, new InstanceErrorView(Constants.PluginName), false);
                    return;
                }

                // Without a context, the awaits below would resume on a pool thread. Installing a
                // dispatcher context keeps MainView creation and OpenTabPage on this thread's
                // dispatcher.
                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }

                await InitServiceCollection();

                _progressReporterView = await MainView.CreateAsync(_serviceCollection);
                _tabServiceProvider.OpenTabPage(Constants.PluginName, _progressReporterView, false);
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

        public string GetHint()
        {
            return Constants.PluginHint;
        }

        private async void PluginLoadedHandler(object sender, EventArgs args)
        {
            try
            {
                // The handler is hooked on the dispatcher of the thread that raises the load
                // event.
                Dispatcher.CurrentDispatcher.UnhandledException += Dispatcher_UnhandledException;

                Dialog.Company = Company.Elvedex;
                Dialog.Product = Product.LoadAssemblyInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

                ConfigHelper.SetCultureInThread();

                // Unsubscribing makes this setup run only on the first load event.
                _subscriber.PluginLoaded -= PluginLoadedHandler;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

        /// <summary>
        /// Setting Handled after logging keeps a UI exception from propagating further through the
        /// dispatcher.
        /// </summary>
        private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            ErrorHandler.HandleError(args.Exception);
            args.Handled = true;
        }

        private void TabCloseHandler(object sender, EventArgs args)
        {
            try
            {
                FileLogger.Log("Закрытие плагина МУТ - начало", "ProgressReporter");
                // The null-conditional covers the case where no tab was opened. Clearing the field
                // means a second close, such as a tab close followed by an unload, does not
                // dispose the same view again.
                _progressReporterView?.Dispose();
                _progressReporterView = null;
                FileLogger.Log("Закрытие плагина МУТ - окончание", "ProgressReporter");
            }
            catch (Exception exception)
            {
                ErrorHandler.HandleError(exception);
            }
        }

        private async void PluginCloseHandler(object sender, EventArgs args)
        {
            try
            {
                // Sets the finalizing flag, then runs the same cleanup as a tab close.
                _inFinilizing = true;
                TabCloseHandler(sender, args);
            }
            catch (Exception exception)
            {
                ErrorHandler.HandleError(exception);
            }
        }
    }
}
