namespace Elvedex.SYRELIN.Data.Models.Log.EventTypes
{
    /// <summary>
    /// No explicit values, so inserting a member renumbers every later one.
    /// </summary>
    public enum PlanStateType
    {
        /// <summary>
        /// Перевод плана в состояние планирования
        /// </summary>
        IsPlanning,

        /// <summary>
        /// Перевод плана в состояние Согласование (был 'Подключен')
        /// </summary>
        IsBooked,

        /// <summary>
        /// Перевод плана в состояние Подключен (был 'Работает')
        /// </summary>
        IsRunning,

        /// <summary>
        /// Перевод плана в одно из состояний окончания работ
        /// </summary>
        IsCompleted,

        /// <summary>
        /// Перевод плана в состояние Архив
        /// </summary>
        IsArchived,

        /// <summary>
        /// Перевод плана в состояние Отработал
        /// </summary>
        IsRemoved,

        /// <summary>
        /// Перевод плана в одно из состояний окончательного закрытия
        /// </summary>
        IsDisposed
    }
}
