/*
 * Records a plan work item moving from one resource to another, serialized to JSON by
 * Newtonsoft.Json. Both ResourceId values are hidden from the serializer and written as strings
 * through ResourceId.Serialize and ResourceId.Deserialize under the JSON names InitialResourceId
 * and NewResourceId, while EventType is left out of the JSON.
 */
using System;
using Newtonsoft.Json;

namespace Elvedex.SYRELIN.Data.Models.Log.EventTypes
{
    public class ActivityAssignmentEventType : IEventType
    {
        public Guid PlanId { get; set; }
        public Guid WorkId { get; set; }

        [JsonIgnore]
        public ResourceId InitialResourceId { get; set; }

        [JsonProperty(PropertyName = "InitialResourceId")]
        public string InitialResourceIdString
        {
            get { return InitialResourceId.Serialize(); }
            // Deserialization reaches the typed property only through this setter, so reading JSON
            // runs ResourceId.Deserialize on the stored text.
            set { InitialResourceId = ResourceId.Deserialize(value); }
        }

        [JsonIgnore]
        public ResourceId NewResourceId { get; set; }

        [JsonProperty(PropertyName = "NewResourceId")]
        public string NewResourceIdString
        {
            get { return NewResourceId.Serialize(); }
            set { NewResourceId = ResourceId.Deserialize(value); }
        }

        [JsonIgnore]
        public EventType EventType => EventType.ActivityAssignment;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
