/*
 * Per-chat count of read messages; ResourceId is an int here, unlike on chat messages.
 */
using System;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Models.Chat
{
    public class ChatReadedMessagesCount
    {
        public Guid Id { get; set; }
        public Guid ChatId { get; set; }
        public int ResourceId { get; set; }
        public int ReadedCount { get; set; }
    }
}
