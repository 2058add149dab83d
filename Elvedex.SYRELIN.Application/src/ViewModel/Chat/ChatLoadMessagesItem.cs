using System;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    /// <summary>
    ///     Загрузка старых сообщений. Элемент ио передаётся на самый верх коллекции.
    /// </summary>
    public class ChatLoadMessagesItem : IChatMessageItem
    {
        public ChatLoadMessagesItem(DateTime date = default)
        {
            Date = date;
        }

        /// <summary>
        ///     Дата самого раннего сообщения в чате, которая уже загружена.
        /// </summary>
        public DateTime Date { get; }
    }
}
