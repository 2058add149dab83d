/*
 * Starts the plugin's services in two stages that share static state. InitPilotServicesAsync
 * builds a ServiceCollection around one Pilot API facade, creates the global and folder object
 * processors, and awaits their container setup. It then adds the WPF and Pilot-side services and
 * keeps the collection. InitSyrelinServicesAsync adds the SYRELIN services to a collection, builds
 * the provider, points the common service locator at it, and fills the resource cache. The
 * parameterless overload and GetPlanFolderGuids depend on a finished first stage, and
 * UnregisterServices clears what it left behind. The extension methods resolve single services
 * from a provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using CommonServiceLocator;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public static class PilotIceServiceInitializer
    {
        private static FolderObjectsProc _folderObjectsProc;
        /// <summary>
        /// Returns the handle of the calling thread's active window. It is used below to make that
        /// window the owner of the dialogs the plugin opens.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
        private static extern IntPtr GetActiveWindow();
        private static GlobalObjectsProc _globalObjectsProc;
        public static FolderObjectsProc FolderObjectsProc => _folderObjectsProc;
        public static GlobalObjectsProc GlobalObjectsProc => _globalObjectsProc;

        /// <summary>
        /// True only while the inner initialisation runs. It is reset in a finally block, so a
        /// failed run does not block the next call.
        /// </summary>
        private static bool _inProgress = false;

        public static bool IsInProgress => _inProgress;

        /// <summary>
        /// The collection of the last initialisation, for the callers that start the SYRELIN services
        /// without handing it over.
        /// </summary>
        private static IServiceCollection _serviceCollection;

        /// <summary>
        /// The last initialisation started by InitPilotServicesAsync, for callers that wait for it
        /// before they use the services; null before the first one and after UnregisterServices.
        /// </summary>
        public static Task<IServiceCollection> InitPilotServicesTask { get; private set; }

        /// <summary>
        /// Records the task only when no other initialisation was running, so InitPilotServicesTask
        /// keeps pointing to the initialisation that is actually doing the work.
        /// </summary>
        public static Task<IServiceCollection> InitPilotServicesAsync(IObjectsRepository objectRepository,
            IObjectModifier modifier, IPilotDialogService dialogService, ITaskModifier taskModifier,
            ILicenseManager licenseManager, ITabServiceProvider tabServiceProvider, ISearchService searchService,
            IFileProvider fileProvider, bool createNewGlobalObjects = false)
        {
            // A call made while another runs gives null at once and leaves the running one to wait for.
            var wasInProgress = _inProgress;
            var task = InitPilotServicesInnerAsync(objectRepository, modifier, dialogService, taskModifier,
                licenseManager, tabServiceProvider, searchService, fileProvider, createNewGlobalObjects);
            if (!wasInProgress)
            {
                InitPilotServicesTask = task;
            }

            return task;
        }

        private static async Task<IServiceCollection> InitPilotServicesInnerAsync(IObjectsRepository objectRepository,
            IObjectModifier modifier,
            IPilotDialogService dialogService,
            ITaskModifier taskModifier, ILicenseManager licenseManager, ITabServiceProvider tabServiceProvider, ISearchService searchService,
            IFileProvider fileProvider, bool createNewGlobalObjects)
        {
            // The inner method runs synchronously up to its first await, so this check and the
            // assignment below take place before the caller gets the task back.
            if (_inProgress)
            {
                return null;
            }

            _inProgress = true;
            try
            {
                CommonInitializer.LoadAssemblies();
                // Each dialog is owned by the window that is active when it opens, and
                // ShowDialog's nullable result is passed back to the caller.
                Helper.LaunchDialog = (dialog) =>
                {
                    var windowInteropHelper = new System.Windows.Interop.WindowInteropHelper(dialog);
                    windowInteropHelper.Owner = GetActiveWindow();

                    return dialog.ShowDialog();
                };


                var serviceCollection = new ServiceCollection();
                // A single facade instance is registered as a singleton and shared by both
                // processors. Every service that resolves IAsconApiFacade therefore works through
                // the same object.
                var asconApi = new AsconApiFacade(objectRepository, modifier, dialogService, taskModifier, licenseManager, tabServiceProvider, searchService, fileProvider);
                serviceCollection.AddSingleton<IAsconApiFacade>(asconApi);
                _folderObjectsProc = new FolderObjectsProc(asconApi);
                _globalObjectsProc = new GlobalObjectsProc(asconApi);
                serviceCollection.AddSingleton(_globalObjectsProc);
                serviceCollection.AddSingleton(_folderObjectsProc);

                // Global objects are set up before folder objects, and each one is awaited before
                // the next starts. createNewGlobalObjects goes to both.
                await ProcessGlobalObjectsAsync(new IGlobalObjectProcessor[]
                    {
                        _globalObjectsProc,
                        _folderObjectsProc
                    },
                    createNewGlobalObjects);

                WpfApplicationInitializer.InitServices(serviceCollection);

                // ActiveUserService is registered only if nothing has registered
                // IActiveUserService yet, so an earlier registration, for example one added by
                // InitServices, wins.
                if (serviceCollection.ToList().FindIndex(x => x.ServiceType == typeof(IActiveUserService)) == -1)
                {
                    serviceCollection.AddSingleton<IActiveUserService, ActiveUserService>();
                }

                serviceCollection.AddSingleton<IPluginDataVersionService, PluginDataVersionService>();

                // DataBaseService takes GlobalObjectsProc in its constructor, and the provider
                // supplies the instance registered above.
                serviceCollection.AddSingleton<IDataBaseService, DataBaseService>();

                // The collection is stored only after every step has succeeded. If a step throws,
                // the collection from the previous run stays in place.
                _serviceCollection = serviceCollection;
                return serviceCollection;
            }
            finally
            {
                _inProgress = false;
            }
        }

        /// <summary>
        /// Registers the SYRELIN services over the Pilot services that InitPilotServicesAsync put in
        /// the collection, then loads the current user and the resources into the resource cache.
        /// The collection keeps the registrations, so callers may build their own providers from it.
        /// </summary>
        public static async Task<IServiceProvider> InitSyrelinServicesAsync(IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IResourcesFactory, ResourceFactory>();
            serviceCollection.AddSingleton<IScheduleService, ScheduleService>();
            serviceCollection.AddSingleton<IUserService, UserService>();
            serviceCollection.AddSingleton<ITaskService, TaskService>();
            serviceCollection.AddSingleton<ITaskRecordService, TaskRecordService>();
            serviceCollection.AddSingleton<ITaskJournalDataSource, TaskJournalDataSource>();
            serviceCollection.AddSingleton<ICustomFieldsService, CustomFieldsService>();
            serviceCollection.AddSingleton<IEventLogService, EventLogService>();
            serviceCollection.AddSingleton<IPlanService, PlanService>();
            serviceCollection.AddSingleton<IProjectService, ProjectService>();
            serviceCollection.AddSingleton<IWorkDictionaryService, WorkDictionaryService>();
            serviceCollection.AddSingleton<ILayoutService, LayoutService>();
            serviceCollection.AddSingleton<IAttachDocumentService, AttachDocumentService>();
            serviceCollection.AddSingleton<IDialogService, DialogService>();
            serviceCollection.AddSingleton<IMenuSettingsService, MenuSettingsService>();
            serviceCollection.AddSingleton<IObjectNavigationService, ObjectNavigationService>();
            serviceCollection.AddSingleton<IOuterTaskService, OuterTaskService>();
            serviceCollection.AddSingleton<IGlobalSettingsService, GlobalSettingsService>();
            serviceCollection.AddSingleton<IChatService, ChatService>();

            // The provider is built after all registrations have been added. Services added to the
            // collection later do not reach this provider.
            var serviceProvider = serviceCollection.BuildServiceProvider();
            // Every locator request creates a new wrapper, but all of them use this one provider.
            ServiceLocator.SetLocatorProvider(() => new ServiceProviderLocator(serviceProvider));
            // The cache receives the provider before the refreshes that need it, and the current
            // user is loaded before the resources.
            ResourceCache.SetServices(serviceProvider);
            await ResourceCache.RefreshCurrentUserInfoAsync();
            await ResourceCache.RefreshResourcesAsync();

            return serviceProvider;
        }

        /// <summary>
        /// Starts the SYRELIN services over the collection of the last InitPilotServicesAsync.
        /// </summary>
        public static Task<IServiceProvider> InitSyrelinServicesAsync()
        {
            // Depends on a finished InitPilotServicesAsync. Before that, or after
            // UnregisterServices, the stored collection is null.
            return InitSyrelinServicesAsync(_serviceCollection);
        }

        /// <summary>
        /// Forgets the services of the last initialisation and empties the resource cache, so the
        /// next initialisation starts anew.
        /// </summary>
        public static void UnregisterServices()
        {
            _serviceCollection = null;
            InitPilotServicesTask = null;
            ResourceCache.ClearCache();
        }

        /// <summary>
        /// Lets the callers that look services up through the common service locator find the
        /// services of a provider.
        /// </summary>
        private class ServiceProviderLocator : ServiceLocatorImplBase
        {
            private readonly IServiceProvider _serviceProvider;

            public ServiceProviderLocator(IServiceProvider serviceProvider)
            {
                _serviceProvider = serviceProvider;
            }

            /// <summary>
            /// Lookups go by type only; the key is not used.
            /// </summary>
            protected override object DoGetInstance(Type serviceType, string key)
            {
                return _serviceProvider.GetService(serviceType);
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return _serviceProvider.GetServices(serviceType);
            }
        }

        private static async Task ProcessGlobalObjectsAsync(IGlobalObjectProcessor[] procs, bool createNewGlobalObjects)
        {
            foreach (var i in procs)
            {
                await i.InitContainersAsync(createNewGlobalObjects);
            }
        }

        /// <summary>
        /// GetService&lt;T&gt; returns null when the type is not registered, so each of these
        /// helpers can return null.
        /// </summary>
        public static IAsconApiFacade GetAsconApi(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetService<IAsconApiFacade>();
        }

        public static IDataBaseService GetDataBaseService(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetService<IDataBaseService>();
        }

        public static IUserService GetUserService(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetService<IUserService>();
        }

        public static ITaskJournalDataSource GetTaskJournalDataSource(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetService<ITaskJournalDataSource>();
        }

        public static ITaskService GetTaskService(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetService<ITaskService>();
        }

        public static IResourceCacheProvider GetResourceCacheProvider(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetService<IResourceCacheProvider>();
        }

        public static IGlobalProgressBarService GetGlobalProgressBarService(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetService<IGlobalProgressBarService>();
        }

        public static IPlanService GetPlanService(this IServiceProvider serviceProvider)
        {
            return serviceProvider.GetService<IPlanService>();
        }

        /// <summary>
        /// Reads the folder processor set during initialisation, so it must not be called before
        /// then. The ids come in a fixed order: actual, archived, deleted, finished, templates.
        /// </summary>
        public static Guid[] GetPlanFolderGuids()
        {
            return new[]
            {
                _folderObjectsProc.ActualId,
                _folderObjectsProc.ArchivedId,
                _folderObjectsProc.DeletedId,
                _folderObjectsProc.FinishedId, 
                _folderObjectsProc.TemplatesId
            };

        }
    }
}
