using System;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.CommonServices.Services;
using Elvedex.SYRELIN.CommonServices.Services.PlanServices;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Microsoft.Extensions.DependencyInjection;

namespace SYRELIN.Tests.PilotIceServices
{
    /// <summary>
    /// The SYRELIN services over an in-memory Pilot-ICE client holding the SYRELIN configuration, built by
    /// PilotIceServiceInitializer.InitSyrelinServicesAsync over the Pilot services that InitPilotServicesAsync
    /// registers. That method is followed here step by step but for its dialog owner setup and the message box
    /// and progress bar services, whose WPF types do not load here.
    /// </summary>
    public class PilotServices : PilotConfiguration
    {
        public IServiceProvider Services { get; private set; }

        public IAsconApiFacade AsconApi { get; private set; }

        public static async Task<PilotServices> CreateAsync()
        {
            var services = new PilotServices();
            var collection = new ServiceCollection();
            var facade = AsconApiFacadeTests.CreateFacade(services.Client);
            services.AsconApi = facade;
            collection.AddSingleton<IAsconApiFacade>(facade);
            var globalObjects = new GlobalObjectsProc(facade);
            var folderObjects = new FolderObjectsProc(facade);
            collection.AddSingleton(globalObjects);
            collection.AddSingleton(folderObjects);
            await globalObjects.InitContainersAsync(true);
            await folderObjects.InitContainersAsync(true);

            // The default role, which every database of the SYRELIN configuration holds.
            var builder = facade.CreateObject(await facade.SubscribeObjectAsync(globalObjects.RoleContainerId), facade.GetType("SYRELIN_Role"));
            builder.SetAttribute("Name", "Default");
            builder.SetAttribute("Type", 1);
            facade.Apply(builder);

            // What WpfApplicationInitializer.InitServices registers but its WPF message box and progress bar.
            collection.AddSingleton<IPlanFileService, PlanFileService>();
            collection.AddSingleton<IResourceCacheProvider, ResourceCacheProvider>();
            collection.AddSingleton<IActiveUserService, ActiveUserService>();
            collection.AddSingleton<IPluginDataVersionService, PluginDataVersionService>();
            collection.AddSingleton<IDataBaseService, DataBaseService>();

            // The resource cache is process-wide: what another test left there goes first.
            ResourceCache.ClearCache();
            services.Services = await PilotIceServiceInitializer.InitSyrelinServicesAsync(collection);
            services.Collection = collection;
            return services;
        }

        public IServiceCollection Collection { get; private set; }

        public T Get<T>()
        {
            return Services.GetService<T>();
        }
    }
}
