namespace Elvedex.Common.ErrorHandling
{
    /// <summary>
    ///     Тип диалога для обработки ошибок
    /// </summary>
    public enum ErrorHandlerType
    {
        /// <summary>
        ///     Тип диалога - ошибка
        /// </summary>
        Error,
        /// <summary>
        ///     Тип диалога - предупреждение
        /// </summary>
        Warning
    }
}
