using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Источник бизнесовых данных журнала работ задачи
    /// </summary>
    public interface ITaskJournalDataSource : ITaskJournalDataSourceInternal
    {
        /// <summary>
        /// Установка модуля учёта рабочего времени
        /// </summary>
        void ConvertPlanTaskJournalsToAppliynLtkMode(Plan plan);

        /// <summary>
        /// Получить журнал работ задачи
        /// </summary>
        Task<TaskJournal> GetTaskJournalAsync(Id taskId, CancellationToken cancellationToken);

        /// <summary>
        /// Записать журнал работ задачи.
        /// </summary>
        /// <param name="taskId">Ид задачи</param>
        /// <param name="taskJournal">Журнал работ задачи</param>
        Task SaveTaskJournalToDataBaseAsync(Id taskId, TaskJournal taskJournal);

        /// <summary>
        /// Получить плановый объём работ задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Плановый объём работ задачи</returns>
        Task<double> GetTaskPlannedEffortAsync(Id taskId);

        /// <summary>
        /// Получить процент выполнения задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Процент выполнения задачи</returns>
        Task<double> GetTaskComplitePercentAsync(Id taskId);

        /// <summary>
        /// Записать плановый объём работ задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="plannedEffortHours">Плановый объём работ задачи</param>
        Task SaveTaskPlannedEffortAsync(Id taskId, double plannedEffortHours);

        /// <summary>
        /// Записать процент выполнения задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="complitePercent">Процент выполнения задачи</param>
        Task SaveTaskComplitePercentAsync(Id taskId, double complitePercent);

        /// <summary>
        /// Получить реальное значение трудозатрат задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Значение трудозатрат задачи</returns>
        Task<double> GetTaskRealEffortAsync(Id taskId);

        /// <summary>
        /// Записать реальное значение трудозатрат задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="realEffortHours">Трудозатраты для задачи за указанную дату</param>
        Task SaveTaskRealEffortAsync(Id taskId, double realEffortHours);

        /// <summary>
        /// Получить способ расчета задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Одно из двух значений - Percent или PlannedEffort </returns>
        Task<TaskReportType> GetTaskReportTypeAsync(Id taskId);

        /// <summary>
        /// Проверяет, привязана ли задача
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Привязанность задачи</returns>
        Task<bool> GetAttachedAsync(Id taskId);

        /// <summary>
        /// Записать способ расчета задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="taskReportType">Значение свойства, указывающего способ расчета</param>
        Task SaveTaskReportTypeAsync(Id taskId, TaskReportType taskReportType);

        /// <summary>
        /// Записать привязанность задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="wasAttached">Значение свойства привязанности задачи</param>
        /// <param name="planId">Идентификатор плана</param>
        /// <param name="workId">Идентификатор работы</param>
        /// <param name="projectId">Идентификатор проекта (Group)</param>
        Task SetTaskWasAttachedPropertyAsync(Id taskId, bool wasAttached, string planId = null, string workId = null, Id? projectId = null);

        /// <summary>
        /// Удалить журнал работ задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        Task DeleteTaskJournalAsync(Id taskId);
    }

    /// <summary>
    /// Внутренний интерфейс источника бизнесовых данных журнала работ задачи
    /// </summary>
    public interface ITaskJournalDataSourceInternal
    {
        #region Obsolete methods

        /// <summary>
        /// Получить журнал работ задачи
        /// </summary>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        TaskJournal GetTaskJournal(Id taskId);

        /// <summary>
        /// Записать журнал работ задачи.
        /// </summary>
        /// <param name="taskId">Ид задачи</param>
        /// <param name="taskJournal">Журнал работ задачи</param>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        void SaveTaskJournalToDataBase(Id taskId, TaskJournal taskJournal);

        /// <summary>
        /// Получить плановый объём работ задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Плановый объём работ задачи</returns>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        double GetTaskPlannedEffort(Id taskId);

        /// <summary>
        /// Получить процент выполнения задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Процент выполнения задачи</returns>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        double GetTaskComplitePercent(Id taskId);

        /// <summary>
        /// Записать плановый объём работ задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="plannedEffortHours">Плановый объём работ задачи</param>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        void SaveTaskPlannedEffort(Id taskId, double plannedEffortHours);

        /// <summary>
        /// Записать процент выполнения задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="complitePercent">Процент выполнения задачи</param>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        void SaveTaskComplitePercent(Id taskId, double complitePercent);

        /// <summary>
        /// Получить реальное значение трудозатрат задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Значение трудозатрат задачи</returns>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        double GetTaskRealEffort(Id taskId);

        /// <summary>
        /// Записать реальное значение трудозатрат задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="realEffortHours">Трудозатраты для задачи за указанную дату</param>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        void SaveTaskRealEffort(Id taskId, double realEffortHours);

        /// <summary>
        /// Получить способ расчета задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Одно из двух значений - Percent или PlannedEffort </returns>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        TaskReportType GetTaskReportType(Id taskId);

        /// <summary>
        /// Проверяет, привязана ли задача
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <returns>Привязанность задачи</returns>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        bool IsAttachedTask(Id taskId);

        /// <summary>
        /// Записать способ расчета задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="taskReportType">Значение свойства, указывающего способ расчета</param>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        void SaveTaskReportType(Id taskId, TaskReportType taskReportType);

        /// <summary>
        /// Записать привязанность задачи
        /// </summary>
        /// <param name="taskId">Идентификатор задачи</param>
        /// <param name="wasAttached">Значение свойства привязанности задачи</param>
        [System.Obsolete("Нужно переходить на асинхронную версию")]
        void SetTaskWasAttachedProperty(Id taskId, bool wasAttached);

        #endregion
    }
}
