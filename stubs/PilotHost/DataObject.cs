// Stand-in for the Pilot-ICE client (a host program): the objects it keeps in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// The stored, changeable state of one object; only the modifier changes it, on Apply.
    /// </summary>
    internal class ObjectRecord
    {
        public Guid Id;
        public Guid ParentId;
        public IType Type;
        public DateTime Created;
        public IPerson Creator;
        public long Sequence;
        public Dictionary<string, object> Attributes = new Dictionary<string, object>();
        public List<Guid> Children = new List<Guid>();
        public List<IFile> Files = new List<IFile>();
        public List<FilesSnapshot> PreviousFileSnapshots = new List<FilesSnapshot>();
        public List<IRelation> Relations = new List<IRelation>();
        public List<IAccessRecord> Access = new List<IAccessRecord>();
        public StateInfo StateInfo;
    }

    /// <summary>
    /// An object as it was when it was read: later changes give a new DataObject.
    /// </summary>
    public class DataObject : IDataObject
    {
        private static readonly ReadOnlyCollection<Guid> NoIds = new ReadOnlyCollection<Guid>(new List<Guid>());

        private readonly PilotClient _client;

        internal DataObject(PilotClient client, ObjectRecord record, IDictionary<Guid, ObjectRecord> records)
        {
            _client = client;
            Id = record.Id;
            ParentId = record.ParentId;
            Created = record.Created;
            Type = record.Type;
            Creator = record.Creator;
            Sequence = record.Sequence;
            Attributes = new ReadOnlyDictionary<string, object>(new Dictionary<string, object>(record.Attributes));
            Children = record.Children.ToList().AsReadOnly();
            Relations = record.Relations.ToList().AsReadOnly();
            TypesByChildren = new ReadOnlyDictionary<Guid, int>(record.Children.Where(records.ContainsKey).ToDictionary(c => c, c => records[c].Type.Id));
            State = DataState.Alive;
            ObjectStateInfo = record.StateInfo;
            Files = record.Files.ToList().AsReadOnly();
            ActualFileSnapshot = new FilesSnapshot(record.Files);
            PreviousFileSnapshots = record.PreviousFileSnapshots.Cast<IFilesSnapshot>().ToList().AsReadOnly();
            Access2 = record.Access.ToList().AsReadOnly();
            Access = new ReadOnlyDictionary<int, IAccess>(Access2.GroupBy(a => a.OrgUnitId).ToDictionary(g => g.Key, g => g.Last().Access));
            DisplayName = new[] { "Name", "name", "title" }.Select(n => record.Attributes.TryGetValue(n, out var v) ? v as string : null)
                              .FirstOrDefault(n => !string.IsNullOrEmpty(n)) ?? Type?.Title ?? string.Empty;
        }

        /// <summary>
        /// What a subscriber receives for an id that names no object: the object is gone.
        /// </summary>
        internal DataObject(PilotClient client, Guid id)
        {
            _client = client;
            Id = id;
            Attributes = new ReadOnlyDictionary<string, object>(new Dictionary<string, object>());
            Children = NoIds;
            Relations = new List<IRelation>().AsReadOnly();
            TypesByChildren = new ReadOnlyDictionary<Guid, int>(new Dictionary<Guid, int>());
            State = DataState.Deleted;
            ObjectStateInfo = new StateInfo(ObjectState.Alive, default(DateTime), 0, 0);
            Files = new List<IFile>().AsReadOnly();
            PreviousFileSnapshots = new List<IFilesSnapshot>().AsReadOnly();
            Access2 = new List<IAccessRecord>().AsReadOnly();
            Access = new ReadOnlyDictionary<int, IAccess>(new Dictionary<int, IAccess>());
            DisplayName = string.Empty;
        }

        internal long Sequence { get; }

        public Guid Id { get; }

        public Guid ParentId { get; }

        public DateTime Created { get; }

        public IDictionary<string, object> Attributes { get; }

        public string DisplayName { get; }

        public IType Type { get; }

        public IPerson Creator { get; }

        public ReadOnlyCollection<Guid> Children { get; }

        public ReadOnlyCollection<Guid> RelatedSourceFiles => NoIds;

        public ReadOnlyCollection<Guid> RelatedTaskInitiatorAttachments => NoIds;

        public ReadOnlyCollection<Guid> RelatedTaskExecutorAttachments => NoIds;

        public ReadOnlyCollection<Guid> RelatedTaskMessageAttachments => NoIds;

        public ReadOnlyCollection<IRelation> Relations { get; }

        /// <summary>
        /// The type id of each child.
        /// </summary>
        public IDictionary<Guid, int> TypesByChildren { get; }

        public DataState State { get; }

        public IStateInfo ObjectStateInfo { get; }

        public SynchronizationState SynchronizationState => SynchronizationState.Synchronized;

        public ReadOnlyCollection<IFile> Files { get; }

        public IDictionary<int, IAccess> Access { get; }

        public ReadOnlyCollection<IAccessRecord> Access2 { get; }

        public bool IsSecret => false;

        public bool IsDeleted => State == DataState.Deleted;

        public bool IsInRecycleBin => false;

        public IFilesSnapshot ActualFileSnapshot { get; }

        public ReadOnlyCollection<IFilesSnapshot> PreviousFileSnapshots { get; }

        public ReadOnlyCollection<int> Subscribers => new List<int>().AsReadOnly();

        /// <summary>
        /// No object is locked here.
        /// </summary>
        public ILockInfo LockInfo => null;

        public ITaskObject ToTaskObject()
        {
            return new TaskObject(_client, this);
        }
    }
}
