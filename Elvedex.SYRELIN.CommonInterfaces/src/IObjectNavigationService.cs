/*
 * Single-method contract that navigates to the object with the given Id.
 */
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IObjectNavigationService
    {
        void NavigateObject(Id objectId);
    }
}
