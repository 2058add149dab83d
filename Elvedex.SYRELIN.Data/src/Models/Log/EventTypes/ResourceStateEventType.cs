/*
 * Records a resource entering a new state at a given date, serialized to JSON by Newtonsoft.Json.
 * The ResourceId is written as a string under the JSON name ResourceId through
 * ResourceId.Serialize and ResourceId.Deserialize, and EventType is left out of the JSON.
 */
using System;
using Newtonsoft.Json;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Data.Models.Log.EventTypes
{
    public class ResourceStateEventType : IEventType
    {
        [JsonIgnore]
        public ResourceId ResourceId { get; set; }

        [JsonProperty(PropertyName = "ResourceId")]
        public string ResourceIdString
        {
            get { return ResourceId.Serialize(); }
            set { ResourceId = ResourceId.Deserialize(value); }
        }

        public ResourceStateType NewResourceState { get; set; }
        public DateTime NewResourceStateDate { get; set; }

        [JsonIgnore]
        public EventType EventType => EventType.ResourceState;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
