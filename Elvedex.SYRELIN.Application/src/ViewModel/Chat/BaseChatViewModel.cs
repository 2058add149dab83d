using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Common.Async;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    public abstract class BaseChatViewModel : BaseViewModel
    {
        private AsyncRelayCommand _sendMessageCommand;
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private string _messageToSend = string.Empty;
        private ObservableCollection<IChatMessageItem>? _messages;
        private bool _isBusy;
        private bool? _isNotifyAboutNewMessages;

        protected BaseChatViewModel()
        {
            AvatarColor = new Dictionary<string, SolidColorBrush>();
            OnMessageSend = null;
        }

        public ChatParticipantsViewModel Participant { get; protected set; }

        public bool CanSaveParticipants => (Participant?.CanSaveParticipants ?? false) && !IsArchive;

        public virtual bool IsChatEnabled { get; protected set; }

        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                _isDirty = value;
                OnPropertyChanged(nameof(IsDirty));
                OnPropertyChanged(nameof(IsEditable));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string MessageToSend
        {
            get => _messageToSend;
            set
            {
                _messageToSend = value;
                SendMessageCommand.RaiseCanExecuteChanged();
                OnPropertyChanged(nameof(MessageToSend));
            }
        }

        public ObservableCollection<IChatMessageItem> Messages
        {
            get => _messages;
            set
            {
                _messages = value;
                InitAvatarColors();
                OnPropertyChanged(nameof(Messages));
                OnPropertyChanged(nameof(AvatarColor));
                OnPropertyChanged(nameof(CurrentUserAvatarColor));
            }
        }

        public bool IsNotifyAboutNewMessages
        {
            get
            {
                _isNotifyAboutNewMessages ??= AsyncHelper.RunSync(Participant.GetIsNotifiedFlag);
                return _isNotifyAboutNewMessages.Value;
            }
            set
            {
                AsyncHelper.RunSync(NotifyAboutNewMessages, value);

                _isNotifyAboutNewMessages = value;
                OnPropertyChanged(nameof(IsNotifyAboutNewMessages));
            }
        }

        public virtual bool IsEditable => !IsArchive && !IsDirty;

        public bool IsArchive { get; set; }

        public bool HasNewChatMessage => Messages?.Any(x => x is ChatMessageItem itemMessage && itemMessage.IsNotSeen) == true;

        public abstract Task Init(string planId, Guid workId, int? taskId = null);

        public abstract Task Init(Plan plan, Work work, int? taskId = null);

        public abstract void Reset();

        public abstract Task RetrieveMessages(bool loadAll = true);

        public AsyncRelayCommand SendMessageCommand
        {
            get
            {
                return _sendMessageCommand ??= _commandsFactory.CreateAsyncRelayCommand(DoSendMessageCommand,
                    CanExecuteSendMessageCommand, GetType().FullName, nameof(SendMessageCommand));
            }
        }

        protected void ClearSendMessageCommand()
        {
            _commandsFactory.DisposeCommands();
            _sendMessageCommand = null;
        }

        protected abstract bool CanExecuteSendMessageCommand(object o);

        protected abstract Task DoSendMessageCommand(object o);

        /// <summary>
        ///     Цвета аватарок для юзеров
        /// </summary>
        public Dictionary<string, SolidColorBrush> AvatarColor { get; }

        /// <summary>
        ///     Цвет аватарки текущего юзера
        /// </summary>
        public SolidColorBrush CurrentUserAvatarColor => AvatarColor.ContainsKey(ResourceCache.CurrentUser.Name) ? AvatarColor[ResourceCache.CurrentUser.Name] : UserAvatarColors.Palette.FirstOrDefault();

        /// <summary>
        ///     Инициализация цветов аватарок для юзеров
        /// </summary>
        public void InitAvatarColors()
        {
            var userNames = Messages.Where(x => x is ChatMessageItem)
                .OrderByDescending(x => x.Date)
                .Select(x => (x as ChatMessageItem)?.UserName)
                .Distinct()
                .ToList();

            var paletteIndex = 1;

            AvatarColor.Clear();
            AvatarColor[ResourceCache.CurrentUser.Name] = CurrentUserAvatarColor;

            foreach (var userName in userNames)
            {
                if (AvatarColor.ContainsKey(userName))
                    continue;

                AvatarColor[userName] = UserAvatarColors.Palette.ElementAt(paletteIndex % UserAvatarColors.Palette.Count);
                paletteIndex++;
            }

            foreach (var chatMessageItem in Messages)
            {
                if (chatMessageItem is ChatMessageItem item)
                {
                    item.AvatarColor = AvatarColor[item.UserName];
                }
            }
        }

        public virtual void UpdateLastSeenFlag() { }

        public virtual Task SetChatLastSeen(DateTime dateTime)
        {
            return Task.Run(() => { });
        }

        protected async Task NotifyAboutNewMessages(bool value)
        {
            if (Participant == null) return;
            await Participant.UpdateIsNotifiedFlag(value);
        }

        protected void UpdateNotifyAboutNewMessages()
        {
            _isNotifyAboutNewMessages = null;
            OnPropertyChanged(nameof(IsNotifyAboutNewMessages));
        }

        /// <summary>
        ///     Действие после отправки сообщения
        /// </summary>
        public Action OnMessageSend { get; set; }

        public Action HasNewChatMessageChanged;
        private bool _isDirty;
    }
}
