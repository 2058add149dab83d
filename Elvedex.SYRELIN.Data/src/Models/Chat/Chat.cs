/*
 * A chat tied to a plan, a work item and an optional task, with its participants.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvedex.SYRELIN.Data.Models.Chat
{
    public class Chat : BaseChat
    {
        public Guid Id { get; set; }
        public int PlanId { get; set; }
        public Guid WorkId { get; set; }
        public int? TaskId { get; set; }
        public List<ResourceId> Participants { get; set; }

        public void AddMessage(ChatMessage message)
        {
            // Messages must be non-null here. The whole list is re-sorted by date, and OrderBy is
            // stable, so messages with equal dates keep their insertion order.
            Messages.Add(message);
            Messages = Messages.OrderBy(x => x.Date).ToList();
        }
    }
}
