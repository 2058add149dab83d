/*
 * Checks that a global layout made through ILayoutService is stored, listed only under its own
 * layout type, and gone once deleted.
 */
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models.Layouts;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class LayoutServiceTests
    {
        [Fact]
        public async Task GlobalLayoutIsKeptInPilotUntilDeleted()
        {
            var services = await PilotServices.CreateAsync();
            var layoutService = services.Get<ILayoutService>();

            var created = await layoutService.CreateLayoutAsync(LayoutType.PlanList, "Wide columns", false);

            // The filters drop the local and default layouts the lists may also hold, leaving only
            // the created global one.
            var stored = (await layoutService.GetLayoutsAsync(LayoutType.PlanList)).Single(l => !l.IsLocal && !l.IsDefault);
            Assert.Equal("Wide columns", stored.Name);
            Assert.Equal(created.Id, stored.Id);
            Assert.Empty((await layoutService.GetLayoutsAsync(LayoutType.Plan)).Where(l => !l.IsLocal && !l.IsDefault));

            await layoutService.DeleteLayoutAsync(stored);
            Assert.Empty((await layoutService.GetLayoutsAsync(LayoutType.PlanList)).Where(l => !l.IsLocal && !l.IsDefault));
        }
    }
}
