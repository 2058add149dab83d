using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Services;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services;
using Microsoft.Extensions.DependencyInjection;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    [Collection(nameof(ResourceCache))]
    public class ChatNotificationServiceTests
    {
        private static readonly ResourceId Me = new ResourceId(4, ResourceRole.Resource);
        private static readonly ResourceId Colleague = new ResourceId(5, ResourceRole.Resource);

        /// <summary>
        /// The unread chats of the user, as the notification list reads them through the
        /// notification service over the Pilot chat service. A change read once stays until it is
        /// removed (the chat read); a later message of the same chat joins it instead of making a
        /// second change.
        /// </summary>
        [Fact]
        public async Task UnreadChatStaysUntilRemovedAndGathersLaterMessages()
        {
            var (chatService, planId) = await ChatServiceTests.CreateAsync();
            var services = new ServiceCollection()
                .AddSingleton<IChatService>(chatService)
                .AddSingleton<IChatNotificationService, ChatNotificationService>()
                .BuildServiceProvider();
            var notifications = services.GetService<IChatNotificationService>();

            var workId = Guid.NewGuid();
            var chatId = await chatService.Add(planId, workId, new List<ResourceId> { Me, Colleague });
            async Task SayAsync(string text, DateTime date)
            {
                var chat = await chatService.Get(planId, workId);
                chat.AddMessage(new ChatMessage { Message = text, ResourceId = Guid.NewGuid(), UserName = "Colleague", Date = date });
                await chatService.Update(chat);
            }

            await SayAsync("hello", DateTime.Now.AddMinutes(-1));
            var first = notifications.ChatNotifications.Changes.Single();
            Assert.Equal(chatId, first.Id);
            Assert.Same(first, notifications.ChatNotifications.Changes.Single());

            await SayAsync("are you there", DateTime.Now.AddMinutes(1));
            var gathered = notifications.ChatNotifications;
            Assert.Equal(1, gathered.ChangeCounts);
            Assert.Equal(new[] { "hello", "are you there" }, gathered.Changes[0].NewChatMessages.Select(m => m.Message));

            // Read as the notification list reads it: seen up to the last message, then taken out.
            await chatService.SetChatLastSeen(Me, chatId, DateTime.Now.AddMinutes(2));
            gathered.Remove(first);
            Assert.Empty(notifications.ChatNotifications.Changes);
        }
    }
}
