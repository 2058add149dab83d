// Stand-in for the Pilot-ICE client (a host program): the database configuration it keeps in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// An object type of the configuration.
    /// </summary>
    public class ObjectType : IType
    {
        internal ObjectType(int id, string name, string title, bool isProject, bool hasFiles, IEnumerable<TypeAttribute> attributes)
        {
            Id = id;
            Name = name;
            Title = title ?? name;
            Sort = id;
            IsProject = isProject;
            HasFiles = hasFiles;
            Attributes = new ReadOnlyCollection<IAttribute>(attributes.Cast<IAttribute>().ToList());
            Children = new ReadOnlyCollection<int>(new List<int>());
        }

        public int Id { get; }

        public string Name { get; }

        public string Title { get; }

        public int Sort { get; }

        public bool HasFiles { get; }

        /// <summary>
        /// Ids of the types that objects of this type may hold (none is restricted here).
        /// </summary>
        public ReadOnlyCollection<int> Children { get; }

        public ReadOnlyCollection<IAttribute> Attributes { get; }

        public IEnumerable<IAttribute> DisplayAttributes => Attributes.Where(a => !a.IsService);

        public byte[] SvgIcon => null;

        public bool IsMountable => IsProject;

        public TypeKind Kind => default(TypeKind);

        public bool IsDeleted => false;

        public bool IsService => false;

        public bool IsProject { get; }
    }

    /// <summary>
    /// An attribute that a type declares.
    /// </summary>
    public class TypeAttribute : IAttribute
    {
        /// <param name="configuration">For a state attribute, the id of its state machine.</param>
        public TypeAttribute(string name, string title = null, string configuration = null, bool isService = false)
        {
            Name = name;
            Title = title ?? name;
            Configuration = configuration;
            IsService = isService;
        }

        public string Name { get; }

        public string Title { get; }

        public bool IsObligatory => false;

        public int DisplaySortOrder => 0;

        public bool ShowInObjectsExplorer => !IsService;

        public bool IsService { get; }

        public string Configuration { get; }

        public int DisplayHeight => 1;

        public AttributeType Type => default(AttributeType);

        public bool InGroup => false;

        public bool IsUnique => false;

        public AttributeUniquenessType UniquenessType => default(AttributeUniquenessType);
    }

    /// <summary>
    /// A department or a position of the organisation structure.
    /// </summary>
    public class OrganisationUnit : IOrganisationUnit, IOrganisationUnitPersons
    {
        private readonly PilotClient _client;
        private readonly List<int> _children = new List<int>();

        internal OrganisationUnit(PilotClient client, int id, string title, bool isPosition, bool isChief)
        {
            _client = client;
            Id = id;
            Title = title;
            IsPosition = isPosition;
            IsChief = isChief;
            Children = new ReadOnlyCollection<int>(_children);
            VicePersons = new List<int>();
        }

        public int Id { get; }

        public string Title { get; }

        public bool IsDeleted { get; set; }

        public ReadOnlyCollection<int> Children { get; }

        public bool IsPosition { get; }

        public bool IsChief { get; }

        /// <summary>
        /// The person who holds this position (the first person, by id, who has it among their positions).
        /// </summary>
        public int Person => _client.People.Where(p => p.Positions.Any(x => x.Position == Id)).Select(p => p.Id).DefaultIfEmpty(-1).First();

        /// <summary>
        /// Ids of the deputies who act for the position's person while that person is inactive.
        /// </summary>
        public List<int> VicePersons { get; }

        IEnumerable<int> IOrganisationUnitPersons.VicePersons => VicePersons;

        internal void AddChild(int id)
        {
            _children.Add(id);
        }
    }

    /// <summary>
    /// A person (user) and the positions the person holds, the first being the main one.
    /// </summary>
    public class Person : IPerson, IPersonActivity
    {
        internal Person(int id, string login, string displayName, bool isAdmin, IEnumerable<int> positionIds)
        {
            Id = id;
            Login = login;
            DisplayName = displayName;
            ActualName = displayName;
            IsAdmin = isAdmin;
            Positions = new ReadOnlyCollection<IPosition>(positionIds.Select((p, i) => (IPosition)new PersonPosition(i, p)).ToList());
        }

        public int Id { get; }

        public string Login { get; }

        public string DisplayName { get; }

        public ReadOnlyCollection<IPosition> Positions { get; }

        public IPosition MainPosition => Positions.FirstOrDefault();

        public string Comment => string.Empty;

        public string Sid => string.Empty;

        public bool IsDeleted { get; set; }

        public bool IsAdmin { get; }

        public string ActualName { get; }

        /// <summary>
        /// An inactive (absent) person is replaced by the deputies of the person's positions.
        /// </summary>
        public bool IsInactive { get; set; }
    }

    public class PersonPosition : IPosition
    {
        public PersonPosition(int order, int position)
        {
            Order = order;
            Position = position;
        }

        public int Order { get; }

        public int Position { get; }
    }

    /// <summary>
    /// A state that state attributes can take.
    /// </summary>
    public class UserState : IUserState
    {
        internal UserState(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }

        public string Name { get; }
    }

    /// <summary>
    /// The transitions allowed between user states.
    /// </summary>
    public class UserStateMachine : IUserStateMachine
    {
        private readonly Dictionary<Guid, List<ITransition>> _transitions = new Dictionary<Guid, List<ITransition>>();

        internal UserStateMachine(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public IDictionary<Guid, IEnumerable<ITransition>> StateTransitions =>
            _transitions.ToDictionary(p => p.Key, p => (IEnumerable<ITransition>)p.Value.AsReadOnly());

        /// <param name="availableFor">Roles (such as "&amp;initiator") that may make the transition; none means anyone.</param>
        public void AddTransition(Guid stateFrom, Guid stateTo, params string[] availableFor)
        {
            if (!_transitions.TryGetValue(stateFrom, out var list))
            {
                _transitions[stateFrom] = list = new List<ITransition>();
            }

            list.Add(new Transition(stateTo, availableFor));
        }
    }

    public class Transition : ITransition
    {
        internal Transition(Guid stateTo, IEnumerable<string> availableFor)
        {
            StateTo = stateTo;
            AvailableForPositionsSource = availableFor.ToList().AsReadOnly();
        }

        public Guid StateTo { get; }

        public IEnumerable<string> AvailableForPositionsSource { get; }
    }
}
