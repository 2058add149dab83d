/*
 * Copies an ITaskObject into a snapshot in the same way PilotDataObject copies documents. Scalar
 * values are read once in the constructor, people and auditors become PilotPerson and
 * PilotOrganisationUnit copies, and attributes go through PilotDataObject.GetCopy. Guid and tag
 * lists are wrapped in ReadOnlyCollection. Null sources stay null, and converting back to a data
 * object throws NotSupportedException.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Информация обо всех атрибутах объекта
    /// </summary>
    public class PilotTaskObject : ITaskObject
    {
        /// <summary>
        /// A null taskObject throws at the first assignment. Every other member is read exactly
        /// once here, so the snapshot does not follow later changes to scalar values.
        /// </summary>
        public PilotTaskObject(ITaskObject taskObject)
        {
            this.Id = taskObject.Id;
            // Initiator and Executor are separate PilotPerson copies even when they are the same
            // person, so compare them by Id, not by reference.
            this.Initiator = taskObject.Initiator == null ? null : new PilotPerson(taskObject.Initiator);
            this.Executor = taskObject.Executor == null ? null : new PilotPerson(taskObject.Executor);
            this.Created = taskObject.Created;
            // This reuses PilotDataObject's shallow copy: the dictionary is new, but attribute
            // values that are objects are still shared with the source task.
            this.Attributes = taskObject.Attributes == null ? null : PilotDataObject.GetCopy(taskObject.Attributes);

            // These ReadOnlyCollection wrappers sit over the source's own lists instead of copying
            // them, so later changes to those lists show through.
            this.Children = taskObject.Children == null
                ? null
                : new ReadOnlyCollection<Guid>(taskObject.Children);
            this.InitiatorAttachments = taskObject.InitiatorAttachments == null
                ? null
                : new ReadOnlyCollection<Guid>(taskObject.InitiatorAttachments);
            this.ExecutorAttachments = taskObject.ExecutorAttachments == null
                ? null
                : new ReadOnlyCollection<Guid>(taskObject.ExecutorAttachments);
            this.State = taskObject.State;
            this.DataState = taskObject.DataState;
            this.Title = taskObject.Title;
            this.Description = taskObject.Description;
            this.DeadlineDate = taskObject.DeadlineDate;
            this.DateOfAssignment = taskObject.DateOfAssignment;
            this.DateOfCompletion = taskObject.DateOfCompletion;
            this.DateOfStart = taskObject.DateOfStart;
            this.DisplayTitle = taskObject.DisplayTitle;
            this.IsAgreementTask = taskObject.IsAgreementTask;
            this.SynchronizationState = taskObject.SynchronizationState;
            this.ChatId = taskObject.ChatId;
            this.IsVersion = taskObject.IsVersion;
            // ToList runs during construction, so Auditors is a fixed list of
            // PilotOrganisationUnit copies. Enumerating it again does not re-read the source, and
            // a null source stays null.
            this.Auditors = taskObject.Auditors?.Select(x => new PilotOrganisationUnit(x)).ToList();
            // Tags is wrapped the same way as the Guid lists, over the source's list.
            this.Tags = taskObject.Tags == null ? null : new ReadOnlyCollection<string>(taskObject.Tags);
            this.Kind = taskObject.Kind;
        }

        /// <summary>
        /// Подвести итоговый документ.
        /// </summary>
        /// <returns>Итоговый документ.</returns>
        public IDataObject ToDataObject()
        {
            // Every call throws; this copy cannot produce a data object.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Id.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Постановщик.
        /// </summary>
        public IPerson Initiator { get; }

        /// <summary>
        /// Исполнитель.
        /// </summary>
        public IPerson Executor { get; }

        /// <summary>
        /// Дата создания.
        /// </summary>
        public DateTime Created { get; }

        /// <summary>
        /// Аттрибуты задачи.
        /// </summary>
        public IDictionary<string, object> Attributes { get; }

        /// <summary>
        /// Id дочерних объектов.
        /// </summary>
        public ReadOnlyCollection<Guid> Children { get; }

        /// <summary>
        /// Id вкладок задачи с постановщика.
        /// </summary>
        public ReadOnlyCollection<Guid> InitiatorAttachments { get; }

        /// <summary>
        /// Id вкладок задачи с исполнителя.
        /// </summary>
        public ReadOnlyCollection<Guid> ExecutorAttachments { get; }

        /// <summary>
        /// Состояние задачи.
        /// </summary>
        public State State { get; }

        /// <summary>
        /// Статус задачи.
        /// </summary>
        public DataState DataState { get; }

        /// <summary>
        /// Название задачи.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Описание задачи.
        /// </summary>
        public string Description { get; }

        public DateTime DeadlineDate { get; }

        public DateTime DateOfAssignment { get; }

        /// <summary>
        /// DateOfCompletion and DateOfStart are nullable and copied unchanged, so a task without
        /// those dates keeps null here. DeadlineDate and DateOfAssignment are plain DateTime values
        /// and always hold a value.
        /// </summary>
        public DateTime? DateOfCompletion { get; }

        public DateTime? DateOfStart { get; }

        public string DisplayTitle { get; }

        public bool IsAgreementTask { get; }

        public SynchronizationState SynchronizationState { get; }

        public Guid ChatId { get; }

        public bool IsVersion { get; }

        /// <summary>
        /// Although declared as IEnumerable, the value set in the constructor is a List, so it can
        /// be enumerated repeatedly at no extra cost.
        /// </summary>
        public IEnumerable<IOrganisationUnit> Auditors { get; }

        public ReadOnlyCollection<string> Tags { get; }

        public TaskKind Kind { get; }
    }
}
