using System;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    /// <summary>
    ///     Разделитель сообщений по дню.
    /// </summary>
    public class ChatDateSeparatorItem : IChatMessageItem
    {
        public ChatDateSeparatorItem(DateTime dateTime)
        {
            Date = dateTime;
        }

        public DateTime Date { get; }
    }
}
