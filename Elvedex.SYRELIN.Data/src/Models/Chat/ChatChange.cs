/*
 * Carries the new messages for one chat, identified by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvedex.SYRELIN.Data.Models.Chat
{
    public class ChatChange
    {
        public List<ChatMessage> NewChatMessages { get; set; } = new List<ChatMessage>();
        public Guid Id { get; set; }
        public int PlanId { get; set; }
        public Guid WorkId { get; set; }
        public int? TaskId { get; set; }
        /// <summary>
        /// Gives the latest message date and needs at least one new message, because Max throws on
        /// an empty sequence.
        /// </summary>
        public DateTime LastUpdate => NewChatMessages.Max(x => x.Date);
        public int CountNewMessages => NewChatMessages?.Count ?? 0;
    }
}
