using System;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.CommonServices.Services;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Microsoft.Extensions.DependencyInjection;

namespace SYRELIN.Tests.PilotIceServices
{
    /// <summary>
    /// The SYRELIN services over an in-memory Pilot-ICE client holding the SYRELIN configuration, registered
    /// as PilotIceServiceInitializer does (it stays out of the build until 015's Helper compiles; its dialog
    /// owner setup and the message box service of WpfApplicationInitializer name WPF types).
    /// </summary>
    public class PilotServices : PilotConfiguration
    {
        public IServiceProvider Services { get; private set; }

        public IAsconApiFacade AsconApi { get; private set; }

        public static async Task<PilotServices> CreateAsync()
        {
            var services = new PilotServices();
            var collection = new ServiceCollection();
            var client = services.Client;
            var f = new AsconApiFacade(client.Repository, client.Modifier, client.DialogService, client.TaskModifier,
                client.LicenseManager, client.TabServiceProvider, client.SearchService, client.FileProvider);
            services.AsconApi = f;
            collection.AddSingleton<IAsconApiFacade>(f);
            var globalObjects = new GlobalObjectsProc(f);
            var folderObjects = new FolderObjectsProc(f);
            collection.AddSingleton(globalObjects);
            collection.AddSingleton(folderObjects);
            await globalObjects.InitContainersAsync(true);
            await folderObjects.InitContainersAsync(true);

            // The default role, which every database of the SYRELIN configuration holds.
            var builder = f.CreateObject(await f.SubscribeObjectAsync(globalObjects.RoleContainerId), f.GetType("SYRELIN_Role"));
            builder.SetAttribute("Name", "Default");
            builder.SetAttribute("Type", 1);
            f.Apply(builder);

            collection.AddSingleton<IResourceCacheProvider, ResourceCacheProvider>();
            collection.AddSingleton<IActiveUserService, ActiveUserService>();
            collection.AddSingleton<IPluginDataVersionService, PluginDataVersionService>();
            collection.AddSingleton<IDataBaseService, DataBaseService>();
            collection.AddSingleton<IResourcesFactory, ResourceFactory>();
            collection.AddSingleton<IScheduleService, ScheduleService>();
            collection.AddSingleton<IUserService, UserService>();
            collection.AddSingleton<ITaskService, TaskService>();
            collection.AddSingleton<ITaskRecordService, TaskRecordService>();
            collection.AddSingleton<ITaskJournalDataSource, TaskJournalDataSource>();
            collection.AddSingleton<ICustomFieldsService, CustomFieldsService>();
            collection.AddSingleton<IEventLogService, EventLogService>();
            collection.AddSingleton<IPlanService, PlanService>();
            collection.AddSingleton<IWorkDictionaryService, WorkDictionaryService>();
            collection.AddSingleton<ILayoutService, LayoutService>();

            // The resource cache is process-wide: what another test left there goes first.
            ResourceCache.ClearCache();
            services.Services = collection.BuildServiceProvider();
            ResourceCache.SetServices(services.Services);
            await ResourceCache.RefreshCurrentUserInfoAsync();
            await ResourceCache.RefreshResourcesAsync();
            return services;
        }

        public T Get<T>()
        {
            return Services.GetService<T>();
        }
    }
}
