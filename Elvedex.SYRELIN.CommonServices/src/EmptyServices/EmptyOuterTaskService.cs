/*
 * Satisfies IOuterTaskService with no backing store. Plan queries return a new empty list. Adding
 * or removing an outer task leaves nothing behind, so a later query for the same plan still
 * returns an empty list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonServices.EmptyServices
{
    public class EmptyOuterTaskService : IOuterTaskService
    {
        public List<OuterTask> GetOuterTasksPlan(Plan plan)
        {
            return new List<OuterTask>();
        }
        public void AddOuterTask(Plan plan, string taskGuid, Id outerTaskId)
        {
        }
        public void RemoveOuterTask(Plan plan, string taskGuid)
        {
        }
        
        #region async

        public Task<List<OuterTask>> GetOuterTasksAsync(Plan plan)
        {
            return Task.FromResult(new List<OuterTask>());
        }
        /// <summary>
        /// The completed Task&lt;bool&gt; is returned as a plain Task, so awaiting it finishes at
        /// once and gives callers no result to read.
        /// </summary>
        public Task AddOuterTaskAsync(Plan plan, string taskGuid, Id outerTaskId)
        {
            return Task.FromResult(true);
        }

        public Task RemoveOuterTaskAsync(Plan plan, string taskGuid)
        {
            return Task.FromResult(true);
        }

        #endregion
    }
}
