using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Предоставляет функции для проверки состояния задачи.
    /// </summary>
    public interface ITaskStateCalculator
    {
        /// <summary>
        /// Проверяет, задача новая.
        /// </summary>
        /// <param name="task">Расчитываемая задача.</param>
        /// <param name="periodEnd">Конец интервала.</param>
        /// <returns><see langword="true" />, задача новая; в противном случае <see langword="false" />.</returns>
        bool IsNewTask(ITask task, System.DateTime periodEnd);

        /// <summary>
        /// Проверяет, задача ожидает.
        /// </summary>
        /// <param name="task">Расчитываемая задача.</param>
        /// <returns><see langword="true" />, задача ожидает; в противном случае <see langword="false" />.</returns>
        bool IsWaitingTask(ITask task);

        /// <summary>
        /// Проверяет, задача просрочена на старте.
        /// </summary>
        /// <param name="task">Расчитываемая задача.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, задача просрочена на старте; в противном случае <see langword="false" />.</returns>
        bool IsOutdateBeginTask(ITask task, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, задача запущена.
        /// </summary>
        /// <param name="task">Расчитываемая задача.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, задача запущена; в противном случае <see langword="false" />.</returns>
        bool IsStartedTask(ITask task, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, задача просрочена на финише.
        /// </summary>
        /// <param name="task">Расчитываемая задача.</param>
        /// <param name="periodStart">Начало интервала.</param>
        /// <returns><see langword="true" />, задача просрочена на финише; в противном случае <see langword="false" />.</returns>
        bool IsOutdateEndTask(ITask task, System.DateTime periodStart);

        /// <summary>
        /// Проверяет, задача выполнена.
        /// </summary>
        /// <param name="task">Расчитываемая задача.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, задача выполнена; в противном случае <see langword="false" />.</returns>
        bool IsCompletedTask(ITask task, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, задача готова.
        /// </summary>
        /// <param name="task">Расчитываемая задача.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, задача готова; в противном случае <see langword="false" />.</returns>
        bool IsReadyTask(ITask task, SyrelinTimePeriod period);

        /// <summary>
        /// Проверяет, задача завершена.
        /// </summary>
        /// <param name="task">Расчитываемая задача.</param>
        /// <param name="period">Временной интервал.</param>
        /// <returns><see langword="true" />, задача завершена; в противном случае <see langword="false" />.</returns>
        bool IsFinishedTask(ITask task, SyrelinTimePeriod period);
    }
}
