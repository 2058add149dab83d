/*
 * Adds a tab-page plugin to the host and opens at most one progress-reporter tab in it. The
 * constructor stores the host services and subscribes to load, tab-close and unload events through
 * an EventSubscriber. The load handler starts the shared Pilot service initialisation. A button
 * click closes the active tab and then either shows an instance error view, if the plugin tab is
 * still open, or awaits the initialisation and opens a newly created MainView. Tab close disposes
 * that view, and unload does the same, waits for any running initialisation and then unregisters
 * the services.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.PilotIce.Common;
using Elvedex.SYRELIN.PilotIce.Common.Views;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotICE.ProgressReporter.View;

namespace Elvedex.SYRELIN.PilotIce.ProgressReporter.Plugins
{
    [Export(typeof(INewTabPage))]
    public class ConfiguratorPlugin : INewTabPage
    {
        /// <summary>
        /// These host services are kept only to pass to
        /// PilotIceServiceInitializer.InitPilotServicesAsync, which both the load handler and the
        /// button click call with the same arguments.
        /// </summary>
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;
        /// <summary>
        /// The constructor attaches all three handlers before it calls Subscribe as its last step.
        /// </summary>
        private readonly EventSubscriber _subscriber;

        /// <summary>
        /// Holds the open tab's view. It is null until a button click creates it and becomes null
        /// again after TabCloseHandler disposes it.
        /// </summary>
        private MainView _progressReporterView;
        private bool _inFinilizing;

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
            _inFinilizing = false;

            // The thread culture is set before anything else here, and BuildNewTabPage and
            // PluginLoadedHandler set it again.
            ConfigHelper.SetCultureInThread();

            _repository = repository;
            _modifier = modifier;
            _tabServiceProvider = tabServiceProvider;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;
            _searchService = searchService;
            _fileProvider = fileProvider;

            // GetPluginNames is passed as a delegate, so the subscriber reads the names when it
            // needs them: a one-element array holding Constants.PluginName.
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
            return new string[] { GetPluginName() };
        }
        
        public void BuildNewTabPage(INewTabPageHost host)
        {
            // No button is offered while PilotIceServiceInitializer reports that initialisation is
            // in progress.
            if (PilotIceServiceInitializer.IsInProgress)
                return;

            ConfigHelper.SetCultureInThread();

            var titles = _tabServiceProvider.GetTabPageTitles();
            // Only one progress-reporter tab is allowed, so no button is added while a tab with
            // that title is open.
            if (titles.Contains(Constants.PluginName))
                return;

            var progressReporterName = Constants.PluginName;
            // The second argument is the command that OnButtonClick compares against, so the two
            // literals must stay equal.
            host.AddButton(progressReporterName, "SYRELIN Progress Reporter", Constants.PluginHint, IconLoader.GetIcon2("/Resources/progressReporter_icon.svg"));
        }

        public async void OnButtonClick(string command)
        {
            try
            {
                // Commands from other buttons are ignored. This literal must match the one
                // registered in BuildNewTabPage.
                if (command != "SYRELIN Progress Reporter")
                    return;

                // Whatever tab is active is closed before the plugin tab is looked up and opened.
                var curPageName = _tabServiceProvider.GetActiveTabPageTitle();
                _tabServiceProvider.CloseTabPage(curPageName);

                var titles = _tabServiceProvider.GetTabPageTitles();
                // If a tab with the plugin title still exists after that close, a second copy is
                // refused and an InstanceErrorView is opened under the same title instead.
                if (titles.Contains(Constants.PluginName))
                {
                    _tabServiceProvider.OpenTabPage(Constants.PluginName, new InstanceErrorView(Constants.PluginName), false);
                    return;
                }
                
                // A dispatcher context is installed when none exists, so the awaits below resume
                // through this thread's dispatcher, where the WPF views are created.
                if (System.Threading.SynchronizationContext.Current == null)
                {
                    System.Threading.SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }

                // An initialisation task that has already been started is awaited rather than
                // started again. Otherwise initialisation starts here with the same arguments as
                // PluginLoadedHandler.
                if (PilotIceServiceInitializer.InitPilotServicesTask != null)
                {
                    await PilotIceServiceInitializer.InitPilotServicesTask;
                }
                else
                {
                    await PilotIceServiceInitializer.InitPilotServicesAsync(_repository, _modifier, 
                                                                            _dialogService, _taskModifier, 
                                                                            _licenseManager, _tabServiceProvider,
                                                                            _searchService, _fileProvider, false);
                }

                // The view is added as a tab only after its constructor, its license request and
                // its own asynchronous initialisation have all run.
                _progressReporterView = await MainView.CreateAsync();
                _tabServiceProvider.OpenTabPage(Constants.PluginName, _progressReporterView, false);
            }

            catch (Exception e)
            {
                // Because this method is async void, nothing can await it, so every exception has
                // to be caught here or it would escape to the synchronization context.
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
                // Unhandled exceptions on the current thread's dispatcher go to ErrorHandler, and
                // Dispatcher_UnhandledException marks them as handled so they do not end the host
                // application.
                Dispatcher.CurrentDispatcher.UnhandledException += Dispatcher_UnhandledException;
                Dialog.Company = Company.Elvedex;
                // The product information for Dialog is read from the assembly that contains this
                // plugin.
                Dialog.Product = Product.LoadAssemblyInfo(Assembly.GetExecutingAssembly().Location);

                ConfigHelper.SetCultureInThread();

                await PilotIceServiceInitializer.InitPilotServicesAsync(_repository, _modifier, 
                                                                        _dialogService, _taskModifier, 
                                                                        _licenseManager, _tabServiceProvider,
                                                                        _searchService, _fileProvider, false);

                // The handler detaches itself only after initialisation succeeds. If
                // initialisation throws, the catch runs and the handler stays attached.
                _subscriber.PluginLoaded -= PluginLoadedHandler;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }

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
                // Disposing the view releases its license and its navigation. The null-conditional
                // covers a tab that closes when no view was ever opened, and clearing the field
                // lets the next click build a new view.
                _progressReporterView?.Dispose();
                _progressReporterView = null;
                FileLogger.Log("Закрытие плагина МУТ - окончание", "ProgressReporter");
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }
        
        private async void PluginCloseHandler(object sender, EventArgs args)
        {
            try
            {
                _inFinilizing = true;
                // The open view is disposed first, exactly as on a tab close.
                TabCloseHandler(sender, args);
                // An initialisation that is still running is awaited so services are not
                // unregistered underneath it.
                if (PilotIceServiceInitializer.InitPilotServicesTask != null)
                {
                    await PilotIceServiceInitializer.InitPilotServicesTask;
                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
            finally
            {
                // This is in finally so services are unregistered even when the disposal or the
                // awaited initialisation throws.
                PilotIceServiceInitializer.UnregisterServices();
            }
        }
    }
}
