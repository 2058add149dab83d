/*
 * Adds convenience calls on IAsconApiFacade: a lookup of organisation units by id, and single-id
 * forms of the object and task subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public static class IAsconApiExtensions
    {
        /// <summary>
        /// All units are fetched once. The result follows the order of ids, drops ids with no
        /// non-deleted unit and repeats a unit for repeated ids. SingleOrDefault throws if two
        /// non-deleted units share an id.
        /// </summary>
        public static IEnumerable<IOrganisationUnit> GetOrganisationUnits(this IAsconApiFacade facade, IEnumerable<int> ids)
        {
            var units = facade.GetOrganisationUnits().ToArray();
            return ids.Select(unitId => new
                                            {
                                                unitId,
                                                unit =
                                                    units.Where(childUnit => childUnit.Id == unitId).
                                                    Where(childUnit => childUnit.IsDeleted == false).SingleOrDefault()
                                            }).Where(a => a.unit != null).Select(a => a.unit);
        }

        /// <summary>
        /// With one id the callback fires with exactly one element, which is passed on.
        /// </summary>
        public static void SubscribeObject(this IAsconApiFacade facade, Guid id, Action<IDataObject> loadedCallback)
        {
            facade.SubscribeObjects(new[] { id }, objs => loadedCallback(objs[0]));
        }

        public static void SubscribeTask(this IAsconApiFacade facade, Guid id, Action<ITaskObject> loadedCallback)
        {
            facade.SubscribeTasks(new[] { id }, tasks => loadedCallback(tasks.First()));
        }
    }
}
