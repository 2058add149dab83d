namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Представляет объект - имеющий возможность проверки выполнения валидации.
    /// </summary>
    public interface IValidationChecker
    {
        /// <summary>
        /// Получить флаг, указывающий, является ли валидным модель.
        /// </summary>
        bool IsValid { get; }
    }
}
