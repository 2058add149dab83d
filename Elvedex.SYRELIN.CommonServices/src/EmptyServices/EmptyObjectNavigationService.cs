/*
 * Ignores every request to navigate to an object by id; the call simply returns.
 */
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonServices.EmptyServices
{
    public class EmptyObjectNavigationService : IObjectNavigationService
    {
        public void NavigateObject(Id objectId)
        {
        }
    }
}
