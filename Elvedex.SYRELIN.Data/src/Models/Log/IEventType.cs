/*
 * Log event that names its type, which JSON leaves out, and serializes itself.
 */
using Newtonsoft.Json;

namespace Elvedex.SYRELIN.Data.Models.Log
{
    public interface IEventType
    {
        [JsonIgnore]
        EventType EventType { get; }
        string Serialize();
    }
}
