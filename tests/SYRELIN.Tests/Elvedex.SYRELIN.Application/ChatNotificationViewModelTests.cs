/*
 * Builds entries of the unread-chats list from chat changes, then checks the notice text and the
 * last-update time. The plan service is a DispatchProxy over
 * PlanBackupManagerTests.ServicesDouble. Its Plans dictionary is filled by hand, so the view model
 * finds the plan by its id and the work by its Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;
using Ru.SYRELIN.Localization.Properties;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class ChatNotificationViewModelTests
    {
        /// <summary>
        /// An entry of the unread-chats list names the plan of the chat and, for a work
        /// chat, the work; its notice takes the one, the few (2-4) or the many (5+) form by the
        /// count of new messages.
        /// </summary>
        [Fact]
        public async Task NoticeNamesPlanAndWorkAndFollowsTheMessageCount()
        {
            IPlanService planService = DispatchProxy.Create<IPlanService, PlanBackupManagerTests.ServicesDouble>();
            var plan = new Plan { SaveId = "7", ProjectName = "Bridge" };
            var work = new Work { GuidId = Guid.NewGuid(), TaskName = "Piers" };
            plan.TaskItems.Add(work);
            ((PlanBackupManagerTests.ServicesDouble)planService).Plans["7"] = plan;
            // PlanId 7 matches the key "7" that the plan is stored under. The messages are dated
            // one hour apart, starting from today's midnight.
            ChatChange Change(Guid workId, int count) => new ChatChange
            {
                PlanId = 7,
                WorkId = workId,
                NewChatMessages = Enumerable.Range(0, count).Select(i => new ChatMessage { Date = DateTime.Today.AddHours(i) }).ToList()
            };

            // Guid.Empty marks a plan chat with no work. Counts 1, 4 and 5 pick the one, few and
            // many notice forms.
            var planChat = await ChatNotificationViewModel.CreateAsync(Change(Guid.Empty, 1), planService);
            var fewInWork = await ChatNotificationViewModel.CreateAsync(Change(work.GuidId, 4), planService);
            var manyInWork = await ChatNotificationViewModel.CreateAsync(Change(work.GuidId, 5), planService);

            Assert.False(planChat.ShowTaskNotice);
            Assert.Equal(string.Format(Resources.NewMessageNotice, 1, "Bridge"), planChat.MessageNotice);
            Assert.Equal(string.Format(Resources.NewMessageTaskNotices, 4, "Bridge", "Piers"), fewInWork.MessageNotice);
            Assert.Equal(string.Format(Resources.NewMessageTaskNotices1, 5, "Bridge", "Piers"), manyInWork.MessageNotice);
            // With five messages at hours 0 to 4, the last update is the latest message date,
            // today at 04:00.
            Assert.Equal(DateTime.Today.AddHours(4), manyInWork.LastUpdate);
        }
    }
}
