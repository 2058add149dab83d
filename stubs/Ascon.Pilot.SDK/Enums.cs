// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// Access rights of an organisation unit to an object; the rights combine as flags.
    /// </summary>
    [Flags]
    public enum AccessLevel
    {
        None = 0,
        Create = 1,
        Edit = 2,
        View = 4,
        Agreement = 8,
        ViewCreate = View | Create,
        ViewEdit = View | Create | Edit
    }

    /// <summary>
    /// Whether an object read from the repository exists.
    /// </summary>
    public enum DataState
    {
        Alive,
        Deleted,
        Unavailable
    }

    /// <summary>
    /// Stage of an object's life cycle.
    /// </summary>
    public enum ObjectState
    {
        Alive,
        Frozen
    }

    public enum SynchronizationState
    {
        Synchronized
    }

    public enum TypeKind
    {
    }

    public enum AttributeType
    {
    }

    public enum AttributeUniquenessType
    {
    }

    public enum TaskKind
    {
    }

    /// <summary>
    /// State of a task object.
    /// </summary>
    public enum State
    {
    }

    public enum ObjectRelationType
    {
        Explicit,
        Attachment
    }

    /// <summary>
    /// Where a search result comes from: the client's local cache or the server.
    /// </summary>
    public enum SearchResultKind
    {
        Local,
        Remote
    }
}
