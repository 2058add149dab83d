/*
 * Drives a chat bound to a plan, optionally narrowed to one work or task, and loads its messages
 * through the chat service into a list of display items. CreateAsync builds the instance and calls
 * Init, which stores the plan, work and task id. InitChat then finds the chat or creates it with
 * default participants, and only after that does RetrieveMessages read from it. RetrieveMessages
 * rebuilds Messages with day separators and marks visible messages as seen. Sending appends to the
 * held chat, saves it, reloads the whole list and records the current time as the user's last-seen
 * mark, while Reset clears this state so Init can run again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Application.Navigation;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    public class NetworkChatViewModel : BaseChatViewModel
    {
        private readonly IChatService _chatService;
        private bool _isSubscribedToNotifications;
        /// <summary>
        /// Once set, RetrieveMessages keeps loading the full history even when it is asked for only
        /// the last messages.
        /// </summary>
        private bool _isAllMessagesLoaded;

        private Plan _plan;
        private Work _work;
        private int? _taskId;
        /// <summary>
        /// The chat held in memory; RetrieveMessages overwrites its Messages, and SendChatMessage
        /// appends to it before saving.
        /// </summary>
        private Elvedex.SYRELIN.Data.Models.Chat.Chat _chat;

        /// <summary>
        /// Empty when no work is given, so plan-level chats are looked up and created with
        /// Guid.Empty as the work id.
        /// </summary>
        private Guid _workId => _work?.GuidId ?? Guid.Empty;

        private NetworkChatViewModel(IChatService chatService)
        {
            _chatService = chatService;
        }

        public static async Task<NetworkChatViewModel> CreateAsync(IChatService chatService, Plan plan, Work work = null, Action hasNewChatMessageAction = null)
        {
            // Base plans get no chat view model at all, and callers receive null.
            if (plan.State == PlanState.Base)
                return null;

            var newInstance = new NetworkChatViewModel(chatService);
            // This instance is returned without Init, so no chat is loaded and the callback is not
            // attached.
            if (string.IsNullOrEmpty(plan.SaveId))
                return newInstance;   //этот случай возможен, когда создаётся задача нового плана и фактически там нет никакого чата

            await newInstance.Init(plan, work);

            // The callback is attached after Init, so the change event raised by Init's first load
            // does not reach it.
            if (hasNewChatMessageAction != null)
                newInstance.HasNewChatMessageChanged += hasNewChatMessageAction;

            return newInstance;
        }

        public override void Reset()
        {
            _taskId = null;
            _plan = null;
            _work = null;
            _chat = null;
            _isAllMessagesLoaded = true;
            Participant = null;
            MessageToSend = string.Empty;
            Messages = new ObservableCollection<IChatMessageItem>();
            // Dropping all handlers and the subscription flag lets a later Init attach anew
            // without old listeners firing.
            HasNewChatMessageChanged = null;
            ClearSendMessageCommand();

            _isSubscribedToNotifications = false;
        }

        private void EnsureNotificationSubscription()
        {
            if (_isSubscribedToNotifications)
                return;

            _isSubscribedToNotifications = true;
        }

        /// <summary>
        /// A network chat is opened from its plan and work, whose author, responsible, initiator
        /// and executor become the participants of a new chat; ids alone are not enough.
        /// </summary>
        public override Task Init(string planId, Guid workId, int? taskId = null)
        {
            throw new NotSupportedException();
        }

        public override async Task Init(Plan plan, Work work, int? taskId = null)
        {
            // These fields must be set before InitChat, which reads the task id, the plan's SaveId
            // and the work id from them.
            _taskId = taskId;
            _plan = plan;
            _work = work;
            _isAllMessagesLoaded = true;

            await InitChat();

            EnsureNotificationSubscription();
            // RetrieveMessages dereferences _chat, so it must follow InitChat.
            await RetrieveMessages();
        }

        public override async Task RetrieveMessages(bool loadAll = true)
        {
            IsBusy = true;

            try
            {
                // Example: with the flag still false, a call with loadAll false takes the else
                // branch. After any full load the flag is true, and loadAll false still loads
                // everything.
                if (loadAll || _isAllMessagesLoaded)
                {
                    _isAllMessagesLoaded = true;
                    _chat.Messages = await _chatService.GetAllMessages(_chat.Id);
                }
                else
                {
                    _isAllMessagesLoaded = false;
                    _chat.Messages = await _chatService.GetLastMessages(_chat.Id);
                }

                // Messages is replaced by a new collection built from the fetched messages rather
                // than updated in place.
                Messages = new ObservableCollection<IChatMessageItem>(_chat?.Messages.Select(x => new ChatMessageItem(x)));

                // One separator per distinct calendar day: three messages spread over two days
                // yield two separators.
                var dateSeparators = _chat?.Messages.Select(x => x.Date.Date).Distinct().Select(x => new ChatDateSeparatorItem(x)).ToList();
                if (dateSeparators != null && dateSeparators.Any())
                {
                    // The load-more item is built with new DateTime(), the minimum DateTime value,
                    // so ordering by date can place it ahead of all real messages.
                    if (!_isAllMessagesLoaded)
                        Messages.Add(new ChatLoadMessagesItem(new DateTime()));

                    Messages.AddRange(dateSeparators);
                    // Re-sorting by Date interleaves separators with messages, and OrderBy is
                    // stable, so equal dates keep their insertion order.
                    Messages = new ObservableCollection<IChatMessageItem>(Messages.OrderBy(x => x.Date));
                }

                //Видимые сообщения считаем прочитанными
                UpdateLastSeenFlag();
                // Raised only when loading succeeds; an exception from the service skips it, but
                // IsBusy is still reset in finally.
                HasNewChatMessageChanged?.Invoke();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override void UpdateLastSeenFlag()
        {
            // The type test skips separators and the load item, so only unseen message items are
            // notified.
            foreach (var item in Messages.Where(message => message is ChatMessageItem && ((ChatMessageItem)message).IsNotSeen))
            {
                ((ChatMessageItem)item).NotifyIsNotSeen();
            }
        }

        private async Task InitChat()
        {
            // A task id selects the task's chat; otherwise the chat is looked up by the plan's
            // SaveId and the work id.
            _chat = _taskId.HasValue
                        ? await GetChatMessagesByTaskId(_taskId.Value)
                        : await GetChatMessagesByWorkId(_plan.SaveId, _workId);

            if (_chat == null)
            {
                // When nothing is found, a chat is created for the plan and work and then fetched
                // back by those ids, even if the first lookup used a task id.
                await _chatService.Add(_plan.SaveId, _workId, GetPartisipantsForCreating());
                _chat = await GetChatMessagesByWorkId(_plan.SaveId, _workId);

                // UpdateAttributes is passed as the callback, so changes in the participants model
                // refresh editability, participant saving and notification state.
                Participant = new ChatParticipantsViewModel(_chat, UpdateAttributes, _plan, _work);
                await Participant.SetCanSaveParticipants();
                InitRights();
                //3472 добавляем участников сразу, чтобы не предлагалось сохранение при первом же выходе из чата
                await _chatService.SetChatParticipants(_chat.Id, _chat.Participants);
            }
            else
            {
                Participant = new ChatParticipantsViewModel(_chat, UpdateAttributes, _plan, _work);
                await Participant.SetCanSaveParticipants();
                InitRights();
            }

            // Raised after either branch so views re-read these once the participants model
            // exists.
            OnPropertyChanged(nameof(IsNotifyAboutNewMessages));
            OnPropertyChanged(nameof(CanSaveParticipants));
        }

        /// <summary>
        /// The rights to write and to change participants come from the participants model just
        /// made, so the properties that depend on them are refreshed.
        /// </summary>
        private void InitRights()
        {
            OnPropertyChanged(nameof(IsEditable));
            OnPropertyChanged(nameof(CanSaveParticipants));
        }

        private List<ResourceId> GetPartisipantsForCreating()
        {
            // With a work, its initiator and executor resource are used. Without one, the plan's
            // author is used unless empty, and the responsible when set. Example: a work with an
            // initiator but no resource gives a one-item list, and no deduplication is done.
            var participantIds = new List<ResourceId>();
            if (_work != null)
            {
                if (_work.Iniciator != null)
                    participantIds.Add(_work.Iniciator.ResourceId);
                if (_work.Resource != null)
                    participantIds.Add(_work.Resource.ResourceId);
            }
            else
            {
                if (_plan.AutorId != ResourceId.Empty)
                    participantIds.Add(_plan.AutorId);

                if (_plan.ResponsibleId != null)
                    participantIds.Add((ResourceId)_plan.ResponsibleId);
            }

            return participantIds;
        }

        private void UpdateAttributes()
        {
            OnPropertyChanged(nameof(IsEditable));
            OnPropertyChanged(nameof(CanSaveParticipants));
            UpdateNotifyAboutNewMessages();
        }

        private async Task<Elvedex.SYRELIN.Data.Models.Chat.Chat> GetChatMessagesByTaskId(int taskId)
        {
            // Also stores the result in _chat as a side effect, before InitChat assigns it again.
            _chat = await _chatService.Get(taskId);
            if (_chat != null)
                return _chat;

            //проверяем отключённый кэш
            IsArchive = true;
            // IsArchive stays true even if this fallback finds nothing, and InitChat then creates
            // a new chat.
            return await _chatService.GetChatRevokedTask(taskId);
        }

        private async Task<Elvedex.SYRELIN.Data.Models.Chat.Chat> GetChatMessagesByWorkId(string planId, Guid workId)
        {
            return await _chatService.Get(planId, workId);
        }

        protected override bool CanExecuteSendMessageCommand(object o)
        {
            return IsEditable && !string.IsNullOrWhiteSpace(MessageToSend) && !string.IsNullOrEmpty(MessageToSend);
        }

        protected override async Task DoSendMessageCommand(object o)
        {
            if (!CanExecuteSendMessageCommand(o))
                return;

            IsBusy = true;
            // A task message carries only the task id; otherwise it carries the plan's SaveId and
            // the work id.
            var message = _taskId.HasValue
                                                                ? new ChatMessageForSending(MessageToSend, (int)_taskId)
                                                                : new ChatMessageForSending(MessageToSend, _plan.SaveId, _workId);

            try
            {
                // The input is cleared only when the message was actually added; a missing chat or
                // a repeated id leaves the text in place.
                if (await SendChatMessage(message))
                    MessageToSend = string.Empty;
            }
            finally
            {
                IsBusy = false;
            }
            // Raised after IsBusy is reset, whether or not the send succeeded, but not after the
            // early return or when an exception escapes.
            OnMessageSend?.Invoke();
        }

        private async Task<bool> SendChatMessage(ChatMessageForSending message)
        {
            if (_chat == null)
                return false;

            // A message whose Id is already in the chat is refused, so repeating the same send
            // does not store it twice.
            if (_chat.Messages?.Any(x => x.Id == message.Id) == true)
                return false;

            // Author and local time come from the current user cache, and the list reloaded
            // afterwards replaces this local copy.
            var newMessage = new ChatMessage
            {
                Id = message.Id,
                Message = message.Message,
                ResourceId = ResourceCache.CurrentUser.ResourceGuid,
                UserName = ResourceCache.CurrentUser.Name,
                Date = DateTime.Now
            };

            _chat.AddMessage(newMessage);
            // The whole chat, with the new message appended, is passed to Update.
            await _chatService.Update(_chat);
            //info сообщать о смене статуса прочитанности не надо, т.к. много задач из одного плана вызывает жаркие события после отправки сообщения (даже без явного обновления inner элементов детальки)
            await NotifyAboutNewMessages(true);
            // Отправили сообщение, значит в чате всё прочитали
            await RetrieveMessages();
            await SetChatLastSeen(DateTime.Now);
            return true;
        }

        public async Task LoadAllmessages()
        {
            // Uses the default loadAll of true, so the full history is fetched.
            await RetrieveMessages();
        }

        public override async Task SetChatLastSeen(DateTime dateTime)
        {
            if (_chat == null)
                return;

            // The chat is dropped from the global notification list when one exists, and the
            // last-seen time is then stored for the current user.
            if (NavigationManager.Instance?.ChatNotificationsViewModel != null)
                await NavigationManager.Instance.ChatNotificationsViewModel.Remove(_chat.Id);
            await _chatService.SetChatLastSeen(ResourceCache.CurrentUserId, _chat.Id, dateTime);

            OnPropertyChanged(nameof(CanSaveParticipants));
        }

        public override bool IsChatEnabled => true;
    }
}
