using System;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    /// <summary>
    /// Сообщение о группировке чата.
    /// </summary>
    public interface IChatMessageItem
    {
        /// <summary>
        /// Дата.
        /// </summary>
        DateTime Date { get; }
    }
}
