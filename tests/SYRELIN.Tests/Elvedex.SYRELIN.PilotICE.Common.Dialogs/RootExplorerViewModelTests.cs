/*
 * `RootExplorerViewModel.CreateAsync` lists `SYRELIN_Root` objects found directly under the global
 * root, in the order they were created. A plan folder under the global root and a root nested
 * inside the first root are left out.
 */
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.PilotIce.Common.ViewModels;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.PilotIceCommon
{
    public class RootExplorerViewModelTests
    {
        [Fact]
        public async Task ObjectManagerListsTheSyrelinRootsThatStandUnderTheGlobalRoot()
        {
            var client = new PilotConfiguration().Client;
            var rootType = client.Types.Single(t => t.Name == "SYRELIN_Root");
            var first = client.Modifier.Create(SystemObjectIds.RootObjectId, rootType).DataObject.Id;
            var second = client.Modifier.Create(SystemObjectIds.RootObjectId, rootType).DataObject.Id;
            // A folder of another type under the global root, which must not be listed.
            client.Modifier.Create(SystemObjectIds.RootObjectId, client.Types.Single(t => t.Name == "SYRELIN_Plan_Folder"));
            // A root object placed under another root, not under the global root, which must not
            // be listed.
            client.Modifier.Create(first, rootType);
            client.Modifier.Apply();
            var asconApi = AsconApiFacadeTests.CreateFacade(client);

            var viewModel = await RootExplorerViewModel.CreateAsync(asconApi);

            Assert.Equal(new[] { first, second }, viewModel.RootObjects.Select(o => o.Id));
        }
    }
}
