/*
 * One chat entry as serialized into BaseChat.JsonMessages; Chat.AddMessage orders entries by Date.
 */
using System;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Models.Chat
{
    public class ChatMessage
    {
        public Guid Id { get; set; }
        public Guid ResourceId { get; set; }
        public string UserName { get; set; }
        public bool IsSystem { get; set; }
        public DateTime Date { get; set; }
        public string Message { get; set; }
    }
}
