/*
 * Adds two tool buttons to the host's new-tab page and, when one is clicked, replaces the active
 * tab with either the configurator view or the object manager view. The constructor stores the
 * host services and wires three events from an EventSubscriber. The load event starts the shared
 * service initialization and registers a dispatcher-wide error handler. Opening the object manager
 * waits for that initialization before it resolves services. Tab close drops the held views, and
 * plugin unload waits for any pending initialization and then unregisters both service sets.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Ascon.Pilot.SDK;
using Microsoft.Practices.ServiceLocation;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.PilotIce.Common;
using Elvedex.SYRELIN.PilotIce.Common.ViewModels;
using Elvedex.SYRELIN.PilotIce.Common.Views;
using Elvedex.SYRELIN.PilotIce.Configurator.View;
using Elvedex.SYRELIN.PilotIce.Configurator.ViewModel;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotIce.Configurator.Plugins
{
   /// <summary>
   /// MEF exports the plugin as an INewTabPage, and the host fills the constructor's parameters
   /// through the ImportingConstructor.
   /// </summary>
   [Export(typeof(INewTabPage))]
   public class ConfiguratorPlugin : INewTabPage
   {
      private readonly IObjectsRepository _repository;
      private readonly IObjectModifier _modifier;
      private readonly ITabServiceProvider _tabServiceProvider;
      private readonly IPilotDialogService _dialogService;
      private readonly ITaskModifier _taskModifier;
      private readonly ILicenseManager _licenseManager;
      private readonly ISearchService _serviceService;
      /// <summary>
      /// Raises PluginLoaded, TabClose and Unloaded, which the constructor routes to the three
      /// handlers in this class.
      /// </summary>
      private readonly EventSubscriber _subscriber;
      /// <summary>
      /// The view fields are kept so TabCloseHandler can dispose the configurator view and drop
      /// both references.
      /// </summary>
      private ConfiguratorView _configuratorView;
      private RootExplorerView _rootExplorerView;
      private bool _inFinilizing = false;

      [ImportingConstructor]
      public ConfiguratorPlugin(IObjectsRepository repository, IObjectModifier modifier, ITabServiceProvider tabServiceProvider, IEventAggregator eventAggregator, IPilotDialogService dialogService, ITaskModifier taskModifier, ILicenseManager licenseManager, ISearchService searchService)
      {
         ConfigHelper.SetCultureInThread();
         _repository = repository;
         _modifier = modifier;
         _tabServiceProvider = tabServiceProvider;
         _dialogService = dialogService;
         _taskModifier = taskModifier;
         _licenseManager = licenseManager;
         _serviceService = searchService;

         // The subscriber receives the method that returns the configurator name, not the string
         // itself.
         _subscriber = new EventSubscriber(GetConfiguratorPluginName, eventAggregator);
         _subscriber.PluginLoaded += PluginLoadedHandler;
         _subscriber.TabClose += TabCloseHandler;
         _subscriber.Unloaded += PluginCloseHandler;

         // Subscribe is called only after all three handlers are attached.
         _subscriber.Subscribe();
      }

      private string GetConfiguratorPluginName()
      {
         return Constants.ConfiguratorPluginName;
      }

      private string GetObjectManagerPluginName()
      {
         return Constants.ObjectManagerPluginName;
      }

      /// <summary>
      /// While the shared initialization is in progress, no buttons are offered. Otherwise a button
      /// is added for each tool whose title is not already among the open tabs. For example, with
      /// the configurator tab open, only the object manager button appears. The second AddButton
      /// argument is the command string that OnButtonClick matches.
      /// </summary>
      public void BuildNewTabPage(INewTabPageHost host)
      {
         if (PilotIceServiceInitializer.IsInProgress)
         {
            return;
         }

         ConfigHelper.SetCultureInThread();
         var pages = _tabServiceProvider.GetTabPageTitles().ToList();
         if (!pages.Contains(GetConfiguratorPluginName()))
         {
            var configuratorPluginName = GetConfiguratorPluginName();
            host.AddButton(configuratorPluginName, "SYRELIN Configurator", Constants.ConfiguratorPluginHint, IconLoader.GetIcon2("/Resources/plugin_icon.svg"));
         }
         if (!pages.Contains(GetObjectManagerPluginName()))
         {
            var objectManagerPluginName = GetObjectManagerPluginName();
            host.AddButton(objectManagerPluginName, "SYRELIN ObjectManager", Constants.ObjectManagerPluginHint, IconLoader.GetIcon2("/Resources/plugin_icon.svg"));
         }
      }

      /// <summary>
      /// The method is async void, so nothing can observe its task. Any failure from either view
      /// builder is caught here and passed to ErrorHandler. A command other than the two button
      /// strings is ignored.
      /// </summary>
      public async void OnButtonClick(string command)
      {
         try
         {
            switch (command)
            {
               case "SYRELIN Configurator":
                  await CreateConfiguratorView();
                  break;
               case "SYRELIN ObjectManager":
                  await CreateObjectManagerView();
                  break;
               default:
                  return;
            }
         }
         catch (Exception ex)
         {
            ErrorHandler.HandleError(ex);
         }
      }

      /// <summary>
      /// The handler detaches itself only after InitPilotServicesAsync completes. If initialization
      /// throws, the handler stays attached and runs again on the next PluginLoaded event.
      /// </summary>
      private async void PluginLoadedHandler(object sender, EventArgs args)
      {
         try
         {
            // The handler attaches to the dispatcher of the thread raising the load event.
            Dispatcher.CurrentDispatcher.UnhandledException += Dispatcher_UnhandledException;
            Dialog.Company = Company.TELVENEX_RKS;
            Dialog.Product = Product.LoadAssemblyInfo(Assembly.GetExecutingAssembly().Location);

            ConfigHelper.SetCultureInThread();
            await PilotIceServiceInitializer.InitPilotServicesAsync(_repository, _modifier, _dialogService, _taskModifier, _licenseManager, _tabServiceProvider, _serviceService, true);
            _subscriber.PluginLoaded -= PluginLoadedHandler;
         }
         catch (Exception ex)
         {
            ErrorHandler.HandleError(ex);
         }
      }

      private static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
      {
         ErrorHandler.HandleError(args.Exception);
         // Marking the exception handled keeps the dispatcher from rethrowing it after
         // ErrorHandler has reported it.
         args.Handled = true;
      }

      /// <summary>
      /// The active tab is closed first. If a configurator tab is still open after that, an
      /// InstanceErrorView is opened under the same title instead of a second configurator.
      /// </summary>
      private async Task CreateConfiguratorView()
      {
         var currentTabTitle = _tabServiceProvider.GetActiveTabPageTitle();
         _tabServiceProvider.CloseTabPage(currentTabTitle);
         if (_tabServiceProvider.GetTabPageTitles().Contains(GetConfiguratorPluginName()))
         {
            _tabServiceProvider.OpenTabPage(GetConfiguratorPluginName(), new InstanceErrorView(GetConfiguratorPluginName()), addToMenu: false);
         }
         else
         {
            // With no context set, the awaits below would not resume on this dispatcher thread.
            // The parameterless DispatcherSynchronizationContext uses the current thread's
            // dispatcher.
            if (SynchronizationContext.Current == null)
            {
               SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }

            var assemblyVersion = Assembly.GetAssembly(typeof(ConfiguratorPlugin)).GetName().Version;
            var appId = "PilotICE";
            appId += " Enterprise";
            UserDataSender.SendRequest(null, assemblyVersion, appId);

            var configuratorViewModel = await ConfiguratorViewModel.CreateAsync();
            _configuratorView = new ConfiguratorView(configuratorViewModel);
            _tabServiceProvider.OpenTabPage(GetConfiguratorPluginName(), _configuratorView, addToMenu: false);
            // The configurator is launched only when the view model is initialized, the user is an
            // admin and no migration is pending. ConfiguratorView shows its messages for the other
            // cases.
            if (configuratorViewModel.ConfiguratorInitialized && configuratorViewModel.IsCurrentUserAdmin && !configuratorViewModel.NeedMigrate)
            {
               await configuratorViewModel.LaunchConfiguratorAsync();
            }
         }
      }

      /// <summary>
      /// Unlike the configurator path, this path waits on the shared initialization task, because
      /// it resolves IAsconApiFacade from ServiceLocator.
      /// </summary>
      private async Task CreateObjectManagerView()
      {
         var currentTabTitle = _tabServiceProvider.GetActiveTabPageTitle();
         _tabServiceProvider.CloseTabPage(currentTabTitle);
         if (_tabServiceProvider.GetTabPageTitles().Contains(GetObjectManagerPluginName()))
         {
            _tabServiceProvider.OpenTabPage(GetObjectManagerPluginName(), new InstanceErrorView(GetObjectManagerPluginName()), addToMenu: false);
         }
         else
         {
            await PilotIceServiceInitializer.InitPilotServicesTask;

            if (SynchronizationContext.Current == null)
            {
               SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }

            var service = ServiceLocator.Current.GetInstance<IAsconApiFacade>();
            var currentUser = service.GetCurrentPerson();
            // A non-admin gets a warning, and any tab under the object manager title is closed
            // before returning.
            if (!currentUser.IsAdmin)
            {
               MessageBox.Show(Resources.DontHaveAdminRole, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
               _tabServiceProvider.CloseTabPage(GetObjectManagerPluginName());
               return;
            }

            RootExplorerViewModel rootExplorerViewModel;
            var progressBarService = new ProgressBarTrickService();

            // The finally block stops the progress bar even when fetching root ids or building the
            // view model throws.
            try
            {
               progressBarService.Start(Resources.Loading);
               // The root object ids are fetched first, and the view model is then built from
               // them.
               rootExplorerViewModel = await RootExplorerViewModel.CreateAsync(await service.GetRootObjectIdsAsync());
            }
            finally
            {
               progressBarService.Stop();
            }

            // The context is checked again after the awaits, so the view is created with a
            // dispatcher context in place.
            if (SynchronizationContext.Current == null)
            {
               SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }

            _rootExplorerView = new RootExplorerView(rootExplorerViewModel);
            _tabServiceProvider.OpenTabPage(GetObjectManagerPluginName(), _rootExplorerView, addToMenu: false);
         }
      }

      /// <summary>
      /// Both view fields are cleared on every TabClose event, because args are not inspected. Only
      /// the configurator view is disposed, and the root explorer view is just dropped.
      /// </summary>
      private void TabCloseHandler(object sender, EventArgs args)
      {
         try
         {
            _rootExplorerView = null;

            // ConfiguratorView.Dispose releases its license and raises the plugin unload on the
            // database service.
            _configuratorView?.Dispose();
            _configuratorView = null;
         }
         catch (Exception ex)
         {
            ErrorHandler.HandleError(ex);
         }
      }

      /// <summary>
      /// The handler reuses TabCloseHandler to dispose the views, then waits for any initialization
      /// still running. Because unregistering sits in finally, both service sets are unregistered
      /// even when disposing or waiting throws.
      /// </summary>
      private async void PluginCloseHandler(object sender, EventArgs args)
      {
         try
         {
            _inFinilizing = true;
            TabCloseHandler(sender, args);
            if (PilotIceServiceInitializer.InitPilotServicesTask != null)
            {
               await PilotIceServiceInitializer.InitPilotServicesTask;
            }
         }
         catch (Exception ex)
         {
            ErrorHandler.HandleError(ex);
         }
         finally
         {
            PilotIceServiceInitializer.UnregisterServices();
            PilotIceServiceInitializer.UnregisterSYRELINServices();
         }
      }
   }
}
