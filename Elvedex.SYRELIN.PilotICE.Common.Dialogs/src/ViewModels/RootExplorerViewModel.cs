using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Common.ViewModels
{
    /// <summary>
    /// The object manager's list: the SYRELIN root objects that stand under the database's global root.
    /// </summary>
    public class RootExplorerViewModel
    {
        private RootExplorerViewModel(IReadOnlyList<IDataObject> rootObjects)
        {
            RootObjects = rootObjects;
        }

        public IReadOnlyList<IDataObject> RootObjects { get; }

        /// <summary>
        /// Finds the root objects and loads them, so the list is complete when the view model is handed out.
        /// </summary>
        public static async Task<RootExplorerViewModel> CreateAsync(IAsconApiFacade apiFacade)
        {
            var rootObjectIds = (await apiFacade.GetRootObjectIdsAsync()).ToList();
            var rootObjects = await apiFacade.SubscribeObjectsAsync(rootObjectIds);
            return new RootExplorerViewModel(rootObjects);
        }
    }
}
