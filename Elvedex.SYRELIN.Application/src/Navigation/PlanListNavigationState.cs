namespace Elvedex.SYRELIN.Application.Navigation
{
    /// <summary>
    /// Состояния навигации к коллекции плананов
    /// </summary>
    public enum PlanListNavigationState
    {
        /// <summary>
        /// Список планов
        /// </summary>
        Plans,

        /// <summary>
        /// Список шаблонов планов
        /// </summary>
        Templates,

        /// <summary>
        /// Список планов для архива
        /// </summary>
        Arhived,

        /// <summary>
        /// Удаленные записи
        /// </summary>
        Deleted
    }
}
