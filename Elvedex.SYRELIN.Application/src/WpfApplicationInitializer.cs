/*
 * Registers five application services in the given collection as singletons. Each provider built
 * from this collection hands out one shared instance per interface.
 */
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Services;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.CommonServices.Services;
using Elvedex.SYRELIN.CommonServices.Services.PlanServices;

namespace Elvedex.SYRELIN.Application
{
    public static class WpfApplicationInitializer
    {
        public static void InitServices(IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IMessageBoxService, MessageBoxService>();
            serviceCollection.AddSingleton<IPlanFileService, PlanFileService>();
            serviceCollection.AddSingleton<IResourceCacheProvider, ResourceCacheProvider>();
            // If the same interface is registered again elsewhere, the last registration wins when
            // a single service is resolved.
            serviceCollection.AddSingleton<IGlobalProgressBarService, ProgressBarTrickService>();
            serviceCollection.AddSingleton<IChatNotificationService, ChatNotificationService>();
        }
    }
}
