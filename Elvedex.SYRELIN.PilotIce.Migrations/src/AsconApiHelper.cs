/*
 * Helper calls for the migrations: finds every plan through a search, loads objects by id in
 * groups, and reads or writes the "Xml" attribute of the schedules and work dictionary objects.
 * Those two objects are located each time through a freshly initialised GlobalObjectsProc, so
 * every Get or Set call repeats the lookup before touching the attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Migrations.Migrations
{
    /// <summary>
    /// Reads and writes the objects that the migrations convert: the plans, and the "Xml"
    /// attribute of the schedule and the work dictionary.
    /// </summary>
    internal static class AsconApiHelper
    {
        /// <summary>
        /// Ids of every plan, in whatever folder it is.
        /// </summary>
        public static async Task<List<Id>> GetAllPlanIdsAsync(IAsconApiFacade asconApi)
        {
            var searchService = asconApi.GetSearchService();
            // The result cap is raised to int.MaxValue so the search is not limited to a small
            // page of plans.
            var queryBuilder = searchService.GetQueryBuilder(asconApi, "SYRELIN_Plan").MaxResults(int.MaxValue);
            var searchResult = await asconApi.SubscribeSearchResultAsync(searchService.Search(queryBuilder));
            return searchResult.Result.Select(x => new Id(x)).ToList();
        }

        public static async Task<List<IDataObject>> GetAllObjectsAsync(List<Id> ids, IAsconApiFacade asconApi)
        {
            var objects = new List<IDataObject>();
            // Ids are subscribed in groups of 50 rather than all at once; for example, 120 ids
            // take three calls, and the objects keep the order of the groups.
            foreach (var chunk in ids.Select(x => x.Value).ChunkBy(50))
            {
                objects.AddRange(await asconApi.SubscribeObjectsAsync(chunk));
            }

            return objects;
        }

        /// <summary>
        /// Writes the string attributes of one object in a single change.
        /// </summary>
        public static async Task SaveStringAttributeValueAsync(Guid id, Dictionary<string, string> values, IAsconApiFacade asconApi)
        {
            var dataObject = await asconApi.SubscribeObjectAsync(id);
            // All values go onto one builder, and the single Apply below writes them together.
            var builder = asconApi.EditObject(dataObject);
            foreach (var value in values)
            {
                builder.SetAttribute(value.Key, value.Value);
            }

            asconApi.Apply(builder);
        }

        public static async Task<string> GetShedulesXmlAsync(IAsconApiFacade asconApi)
        {
            return await GetXmlAsync((await GetGlobalObjectsAsync(asconApi)).SchedulesId, asconApi);
        }

        public static async Task SetShedulesXmlAsync(string xml, IAsconApiFacade asconApi)
        {
            // Only the "Xml" attribute is written; any other attribute of the schedules object
            // stays as it is.
            await SaveStringAttributeValueAsync((await GetGlobalObjectsAsync(asconApi)).SchedulesId, new Dictionary<string, string> { { "Xml", xml } }, asconApi);
        }

        public static async Task<string> GetWorkDictionaryXmlAsync(IAsconApiFacade asconApi)
        {
            return await GetXmlAsync((await GetGlobalObjectsAsync(asconApi)).WorkDictId, asconApi);
        }

        public static async Task SetWorkDictionaryXmlAsync(string xml, IAsconApiFacade asconApi)
        {
            await SaveStringAttributeValueAsync((await GetGlobalObjectsAsync(asconApi)).WorkDictId, new Dictionary<string, string> { { "Xml", xml } }, asconApi);
        }

        private static async Task<string> GetXmlAsync(Guid id, IAsconApiFacade asconApi)
        {
            // The value comes straight from the object's "Xml" attribute.
            return (await asconApi.SubscribeObjectAsync(id)).GetAttribute<string>("Xml");
        }

        private static async Task<GlobalObjectsProc> GetGlobalObjectsAsync(IAsconApiFacade asconApi)
        {
            var globalObjectsProc = new GlobalObjectsProc(asconApi);
            // The containers must be initialised before SchedulesId or WorkDictId is read by the
            // callers above.
            await globalObjectsProc.InitContainersAsync(false);
            return globalObjectsProc;
        }
    }
}
