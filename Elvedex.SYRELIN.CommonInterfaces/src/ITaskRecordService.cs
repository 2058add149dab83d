using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Most operations exist in both a synchronous form and an Async form.
    /// </summary>
    public interface ITaskRecordService
    {
        /// <summary>
        /// Takes no arguments and works on the current user.
        /// </summary>
        Task AssignRecordsToMe();

        TaskJournalRecord GetTaskJournalRecord(Id recordId);

        Task<TaskJournalRecord> GetTaskJournalRecordAsync(Id recordId);

        Task<List<TaskJournalRecord>> GetTaskJournalRecords(Id taskId);

        /// <summary>
        /// planOnly defaults to false, so callers get all records unless they ask for plan records
        /// only.
        /// </summary>
        Task<List<TaskJournalRecord>> GetPlanJournalRecords(Id planId, bool planOnly = false);

        /// <summary>
        /// Returns records between fromDate and toDate for the given resources only.
        /// </summary>
        Task<List<TaskJournalRecord>> GetJournalRecordsForDate(DateTime fromDate, DateTime toDate,
            IEnumerable<ResourceId> resourceIds);

        /// <summary>
        /// Returns the Id given to the new record.
        /// </summary>
        Task<Id> CreateTaskJournalRecordAsync(TaskJournalRecord record);

        Task UpdateTaskJournalRecordAsync(TaskJournalRecord record);

        Task DeleteTaskJournalRecordAsync(Id recordId);

        /// <summary>
        /// Takes a plan id, not a record id, so it removes every record of that plan.
        /// </summary>
        Task DeleteTaskJournalRecordsAsync(Id planId);

        /// <summary>
        /// Создает запись журнала работ задачи
        /// </summary>
        /// <param name="record">Запись жураала работ задачи для создания</param>
        Id CreateTaskJournalRecord(TaskJournalRecord record);

        /// <summary>
        /// Обновляет запись журнала работ задачи
        /// </summary>
        /// <param name="record">Запись журнала работ задачи для обновления</param>
        void UpdateTaskJournalRecord(TaskJournalRecord record);

        /// <summary>
        /// Удаляет запись журнала работ задачи
        /// </summary>
        /// <param name="recordId">Идентификатор записи</param>
        void DeleteTaskJournalRecord(Id recordId);

        /// <summary>
        /// Возвращает записи из журнала работ с указанным ID задачи
        /// </summary>
        /// <param name="taskId">ID задачи</param>
        IEnumerable<TaskJournalRecord> GetAllRecordsForTask(Id taskId);
    }
}
