/*
 * Returns a list of chat messages together with whether they are editable.
 */
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Data.Models.Chat
{
    public class ChatMessagesResponse
    {
        public List<ChatMessage> Messages { get; set; }
        public bool IsEditable { get; set; }
    }
}
