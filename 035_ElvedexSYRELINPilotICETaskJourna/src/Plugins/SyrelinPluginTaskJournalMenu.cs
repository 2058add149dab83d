/*
 * Adds a task-journal item to the Pilot task menus and ties the shared Pilot service registry to
 * the plugin's lifetime. The constructor stores the injected services and subscribes to load and
 * unload events filtered by this plugin's name. On load it sets up culture, dispatcher error
 * handling and dialog info, then initializes the services. On unload it waits for any running
 * initialization before unregistering the services.
 */
#region Using

using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.PilotICE.Common.Plugins;
using Elvedex.SYRELIN.PilotIce.Services;
using Dialog = Elvedex.SYRELIN.ErrorHandling.Dialog;
using ErrorHandler = Elvedex.SYRELIN.Common.ErrorHandler;

#endregion

namespace Elvedex.SYRELIN.PilotICE.TaskJournal.Plugins
{
    /// <summary>
    /// Пункт контекстного меню для плагина по ведению указаний по документам
    /// </summary>
    [Export(typeof(IMenu<TasksViewContext>))]
    [Export(typeof(IMenu<LinkedTasksContext>))]
    public class SyrelinPluginTaskJournalMenu : PluginTaskJournalMenu
    {
        #region Fields

        /// <summary>
        /// Held only to be passed to the service initializer once the plugin-loaded event arrives.
        /// </summary>
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;

        private readonly EventSubscriber _subscriber;        

        private bool _inFinilizing;

        #endregion

        #region Constructors

        /// <summary>
        /// Создает экземпляр класса <see cref="SyrelinPluginTaskJournalMenu"/>.
        /// </summary>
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
            IFileProvider fileProvider):base(tabServiceProvider)            
        {
            _inFinilizing = false;
            _repository = repository;
            _modifier = modifier;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;
            _searchService = searchService;
            _fileProvider = fileProvider;

            // Sets culture for the constructing thread; the load handler repeats this for the
            // thread it runs on.
            ConfigHelper.SetCultureInThread();

            // The subscriber gets the name list as a delegate.
            _subscriber = new EventSubscriber(GetPluginNames, eventAggregator);
            _subscriber.PluginLoaded += PluginLoadedHandler;
            _subscriber.Unloaded += PluginCloseHandler;
            // Handlers are attached before subscribing, so events raised from then on reach both.
            _subscriber.Subscribe();      
        }

        private string GetPluginName()
        {
            return Constants.PluginName;
        }

        private string[] GetPluginNames()
        {
            // A one-element array holding the localized plugin name.
            return new[] {GetPluginName()};
        }

        #endregion

        #region Private handlers

        /// <summary>
        /// Being async void, any failure must be caught here, because no caller awaits it.
        /// </summary>
        private async void PluginLoadedHandler(object sender, EventArgs args)
        {
            try
            {
                ConfigHelper.SetCultureInThread();
                // Attaches to the dispatcher of whichever thread runs this handler.
                Dispatcher.CurrentDispatcher.UnhandledException += Dispatcher_UnhandledException;
                Dialog.Company = Company.Test;
                Dialog.Product = Product.LoadAssemblyInfo(Assembly.GetExecutingAssembly().Location);
                
                await PilotIceServiceInitializer.InitPilotServicesAsync(
                    _repository, _modifier, _dialogService, _taskModifier, _licenseManager, 
                    _tabServiceProvider, _searchService, _fileProvider, false);

                // Detached only after initialization succeeds. If it throws, the handler stays
                // attached and a later load event tries again.
                _subscriber.PluginLoaded -= PluginLoadedHandler;

            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }
       
        private async void PluginCloseHandler(object sender, EventArgs args)
        {
            _inFinilizing = true;

            try
            {
                // The task is null when initialization was never started.
                if (PilotIceServiceInitializer.InitPilotServicesTask != null)
                {                                        
                   // Waiting here keeps unregistration from overlapping an initialization that is
                   // still running.
                   await PilotIceServiceInitializer.InitPilotServicesTask;
                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
            finally
            {
                // Runs in finally, so services are unregistered even when the awaited
                // initialization failed.
                PilotIceServiceInitializer.UnregisterServices();
            }
        }

       

        /// <summary>
        /// Handles the UnhandledException event of the Dispatcher control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="DispatcherUnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            ErrorHandler.HandleError(args.Exception);
            // Marking the exception handled stops WPF from treating it as fatal after it has been
            // reported.
            args.Handled = true;
        }

        #endregion
    }
}
