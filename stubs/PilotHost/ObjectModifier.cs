// Stand-in for the Pilot-ICE client (a host program): the modifier that changes its in-memory objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// Collects creations, edits, moves, links and deletions, and makes them all on Apply, in the order
    /// they were asked for; then the subscribers of the changed objects receive them.
    /// </summary>
    public class ObjectModifier : IObjectModifier
    {
        private readonly PilotClient _client;
        private readonly List<Action<ISet<Guid>>> _pending = new List<Action<ISet<Guid>>>();

        public ObjectModifier(PilotClient client)
        {
            _client = client;
        }

        public IObjectBuilder Create(IDataObject parent, IType type)
        {
            return Create(parent?.Id ?? Guid.Empty, type);
        }

        /// <param name="parentId">The parent; Guid.Empty for an object without one (such as a task).</param>
        public IObjectBuilder Create(Guid parentId, IType type)
        {
            return CreateById(Guid.NewGuid(), parentId, type);
        }

        public IObjectBuilder CreateById(Guid id, Guid parentId, IType type)
        {
            var person = _client.CurrentPerson;
            var record = new ObjectRecord
            {
                Id = id,
                ParentId = parentId,
                Type = type,
                Created = DateTime.Now,
                Creator = person,
                StateInfo = new StateInfo(ObjectState.Alive, DateTime.Now, person?.Id ?? 0, person?.MainPosition?.Position ?? 0)
            };
            DataObject dataObject;
            lock (_client.Sync)
            {
                dataObject = new DataObject(_client, record, _client.Records);
            }

            var builder = new ObjectBuilder(_client, dataObject);
            Add(changed =>
            {
                if (_client.Records.ContainsKey(id))
                {
                    throw new InvalidOperationException($"Object {id} already exists.");
                }

                if (parentId != Guid.Empty)
                {
                    var parent = GetRecord(parentId);
                    parent.Children.Add(id);
                    // The parent's inheritable rights pass to the new object.
                    record.Access.AddRange(parent.Access.Where(a => a.Access.IsInheritable).Select(a =>
                        new AccessRecord(a.OrgUnitId, new Access(a.Access.AccessLevel, a.Access.ValidThrough, true, true), a.RecordOwner, a.InheritanceSource)));
                    changed.Add(parentId);
                }

                record.Sequence = _client.NextSequence();
                _client.Records[id] = record;
                builder.ApplyTo(record);
                changed.Add(id);
            });
            return builder;
        }

        public IObjectBuilder Edit(IDataObject obj)
        {
            var builder = new ObjectBuilder(_client, _client.GetSnapshot(obj.Id));
            Add(changed =>
            {
                builder.ApplyTo(GetRecord(obj.Id));
                changed.Add(obj.Id);
            });
            return builder;
        }

        /// <summary>
        /// Removes the object and everything below it.
        /// </summary>
        public void Delete(IDataObject obj)
        {
            Add(changed =>
            {
                var record = GetRecord(obj.Id);
                if (_client.Records.TryGetValue(record.ParentId, out var parent))
                {
                    parent.Children.Remove(record.Id);
                    changed.Add(parent.Id);
                }

                var removed = new Stack<Guid>(new[] { record.Id });
                while (removed.Count > 0)
                {
                    var id = removed.Pop();
                    if (_client.Records.TryGetValue(id, out var child))
                    {
                        child.Children.ForEach(removed.Push);
                        child.Files.ForEach(f => _client.FileBodies.Remove(f.Id));
                        _client.Records.Remove(id);
                        changed.Add(id);
                    }
                }
            });
        }

        public void Move(IDataObject obj, IDataObject newParent)
        {
            Add(changed =>
            {
                var record = GetRecord(obj.Id);
                var parent = GetRecord(newParent.Id);
                if (_client.Records.TryGetValue(record.ParentId, out var oldParent))
                {
                    oldParent.Children.Remove(record.Id);
                    changed.Add(oldParent.Id);
                }

                parent.Children.Add(record.Id);
                record.ParentId = parent.Id;
                changed.Add(parent.Id);
                changed.Add(record.Id);
            });
        }

        /// <summary>
        /// The object that <paramref name="counterRelation"/> points at gets <paramref name="relation"/>,
        /// and the object that <paramref name="relation"/> points at (when there is one) gets <paramref name="counterRelation"/>.
        /// </summary>
        public void CreateLink(IRelation relation, IRelation counterRelation)
        {
            var first = Copy(relation);
            var second = Copy(counterRelation);
            Add(changed =>
            {
                GetRecord(second.TargetId).Relations.Add(first);
                changed.Add(second.TargetId);
                if (_client.Records.TryGetValue(first.TargetId, out var target))
                {
                    target.Relations.Add(second);
                    changed.Add(target.Id);
                }
            });
        }

        /// <summary>
        /// Removes the relation from the object, and its counterpart (the same relation id) from the object it points at.
        /// </summary>
        public void RemoveLink(IDataObject obj, IRelation relation)
        {
            Add(changed =>
            {
                GetRecord(obj.Id).Relations.RemoveAll(r => r.Id == relation.Id);
                changed.Add(obj.Id);
                if (_client.Records.TryGetValue(relation.TargetId, out var target))
                {
                    target.Relations.RemoveAll(r => r.Id == relation.Id);
                    changed.Add(target.Id);
                }
            });
        }

        public void Apply()
        {
            var changed = new HashSet<Guid>();
            try
            {
                lock (_client.Sync)
                {
                    List<Action<ISet<Guid>>> pending;
                    lock (_pending)
                    {
                        pending = _pending.ToList();
                        _pending.Clear();
                    }

                    pending.ForEach(change => change(changed));
                }
            }
            finally
            {
                _client.Notify(changed);
            }
        }

        private void Add(Action<ISet<Guid>> change)
        {
            lock (_pending)
            {
                _pending.Add(change);
            }
        }

        private ObjectRecord GetRecord(Guid id)
        {
            if (!_client.Records.TryGetValue(id, out var record))
            {
                throw new ArgumentException($"Object {id} does not exist.");
            }

            return record;
        }

        private static Relation Copy(IRelation relation)
        {
            return new Relation { Id = relation.Id, TargetId = relation.TargetId, Type = relation.Type, Name = relation.Name };
        }
    }

    /// <summary>
    /// Pending changes to one object; the modifier makes them on Apply.
    /// </summary>
    public class ObjectBuilder : IObjectBuilder
    {
        private readonly PilotClient _client;
        private readonly List<Action<ObjectRecord>> _changes = new List<Action<ObjectRecord>>();
        private bool _filesChanged;

        internal ObjectBuilder(PilotClient client, DataObject dataObject)
        {
            _client = client;
            DataObject = dataObject;
        }

        public IDataObject DataObject { get; }

        public IObjectBuilder SetAttribute(string name, string value)
        {
            return Set(name, value);
        }

        /// <summary>
        /// Integers are kept (and read back) as long.
        /// </summary>
        public IObjectBuilder SetAttribute(string name, int value)
        {
            return Set(name, (long)value);
        }

        public IObjectBuilder SetAttribute(string name, double value)
        {
            return Set(name, value);
        }

        public IObjectBuilder SetAttribute(string name, decimal value)
        {
            return Set(name, value);
        }

        public IObjectBuilder SetAttribute(string name, DateTime value)
        {
            return Set(name, value);
        }

        public IObjectBuilder SetAttribute(string name, Guid value)
        {
            return Set(name, value);
        }

        public IObjectBuilder SetAttribute(string name, int[] value)
        {
            return Set(name, value.ToArray());
        }

        public IObjectBuilder RemoveAttribute(string name)
        {
            return Change(record => record.Attributes.Remove(name));
        }

        /// <summary>
        /// The stream is read now; the file is added on Apply.
        /// </summary>
        public IObjectBuilder AddFile(string name, Stream stream, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime)
        {
            byte[] body;
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                body = memory.ToArray();
            }

            string md5;
            using (var hash = MD5.Create())
            {
                md5 = BitConverter.ToString(hash.ComputeHash(body)).Replace("-", string.Empty).ToLowerInvariant();
            }

            var file = new DataFile(Guid.NewGuid(), name, body.Length, md5, creationTime, lastAccessTime, lastWriteTime);
            return ChangeFiles(record =>
            {
                _client.FileBodies[file.Id] = body;
                record.Files.Add(file);
            });
        }

        public IObjectBuilder RemoveFile(Guid fileId)
        {
            return ChangeFiles(record =>
            {
                record.Files.RemoveAll(f => f.Id == fileId);
            });
        }

        /// <summary>
        /// Gives the organisation unit the access, replacing its own record (records inherited from a parent stay).
        /// </summary>
        public IObjectBuilder SetAccessRights(int positionId, AccessLevel level, DateTime validThrough, bool isInheritable)
        {
            return Change(record =>
            {
                record.Access.RemoveAll(a => a.OrgUnitId == positionId && !a.Access.IsInherited);
                record.Access.Add(new AccessRecord(positionId, new Access(level, validThrough, isInheritable, false),
                    _client.CurrentPerson?.MainPosition?.Position ?? 0, record.Id));
            });
        }

        internal void ApplyTo(ObjectRecord record)
        {
            // The files as they were before this change of them become a previous version.
            if (_filesChanged && record.Files.Count > 0)
            {
                record.PreviousFileSnapshots.Add(new FilesSnapshot(record.Files));
            }

            _changes.ForEach(change => change(record));
        }

        private IObjectBuilder Set(string name, object value)
        {
            return Change(record => record.Attributes[name] = value);
        }

        private IObjectBuilder ChangeFiles(Action<ObjectRecord> change)
        {
            _filesChanged = true;
            return Change(change);
        }

        private IObjectBuilder Change(Action<ObjectRecord> change)
        {
            _changes.Add(change);
            return this;
        }
    }
}
