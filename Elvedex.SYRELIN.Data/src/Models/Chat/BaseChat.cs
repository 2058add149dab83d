/*
 * Holds a chat's messages and exposes them as a JSON string for storage.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Elvedex.SYRELIN.Data.Models.Chat
{
    public class BaseChat
    {
        public string JsonMessages
        {
            // A null message list serializes as an empty JSON array.
            get { return JsonConvert.SerializeObject(Messages ?? new List<ChatMessage>()); }
            set
            {
                // Null or empty input yields an empty list instead of null.
                Messages = string.IsNullOrEmpty(value)
                    ? new List<ChatMessage>()
                    : JsonConvert.DeserializeObject<List<ChatMessage>>(value);
            }
        }

        public DateTime LastUpdate { get; set; }
        public int MessagesCount => Messages?.Count ?? 0;
        public List<ChatMessage> Messages { get; set; }
    }
}
