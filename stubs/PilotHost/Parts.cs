// Stand-in for the Pilot-ICE client (a host program): files, access records and stages of its objects.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// A file of an object; its body is kept by the client and read through the file provider.
    /// </summary>
    public class DataFile : IFile
    {
        internal DataFile(Guid id, string name, long size, string md5, DateTime created, DateTime accessed, DateTime modified)
        {
            Id = id;
            Name = name;
            Size = size;
            Md5 = md5;
            Created = created;
            Accessed = accessed;
            Modified = modified;
            Signatures = new List<ISignature>().AsReadOnly();
        }

        public Guid Id { get; }

        public long Size { get; }

        public string Md5 { get; }

        public string Name { get; }

        public DateTime Modified { get; }

        public DateTime Created { get; }

        public DateTime Accessed { get; }

        public ReadOnlyCollection<ISignature> Signatures { get; }
    }

    /// <summary>
    /// The files an object had at one version.
    /// </summary>
    public class FilesSnapshot : IFilesSnapshot
    {
        internal FilesSnapshot(IEnumerable<IFile> files)
        {
            Files = files.ToList().AsReadOnly();
        }

        public ReadOnlyCollection<IFile> Files { get; }
    }

    public class Access : IAccess
    {
        internal Access(AccessLevel accessLevel, DateTime validThrough, bool isInheritable, bool isInherited)
        {
            AccessLevel = accessLevel;
            ValidThrough = validThrough;
            IsInheritable = isInheritable;
            IsInherited = isInherited;
        }

        public AccessLevel AccessLevel { get; }

        public DateTime ValidThrough { get; }

        public bool IsInheritable { get; }

        public bool IsInherited { get; }
    }

    public class AccessRecord : IAccessRecord
    {
        internal AccessRecord(int orgUnitId, IAccess access, int recordOwner, Guid inheritanceSource)
        {
            OrgUnitId = orgUnitId;
            Access = access;
            RecordOwner = recordOwner;
            InheritanceSource = inheritanceSource;
        }

        public int OrgUnitId { get; }

        public IAccess Access { get; }

        /// <summary>
        /// The position that granted the access.
        /// </summary>
        public int RecordOwner { get; }

        /// <summary>
        /// The object whose access table the record comes from.
        /// </summary>
        public Guid InheritanceSource { get; }
    }

    public class StateInfo : IStateInfo
    {
        internal StateInfo(ObjectState state, DateTime date, int personId, int positionId)
        {
            State = state;
            Date = date;
            PersonId = personId;
            PositionId = positionId;
        }

        public ObjectState State { get; }

        public DateTime Date { get; }

        public int PersonId { get; }

        public int PositionId { get; }
    }

    /// <summary>
    /// A path of the local storage folder and the object stored there (null when none is).
    /// </summary>
    public class StorageDataObject : IStorageDataObject
    {
        internal StorageDataObject(string path, IDataObject dataObject)
        {
            Path = path;
            DataObject = dataObject;
        }

        public string Path { get; }

        public IDataObject DataObject { get; }
    }
}
