using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services;
using SYRELIN.Tests.DatabaseCache;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    [Collection(nameof(ResourceCache))]
    public class ChatServiceTests
    {
        private static readonly ResourceId Me = new ResourceId(4, ResourceRole.Resource);
        private static readonly ResourceId Colleague = new ResourceId(5, ResourceRole.Resource);

        /// <summary>
        /// A plan object in an in-memory Pilot client, with the employee of the resource cache as
        /// the current user.
        /// </summary>
        internal static async Task<(ChatService service, string planId)> CreateAsync()
        {
            await UserServiceDouble.LoadCurrentUserAsync(new SyrelinUserInfo { PrimaryResourceId = Me, Name = "Me" });
            var asconApi = AsconApiFacadeTests.CreateFacade(new PilotConfiguration().Client);
            var planId = Guid.NewGuid();
            asconApi.CreateObject(planId, SystemObjectIds.RootObjectId, asconApi.GetType("SYRELIN_Plan"));
            asconApi.Apply();
            return (new ChatService(asconApi), planId.ToString());
        }

        private static ChatMessage Message(string text, Guid author, DateTime date)
        {
            return new ChatMessage { Message = text, ResourceId = author, UserName = "x", Date = date };
        }

        /// <summary>
        /// A participant who can't read the plan leaves the plan's own chat, and with the
        /// tasks' call the work chats too; the plan is named by its object id.
        /// </summary>
        [Fact]
        public async Task ResourceIsRemovedFromThePlanChatAndThenFromTheWorkChats()
        {
            var (service, planId) = await CreateAsync();
            var planChatId = await service.Add(planId, Guid.Empty, new List<ResourceId> { Me, Colleague });
            var workChatId = await service.Add(planId, Guid.NewGuid(), new List<ResourceId> { Me, Colleague });

            await service.RemoveResourceFromPlanChat(Colleague, planId);

            Assert.Equal(new[] { Me }, await service.GetChatParticipants(planChatId));
            Assert.Contains(Colleague, await service.GetChatParticipants(workChatId));

            await service.RemoveResourceFromPlanAndTasksChats(Colleague, planId);

            Assert.Equal(new[] { Me }, await service.GetChatParticipants(workChatId));
        }

        /// <summary>
        /// A work chat made in the plan is found again by plan and work; a message sent
        /// in it is stored in the plan object with an id of its own, and reading the chat marks
        /// it read.
        /// </summary>
        [Fact]
        public async Task WorkChatKeepsItsMessagesInThePlanObject()
        {
            var (service, planId) = await CreateAsync();
            var workId = Guid.NewGuid();
            var chatId = await service.Add(planId, workId, new List<ResourceId> { Me, Colleague });

            var chat = await service.Get(planId, workId);
            chat.AddMessage(Message("first", Guid.NewGuid(), DateTime.Now.AddMinutes(-1)));
            chat.AddMessage(Message("second", Guid.NewGuid(), DateTime.Now.AddMinutes(-1)));
            await service.Update(chat);

            var messages = await service.GetAllMessages(chatId);
            Assert.Equal(new[] { "first", "second" }, messages.Select(m => m.Message));
            Assert.Equal(2, messages.Select(m => m.Id).Distinct().Count(id => id != Guid.Empty));
            Assert.All(messages, m => Assert.True(m.IsNotSeen));
            Assert.Equal(new[] { Me, Colleague }, await service.GetChatParticipants(chatId));
            Assert.Null(await service.Get(planId, Guid.NewGuid()));

            await service.SetChatLastSeen(Me, chatId);
            Assert.All(await service.GetAllMessages(chatId), m => Assert.False(m.IsNotSeen));
        }

        /// <summary>
        /// A chat counts as unread for the user when they take part in it, are notified
        /// of it, and it has messages newer than their last reading and than the time asked.
        /// </summary>
        [Fact]
        public async Task OnlyNewMessagesOfOthersInNotifiedChatsOfTheUserAreUnread()
        {
            var (service, planId) = await CreateAsync();
            var longAgo = DateTime.Now.AddDays(-1);
            async Task<Guid> ChatWith(List<ResourceId> participants, Guid author)
            {
                var id = await service.Add(planId, Guid.NewGuid(), participants);
                var chat = (await service.GetAllUpdatedChats(DateTime.MinValue, DateTime.MaxValue)).First(c => c.Id == id);
                chat.AddMessage(Message("hi", author, DateTime.Now.AddMinutes(-1)));
                await service.Update(chat);
                return id;
            }

            var fromColleague = await ChatWith(new List<ResourceId> { Me, Colleague }, Guid.NewGuid());
            var notMember = await ChatWith(new List<ResourceId> { Colleague }, Guid.NewGuid());
            var muted = await ChatWith(new List<ResourceId> { Me }, Guid.NewGuid());
            await service.SetIsNotifiedFlag(Me, muted, false);
            var read = await ChatWith(new List<ResourceId> { Me }, Guid.NewGuid());
            await service.SetChatLastSeen(Me, read);

            var unread = service.CheckChatNotification(longAgo, NavigationType.Launcher);

            Assert.Equal(new[] { fromColleague }, unread.Changes.Select(c => c.Id));
            Assert.False(await service.GetIsNotifiedFlag(Me, muted));
            Assert.True(await service.GetIsNotifiedFlag(Me, fromColleague));
            Assert.Empty(service.CheckChatNotification(DateTime.Now, NavigationType.Launcher).Changes);
            Assert.DoesNotContain(notMember, unread.Changes.Select(c => c.Id));
        }

        /// <summary>
        /// Over the program's services: a message carries its author's resource Guid (as the chat view
        /// model writes it), which names the author, and the user's own messages are not unread for them.
        /// </summary>
        [Fact]
        public async Task MessagesNameTheirAuthorAndOwnOnesAreNotUnread()
        {
            var services = await PilotServices.CreateAsync();
            var planId = Guid.NewGuid();
            services.AsconApi.CreateObject(planId, SystemObjectIds.RootObjectId, services.AsconApi.GetType("SYRELIN_Plan"));
            services.AsconApi.Apply();
            var service = services.Get<IChatService>();
            var me = ResourceCache.CurrentUser;
            var colleague = ResourceCache.AllResourcesList.Single(r => r.Name == "Egor Engineer");
            var id = await service.Add(planId.ToString(), Guid.NewGuid(), new List<ResourceId> { me.ResourceId, colleague.ResourceId });
            var chat = (await service.GetAllUpdatedChats(DateTime.MinValue, DateTime.MaxValue)).First(c => c.Id == id);

            chat.AddMessage(Message("mine", me.ResourceGuid, DateTime.Now.AddMinutes(-2)));
            await service.Update(chat);
            Assert.Empty(service.CheckChatNotification(DateTime.Now.AddDays(-1), NavigationType.Launcher).Changes);

            chat.AddMessage(Message("theirs", colleague.ResourceGuid, DateTime.Now.AddMinutes(-1)));
            await service.Update(chat);
            var unread = service.CheckChatNotification(DateTime.Now.AddDays(-1), NavigationType.Launcher).Changes.Single();
            Assert.Equal(new[] { "theirs" }, unread.NewChatMessages.Select(m => m.Message));
            Assert.Equal(new[] { "Anna Admin", "Egor Engineer" },
                (await service.GetAllMessages(id)).Select(m => ResourceCache.GetResourceByGuId(m.ResourceId)?.Name));
        }

        /// <summary>
        /// A task's chat is found by the task; revoking the task keeps a read-only copy, and the
        /// chats of a removed work are gone.
        /// </summary>
        [Fact]
        public async Task TaskChatIsCopiedOnRevokeAndRemovedWithItsWork()
        {
            var (service, planId) = await CreateAsync();
            var workId = Guid.NewGuid();
            await service.Add(planId, workId, new List<ResourceId> { Me });
            await service.AttachTaskToChat(planId, workId, 42);

            Assert.Equal(workId, (await service.Get(42)).WorkId);
            await service.CopyChatForRevokedTask(42);
            Assert.Null(await service.Get(42));
            Assert.Equal(workId, (await service.GetChatRevokedTask(42)).WorkId);

            await service.RemoveChatFromWork(workId);
            Assert.Null(await service.Get(planId, workId));
            Assert.Null(await service.GetChatRevokedTask(42));
        }
    }
}
