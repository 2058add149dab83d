// Stand-in for the Pilot-ICE client (a host program): read access to its in-memory database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    public class ObjectsRepository : IObjectsRepository
    {
        /// <summary>
        /// What GetType gives for a name that no type has.
        /// </summary>
        private static readonly ObjectType MissingType = new ObjectType(-1, string.Empty, string.Empty, false, false, new TypeAttribute[0]);

        private readonly PilotClient _client;

        public ObjectsRepository(PilotClient client)
        {
            _client = client;
        }

        public IObservable<IDataObject> SubscribeObjects(IEnumerable<Guid> ids)
        {
            return new Observable<IDataObject>(observer => _client.Observe(ids, observer.OnNext));
        }

        public IObservable<ITaskObject> SubscribeTasks(IEnumerable<Guid> ids)
        {
            return new Observable<ITaskObject>(observer => _client.Observe(ids, o => observer.OnNext(o.ToTaskObject())));
        }

        /// <summary>
        /// The type of that name, ignoring case; for an unknown name a type with id -1 and no name.
        /// </summary>
        public IType GetType(string name)
        {
            return _client.Types.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)) ?? MissingType;
        }

        public IEnumerable<IPerson> GetPeople()
        {
            return _client.People.ToList();
        }

        public IPerson GetPerson(int id)
        {
            return _client.People.FirstOrDefault(p => p.Id == id);
        }

        public IPerson GetCurrentPerson()
        {
            return _client.CurrentPerson;
        }

        public IEnumerable<IOrganisationUnit> GetOrganisationUnits()
        {
            return _client.OrganisationUnits.ToList();
        }

        public IOrganisationUnit GetOrganisationUnit(int id)
        {
            return _client.OrganisationUnits.FirstOrDefault(u => u.Id == id);
        }

        public IEnumerable<IUserState> GetUserStates()
        {
            return _client.UserStates.ToList();
        }

        public IEnumerable<IUserStateMachine> GetUserStateMachines()
        {
            return _client.UserStateMachines.ToList();
        }

        public string GetStoragePath()
        {
            return _client.StoragePath;
        }

        /// <summary>
        /// The folder of the object in the local storage, or null when there is no such object.
        /// </summary>
        public string GetStoragePath(Guid projectId)
        {
            lock (_client.Sync)
            {
                return _client.Records.ContainsKey(projectId) ? GetStoragePathOf(projectId) : null;
            }
        }

        /// <summary>
        /// For each path, the object stored there, or none.
        /// </summary>
        public IEnumerable<IStorageDataObject> GetStorageObjects(IEnumerable<string> absolutePaths)
        {
            lock (_client.Sync)
            {
                var byPath = _client.Records.Values.OrderBy(r => r.Sequence).Select(r => r.Id)
                    .Where(id => id != SystemObjectIds.RootObjectId)
                    .GroupBy(id => Path.GetFullPath(GetStoragePathOf(id)), StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
                return absolutePaths.Select(path => new StorageDataObject(path,
                        byPath.TryGetValue(Path.GetFullPath(path), out var id) ? _client.Snapshot(id) : null))
                    .ToList();
            }
        }

        /// <summary>
        /// The storage path of an object: the names of its ancestors below the root, then its own. Call under Sync.
        /// </summary>
        private string GetStoragePathOf(Guid id)
        {
            var names = new List<string>();
            while (id != SystemObjectIds.RootObjectId && _client.Records.TryGetValue(id, out var record))
            {
                names.Insert(0, _client.Snapshot(id).DisplayName);
                id = record.ParentId;
            }

            return Path.Combine(new[] { _client.StoragePath }.Concat(names).ToArray());
        }
    }
}
