// Stand-in for the Pilot-ICE client (a host program): tasks, which are objects of task types seen through the task API.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// A task object read through the task API: its attributes "title", "description", "initiator",
    /// "executor" (position ids), "auditors", "deadlineDate", "dateOfAssignment", "dateOfCompletion",
    /// "dateOfStart" and "state".
    /// </summary>
    public class TaskObject : ITaskObject
    {
        private readonly PilotClient _client;
        private readonly DataObject _dataObject;

        internal TaskObject(PilotClient client, DataObject dataObject)
        {
            _client = client;
            _dataObject = dataObject;
        }

        public Guid Id => _dataObject.Id;

        public IPerson Initiator => FindPerson("initiator");

        public IPerson Executor => FindPerson("executor");

        public DateTime Created => _dataObject.Created;

        public IDictionary<string, object> Attributes => _dataObject.Attributes;

        public ReadOnlyCollection<Guid> Children => _dataObject.Children;

        public ReadOnlyCollection<Guid> InitiatorAttachments => _dataObject.RelatedTaskInitiatorAttachments;

        public ReadOnlyCollection<Guid> ExecutorAttachments => _dataObject.RelatedTaskExecutorAttachments;

        public State State => default(State);

        public DataState DataState => _dataObject.State;

        public string Title => Get<string>("title");

        public string Description => Get<string>("description");

        public DateTime DeadlineDate => Get<DateTime?>("deadlineDate") ?? DateTime.MaxValue;

        public DateTime DateOfAssignment => Get<DateTime?>("dateOfAssignment") ?? Created;

        public DateTime? DateOfCompletion => Get<DateTime?>("dateOfCompletion");

        public DateTime? DateOfStart => Get<DateTime?>("dateOfStart");

        public string DisplayTitle => Title ?? _dataObject.DisplayName;

        public bool IsAgreementTask => false;

        public SynchronizationState SynchronizationState => _dataObject.SynchronizationState;

        public Guid ChatId => Guid.Empty;

        public bool IsVersion => false;

        public IEnumerable<IOrganisationUnit> Auditors =>
            (Get<int[]>("auditors") ?? new int[0]).Select(id => _client.OrganisationUnits.FirstOrDefault(u => u.Id == id)).Where(u => u != null).ToList();

        public ReadOnlyCollection<string> Tags => new List<string>().AsReadOnly();

        public TaskKind Kind => default(TaskKind);

        public IDataObject ToDataObject()
        {
            return _dataObject;
        }

        private T Get<T>(string name)
        {
            return _dataObject.Attributes.TryGetValue(name, out var value) && value is T typed ? typed : default(T);
        }

        private IPerson FindPerson(string attributeName)
        {
            var positions = Get<int[]>(attributeName);
            return positions == null || positions.Length == 0 ? null : _client.FindPersonByPosition(positions[0]);
        }
    }

    /// <summary>
    /// Edits tasks through the task API; the changes are made on Apply like those of the object modifier.
    /// </summary>
    public class TaskModifier : ITaskModifier
    {
        private readonly PilotClient _client;
        private readonly ObjectModifier _modifier;

        public TaskModifier(PilotClient client)
        {
            _client = client;
            _modifier = new ObjectModifier(client);
        }

        public ITaskBuilder EditTask(ITaskObject task)
        {
            return new TaskBuilder(_modifier.Edit(_client.GetSnapshot(task.Id)));
        }

        public void Apply()
        {
            _modifier.Apply();
        }
    }

    public class TaskBuilder : ITaskBuilder
    {
        private readonly IObjectBuilder _builder;

        internal TaskBuilder(IObjectBuilder builder)
        {
            _builder = builder;
        }

        public ITaskBuilder SetAttribute(string name, string value)
        {
            _builder.SetAttribute(name, value);
            return this;
        }

        public ITaskBuilder SetAttribute(string name, DateTime value)
        {
            _builder.SetAttribute(name, value);
            return this;
        }
    }
}
