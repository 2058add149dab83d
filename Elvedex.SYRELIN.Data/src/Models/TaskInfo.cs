using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Extensions;
using Elvedex.SYRELIN.Data.Models.Task;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Сведения о задании, выданном по работе плана: state, dates and reported progress that the
    /// work takes over in <see cref="Work.ImportFromTaskInfo"/>.
    /// </summary>
    public class TaskInfo
    {
        private Resource _iniciator;
        private Resource _resource;

        public Id Id { get; set; }

        /// <summary>
        /// План и работа, по которой выдано задание
        /// </summary>
        public Id PlanId { get; set; }

        public string PlanName { get; set; }

        public Guid WorkId { get; set; }

        public string Subject { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Setting the initiator also sets <see cref="IniciatorId"/>; null leaves the id as it was.
        /// </summary>
        public Resource Iniciator
        {
            get { return _iniciator; }
            set
            {
                _iniciator = value;
                if (value != null)
                {
                    IniciatorId = value.ResourceId;
                }
            }
        }

        public ResourceId IniciatorId { get; set; }

        public string IniciatorFullName { get; set; }

        /// <summary>
        /// Исполнитель. Setting it also sets <see cref="ResourceId"/>; null leaves the id as it was.
        /// </summary>
        public Resource Resource
        {
            get { return _resource; }
            set
            {
                _resource = value;
                if (value != null)
                {
                    ResourceId = value.ResourceId;
                }
            }
        }

        public ResourceId ResourceId { get; set; }

        public string ExecutorFullName { get; set; }

        public List<ResourceId> AuditorIds { get; set; }

        public DateTime? SendTime { get; set; }

        /// <summary>
        /// Срок исполнения
        /// </summary>
        public DateTime? CriticalTime { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public TaskStatus State { get; set; }

        public TaskStatus PreviousState { get; set; }

        public PlanningTaskStatus PlanningStatus { get; set; }

        /// <summary>
        /// Фактические трудозатраты
        /// </summary>
        public TimeSpan? ActualDuration { get; set; }

        public double PlannedEffortHoursFromJournal { get; set; }

        public double ComplitePercent { get; set; }

        public bool IsAttachedTask { get; set; }

        public bool IsUnread { get; set; }

        public List<AttachedDocument> AttachedDocuments { get; set; }

        public TaskJournal TaskJournal { get; set; }

        public List<Message> Chat { get; set; }

        /// <summary>
        /// Задание подготовлено, но не выдано: его можно выдать.
        /// </summary>
        public bool CanBeStarted => State == TaskStatus.DontHand;

        /// <summary>
        /// Задание выдано и не закрыто: его можно отозвать.
        /// </summary>
        public bool CanBeStopped => State == TaskStatus.Hand || State == TaskStatus.Start || State == TaskStatus.Ready;

        public bool StateIsBreak => State == TaskStatus.Break;

        public bool IsNotFinishedTask => State != TaskStatus.Finish && State != TaskStatus.Break;

        /// <summary>
        /// Подписи состояний задания (из их описаний в ресурсах).
        /// </summary>
        public static Dictionary<TaskStatus, string> GetStatusToolTipDescriptionDictionary()
        {
            return Enum.GetValues(typeof(TaskStatus)).Cast<TaskStatus>()
                .ToDictionary(status => status, status => EnumExtention.GetLocalizedDescription(status));
        }
    }
}
