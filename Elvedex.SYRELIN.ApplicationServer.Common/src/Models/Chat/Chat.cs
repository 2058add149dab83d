/*
 * A chat bound to a plan, work and optional task. AddMessage stores a Date-sorted copy as JSON:
 * dates 10:00 and 12:00 plus a new 11:00 serialize as 10:00, 11:00, 12:00, while the cached list
 * keeps 11:00 last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Models.Chat
{
    public class Chat : BaseChat
    {
        public Guid Id { get; set; }

        public int PlanId { get; set; }
        public Guid WorkId { get; set; }
        public int? TaskId { get; set; }

        public void AddMessage(ChatMessage message)
        {
            List<ChatMessage> messages = GetMessages();
            messages.Add(message);
            messages = messages.OrderBy(x => x.Date).ToList();
            JsonMessages = JsonConvert.SerializeObject(messages);
            MessagesCount++;
        }
    }
}
