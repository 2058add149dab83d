/*
 * Checks that GetFile picks a file by its exact name when another file's name begins with the same
 * text.
 */
using System.Threading.Tasks;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class DataObjectExtensionsTests
    {
        [Fact]
        public async Task FileIsReadByItsOwnNameNotByALongerOne()
        {
            var services = await PilotServices.CreateAsync();
            var asconApi = services.AsconApi;
            var folderId = services.Get<FolderObjectsProc>().ActualId;
            foreach (var (name, value) in new[] { ("XmlFile", "<plan />"), ("XmlFileCopy", "<copy />") })
            {
                var builder = asconApi.EditObject(await asconApi.SubscribeObjectAsync(folderId));
                builder.UpdateFile(name, value);
                asconApi.Apply(builder);
                // The copy is written later, so a lookup by prefix that took the newest match
                // would return "<copy />" and fail the assertion.
                await Task.Delay(20);
            }

            Assert.Equal("<plan />", (await asconApi.SubscribeObjectAsync(folderId)).GetFile(asconApi, "XmlFile"));
        }
    }
}
