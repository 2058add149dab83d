// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System.Collections.Generic;
using System.Linq;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// Who holds a position: its person and the deputies who act for that person.
    /// Implemented by the organisation units that the client gives out.
    /// </summary>
    public interface IOrganisationUnitPersons
    {
        /// <summary>
        /// Id of the person who holds the position, or -1 when nobody does.
        /// </summary>
        int Person { get; }

        IEnumerable<int> VicePersons { get; }
    }

    /// <summary>
    /// Whether a person is currently inactive (absent), so that deputies act instead.
    /// Implemented by the people that the client gives out.
    /// </summary>
    public interface IPersonActivity
    {
        bool IsInactive { get; }
    }

    public static class OrganisationUnitExtensions
    {
        /// <summary>
        /// Id of the person who holds the position, or -1 when nobody does or the unit does not tell.
        /// </summary>
        public static int Person(this IOrganisationUnit unit)
        {
            return (unit as IOrganisationUnitPersons)?.Person ?? -1;
        }

        /// <summary>
        /// Ids of the deputies of the position's person; empty when there are none or the unit does not tell.
        /// </summary>
        public static List<int> VicePersons(this IOrganisationUnit unit)
        {
            return (unit as IOrganisationUnitPersons)?.VicePersons.ToList() ?? new List<int>();
        }
    }

    public static class PersonExtensions
    {
        public static bool IsInactive(this IPerson person)
        {
            return (person as IPersonActivity)?.IsInactive ?? false;
        }
    }
}
