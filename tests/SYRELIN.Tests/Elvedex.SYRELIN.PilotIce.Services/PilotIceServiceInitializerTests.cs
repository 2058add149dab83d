using System;
using System.Threading.Tasks;
using CommonServiceLocator;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class PilotIceServiceInitializerTests
    {
        /// <summary>
        /// The services that 015's view models and the plug-ins look up, through the provider and
        /// through the common service locator, and the cache loaded with the user working in the client.
        /// </summary>
        [Fact]
        public async Task SyrelinServicesAreRegisteredAndTheCacheHoldsTheCurrentUser()
        {
            var services = await PilotServices.CreateAsync();

            foreach (var type in new[]
                     {
                         typeof(IResourcesFactory), typeof(IScheduleService), typeof(IUserService), typeof(ITaskService),
                         typeof(ITaskRecordService), typeof(ITaskJournalDataSource), typeof(ICustomFieldsService),
                         typeof(IEventLogService), typeof(IPlanService), typeof(IProjectService), typeof(IWorkDictionaryService),
                         typeof(ILayoutService), typeof(IAttachDocumentService), typeof(IDialogService),
                         typeof(IMenuSettingsService), typeof(IObjectNavigationService), typeof(IOuterTaskService),
                         typeof(IGlobalSettingsService), typeof(IChatService)
                     })
            {
                Assert.NotNull(services.Services.GetService(type));
                Assert.Same(services.Services.GetService(type), ServiceLocator.Current.GetInstance(type));
            }

            Assert.Equal("Anna Admin", ResourceCache.CurrentUser.Name);
            Assert.Contains(ResourceCache.AllResourcesList, r => r.Name == "Egor Engineer");
        }
    }
}
