// Stand-in for the Pilot-ICE client (a host program): an in-memory client with the services that plug-ins import.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// A plain in-memory Pilot-ICE client. It keeps the database configuration (types, organisation
    /// structure, people, user states) and the objects with their attributes, children, files and access;
    /// the objects change only through <see cref="Modifier"/> (or <see cref="TaskModifier"/>) when applied.
    /// </summary>
    public class PilotClient
    {
        private readonly List<ObjectType> _types = new List<ObjectType>();
        private readonly List<OrganisationUnit> _organisationUnits = new List<OrganisationUnit>();
        private readonly List<Person> _people = new List<Person>();
        private readonly List<UserState> _userStates = new List<UserState>();
        private readonly List<UserStateMachine> _userStateMachines = new List<UserStateMachine>();
        private readonly List<Observer> _observers = new List<Observer>();
        private long _sequence;

        public PilotClient()
        {
            StoragePath = Path.Combine(Path.GetTempPath(), "PilotStorage");
            AddUserState("none", SystemStates.TASK_NONE_STATE_ID);

            var rootType = AddType("Root");
            Records[SystemObjectIds.RootObjectId] = new ObjectRecord
            {
                Id = SystemObjectIds.RootObjectId,
                Type = rootType,
                Created = DateTime.Now,
                Sequence = NextSequence(),
                StateInfo = new StateInfo(ObjectState.Alive, DateTime.Now, 0, 0)
            };

            EventAggregator = new EventAggregator();
            Repository = new ObjectsRepository(this);
            Modifier = new ObjectModifier(this);
            TaskModifier = new TaskModifier(this);
            FileProvider = new FileProvider(this);
            SearchService = new SearchService(this);
            TabServiceProvider = new TabServiceProvider(EventAggregator);
            DialogService = new PilotDialogService(this);
            LicenseManager = new LicenseManager();
        }

        #region Services

        public ObjectsRepository Repository { get; }

        public ObjectModifier Modifier { get; }

        public TaskModifier TaskModifier { get; }

        public FileProvider FileProvider { get; }

        public SearchService SearchService { get; }

        public TabServiceProvider TabServiceProvider { get; }

        public EventAggregator EventAggregator { get; }

        public PilotDialogService DialogService { get; }

        public LicenseManager LicenseManager { get; }

        #endregion

        #region Configuration

        public IReadOnlyList<ObjectType> Types => _types;

        public IReadOnlyList<OrganisationUnit> OrganisationUnits => _organisationUnits;

        public IReadOnlyList<Person> People => _people;

        public IReadOnlyList<UserState> UserStates => _userStates;

        public IReadOnlyList<UserStateMachine> UserStateMachines => _userStateMachines;

        /// <summary>
        /// The person who works in the client; objects are created in that person's name.
        /// </summary>
        public Person CurrentPerson { get; set; }

        /// <summary>
        /// The local storage folder, in which objects appear as folders and files named after them.
        /// </summary>
        public string StoragePath { get; set; }

        public ObjectType AddType(string name, string title = null, bool isProject = false, bool hasFiles = false, params TypeAttribute[] attributes)
        {
            var type = new ObjectType(_types.Count + 1, name, title, isProject, hasFiles, attributes);
            _types.Add(type);
            return type;
        }

        public OrganisationUnit AddOrganisationUnit(string title, int? parentId = null, bool isPosition = false, bool isChief = false)
        {
            var unit = new OrganisationUnit(this, _organisationUnits.Count + 1, title, isPosition, isChief);
            if (parentId.HasValue)
            {
                _organisationUnits.Single(u => u.Id == parentId.Value).AddChild(unit.Id);
            }

            _organisationUnits.Add(unit);
            return unit;
        }

        /// <param name="positionIds">The positions the person holds, the main one first.</param>
        public Person AddPerson(string login, string displayName, bool isAdmin, params int[] positionIds)
        {
            var person = new Person(_people.Count + 1, login, displayName, isAdmin, positionIds);
            _people.Add(person);
            return person;
        }

        public UserState AddUserState(string name, Guid? id = null)
        {
            var state = new UserState(id ?? Guid.NewGuid(), name);
            _userStates.Add(state);
            return state;
        }

        public UserStateMachine AddUserStateMachine(Guid? id = null)
        {
            var machine = new UserStateMachine(id ?? Guid.NewGuid());
            _userStateMachines.Add(machine);
            return machine;
        }

        #endregion

        #region Store

        internal object Sync { get; } = new object();

        internal Dictionary<Guid, ObjectRecord> Records { get; } = new Dictionary<Guid, ObjectRecord>();

        internal Dictionary<Guid, byte[]> FileBodies { get; } = new Dictionary<Guid, byte[]>();

        internal long NextSequence()
        {
            return ++_sequence;
        }

        /// <summary>
        /// The object as it is now, or the "gone" object for an id that names none. Call under <see cref="Sync"/>.
        /// </summary>
        internal DataObject Snapshot(Guid id)
        {
            return Records.TryGetValue(id, out var record) ? new DataObject(this, record, Records) : new DataObject(this, id);
        }

        internal DataObject GetSnapshot(Guid id)
        {
            lock (Sync)
            {
                return Snapshot(id);
            }
        }

        /// <summary>
        /// Sends <paramref name="onNext"/> the objects as they are now, and again each time they change,
        /// until the returned subscription is disposed.
        /// </summary>
        internal IDisposable Observe(IEnumerable<Guid> ids, Action<DataObject> onNext)
        {
            var idList = ids.ToList();
            var observer = new Observer(this, new HashSet<Guid>(idList), onNext);
            List<DataObject> current;
            lock (Sync)
            {
                _observers.Add(observer);
                current = idList.Select(Snapshot).ToList();
            }

            foreach (var dataObject in current)
            {
                observer.Send(dataObject);
            }

            return observer;
        }

        /// <summary>
        /// Sends the new state of the changed objects to their observers.
        /// </summary>
        internal void Notify(IEnumerable<Guid> changedIds)
        {
            var messages = new List<Tuple<Observer, DataObject>>();
            lock (Sync)
            {
                foreach (var id in changedIds.Distinct())
                {
                    var snapshot = Snapshot(id);
                    messages.AddRange(_observers.Where(o => o.Ids.Contains(id)).Select(o => Tuple.Create(o, snapshot)));
                }
            }

            foreach (var message in messages)
            {
                message.Item1.Send(message.Item2);
            }
        }

        /// <summary>
        /// The person holding a position, or null.
        /// </summary>
        internal IPerson FindPersonByPosition(int positionId)
        {
            return _people.FirstOrDefault(p => p.Positions.Any(x => x.Position == positionId));
        }

        private class Observer : IDisposable
        {
            private readonly PilotClient _client;
            private readonly Action<DataObject> _onNext;
            private bool _disposed;

            public Observer(PilotClient client, HashSet<Guid> ids, Action<DataObject> onNext)
            {
                _client = client;
                Ids = ids;
                _onNext = onNext;
            }

            public HashSet<Guid> Ids { get; }

            public void Send(DataObject dataObject)
            {
                if (!_disposed)
                {
                    _onNext(dataObject);
                }
            }

            public void Dispose()
            {
                _disposed = true;
                lock (_client.Sync)
                {
                    _client._observers.Remove(this);
                }
            }
        }

        #endregion
    }
}
