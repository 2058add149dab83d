namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Результат диалога конфликта
    /// </summary>
    public enum ConflictDialogResult
    {
        /// <summary>
        /// Отмена
        /// </summary>
        Cancel = 0,

        /// <summary>
        /// Выполнить действие
        /// </summary>
        Action = 1,

        /// <summary>
        /// Пропустить
        /// </summary>
        Skip = 2
    }
}
