/*
 * Supplies the task journal menu for Pilot's task views by passing the host services to a shared
 * base class and adding start-up and error handling. The constructor sets the thread culture,
 * builds an EventSubscriber keyed by this plugin's name, attaches load and unload handlers, and
 * then subscribes. On load, the plugin routes unhandled dispatcher exceptions to ErrorHandler and
 * fills Dialog's company and product details from this assembly. On unload, it only records that
 * finalizing has started.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows.Threading;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.PilotICE.Common.Plugins;
using Elvedex.SYRELIN.PilotIce.Services;

namespace Elvedex.SYRELIN.PilotICE.TaskJournal.Plugins
{
    /// <summary>
    /// These two exports let MEF supply this class as the menu for both the task list and the
    /// linked-tasks context.
    /// </summary>
    [Export(typeof(IMenu<TasksViewContext2>))]
    [Export(typeof(IMenu<LinkedTasksContext2>))]
    public class SyrelinPluginTaskJournalMenu : PluginTaskJournalMenu
    {
        private IServiceCollection _serviceCollection;
        private IServiceProvider _serviceProvider;

        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;

        private readonly EventSubscriber _subscriber;

        /// <summary>
        /// Set to true by PluginCloseHandler when the subscriber reports that the plugin is
        /// unloading.
        /// </summary>
        private bool _inFinilizing;

        [ImportingConstructor]
        public SyrelinPluginTaskJournalMenu(
            IObjectsRepository repository,
            IObjectModifier modifier,
            ITabServiceProvider tabServiceProvider,
            IEventAggregator eventAggregator,
            IPilotDialogService dialogService,
            ITaskModifier taskModifier,
            ILicenseManager licenseManager,
            ISearchService searchService,
            IFileProvider fileProvider) : base(repository, modifier, tabServiceProvider, eventAggregator, dialogService, taskModifier, licenseManager, searchService, fileProvider)
        {
            _inFinilizing = false;
            _repository = repository;
            _modifier = modifier;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;
            _searchService = searchService;
            _fileProvider = fileProvider;
            ConfigHelper.SetCultureInThread();
            _subscriber = new EventSubscriber(GetPluginNames, eventAggregator);
            _subscriber.PluginLoaded += PluginLoadedHandler;
            _subscriber.Unloaded += PluginCloseHandler;
            // Subscribe is called after both handlers are attached, so an event raised as soon as
            // subscription starts still reaches them.
            _subscriber.Subscribe();
        }

        private string GetPluginName()
        {
            return Constants.PluginName;
        }

        private string[] GetPluginNames()
        {
            // Wraps the single name in an array because EventSubscriber takes a callback that
            // returns an array of names.
            return (new[] { GetPluginName() });
        }
        
        private void PluginLoadedHandler(object sender, EventArgs args)
        {
            try
            {
                ConfigHelper.SetCultureInThread();

                // CurrentDispatcher belongs to whichever thread raises the load event, so the
                // exception handler is attached to that thread's dispatcher.
                Dispatcher.CurrentDispatcher.UnhandledException += Dispatcher_UnhandledException;
                Dialog.Company = Company.ElvedexIT;
                Dialog.Product = Product.LoadAssemblyInfo(Assembly.GetExecutingAssembly().Location);

                // This line runs only if the steps above succeed; after a throw, the handler stays
                // attached and runs again on the next load event.
                _subscriber.PluginLoaded -= PluginLoadedHandler;
            }
            catch (Exception error)
            {
                ErrorHandler.HandleError(error);
            }
        }

        private void PluginCloseHandler(object sender, EventArgs args)
        {
            _inFinilizing = true;
        }

        private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            ErrorHandler.HandleError(args.Exception);
            // Marking the exception handled stops WPF's default handling, which would end the
            // application.
            args.Handled = true;
        }
    }
}
