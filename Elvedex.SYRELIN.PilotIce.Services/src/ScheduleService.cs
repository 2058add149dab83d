/*
 * Reads and writes the list of resource work schedules, stored as the "XmlFile" file of a single
 * Pilot object whose id comes from GlobalObjectsProc.SchedulesId. SingleStoreBase supplies Id,
 * AsconApi, Serialize and Deserialize. A read subscribes to the object and deserializes the file,
 * and a save serializes the list and updates the file through an edit builder.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.PilotIce.Services.Stores;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Extensions;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public sealed class ScheduleService : SingleStoreBase<List<ResourceShedule>>, IScheduleService
    {
        public ScheduleService(IAsconApiFacade asconApi, GlobalObjectsProc globalObjectsProc) : base(asconApi, globalObjectsProc.SchedulesId)
        {
            
        }

        public async Task<List<ResourceShedule>> GetResourceWorkSchedulesAsync()
        {
            var dataObject = await AsconApi.SubscribeObjectAsync(Id);
            var xmlFile = dataObject.GetFile(AsconApi, "XmlFile", false);
            // If deserialization returns null, an empty list is returned instead.
            return Deserialize(xmlFile) ?? new List<ResourceShedule>();
        }



        public async Task SaveResourceWorkSchedulesAsync(List<ResourceShedule> schedules)
        {
            var obj = await AsconApi.SubscribeObjectAsync(Id);
            var currentXmlStream = obj.GetFile(AsconApi, "XmlFile", false);
            var newXmlStream = Serialize(schedules);
            if (currentXmlStream != newXmlStream)
            {
                var builder = AsconApi.EditObject(obj);
                builder.UpdateFile("XmlFile", newXmlStream);
                AsconApi.Apply(builder);
            }
            // The resource cache is refreshed after every save, whether or not the file was
            // updated.
            await ResourceCache.RefreshResourcesAsync();
        }
    }
}
