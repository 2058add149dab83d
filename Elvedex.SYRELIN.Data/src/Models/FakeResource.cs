/*
 * A Resource subclass built from a role alone, whose clones are new instances with the same role
 * and every other member copied through CloneInjection.
 */
using Omu.ValueInjecter;
using Elvedex.SYRELIN.Common.DeepClone;

// ReSharper disable once CheckNamespace
namespace Elvedex.SYRELIN.Data.Models
{
    internal class FakeResource : Resource
    {
        public FakeResource(ResourceRole role)
            : base(role)
        {
            
        }
        public override object Clone()
        {
            return DeepClone();
        }

        public override Resource DeepClone()
        {
            // RoleId is cast back to ResourceRole so the copy starts with the same role before
            // InjectFrom copies the rest.
            var result = new FakeResource((ResourceRole)this.RoleId);
            result.InjectFrom<CloneInjection>(this);
            return result;
        }
    }
}
