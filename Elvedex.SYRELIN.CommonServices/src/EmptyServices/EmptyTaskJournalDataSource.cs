/*
 * Implements both task journal data source interfaces without any storage. Synchronous reads
 * return fresh default values: a new TaskJournal, zero planned and real effort, zero complete
 * percent, the percent report type, and not attached. Every synchronous save, set or convert
 * method discards its arguments, so no write is ever visible to a later read.
 */
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonServices.EmptyServices
{
    public class EmptyTaskJournalDataSource : ITaskJournalDataSource, ITaskJournalDataSourceInternal
    {
        /// <summary>
        /// A new TaskJournal is built on each call, so changes made to a returned journal are lost,
        /// and SaveTaskJournalToDataBase discards the journal as well.
        /// </summary>
        public TaskJournal GetTaskJournal(Id taskId)
        {
            return new TaskJournal();
        }

        public void SaveTaskJournalToDataBase(Id taskId, TaskJournal taskJournal)
        {}

        /// <summary>
        /// Returns 0 for every id, even right after SaveTaskPlannedEffort(id, 8), because that save
        /// keeps nothing; real effort and complete percent behave the same way.
        /// </summary>
        public double GetTaskPlannedEffort(Id taskId)
        {
            return 0d;
        }

        public double GetTaskComplitePercent(Id taskId)
        {
            return 0d;
        }

        public void SaveTaskPlannedEffort(Id taskId, double plannedEffortHours)
        {}

        public void SaveTaskComplitePercent(Id taskId, double complitePercent)
        {}

        public double GetTaskRealEffort(Id taskId)
        {
            return 0d;
        }

        public void SaveTaskRealEffort(Id taskId, double realEffortHours)
        {}

        /// <summary>
        /// Every task reports PercentReport, whatever was last passed to SaveTaskReportType.
        /// </summary>
        public TaskReportType GetTaskReportType(Id taskId)
        {
            return TaskReportType.PercentReport;
        }
        
        /// <summary>
        /// Gives false for any id, so calling SetTaskWasAttachedProperty(id, true) changes nothing
        /// this method reports.
        /// </summary>
        public bool IsAttachedTask(Id taskId)
        {
            return false;
        }

        public void SaveTaskReportType(Id taskId, TaskReportType taskReportType)
        {}

        public void SetTaskWasAttachedProperty(Id taskId, bool wasAttached)
        {}

        /// <summary>
        /// The plan passed in is left untouched, and its tasks' journals stay as they were.
        /// </summary>
        public void ConvertPlanTaskJournalsToAppliynLtkMode(Plan plan)
        {}
        
        #region async

        public Task<TaskJournal> GetTaskJournalAsync(Id taskId, CancellationToken cancellationToken)
        {
            throw new System.NotImplementedException();
        }

        public Task SaveTaskJournalToDataBaseAsync(Id taskId, TaskJournal taskJournal)
        {
            throw new System.NotImplementedException();
        }

        public Task<double> GetTaskPlannedEffortAsync(Id taskId)
        {
            throw new System.NotImplementedException();
        }

        public Task<double> GetTaskComplitePercentAsync(Id taskId)
        {
            throw new System.NotImplementedException();
        }

        public Task SaveTaskPlannedEffortAsync(Id taskId, double plannedEffortHours)
        {
            throw new System.NotImplementedException();
        }

        public Task SaveTaskComplitePercentAsync(Id taskId, double complitePercent)
        {
            throw new System.NotImplementedException();
        }

        public Task<double> GetTaskRealEffortAsync(Id taskId)
        {
            throw new System.NotImplementedException();
        }

        public Task SaveTaskRealEffortAsync(Id taskId, double realEffortHours)
        {
            throw new System.NotImplementedException();
        }

        public Task<TaskReportType> GetTaskReportTypeAsync(Id taskId)
        {
            throw new System.NotImplementedException();
        }
        
        public Task<bool> GetAttachedAsync(Id taskId)
        {
            throw new System.NotImplementedException();
        }

        public Task SaveTaskReportTypeAsync(Id taskId, TaskReportType taskReportType)
        {
            throw new System.NotImplementedException();
        }

        public Task SetTaskWasAttachedPropertyAsync(Id taskId, bool wasAttached, string planId = null, string workId = null, Id? projectId = null)
        {
            throw new System.NotImplementedException();
        }

        public Task DeleteTaskJournalAsync(Id taskId)
        {
            throw new System.NotImplementedException();
        }
        #endregion
    }
}
