/*
 * Checks that a document linked to a task as an attachment can be detached through
 * IAttachDocumentService, with the client working as its current person, the admin.
 */
using System;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class AttachDocumentServiceTests
    {
        [Fact]
        public async Task UserWithFullAccessToADocumentMayDetachItFromATask()
        {
            var services = await PilotServices.CreateAsync();
            var task = await services.Get<ITaskService>().GiveTaskAsync("Survey", null, new ResourceId(services.Engineer.Id, ResourceRole.Resource),
                new DateTime(2024, 3, 29), null, 16, TaskReportType.RealHoursReport, Guid.NewGuid().ToString(), Guid.NewGuid());
            var document = new Id(services.Get<FolderObjectsProc>().ActualId);
            var relationId = Guid.NewGuid();
            // An attachment is one link made of two relations that share one id, one aimed at the
            // document and one at the task; Apply then commits the change.
            services.AsconApi.GetModifier().CreateLink(
                new Relation { Id = relationId, TargetId = document.Value, Type = ObjectRelationType.Attachment },
                new Relation { Id = relationId, TargetId = task.Id.Value, Type = ObjectRelationType.Attachment });
            services.AsconApi.Apply();

            Assert.True(await services.Get<IAttachDocumentService>().DeleteAttachedDocumentAsync(task.Id, document));
        }
    }
}
