/*
 * Logs a change to a task journal record. The constructor stores the whole record as JSON text in
 * Info, so Serialize yields JSON holding that text as an escaped string rather than a nested
 * object.
 */
using Newtonsoft.Json;

namespace Elvedex.SYRELIN.Data.Models.Log.EventTypes
{
    public class TaskJournalRecordPropertyWasChangedEventType : IEventType
    {
        public TaskJournalRecordPropertyWasChangedEventType(TaskJournalRecord taskJournalRecord)
        {
            Info = JsonConvert.SerializeObject(taskJournalRecord);
        }

        public string Info { get; set; }

        [JsonIgnore]
        public EventType EventType => EventType.TaskJournalRecordPropertyWasChanged;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
