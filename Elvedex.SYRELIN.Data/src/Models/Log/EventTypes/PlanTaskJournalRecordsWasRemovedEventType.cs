/*
 * Logs removal of a plan's task journal records, carrying only an Info text built from the plan
 * id, such as "PlanId = " followed by the id's string form; EventType is left out of the JSON.
 */
using Newtonsoft.Json;

namespace Elvedex.SYRELIN.Data.Models.Log.EventTypes
{
    public class PlanTaskJournalRecordsWasRemovedEventType : IEventType
    {
        public PlanTaskJournalRecordsWasRemovedEventType(Id planId)
        {
            Info = $"PlanId = {planId}";
        }

        public string Info { get; set; }

        [JsonIgnore]
        public EventType EventType => EventType.PlanTaskJournalRecordsWasRemoved;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
