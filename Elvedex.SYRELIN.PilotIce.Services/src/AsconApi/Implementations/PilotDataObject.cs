/*
 * Builds a detached copy of an IDataObject. The constructor reads the source's members once and
 * stores them in get-only properties. Nested SDK objects become PilotType, PilotPerson, PilotFile,
 * PilotAccess, PilotAccessRecord and PilotStateInfo copies, Guid lists are wrapped in
 * ReadOnlyCollection, and the two dictionaries go through the static GetCopy and GetAccessCopy
 * helpers, which PilotTaskObject also reuses for its attributes. Most null members stay null
 * rather than becoming empty. Members the constructor does not capture, and conversion to a task,
 * throw NotSupportedException.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Описатель документа
    /// </summary>
    public class PilotDataObject : IDataObject
    {
        /// <summary>
        /// Values are taken from dataObject at construction, so later changes to the source's
        /// scalar values and wrapped nested objects do not show through. A null dataObject throws
        /// on the first assignment.
        /// </summary>
        public PilotDataObject(IDataObject dataObject)
        {
            this.Id = dataObject.Id;
            this.ParentId = dataObject.ParentId;
            this.Created = dataObject.Created;
            // GetCopy makes a new dictionary but keeps the same value objects, so an attribute
            // value that is itself a mutable object is still shared with the source.
            this.Attributes = dataObject.Attributes == null ? null : GetCopy(dataObject.Attributes);
            this.DisplayName = dataObject.DisplayName;
            this.Type = dataObject.Type == null ? null : new PilotType(dataObject.Type);
            this.Creator = dataObject.Creator == null ? null : new PilotPerson(dataObject.Creator);
            // ReadOnlyCollection wraps the list it is given rather than copying it, so later
            // changes to the source list are visible through Children; the same holds for the four
            // Related* collections below.
            this.Children = dataObject.Children == null ? null : new ReadOnlyCollection<Guid>(dataObject.Children);
#pragma warning disable 618
            this.State = dataObject.State;
#pragma warning restore 618
            this.SynchronizationState = dataObject.SynchronizationState;
            // Files and Access2 are built differently: Select(...).ToList() creates a new list of
            // PilotFile or PilotAccessRecord wrappers, so these two collections are real copies
            // fixed at construction time.
            this.Files = dataObject?.Files == null
                ? null
                : new ReadOnlyCollection<IFile>(dataObject.Files.Select(f => (IFile)new PilotFile(f)).ToList());
#pragma warning disable 618

            // ReSharper disable once RedundantCast
            this.Access = dataObject.Access == null
                ? null
                : (IDictionary<int, IAccess>)GetAccessCopy(dataObject.Access);
#pragma warning restore 618
            this.Access2 = dataObject?.Access2 == null
                ? null
                : new ReadOnlyCollection<IAccessRecord>(
                      dataObject.Access2.Select(a => (IAccessRecord)new PilotAccessRecord(a)).ToList());
            this.IsSecret = dataObject.IsSecret;
            
            this.RelatedSourceFiles = dataObject.RelatedSourceFiles == null
                ? null
                : new ReadOnlyCollection<Guid>(dataObject.RelatedSourceFiles);
            this.RelatedTaskInitiatorAttachments = dataObject.RelatedTaskInitiatorAttachments == null
                ? null
                : new ReadOnlyCollection<Guid>(dataObject.RelatedTaskInitiatorAttachments);
            this.RelatedTaskExecutorAttachments = dataObject.RelatedTaskExecutorAttachments == null
                ? null
                : new ReadOnlyCollection<Guid>(dataObject.RelatedTaskExecutorAttachments);
            this.RelatedTaskMessageAttachments = dataObject.RelatedTaskMessageAttachments == null
                ? null
                : new ReadOnlyCollection<Guid>(dataObject.RelatedTaskMessageAttachments);
            // This also goes through the shallow GetCopy, but its values are ints, so the
            // resulting dictionary shares nothing with the source.
            this.TypesByChildren = dataObject.TypesByChildren == null
                ? null
                : GetCopy(dataObject.TypesByChildren);
            this.IsDeleted = dataObject.IsDeleted;
            this.IsInRecycleBin = dataObject.IsInRecycleBin;
            // Unlike the members above, this has no null check. The PilotStateInfo constructor
            // reads stateInfo.State immediately, so a null ObjectStateInfo makes construction
            // throw NullReferenceException.
            this.ObjectStateInfo = new PilotStateInfo(dataObject.ObjectStateInfo);
            // Relations is stored as the source's own collection object, neither wrapped nor
            // copied.
            this.Relations = dataObject.Relations;
        }

        /// <summary>
        /// Конвертация документа в задачу.
        /// </summary>
        /// <returns>Конвертированная задача.</returns>
        public ITaskObject ToTaskObject()
        {
            // Every call throws; this copy offers no conversion to a task object.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Id.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Id родителя.
        /// </summary>
        public Guid ParentId { get; }

        /// <summary>
        /// Дата создания.
        /// </summary>
        public DateTime Created { get; }

        /// <summary>
        /// Атрибуты.
        /// </summary>
        public IDictionary<string, object> Attributes { get; }

        /// <summary>
        /// Название документа.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Тип.
        /// </summary>
        public IType Type { get; }

        /// <summary>
        /// Создатель.
        /// </summary>
        public IPerson Creator { get; }

        /// <summary>
        /// Id дочерних объектов.
        /// </summary>
        public ReadOnlyCollection<Guid> Children { get; }

        /// <summary>
        /// Id связанных вкладок задачи.
        /// </summary>
        public ReadOnlyCollection<Guid> RelatedSourceFiles { get; }

        /// <summary>
        /// Id связанных вкладок задачи с постановщика.
        /// </summary>
        public ReadOnlyCollection<Guid> RelatedTaskInitiatorAttachments { get; }

        /// <summary>
        /// Id связанных вкладок задачи с исполнителя.
        /// </summary>
        public ReadOnlyCollection<Guid> RelatedTaskExecutorAttachments { get; }

        /// <summary>
        /// Id связанных принятых вкладок задачи.
        /// </summary>
        public ReadOnlyCollection<Guid> RelatedTaskMessageAttachments { get; }

        /// <summary>
        /// Связи объекта.
        /// </summary>
        public ReadOnlyCollection<IRelation> Relations { get; }

        /// <summary>
        /// Id типов по дочерним объектам.
        /// </summary>
        public IDictionary<Guid, int> TypesByChildren { get; }

        /// <summary>
        /// Статус документа.
        /// </summary>
        public DataState State { get; }

        /// <summary>
        /// Описывает стадию жизненного цикла.
        /// </summary>
        public IStateInfo ObjectStateInfo { get; }

        /// <summary>
        /// Статус синхронизации.
        /// </summary>
        public SynchronizationState SynchronizationState { get; }

        /// <summary>
        /// Файлы документа.
        /// </summary>
        public ReadOnlyCollection<IFile> Files { get; }

        /// <summary>
        /// Хэш прав доступа.
        /// </summary>
        public IDictionary<int, IAccess> Access { get; }

        /// <summary>
        /// Таблица доступа.
        /// </summary>
        public ReadOnlyCollection<IAccessRecord> Access2 { get; }

        /// <summary>
        /// Секретный ли.
        /// </summary>
        public bool IsSecret { get; }

        /// <summary>
        /// Признак удаления.
        /// </summary>
        public bool IsDeleted { get; }

        /// <summary>
        /// Признак перемещения в корзину.
        /// </summary>
        public bool IsInRecycleBin { get; }

        #region Недоступно для запроса

        /// <summary>
        /// None of these four members is captured by the constructor, and reading any of them
        /// throws. Code that reads every IDataObject property, for example through reflection, must
        /// skip them.
        /// </summary>
        public IFilesSnapshot ActualFileSnapshot => throw new NotSupportedException();

        public ReadOnlyCollection<IFilesSnapshot> PreviousFileSnapshots => throw new NotSupportedException();

        public ReadOnlyCollection<int> Subscribers => throw new NotSupportedException();

        public ILockInfo LockInfo => throw new NotSupportedException();

        #endregion

        #region Private

        /// <summary>
        /// Copies the access hash entry by entry, wrapping each IAccess in a PilotAccess so the
        /// level, expiry date and inheritance flags are fixed at copy time. Keys come from a
        /// dictionary and so are already unique; a null value makes the PilotAccess constructor
        /// throw.
        /// </summary>
        public static IDictionary<int, IAccess> GetAccessCopy(IDictionary<int, IAccess> original)
        {
            var result = new Dictionary<int, IAccess>();
            foreach (var pair in original)
            {
                result.Add(pair.Key, new PilotAccess(pair.Value));
            }

            return result;
        }

        #endregion

        #region Static

        /// <summary>
        /// Shallow copy into a new Dictionary that uses the default key comparer, so any custom
        /// comparer on the original is not carried over. For example, a source holding "Name" → "A"
        /// and "PlanId" → 5 yields a new dictionary with those two entries; adding a key to the
        /// copy leaves the source unchanged.
        /// </summary>
        public static IDictionary<TKey, TValue> GetCopy<TKey, TValue>(IDictionary<TKey, TValue> original)
        {
            var result = new Dictionary<TKey, TValue>();
            foreach (var pair in original)
            {
                result.Add(pair.Key, pair.Value);
            }

            return result;
        }

        #endregion
    }
}
