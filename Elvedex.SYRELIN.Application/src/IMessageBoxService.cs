using System.Windows;

namespace Elvedex.SYRELIN.Application
{
    /// <summary>
    /// Сервис показа сообщений
    /// </summary>
    public interface IMessageBoxService
    {
        /// <summary>Показать предупреждение</summary>
        void ShowWarning(string title, string message);

        /// <summary>Выдать вопрос со вариантами "ДА" и "НЕТ"</summary>
        MessageBoxResult ShowQuestion(string title, string question);
    }
}
