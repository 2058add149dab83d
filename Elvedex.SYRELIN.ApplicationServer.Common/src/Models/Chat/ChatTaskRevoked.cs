/*
 * A chat tied to an integer task id, sharing BaseChat's JSON message storage.
 */
namespace Elvedex.SYRELIN.ApplicationServer.Common.Models.Chat
{
    public class ChatTaskRevoked : BaseChat
    {
        public int TaskId { get; set; }
    }
}
