// Stand-in for the Pilot-ICE client SDK (Ascon.Pilot.SDK), declared from its callers in SYRELIN.
using System;
using System.IO;

namespace Ascon.Pilot.SDK
{
    /// <summary>
    /// Creates, edits, moves, links and deletes objects. Nothing changes until Apply.
    /// </summary>
    public interface IObjectModifier
    {
        IObjectBuilder Create(IDataObject parent, IType type);

        IObjectBuilder Create(Guid parentId, IType type);

        /// <summary>
        /// Creates an object with an id that the caller chose.
        /// </summary>
        IObjectBuilder CreateById(Guid id, Guid parentId, IType type);

        IObjectBuilder Edit(IDataObject obj);

        void Delete(IDataObject obj);

        void Move(IDataObject obj, IDataObject newParent);

        /// <summary>
        /// Links two objects: the relation is added to the source of each side, pointing at the other.
        /// </summary>
        void CreateLink(IRelation relation, IRelation counterRelation);

        void RemoveLink(IDataObject obj, IRelation relation);

        /// <summary>
        /// Applies every pending change of this modifier's builders.
        /// </summary>
        void Apply();
    }

    /// <summary>
    /// Pending changes to one object.
    /// </summary>
    public interface IObjectBuilder
    {
        /// <summary>
        /// The object being built, as it is before Apply (for a new object, its id and type).
        /// </summary>
        IDataObject DataObject { get; }

        IObjectBuilder SetAttribute(string name, string value);

        IObjectBuilder SetAttribute(string name, int value);

        IObjectBuilder SetAttribute(string name, double value);

        IObjectBuilder SetAttribute(string name, decimal value);

        IObjectBuilder SetAttribute(string name, DateTime value);

        IObjectBuilder SetAttribute(string name, Guid value);

        IObjectBuilder SetAttribute(string name, int[] value);

        IObjectBuilder RemoveAttribute(string name);

        IObjectBuilder AddFile(string name, Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime);

        IObjectBuilder RemoveFile(Guid fileId);

        IObjectBuilder SetAccessRights(int positionId, AccessLevel level, DateTime validThrough, bool isInheritable);
    }
}
