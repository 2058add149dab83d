using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    /// <summary>
    /// Keeps the chats of a plan and of its works in the plan object: the chats (participants,
    /// task link and messages) in its "Chats" attribute and, per chat and participant, the time the
    /// participant last read it and whether they are notified of new messages, in "ChatStates".
    /// Calls that name only a chat find its plan among the chats read since start; plans are
    /// known by their object Guid, so the calls that take an int task id find only known chats.
    /// </summary>
    public sealed class ChatService : StoreBase, IChatService
    {
        private const string ChatsAttribute = "Chats";
        private const string ChatStatesAttribute = "ChatStates";

        /// <summary>
        /// How many of the latest messages GetLastMessages gives besides the unread ones.
        /// </summary>
        private const int LastMessagesCount = 20;

        /// <summary>
        /// Plan object id of every chat read or written since start, by chat id.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Guid> _chatPlans = new ConcurrentDictionary<Guid, Guid>();

        /// <summary>
        /// The chats and chat states of each plan as last read or written.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, PlanChats> _plans = new ConcurrentDictionary<Guid, PlanChats>();

        public ChatService(IAsconApiFacade asconApi)
            : base(asconApi)
        {
        }

        #region Stored form

        /// <summary>
        /// A chat as stored in the plan object.
        /// </summary>
        public class ChatRecord
        {
            public Guid Id { get; set; }
            public Guid WorkId { get; set; }
            public int? TaskId { get; set; }
            public bool IsRevoked { get; set; }
            public List<string> Participants { get; set; } = new List<string>();
            public string JsonMessages { get; set; }
            public DateTime LastUpdate { get; set; }
        }

        /// <summary>
        /// What one participant has read of one chat.
        /// </summary>
        public class ChatState
        {
            public Guid ChatId { get; set; }
            public string ResourceId { get; set; }
            public DateTime LastSeen { get; set; }
            public bool IsNotified { get; set; } = true;
        }

        private sealed class PlanChats
        {
            public List<ChatRecord> Chats = new List<ChatRecord>();
            public List<ChatState> States = new List<ChatState>();
        }

        #endregion

        #region Chats

        public Task<Chat> Get(int taskId)
        {
            return Task.FromResult(FindKnown(c => c.TaskId == taskId && !c.IsRevoked));
        }

        public async Task<Chat> Get(string planId, Guid workId)
        {
            var planObjectId = new Guid(planId);
            var chats = await ReadAsync(planObjectId);
            var record = chats.Chats.FirstOrDefault(c => c.WorkId == workId && !c.IsRevoked);
            return record == null ? null : ToChat(record);
        }

        public Task<Chat> GetChatRevokedTask(int taskId)
        {
            return Task.FromResult(FindKnown(c => c.TaskId == taskId && c.IsRevoked));
        }

        /// <summary>
        /// The chat of a revoked task is kept as a read-only copy; the work's own chat is freed of
        /// the task.
        /// </summary>
        public async Task CopyChatForRevokedTask(int revokedTaskId)
        {
            var chat = await Get(revokedTaskId);
            if (chat == null)
            {
                return;
            }
            await ModifyAsync(_chatPlans[chat.Id], chats =>
            {
                var record = chats.Chats.First(c => c.Id == chat.Id);
                chats.Chats.Add(new ChatRecord
                {
                    Id = Guid.NewGuid(),
                    WorkId = record.WorkId,
                    TaskId = record.TaskId,
                    IsRevoked = true,
                    Participants = record.Participants.ToList(),
                    JsonMessages = record.JsonMessages,
                    LastUpdate = record.LastUpdate
                });
                record.TaskId = null;
            });
        }

        /// <summary>
        /// Works that have no chat yet get one, with their initiator and executor as participants.
        /// </summary>
        public Task AddChatsForWorks(string planId, IEnumerable<Work> works)
        {
            return ModifyAsync(new Guid(planId), chats =>
            {
                foreach (var work in works)
                {
                    if (chats.Chats.Any(c => c.WorkId == work.GuidId && !c.IsRevoked))
                    {
                        continue;
                    }
                    var participants = new List<ResourceId>();
                    if (work.Iniciator != null)
                    {
                        participants.Add(work.Iniciator.ResourceId);
                    }
                    if (work.Resource != null)
                    {
                        participants.Add(work.Resource.ResourceId);
                    }
                    chats.Chats.Add(NewRecord(work.GuidId, participants));
                }
            });
        }

        /// <summary>
        /// Stores the chat's participants and messages; a new message (empty id) gets an id, the
        /// chat's id and, if it has none, the time of storing.
        /// </summary>
        public async Task Update(Chat chat)
        {
            var planObjectId = PlanOf(chat.Id);
            var now = DateTime.Now;
            foreach (var message in chat.Messages ?? new List<ChatMessage>())
            {
                if (message.Id == Guid.Empty)
                {
                    message.Id = Guid.NewGuid();
                    message.ChatId = chat.Id;
                    if (message.Date == default(DateTime))
                    {
                        message.Date = now;
                    }
                }
            }
            chat.LastUpdate = now;
            await ModifyAsync(planObjectId, chats =>
            {
                var record = chats.Chats.First(c => c.Id == chat.Id);
                record.Participants = (chat.Participants ?? new List<ResourceId>()).Select(p => p.Serialize()).ToList();
                record.JsonMessages = chat.JsonMessages;
                record.TaskId = chat.TaskId;
                record.LastUpdate = now;
            });
        }

        public Task AttachTaskToChat(string planId, Guid workId, int? taskId)
        {
            return ModifyAsync(new Guid(planId), chats =>
            {
                var record = chats.Chats.FirstOrDefault(c => c.WorkId == workId && !c.IsRevoked);
                if (record != null)
                {
                    record.TaskId = taskId;
                }
            });
        }

        public async Task<Guid> Add(string planId, Guid workId, List<ResourceId> resourceIds)
        {
            var record = NewRecord(workId, resourceIds);
            await ModifyAsync(new Guid(planId), chats => chats.Chats.Add(record));
            return record.Id;
        }

        public Task RemoveChatsFromPlan(string planId)
        {
            return ModifyAsync(new Guid(planId), chats =>
            {
                chats.Chats.Clear();
                chats.States.Clear();
            });
        }

        public async Task RemoveChatFromWork(Guid workId)
        {
            foreach (var plan in _plans.Where(p => p.Value.Chats.Any(c => c.WorkId == workId)).Select(p => p.Key).ToList())
            {
                await ModifyAsync(plan, chats =>
                {
                    var removed = chats.Chats.Where(c => c.WorkId == workId).Select(c => c.Id).ToList();
                    chats.Chats.RemoveAll(c => removed.Contains(c.Id));
                    chats.States.RemoveAll(s => removed.Contains(s.ChatId));
                });
            }
        }

        public Task RemoveRevokedChatsByTask(Id taskId)
        {
            // Task ids of the chats are the int ids of the tasks; a Pilot task id is a Guid.
            throw new NotSupportedException();
        }

        #endregion

        #region Messages

        public Task<List<ChatMessage>> GetAllMessages(Guid chatId)
        {
            return GetMessagesAsync(chatId, messages => messages);
        }

        /// <summary>
        /// The unread messages and the latest ones before them.
        /// </summary>
        public Task<List<ChatMessage>> GetLastMessages(Guid chatId)
        {
            return GetMessagesAsync(chatId, messages =>
            {
                var firstUnread = messages.FindIndex(m => m.IsNotSeen);
                var from = Math.Max(0, (firstUnread < 0 ? messages.Count : firstUnread) - LastMessagesCount);
                return messages.Skip(from).ToList();
            });
        }

        public Task<List<ChatMessage>> GetLastMessages(Guid chatId, DateTime fromTime, DateTime toTime)
        {
            return GetMessagesAsync(chatId, messages => messages.Where(m => m.Date >= fromTime && m.Date <= toTime).ToList());
        }

        public async Task<List<Chat>> GetAllUpdatedChats(DateTime fromTime, DateTime toTime)
        {
            foreach (var plan in _plans.Keys.ToList())
            {
                await ReadAsync(plan);
            }
            return _plans.Values.SelectMany(p => p.Chats)
                .Where(c => !c.IsRevoked && c.LastUpdate >= fromTime && c.LastUpdate <= toTime)
                .Select(ToChat)
                .ToList();
        }

        /// <summary>
        /// Changes of the chats the current user takes part in and is notified of: their messages
        /// from others that are newer than both lastSeen and the user's last reading of the chat.
        /// Only the chats read since start are looked at, so the answer comes without waiting.
        /// </summary>
        public ChatNotificationResult CheckChatNotification(DateTime lastSeen, NavigationType navigationType)
        {
            var result = new ChatNotificationResult();
            var currentUser = ResourceCache.CurrentUserId;
            var userKey = currentUser.Serialize();
            foreach (var plan in _plans.Values)
            {
                foreach (var record in plan.Chats.Where(c => !c.IsRevoked && c.Participants.Contains(userKey)))
                {
                    var state = plan.States.FirstOrDefault(s => s.ChatId == record.Id && s.ResourceId == userKey);
                    if (state != null && !state.IsNotified)
                    {
                        continue;
                    }
                    var seen = state == null || state.LastSeen < lastSeen ? lastSeen : state.LastSeen;
                    var newMessages = ToChat(record).Messages
                        .Where(m => m.Date > seen && !IsFrom(m, currentUser))
                        .ToList();
                    if (newMessages.Count > 0)
                    {
                        result.Add(new ChatChange
                        {
                            Id = record.Id,
                            WorkId = record.WorkId,
                            TaskId = record.TaskId,
                            NewChatMessages = newMessages
                        });
                    }
                }
            }
            return result;
        }

        #endregion

        #region Participants and reading

        public async Task<List<ResourceId>> GetChatParticipants(Guid chatId)
        {
            var chats = await ReadAsync(PlanOf(chatId));
            return chats.Chats.First(c => c.Id == chatId).Participants.Select(ResourceId.Deserialize).ToList();
        }

        public Task SetChatParticipants(Guid chatId, List<ResourceId> resources)
        {
            return ModifyAsync(PlanOf(chatId), chats =>
            {
                chats.Chats.First(c => c.Id == chatId).Participants = resources.Select(r => r.Serialize()).ToList();
            });
        }

        /// <summary>
        /// No time (the default) means now.
        /// </summary>
        public Task SetChatLastSeen(ResourceId resourceId, Guid chatId, DateTime lastSeenTime = new DateTime())
        {
            var seen = lastSeenTime == default(DateTime) ? DateTime.Now : lastSeenTime;
            return ModifyAsync(PlanOf(chatId), chats => StateOf(chats, chatId, resourceId).LastSeen = seen);
        }

        public Task SetIsNotifiedFlag(ResourceId resourceId, Guid chatId, bool isNotified)
        {
            return ModifyAsync(PlanOf(chatId), chats => StateOf(chats, chatId, resourceId).IsNotified = isNotified);
        }

        public Task SetIsNotifiedFlags(Guid chatId, Dictionary<ResourceId, bool> resourceFlags)
        {
            return ModifyAsync(PlanOf(chatId), chats =>
            {
                foreach (var flag in resourceFlags)
                {
                    StateOf(chats, chatId, flag.Key).IsNotified = flag.Value;
                }
            });
        }

        /// <summary>
        /// A participant is notified until they turn it off.
        /// </summary>
        public async Task<bool> GetIsNotifiedFlag(ResourceId resourceId, Guid chatId)
        {
            var chats = await ReadAsync(PlanOf(chatId));
            var key = resourceId.Serialize();
            return chats.States.FirstOrDefault(s => s.ChatId == chatId && s.ResourceId == key)?.IsNotified ?? true;
        }

        public Task RemoveResourceFromPlanAndTasksChats(ResourceId resourceId, string planId)
        {
            var key = resourceId.Serialize();
            return ModifyAsync(new Guid(planId), chats => chats.Chats.ForEach(record => record.Participants.Remove(key)));
        }

        public async Task RemoveResourceFromTaskChat(ResourceId resourceId, IEnumerable<Guid> workIds)
        {
            var works = new HashSet<Guid>(workIds);
            var key = resourceId.Serialize();
            foreach (var plan in _plans.Where(p => p.Value.Chats.Any(c => works.Contains(c.WorkId))).Select(p => p.Key).ToList())
            {
                await ModifyAsync(plan, chats =>
                {
                    foreach (var record in chats.Chats.Where(c => works.Contains(c.WorkId)))
                    {
                        record.Participants.Remove(key);
                    }
                });
            }
        }

        public Task RemoveResourceFromPlanChat(ResourceId resourceId, string planId)
        {
            var key = resourceId.Serialize();
            return ModifyAsync(new Guid(planId), chats => chats.Chats.Where(record => record.WorkId == Guid.Empty)
                .ToList().ForEach(record => record.Participants.Remove(key)));
        }

        #endregion

        #region Store

        private static ChatRecord NewRecord(Guid workId, IEnumerable<ResourceId> participants)
        {
            return new ChatRecord
            {
                Id = Guid.NewGuid(),
                WorkId = workId,
                Participants = participants.Select(p => p.Serialize()).Distinct().ToList(),
                JsonMessages = "[]",
                LastUpdate = DateTime.Now
            };
        }

        private static Chat ToChat(ChatRecord record)
        {
            return new Chat
            {
                Id = record.Id,
                WorkId = record.WorkId,
                TaskId = record.TaskId,
                Participants = record.Participants.Select(ResourceId.Deserialize).ToList(),
                JsonMessages = record.JsonMessages,
                LastUpdate = record.LastUpdate
            };
        }

        private static bool IsFrom(ChatMessage message, ResourceId resourceId)
        {
            return message.ResourceId != Guid.Empty && message.ResourceId == ResourceCache.GetResourceById(resourceId)?.ResourceGuid;
        }

        private static ChatState StateOf(PlanChats chats, Guid chatId, ResourceId resourceId)
        {
            var key = resourceId.Serialize();
            var state = chats.States.FirstOrDefault(s => s.ChatId == chatId && s.ResourceId == key);
            if (state == null)
            {
                state = new ChatState { ChatId = chatId, ResourceId = key };
                chats.States.Add(state);
            }
            return state;
        }

        /// <summary>
        /// Messages of the chat in date order, those from others after the current user's last
        /// reading marked as not seen.
        /// </summary>
        private async Task<List<ChatMessage>> GetMessagesAsync(Guid chatId, Func<List<ChatMessage>, List<ChatMessage>> select)
        {
            var chats = await ReadAsync(PlanOf(chatId));
            var chat = ToChat(chats.Chats.First(c => c.Id == chatId));
            var currentUser = ResourceCache.CurrentUserId;
            var key = currentUser.Serialize();
            var lastSeen = chats.States.FirstOrDefault(s => s.ChatId == chatId && s.ResourceId == key)?.LastSeen ?? DateTime.MinValue;
            var messages = chat.Messages.OrderBy(m => m.Date).ToList();
            foreach (var message in messages)
            {
                message.IsNotSeen = message.Date > lastSeen && !IsFrom(message, currentUser);
            }
            return select(messages);
        }

        private Guid PlanOf(Guid chatId)
        {
            if (!_chatPlans.TryGetValue(chatId, out var planObjectId))
            {
                throw new InvalidOperationException($"Chat {chatId} was not read from any plan.");
            }
            return planObjectId;
        }

        private Chat FindKnown(Func<ChatRecord, bool> predicate)
        {
            var record = _plans.Values.SelectMany(p => p.Chats).FirstOrDefault(predicate);
            return record == null ? null : ToChat(record);
        }

        private async Task<PlanChats> ReadAsync(Guid planObjectId)
        {
            var chats = Parse(await AsconApi.SubscribeObjectAsync(planObjectId));
            Remember(planObjectId, chats);
            return chats;
        }

        /// <summary>
        /// Reads the plan's chats, changes them and writes them back in one edit.
        /// </summary>
        private async Task ModifyAsync(Guid planObjectId, Action<PlanChats> change)
        {
            var data = await AsconApi.SubscribeObjectAsync(planObjectId);
            var chats = Parse(data);
            change(chats);
            var builder = AsconApi.EditObject(data);
            builder.SetAttribute(ChatsAttribute, Serialize(chats.Chats.ToArray()));
            builder.SetAttribute(ChatStatesAttribute, Serialize(chats.States.ToArray()));
            AsconApi.Apply(builder);
            Remember(planObjectId, chats);
        }

        /// <summary>
        /// The chats and chat states stored in the plan object; none when an attribute is missing.
        /// </summary>
        private PlanChats Parse(Ascon.Pilot.SDK.IDataObject data)
        {
            return new PlanChats
            {
                Chats = (Deserialize<ChatRecord[]>(data.GetAttribute<string>(ChatsAttribute)) ?? new ChatRecord[0]).ToList(),
                States = (Deserialize<ChatState[]>(data.GetAttribute<string>(ChatStatesAttribute)) ?? new ChatState[0]).ToList()
            };
        }

        private void Remember(Guid planObjectId, PlanChats chats)
        {
            _plans[planObjectId] = chats;
            foreach (var record in chats.Chats)
            {
                _chatPlans[record.Id] = planObjectId;
            }
        }

        #endregion
    }
}
