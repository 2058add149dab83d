using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class StoreBaseTests
    {
        /// <summary>
        /// Stored text that is not XML is read as no value (here: data version 0) instead of throwing.
        /// </summary>
        [Fact]
        public async Task StoredTextThatIsNotXmlIsReadAsNoValue()
        {
            var services = await PilotServices.CreateAsync();
            var asconApi = services.AsconApi;
            var builder = asconApi.EditObject(await asconApi.SubscribeObjectAsync(services.Get<GlobalObjectsProc>().SyrelinDataVersionId));
            builder.SetAttribute("Xml", "damaged");
            asconApi.Apply(builder);

            Assert.Equal(0, await services.Get<IPluginDataVersionService>().GetDataVersionAsync());
        }
    }
}
