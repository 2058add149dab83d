/*
 * Represents one journal entry for a task: the day it refers to, hours spent, percent done, a
 * description, its creator, and the task and plan it belongs to. Each id is kept as a typed
 * property hidden from XML and JSON. A string twin carries the same name to both serializers
 * through Serialize and Deserialize. TaskJournal compares, clones and reads these records to
 * compute progress and effort.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Elvedex.SYRELIN.Data.Models
{
    [DebuggerDisplay("RD={RecordDate},RC={RecordCreatorId},TaskId={TaskId},PlanId={PlanId}")]
    public class TaskJournalRecord : IEquatable<TaskJournalRecord>, ICloneable
    {
        public TaskJournalRecord()
        {
            // Today has no time part, so records made on the same day share one RecordDate, which
            // TaskJournal groups by when picking progress; AddingDate keeps the exact creation
            // time.
            RecordDate = DateTime.Today;
            AddingDate = DateTime.Now;
            IsModified = false;
        }

        [XmlIgnore]
        [JsonIgnore]
        public Id Id { get; set; }

        [XmlElement("Id")]
        [JsonProperty(PropertyName = "Id")]
        public string IdString
        {
            get => Id.Serialize();
            set { Id = Id.Deserialize(value); }
        }

        public DateTime RecordDate { get; set; }

        public DateTime AddingDate { get; set; }

        public double RealEffortHours { get; set; }

        public double ComplitePercent { get; set; }

        public string Description { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public ResourceId RecordCreatorId { get; set; }

        [XmlElement("RecordCreatorId")]
        [JsonProperty(PropertyName = "RecordCreatorId")]
        public string RecordCreatorIdString
        {
            get => RecordCreatorId.Serialize();
            set { RecordCreatorId = ResourceId.Deserialize(value); }
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy in which every field, IsModified included, is
            // copied as is.
            var ret = MemberwiseClone();
            return ret;
        }

        public virtual bool Equals(TaskJournalRecord other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // AddingDate, the creator, task and plan ids, and IsModified are left out of equality,
            // and the double values are compared exactly.
            return Id == other.Id && RecordDate == other.RecordDate && RealEffortHours == other.RealEffortHours &&
                   Description == other.Description && ComplitePercent == other.ComplitePercent;
        }

        [XmlIgnore]
        [JsonIgnore]
        public Id TaskId { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public Id PlanId { get; set; }

        [XmlElement("TaskId")]
        [JsonProperty(PropertyName = "TaskId")]
        public string TaskIdString
        {
            get => TaskId.Serialize();
            set { TaskId = Id.Deserialize(value); }
        }

        [XmlElement("PlanId")]
        [JsonProperty(PropertyName = "PlanId")]
        public string PlanIdString
        {
            get => PlanId.Serialize();
            set { PlanId = Id.Deserialize(value); }
        }

        /// <summary>
        /// Hidden from both serializers, so a loaded record keeps the false that the constructor
        /// sets.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool IsModified { get; set; }
    }
}
