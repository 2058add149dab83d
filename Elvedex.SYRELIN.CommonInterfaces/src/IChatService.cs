/*
 * Contract for the chats tied to tasks and plan works. A chat is found either by task id or by
 * plan id plus work Guid. The contract covers messages, participants, last-seen times and
 * per-resource notification flags. It also removes chats or resources when plans, works or revoked
 * tasks go away. CheckChatNotification is the only synchronous member; every other one returns a
 * Task.
 */
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IChatService
    {
        Task<Chat> Get(int taskId);

        Task<Chat> Get(string planId, Guid workId);

        Task<Chat> GetChatRevokedTask(int taskId);

        Task CopyChatForRevokedTask(int revokedTaskId);

        Task AddChatsForWorks(string planId, IEnumerable<Work> works);

        Task Update(Chat chat);

        /// <summary>
        /// taskId is nullable, so callers may pass null here.
        /// </summary>
        Task AttachTaskToChat(string planId, Guid workId, int? taskId);

        Task<Guid> Add(string planId, Guid workId, List<ResourceId> resourceIds);

        Task RemoveChatsFromPlan(string planId);

        Task RemoveChatFromWork(Guid workId);

        Task<List<Chat>> GetAllUpdatedChats(DateTime fromTime, DateTime toTime);

        Task<List<ChatMessage>> GetLastMessages(Guid chatId);

        Task<List<ChatMessage>> GetLastMessages(Guid chatId, DateTime fromTime, DateTime toTime);

        Task<List<ChatMessage>> GetAllMessages(Guid chatId);

        Task<List<ResourceId>> GetChatParticipants(Guid chatId);

        Task SetChatParticipants(Guid chatId, List<ResourceId> resources);

        Task RemoveRevokedChatsByTask(Id taskId);

        /// <summary>
        /// A DateTime default can only be written as new DateTime(), which equals
        /// DateTime.MinValue.
        /// </summary>
        Task SetChatLastSeen(ResourceId resourceId, Guid chatId, DateTime lastSeenTime = new DateTime());

        ChatNotificationResult CheckChatNotification(DateTime lastSeen, NavigationType navigationType);

        Task SetIsNotifiedFlag(ResourceId resourceId, Guid chatId, bool isNotified);

        /// <summary>
        /// Sets the flags of several resources in one chat in a single call, keyed by resource id.
        /// </summary>
        Task SetIsNotifiedFlags(Guid chatId, Dictionary<ResourceId, bool> resourceFlags);

        Task<bool> GetIsNotifiedFlag(ResourceId resourceId, Guid chatId);

        Task RemoveResourceFromPlanAndTasksChats(ResourceId resourceId, string planId);

        Task RemoveResourceFromTaskChat(ResourceId resourceId, IEnumerable<Guid> workIds);

        Task RemoveResourceFromPlanChat(ResourceId resourceId, string planId);
    }
}
