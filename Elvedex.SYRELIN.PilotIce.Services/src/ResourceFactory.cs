/*
 * Creates resources for IResourcesFactory. Fake resources come from ResourceExtensions. Real ones
 * are always PilotResource instances; one overload also sets id and name after the role is passed
 * to the constructor.
 */
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class ResourceFactory : IResourcesFactory
    {
        public Resource CreateFakeResource(ResourceRole role)
        {
            return ResourceExtensions.GetFakeResource(role);
        }

        public Resource CreateFakeResource(ResourceId id, string name, ResourceRole role)
        {
            return ResourceExtensions.GetFakeResource(id, name, role);
        }

        public Resource CreateResource(ResourceRole role)
        {
            return new PilotResource(role);
        }

        public Resource CreateResource(ResourceId id, string name, ResourceRole role)
        {
            return new PilotResource(role)
            {
                ResourceId = id,
                Name = name
            };
        }
    }
}
