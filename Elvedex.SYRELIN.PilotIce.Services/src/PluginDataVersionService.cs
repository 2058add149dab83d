/*
 * Reads and writes the plugin's data version. The version is kept as serialized SyrelinDataVersion
 * text in the Xml attribute of the single object whose id GlobalObjectsProc supplies. Reading
 * gives version 0 when deserialization yields nothing. Writing serializes the new value and edits
 * the object only when the text differs from what is stored.
 */
using Elvedex.Common.Annotations;

using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;

using System.Threading.Tasks;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class PluginDataVersionService : SingleStoreBase<SyrelinDataVersion>, IPluginDataVersionService
    {
        public PluginDataVersionService([NotNull] IAsconApiFacade asconApi, GlobalObjectsProc globalObjectsProc)
            : base(asconApi, globalObjectsProc.SyrelinDataVersionId)
        {
        }

        public async Task<long> GetDataVersionAsync()
        {
            var rpmdataVersionDataObject = await AsconApi.SubscribeObjectAsync(Id);
            string versionData = rpmdataVersionDataObject.GetAttribute<string>("Xml");
            // The base class's Deserialize turns the Xml text into a SyrelinDataVersion, and
            // ReadPreProcess turns a null result into version 0.
            return ReadPreProcess(Deserialize(versionData)).Version;
        }

        // если нет информации о номере версии - вернуть 0.
        private SyrelinDataVersion ReadPreProcess(SyrelinDataVersion version)
        {
            if (version == null)
            {
                // Дефолт версии.
                return new SyrelinDataVersion {Version = 0};
            }

            return version;
        }

        public async Task SetDataVersionAsync(long version)
        {
            var rpmdataVersionDataObject = await AsconApi.SubscribeObjectAsync(Id);
            var currVersionRaw = rpmdataVersionDataObject.GetAttribute<string>("Xml");
            var newVersionRaw = Serialize(new SyrelinDataVersion {Version = version});

            // Comparing raw text skips the edit and Apply when the stored version already equals
            // the new one.
            if (currVersionRaw != newVersionRaw)
            {
                var rpmdataVersionBuilder = AsconApi.EditObject(rpmdataVersionDataObject);
                rpmdataVersionBuilder.SetAttribute("Xml", newVersionRaw);
                AsconApi.Apply(rpmdataVersionBuilder);
            }
        }
    }
}
