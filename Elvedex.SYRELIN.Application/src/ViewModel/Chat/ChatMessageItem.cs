using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;
using Elvedex.SYRELIN.DatabaseCache;
using System;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    /// <summary>
    ///     Сообщение
    /// </summary>
    public class ChatMessageItem : BaseViewModel, IChatMessageItem
    {
        private bool _isNotSeen;

        public ChatMessageItem(ChatMessage message)
        {
            MessageGuid = message.Id;
            Message = message.Message;
            Date = message.Date;
            IsNotSeen = message.IsNotSeen;
            UserName = ResourceCache.GetResourceByGuId(message.ResourceId)?.Name ?? message.UserName;
        }

        public ChatMessageItem(Message message)
        {
            MessageGuid = Guid.Empty;
            Message = message.Body;
            Date = message.SendDate;
            UserName = message.Author;
        }

        public Guid MessageGuid { get; }

        public string UserName { get; }

        public string Message { get; }

        public DateTime Date { get; }

        public bool IsNotSeen
        {
            get => _isNotSeen;
            set
            {
                _isNotSeen = value;
                NotifyIsNotSeen();
            }
        }

        /// <summary>
        ///     Цвет аватарки юзера, от лица которого это сообщение
        /// </summary>
        public SolidColorBrush AvatarColor { get; set; }

        public void NotifyIsNotSeen()
        {
            OnPropertyChanged(nameof(IsNotSeen));
        }
    }
}
