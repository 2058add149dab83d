/*
 * Presents the chat carried inside a task's info object, reading messages from that object rather
 * than fetching them per chat. CreateAsync loads the task info through the task service, refuses
 * tasks without a chat and fills Messages once. The constructor fixes the participant list from
 * the task's initiator, executor resource and auditors. Writing is allowed only to those
 * participants, and a successful send through the task service clears the input and rebuilds the
 * list from the same task info. The plan-based Init overloads are not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    public class PluginChatViewModel : BaseChatViewModel
    {
        private readonly ITaskService _taskService;
        private readonly TaskInfo _taskInfo;
        private List<ResourceId> _participants;

        private PluginChatViewModel(TaskInfo task, ITaskService taskService)
        {
            _taskService = taskService;
            _taskInfo = task;
            InitParticipants();
        }

        public static async Task<PluginChatViewModel> CreateAsync(Id taskId, ITaskService taskService)
        {
            // An empty id yields null without calling the service, and fetched info without a chat
            // also ends in null through the other overload.
            if (taskId == Id.Empty)
                return null;

            return await CreateAsync(await taskService.GetTaskInfoAsync(taskId), taskService);
        }

        public static async Task<PluginChatViewModel> CreateAsync(TaskInfo task, ITaskService taskService)
        {
            if (task?.Chat ==  null)
                return null;

            var newInstance = new PluginChatViewModel(task, taskService);
            await newInstance.RetrieveMessages(true);

            return newInstance;
        }

        /// <summary>
        /// The chat of a Pilot task is bound to the task loaded at creation.
        /// </summary>
        public override Task Init(string planId, Guid workId, int? taskId = null)
        {
            throw new NotSupportedException();
        }

        public override Task Init(Plan plan, Work work, int? taskId = null)
        {
            throw new NotSupportedException();
        }

        public override void Reset()
        {
            Messages = new ObservableCollection<IChatMessageItem>();
            MessageToSend = string.Empty;
        }

        public override Task RetrieveMessages(bool loadAll = true)
        {
            IsBusy = true;

            try
            {
                // Archive mode follows from the task having no chat, and in that case the messages
                // fall back to an empty list.
                IsArchive = _taskInfo.Chat == null;
                Messages = new ObservableCollection<IChatMessageItem>((_taskInfo.Chat)?.Select(x => new ChatMessageItem(x)) ?? new List<ChatMessageItem>());

                // One separator per distinct day of SendDate, merged into the messages by a stable
                // sort on Date.
                var dateSeparators = (_taskInfo.Chat)?.Select(x => x.SendDate.Date).Distinct().Select(x => new ChatDateSeparatorItem(x)).ToList();
                if (dateSeparators != null && dateSeparators.Any())
                {
                    Messages.AddRange(dateSeparators);
                    Messages = new ObservableCollection<IChatMessageItem>(Messages.OrderBy(x => x.Date));
                }
            }
            finally
            {
                IsBusy = false;
            }
            return Task.Run(() => true);
        }

        public override bool IsChatEnabled => true;

        /// <summary>
        /// Checked against the list built once in the constructor, so later participant changes in
        /// the task info are not reflected.
        /// </summary>
        public override bool IsEditable => _participants.Contains(ResourceCache.CurrentUserId);

        protected override bool CanExecuteSendMessageCommand(object o)
        {
            return IsEditable && !string.IsNullOrWhiteSpace(MessageToSend);
        }

        protected override async Task DoSendMessageCommand(object o)
        {
            IsBusy = true;
            try
            {
                // The text is cleared and the messages rebuilt only when the service reports
                // success.
                if (await _taskService.SentChatMessage(_taskInfo, MessageToSend))
                {
                    MessageToSend = string.Empty;
                    await RetrieveMessages();
                }
            }
            finally
            {
                IsBusy = false;
            }
            OnMessageSend?.Invoke();
        }

        private void InitParticipants()
        {
            _participants = new List<ResourceId>();

            //ниего не делает, когда TaskInfo равен null (обработка других случаев)
            if (_taskInfo == null)
                return;

            // Initiator, executor and every auditor are added in that order. An id shared by two
            // roles appears twice, which Contains tolerates.
            if (_taskInfo.Iniciator?.ResourceId != null)
                _participants.Add(_taskInfo.Iniciator.ResourceId);
            if (_taskInfo.Resource?.ResourceId != null)
                _participants.Add(_taskInfo.Resource.ResourceId);

            if (_taskInfo.AuditorIds != null && _taskInfo.AuditorIds.Any())
                _participants.AddRange(_taskInfo.AuditorIds);
        }
    }
}
