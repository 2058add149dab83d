/*
 * Keeps chat messages as a JSON string and deserializes them lazily into a cached list on the
 * first GetMessages call.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Models.Chat
{
    public class BaseChat
    {
        public string JsonMessages { get; set; }
        public int MessagesCount { get; set; }

        /// <summary>
        /// Once the cache is filled, it is returned as is, so later changes to JsonMessages are not
        /// reflected; blank JSON gives an empty list.
        /// </summary>
        private List<ChatMessage> _messages;
        public List<ChatMessage> GetMessages()
        {
            if (_messages != null)
            {
                return _messages;
            }

            _messages = string.IsNullOrWhiteSpace(JsonMessages)
                ? new List<ChatMessage>()
                : JsonConvert.DeserializeObject<List<ChatMessage>>(JsonMessages);
            return _messages;
        }
    }
}
