/*
 * One chat message with its author resource, display user name, system flag, timestamp, text and
 * an unseen flag.
 */
using System;

namespace Elvedex.SYRELIN.Data.Models.Chat
{
    public class ChatMessage
    {
        public Guid Id { get; set; }
        public Guid ChatId { get; set; }
        public Guid ResourceId { get; set; }
        public string UserName { get; set; }
        public bool IsSystem { get; set; }
        public DateTime Date { get; set; }
        public string Message { get; set; }
        public bool IsNotSeen { get; set; }
    }
}
