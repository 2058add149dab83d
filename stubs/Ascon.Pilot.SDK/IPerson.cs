// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System.Collections.ObjectModel;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// A person (user) of the database.
    /// </summary>
    public interface IPerson
    {
        int Id { get; }

        string Login { get; }

        string DisplayName { get; }

        ReadOnlyCollection<IPosition> Positions { get; }

        IPosition MainPosition { get; }

        string Comment { get; }

        string Sid { get; }

        bool IsDeleted { get; }

        bool IsAdmin { get; }

        string ActualName { get; }
    }

    /// <summary>
    /// A position held by a person: the organisation unit id and its rank among the person's positions.
    /// </summary>
    public interface IPosition
    {
        int Order { get; }

        int Position { get; }
    }

    /// <summary>
    /// A department or position of the organisation structure.
    /// </summary>
    public interface IOrganisationUnit
    {
        int Id { get; }

        string Title { get; }

        bool IsDeleted { get; }

        ReadOnlyCollection<int> Children { get; }

        bool IsPosition { get; }

        bool IsChief { get; }
    }
}
