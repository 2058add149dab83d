// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System;
using System.Collections.Generic;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// Read access to the database: objects and tasks by subscription, types, people, the organisation
    /// structure, user states and the local storage.
    /// </summary>
    public interface IObjectsRepository
    {
        /// <summary>
        /// Sends each requested object as it is now, and again each time it changes, until the
        /// subscription is disposed.
        /// </summary>
        IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids);

        IObservable<ITaskObject> SubscribeTasks(IEnumerable<Guid> ids);

        IType GetType(string name);

        IEnumerable<IPerson> GetPeople();

        IPerson GetPerson(int id);

        IPerson GetCurrentPerson();

        IEnumerable<IOrganisationUnit> GetOrganisationUnits();

        IOrganisationUnit GetOrganisationUnit(int id);

        IEnumerable<IUserState> GetUserStates();

        IEnumerable<IUserStateMachine> GetUserStateMachines();

        string GetStoragePath();

        string GetStoragePath(Guid projectId);

        IEnumerable<IStorageDataObject> GetStorageObjects(IEnumerable<string> absolutePaths);
    }

    /// <summary>
    /// A state that a state attribute (such as a task's "state") can take.
    /// </summary>
    public interface IUserState
    {
        Guid Id { get; }

        string Name { get; }
    }

    /// <summary>
    /// The allowed transitions between user states, keyed by the state they leave.
    /// </summary>
    public interface IUserStateMachine
    {
        Guid Id { get; }

        IDictionary<Guid, IEnumerable<ITransition>> StateTransitions { get; }
    }

    public interface ITransition
    {
        Guid StateTo { get; }

        /// <summary>
        /// The roles (such as "&amp;initiator") or positions that may make the transition; empty means anyone.
        /// </summary>
        IEnumerable<string> AvailableForPositionsSource { get; }
    }
}
