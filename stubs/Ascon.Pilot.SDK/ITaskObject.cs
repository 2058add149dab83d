// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// A task seen through the task API: a view of a task object's attributes.
    /// </summary>
    public interface ITaskObject
    {
        Guid Id { get; }

        IPerson Initiator { get; }

        IPerson Executor { get; }

        DateTime Created { get; }

        IDictionary<string, object> Attributes { get; }

        ReadOnlyCollection<Guid> Children { get; }

        ReadOnlyCollection<Guid> InitiatorAttachments { get; }

        ReadOnlyCollection<Guid> ExecutorAttachments { get; }

        State State { get; }

        DataState DataState { get; }

        string Title { get; }

        string Description { get; }

        DateTime DeadlineDate { get; }

        DateTime DateOfAssignment { get; }

        DateTime? DateOfCompletion { get; }

        DateTime? DateOfStart { get; }

        string DisplayTitle { get; }

        bool IsAgreementTask { get; }

        SynchronizationState SynchronizationState { get; }

        Guid ChatId { get; }

        bool IsVersion { get; }

        IEnumerable<IOrganisationUnit> Auditors { get; }

        ReadOnlyCollection<string> Tags { get; }

        TaskKind Kind { get; }

        IDataObject ToDataObject();
    }

    /// <summary>
    /// A message of a task's chat.
    /// </summary>
    public interface ITaskMessage
    {
    }

    /// <summary>
    /// Changes to one task; they take effect when the task modifier applies them.
    /// </summary>
    public interface ITaskBuilder
    {
        ITaskBuilder SetAttribute(string name, string value);

        ITaskBuilder SetAttribute(string name, DateTime value);
    }

    /// <summary>
    /// Edits tasks through builders and applies the changes.
    /// </summary>
    public interface ITaskModifier
    {
        ITaskBuilder EditTask(ITaskObject task);

        void Apply();
    }
}
