using System;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Chat;

namespace Elvedex.SYRELIN.Application.Services
{
    /// <summary>
    /// Keeps the changes of the user's chats that are not read yet. Each read of
    /// ChatNotifications adds what the chat service reports since the previous read; a change
    /// stays until it is removed (the chat is read).
    /// </summary>
    public class ChatNotificationService : IChatNotificationService
    {
        private readonly IServiceProvider _services;
        private readonly ChatNotificationResult _notifications = new ChatNotificationResult();
        private readonly object _locker = new object();
        private DateTime _lastCheck = DateTime.MinValue;

        public ChatNotificationService(IServiceProvider services)
        {
            _services = services;
        }

        /// <summary>
        /// Without a chat service (not registered by the host) the kept changes are given as they
        /// are.
        /// </summary>
        public ChatNotificationResult ChatNotifications
        {
            get
            {
                var chatService = _services.GetService<IChatService>();
                if (chatService != null)
                {
                    lock (_locker)
                    {
                        var now = DateTime.Now;
                        _notifications.AddRange(chatService.CheckChatNotification(_lastCheck, NavigationType.Launcher).Changes);
                        _lastCheck = now;
                    }
                }

                return _notifications;
            }
        }
    }
}
