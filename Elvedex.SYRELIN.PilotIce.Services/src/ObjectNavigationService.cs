/*
 * Opens a data object in the Pilot client by passing the raw value of the given Id to the facade's
 * NavigateObject.
 */
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class ObjectNavigationService : IObjectNavigationService
    {
        private readonly IAsconApiFacade _asconApi;

        public ObjectNavigationService(IAsconApiFacade asconApi)
        {
            _asconApi = asconApi;
        }

        public void NavigateObject(Id objectId)
        {
            _asconApi.NavigateObject(objectId.Value);
        }
    }
}
