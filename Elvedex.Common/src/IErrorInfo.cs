namespace Elvedex.Common
{
    /// <summary>
    /// Интерфейс расширяющий провайлерность обработки ошибок, используется в DataAnnotation
    /// </summary>
    public interface IErrorInfo
    {
        /// <summary>
        /// Информация об ошибке, если есть
        /// </summary>
        string Error { get; }
    }
}
