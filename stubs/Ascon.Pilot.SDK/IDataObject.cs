// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// An object of the Pilot database: its type, attributes, children, files and access table.
    /// </summary>
    public interface IDataObject
    {
        Guid Id { get; }

        Guid ParentId { get; }

        DateTime Created { get; }

        IDictionary<string, object> Attributes { get; }

        string DisplayName { get; }

        IType Type { get; }

        IPerson Creator { get; }

        ReadOnlyCollection<Guid> Children { get; }

        ReadOnlyCollection<Guid> RelatedSourceFiles { get; }

        ReadOnlyCollection<Guid> RelatedTaskInitiatorAttachments { get; }

        ReadOnlyCollection<Guid> RelatedTaskExecutorAttachments { get; }

        ReadOnlyCollection<Guid> RelatedTaskMessageAttachments { get; }

        ReadOnlyCollection<IRelation> Relations { get; }

        IDictionary<Guid, int> TypesByChildren { get; }

        [Obsolete]
        DataState State { get; }

        IStateInfo ObjectStateInfo { get; }

        SynchronizationState SynchronizationState { get; }

        ReadOnlyCollection<IFile> Files { get; }

        [Obsolete]
        IDictionary<int, IAccess> Access { get; }

        ReadOnlyCollection<IAccessRecord> Access2 { get; }

        bool IsSecret { get; }

        bool IsDeleted { get; }

        bool IsInRecycleBin { get; }

        IFilesSnapshot ActualFileSnapshot { get; }

        ReadOnlyCollection<IFilesSnapshot> PreviousFileSnapshots { get; }

        ReadOnlyCollection<int> Subscribers { get; }

        ILockInfo LockInfo { get; }

        ITaskObject ToTaskObject();
    }

    /// <summary>
    /// An object type of the database configuration.
    /// </summary>
    public interface IType
    {
        int Id { get; }

        string Name { get; }

        string Title { get; }

        int Sort { get; }

        bool HasFiles { get; }

        ReadOnlyCollection<int> Children { get; }

        ReadOnlyCollection<IAttribute> Attributes { get; }

        IEnumerable<IAttribute> DisplayAttributes { get; }

        byte[] SvgIcon { get; }

        bool IsMountable { get; }

        TypeKind Kind { get; }

        bool IsDeleted { get; }

        bool IsService { get; }

        bool IsProject { get; }
    }

    /// <summary>
    /// An attribute declared by a type.
    /// </summary>
    public interface IAttribute
    {
        string Name { get; }

        string Title { get; }

        bool IsObligatory { get; }

        int DisplaySortOrder { get; }

        bool ShowInObjectsExplorer { get; }

        bool IsService { get; }

        /// <summary>
        /// Raw configuration text; for a state attribute, the id of its state machine.
        /// </summary>
        string Configuration { get; }

        int DisplayHeight { get; }

        AttributeType Type { get; }

        bool InGroup { get; }

        bool IsUnique { get; }

        AttributeUniquenessType UniquenessType { get; }
    }

    /// <summary>
    /// A file of an object.
    /// </summary>
    public interface IFile
    {
        Guid Id { get; }

        long Size { get; }

        string Md5 { get; }

        string Name { get; }

        DateTime Modified { get; }

        DateTime Created { get; }

        DateTime Accessed { get; }

        ReadOnlyCollection<ISignature> Signatures { get; }
    }

    /// <summary>
    /// A set of files of an object at one version.
    /// </summary>
    public interface IFilesSnapshot
    {
    }

    public interface ISignature
    {
        Guid Id { get; }

        Guid DatabaseId { get; }

        int PositionId { get; }

        string Role { get; }

        string Sign { get; }

        string RequestedSigner { get; }

        Guid ObjectId { get; }
    }

    public interface IAccess
    {
        AccessLevel AccessLevel { get; }

        DateTime ValidThrough { get; }

        bool IsInheritable { get; }

        bool IsInherited { get; }
    }

    /// <summary>
    /// A row of an object's access table.
    /// </summary>
    public interface IAccessRecord
    {
        int OrgUnitId { get; }

        IAccess Access { get; }

        int RecordOwner { get; }

        Guid InheritanceSource { get; }
    }

    /// <summary>
    /// The life-cycle stage of an object and who set it.
    /// </summary>
    public interface IStateInfo
    {
        ObjectState State { get; }

        DateTime Date { get; }

        int PersonId { get; }

        int PositionId { get; }
    }

    public interface ILockInfo
    {
    }

    /// <summary>
    /// A link from an object to another object.
    /// </summary>
    public interface IRelation
    {
        Guid Id { get; }

        Guid TargetId { get; }

        ObjectRelationType Type { get; }

        string Name { get; }
    }

    /// <summary>
    /// A relation built by the caller before it is linked through the modifier.
    /// </summary>
    public class Relation : IRelation
    {
        public Guid Id { get; set; }

        public Guid TargetId { get; set; }

        public ObjectRelationType Type { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// A file of the local storage folder and the object it belongs to.
    /// </summary>
    public interface IStorageDataObject
    {
        string Path { get; }

        IDataObject DataObject { get; }
    }
}
