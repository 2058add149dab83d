/*
 * Collects chat changes, one entry per chat Id, and merges later changes for the same chat.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elvedex.SYRELIN.Data.Models.Chat
{
    public class ChatNotificationResult
    {
        public List<ChatChange> Changes { get; set; } = new List<ChatChange>();
        public int ChangeCounts => Changes?.Count ?? 0;

        public void Add(ChatChange chatChange)
        {
            // A second change for a known chat merges into the existing entry instead of adding
            // another one.
            var existItem = Changes.FirstOrDefault(x => x.Id == chatChange.Id);
            if (existItem != null)
            {
                foreach (var item in chatChange.NewChatMessages)
                {
                    // Messages are deduplicated by Id. For example, existing {A,B} plus incoming
                    // {B,C} become {A,B,C}.
                    if (existItem.NewChatMessages.All(x => x.Id != item.Id))
                    {
                        existItem.NewChatMessages.Add(item);
                    }
                }
            }
            else
            {
                Changes.Add(chatChange);
            }
        }

        public void AddRange(List<ChatChange> chatChanges)
        {
            foreach (var item in chatChanges)
            {
                Add(item);
            }
        }

        public void Remove(ChatChange chat)
        {
            // Removes by reference, so a change not in the list is ignored.
            Changes.Remove(chat);
        }
    }
}
