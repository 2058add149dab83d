/*
 * Builds Pilot search queries and resolves task objects linked through the "ConvertedTaskId"
 * attribute. Both GetQueryBuilder overloads start from an empty builder limited to Alive or Frozen
 * objects, and they can add a filter on type ids looked up through the facade. TryGetOldTaskId
 * searches for an object whose ConvertedTaskId equals a given id. TryGetNewTaskId and
 * CheckTaskObject read that attribute the other way and load the target through
 * SubscribeObjectAsync, which unwraps the facade's batch subscription for one id. Two small
 * lookups search prebuilt dictionaries of organisation units and persons.
 */
using Ascon.Pilot.SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
    public static class AsconApiExtensions
    {
        /// <summary>
        /// A null or whitespace typeName leaves only the state filter. Otherwise asconApi.GetType
        /// supplies the id, and what happens for an unknown name is up to that facade.
        /// </summary>
        public static IQueryBuilder GetQueryBuilder(this ISearchService searchService, IAsconApiFacade asconApi, string typeName = null)
        {
            var queryBuilder = searchService.GetEmptyQueryBuilder();
            queryBuilder.Must(ObjectFields.ObjectState.BeAnyOf(ObjectState.Alive, ObjectState.Frozen));

            if (!String.IsNullOrWhiteSpace(typeName))
            {
                var type = asconApi.GetType(typeName);
                queryBuilder.Must(ObjectFields.TypeId.Be(type.Id));
            }

            return queryBuilder;
        }

        public static IQueryBuilder GetQueryBuilder(this ISearchService searchService, IEnumerable<string> typeNames, IAsconApiFacade asconApi)
        {
            var queryBuilder = searchService.GetEmptyQueryBuilder();
            queryBuilder.Must(ObjectFields.ObjectState.BeAnyOf(ObjectState.Alive, ObjectState.Frozen));

            // Blank names are skipped. If every name is blank or the sequence is empty, no type
            // clause is added and the query matches objects of any type.
            var typeIds = typeNames.Where(typeName => !String.IsNullOrWhiteSpace(typeName))
                           .Select(typeName => asconApi.GetType(typeName).Id)
                           .ToArray();
            if (typeIds.Count() != 0)
            {
                queryBuilder.Must(ObjectFields.TypeId.BeAnyOf(typeIds));
            }

            return queryBuilder;
        }

        /// <summary>
        /// Ids missing from the dictionary are skipped silently. The result keeps the order of
        /// unitIds and keeps duplicates.
        /// </summary>
        public static List<IOrganisationUnit> FindOrganisationUnits(this Dictionary<int, IOrganisationUnit> allOrgUnits, IEnumerable<int> unitIds)
        {
            var units = new List<IOrganisationUnit>();
            foreach (var unitId in unitIds)
            {
                if (allOrgUnits.TryGetValue(unitId, out var unit))
                {
                    units.Add(unit);
                }
            }

            return units;
        }

        /// <summary>
        /// Returns the first person whose position set contains positionId, in dictionary
        /// enumeration order, or null if none matches.
        /// </summary>
        public static IPerson FindPerson(this Dictionary<IPerson, HashSet<int>> allPersons, int positionId)
        {
            foreach (var pair in allPersons)
            {
                if (pair.Value.Contains(positionId))
                {
                    return pair.Key;
                }
            }

            return null;
        }

        public static async Task<Guid> TryGetOldTaskId(this IAsconApiFacade facade, Guid newTaskId)
        {
            var searchService = facade.GetSearchService();
            // Uses the overload without a type, so only the Alive/Frozen filter applies before the
            // attribute clause.
            var queryBuilder = searchService.GetQueryBuilder(facade);
            queryBuilder.MaxResults(1)
                        .Must(AttributeFields.State("ConvertedTaskId").Be(newTaskId));
            var request = searchService.Search(queryBuilder);

            var subscribeResult = await facade.SubscribeSearchResultAsync(request);
            // Falls back to the input id when the search finds nothing, so the caller always gets
            // an id back.
            return subscribeResult.Result.Any() ? subscribeResult.Result.FirstOrDefault() : newTaskId;
        }

        public static Guid TryGetNewTaskId(this IAsconApiFacade facade, IDataObject taskObj)
        {
            // Objects whose type name starts with "task_" count as current even if the attribute
            // is set. Other objects count as current only while ConvertedTaskId is empty. Example:
            // a non-task object with ConvertedTaskId = X returns X.
            var isNewTask = taskObj.Type.IsTaskType() || taskObj.GetAttribute<Guid>("ConvertedTaskId") == Guid.Empty;
            if (isNewTask)
            {
                return taskObj.Id;
            }

            return taskObj.GetAttribute<Guid>("ConvertedTaskId");
        }

        public static async Task<Guid> TryGetNewTaskId(this IAsconApiFacade facade, Guid taskId)
        {
            var asconObj = await facade.SubscribeObjectAsync(taskId);
            return facade.TryGetNewTaskId(asconObj);
        }

        public static async Task<IDataObject> CheckTaskObject(this IAsconApiFacade facade, IDataObject obj)
        {
            var newTaskId = facade.TryGetNewTaskId(obj);
            // When the id is unchanged, the object passed in is returned without another
            // subscription.
            if (newTaskId == obj.Id)
            {
                return obj;
            }

            return await facade.SubscribeObjectAsync(newTaskId, true);
        }

        public static async Task<IDataObject> CheckTaskObject(this IAsconApiFacade facade, Guid objId)
        {
            // Loads with the cached flag set, then follows ConvertedTaskId exactly as the object
            // overload does.
            var obj = await facade.SubscribeObjectAsync(objId, true);
            var newTaskId = facade.TryGetNewTaskId(obj);
            if (newTaskId == objId)
            {
                return obj;
            }

            return await facade.SubscribeObjectAsync(newTaskId, true);
        }

        public static async Task<IDataObject> SubscribeObjectAsync(this IAsconApiFacade facade, Guid id, bool isCachedObject = false)
        {
            var asconObj = await facade.SubscribeObjectsAsync(new[] { id }, isCachedObject);
            // Wraps the single id in an array and returns null when the batch result is null or
            // empty.
            return asconObj == null || !asconObj.Any() ? null : asconObj.FirstOrDefault();
        }

        [Obsolete]
        public static async Task<ITaskObject> SubscribeTaskAsync(this IAsconApiFacade facade, Guid id, bool isCachedTask = false)
        {
            // Same single-id unwrapping as SubscribeObjectAsync, applied to task objects.
            var asconTask = await facade.SubscribeTasksAsync(new[] { id }, isCachedTask); 
            return asconTask == null || !asconTask.Any() ? null : asconTask.FirstOrDefault();
        }
    }
}
