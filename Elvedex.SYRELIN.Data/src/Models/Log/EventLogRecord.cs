/*
 * Holds one event log entry and wraps its typed payload. The payload is kept as an IEventType,
 * exposed as JSON text through SerializedEvent and as a kind through EventType, and rebuilt from
 * stored text plus a kind by SetEvent. The payload classes leave their kind out of the JSON, so
 * the kind must be stored beside the text and passed back to SetEvent for the right class to be
 * chosen.
 */
using System;
using Elvedex.SYRELIN.Data.Models.Log.EventTypes;

namespace Elvedex.SYRELIN.Data.Models.Log
{
    /// <summary>
    /// Запись лога событий
    /// </summary>
    public class EventLogRecord
    {
        public Id Id { get; set; } = Id.Empty;
        public ResourceId ResourceId { get; set; } = ResourceId.Empty;
        public DateTime CreationDate { get; set; } = DateTime.Now;

        /// <summary>
        /// With no payload set, the kind reads as PlanState and SerializedEvent below is null, so a
        /// record without an event still reports a kind.
        /// </summary>
        public EventType EventType => Event?.EventType ?? EventType.PlanState;

        public string SerializedEvent => Event?.Serialize();

        public IEventType Event { get; private set; }

        /// <summary>
        /// Десереализует сриализованную строку-событие в соответствующий объект
        /// </summary>
        public void SetEvent(string serializedEvent, EventType eventType)
        {
            // Only PlanState, ActivityAssignment and ResourceState are turned into objects here;
            // any other kind throws ArgumentOutOfRangeException and leaves Event as it was.
            switch (eventType)
            {
                case EventType.PlanState:
                    Event = Newtonsoft.Json.JsonConvert.DeserializeObject<PlanStateEventType>(serializedEvent);
                    break;
                case EventType.ActivityAssignment:
                    Event =
                        Newtonsoft.Json.JsonConvert.DeserializeObject<ActivityAssignmentEventType>(serializedEvent);
                    break;
                case EventType.ResourceState:
                    Event =
                        Newtonsoft.Json.JsonConvert.DeserializeObject<ResourceStateEventType>(serializedEvent);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(eventType), eventType, null);
            }
        }
    }
}
