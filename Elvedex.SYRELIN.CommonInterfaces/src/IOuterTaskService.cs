using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Every synchronous member is Obsolete and has an Async counterpart with the same arguments.
    /// </summary>
    public interface IOuterTaskService
    {
        #region Synchronous Methods

        /// <summary>
        /// Получить задачи внешней связи для указанного плана
        /// </summary>
        [System.Obsolete("Нужно использовать асинхронную версию")]
        List<OuterTask> GetOuterTasksPlan(Plan plan);

        /// <summary>
        /// Добавить задачу внешней связи в план.
        /// </summary>
        [System.Obsolete("Нужно использовать асинхронную версию")]
        void AddOuterTask(Plan plan, string taskGuid, Id outerTaskId);

        /// <summary>
        /// Удалить задачу внешней связи из плана.
        /// </summary>
        [System.Obsolete("Нужно использовать асинхронную версию")]
        void RemoveOuterTask(Plan plan, string taskGuid);

        #endregion

        #region Asynchronous Methods

        /// <summary>
        /// Получить задачи внешней связи для указанного плана
        /// </summary>
        Task<List<OuterTask>> GetOuterTasksAsync(Plan plan);

        /// <summary>
        /// Добавить задачу внешней связи в план.
        /// </summary>
        Task AddOuterTaskAsync(Plan plan, string taskGuid, Id outerTaskId);

        /// <summary>
        /// Удалить задачу внешней связи из плана.
        /// </summary>
        Task RemoveOuterTaskAsync(Plan plan, string taskGuid);

        #endregion
    }
}
