/*
 * A Resource that takes its chief, wage rate and schedule from its ResourceShedule calendar and
 * holds a list of deputy resource ids. GetActiveViceResource looks up those deputies in the
 * ResourceCache to find one that is not marked inactive. Cloning builds a new PilotResource with
 * the same role and copies the other members with ValueInjecter's CloneInjection.
 */
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;

using System.Collections.Generic;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Common.DeepClone;
using Omu.ValueInjecter;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class PilotResource : Resource
    {
        private ResourceShedule _calendar;

				public List<ResourceId> ViceResourceIds { get; set; } = new List<ResourceId>();

				public PilotResource(ResourceRole role)
                : base(role)
        {
        }

        public override ResourceId? ChiefId
        {
            get
            {
                // Only resources with the Resource role have a chief. Other roles, or a missing
                // calendar or chief settings, give null.
                if (ResourceRole == ResourceRole.Resource)
                {
                    return Calendar?.ChiefSettings?.ChiefId;
                }

                return null;
            }
        }

        [XmlAttribute("wagerate")]
        public override double WageRate
        {
            get
            {
                // Without a calendar, the wage rate reads as 0 and writes are dropped.
                return Calendar?.WageRate ?? 0;
            }

            set
            {
                if (Calendar != null)
                {
                    Calendar.WageRate = value;
                }
            }
        }

        /// <summary>
        /// Графики сотрудника
        /// </summary>
        [XmlIgnore]
        public override ResourceShedule Calendar
        {
            get => _calendar;
            set
            {
                _calendar = value;
                // The calendar is stamped with this resource's id so it stays tied to its owner.
                _calendar.ResourceId = ResourceId;
            }
        }

        public override object Clone()
        {
            return DeepClone();
        }

        public override Resource DeepClone()
        {
            // The role from RoleId goes to the constructor before the injection copies the other
            // members.
            var clone = new PilotResource((ResourceRole)RoleId);
            clone.InjectFrom<CloneInjection>(this);
            return clone;
        }

				public void SetRole(ResourceRole role)
				{
					// Writes the backing role field directly, so the role can change after
					// construction.
					_roleId = (int)role;
				}

				public bool IsInactive { get; set; }

				/// <summary>
				/// Returns the first active deputy in list order; if none is active, searches the
				/// deputies of inactive deputies depth-first. Deputies missing from the cache are
				/// skipped. Each inactive deputy is searched at most once, so cycles of inactive deputies end.
				/// </summary>
				public Resource GetActiveViceResource()
				{
					return GetActiveViceResource(new HashSet<ResourceId>());
				}

				private Resource GetActiveViceResource(HashSet<ResourceId> visited)
				{
					// The whole search shares one visited set. This resource is marked first, so a
					// deputy chain that leads back to it is not searched again.
					if (!visited.Add(ResourceId))
					{
						return null;
					}
					var inactiveViceResources = new List<PilotResource>();
					foreach (var viceResourceId in ViceResourceIds)
					{
						var viceResource = ResourceCache.GetResourceById(viceResourceId) as PilotResource;
						if (viceResource == null)
						{
							continue;
						}

						if (!viceResource.IsInactive)
						{
							return viceResource;
						}
						inactiveViceResources.Add(viceResource);
					}

					// Active direct deputies win over deeper ones. If A lists B (inactive) and
					// then C (active), C is returned and B's deputies are never searched.
					foreach (var inactiveViceResource in inactiveViceResources)
					{
						var viceRes = inactiveViceResource.GetActiveViceResource(visited);
						if(viceRes != null)
						{
							return viceRes;
						}
					}
					return null;
				}
		}
}
