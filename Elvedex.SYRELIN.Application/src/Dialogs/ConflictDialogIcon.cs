namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Иконка диалога конфликта
    /// </summary>
    public enum ConflictDialogIcon
    {
        /// <summary>
        /// Без иконки
        /// </summary>
        None = 0,

        /// <summary>
        /// Предупреждение
        /// </summary>
        Warning = 1,

        /// <summary>
        /// Вопрос
        /// </summary>
        Question = 2
    }
}
