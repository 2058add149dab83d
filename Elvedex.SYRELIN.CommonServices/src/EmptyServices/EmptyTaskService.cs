/*
 * Implements ITaskService with no task store. Queries return completed tasks holding new empty
 * lists, dictionaries or TaskInfo objects. State-change commands report false, and setters and
 * deletions complete at once without effect. Nothing is kept between calls, so a task given
 * through GiveTaskAsync is not found by later queries. NavigateTaskAsync differs by queuing an
 * empty delegate to the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Task = System.Threading.Tasks.Task;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;

namespace Elvedex.SYRELIN.CommonServices.EmptyServices
{
    public class EmptyTaskService : ITaskService
    {
        public Task<List<TaskInfo>> GetAllTasksForCurrentUserAsync()
        {
            return Task.FromResult(new List<TaskInfo>());
        }

        public Task<List<TaskInfo>> GetUnreadTasksForCurrentUserAsync()
        {
            return Task.FromResult(new List<TaskInfo>());
        }

        public Task<TaskInfo> GetTaskInfoAsync(Id taskId)
        {
            return Task.FromResult(new TaskInfo());
        }

        /// <summary>
        /// The dictionary is empty whatever ids are passed, so an indexer lookup of any requested
        /// id throws KeyNotFoundException.
        /// </summary>
        public Task<Dictionary<Id, TaskInfo>> GetTasksInfoAsync(List<Id> taskIds, bool loadFullTaskInfo = true)
        {
            return Task.FromResult(new Dictionary<Id, TaskInfo>());
        }

        /// <summary>
        /// All arguments are ignored, and the returned TaskInfo is newly constructed rather than
        /// built from the given values.
        /// </summary>
        public Task<TaskInfo> GiveTaskAsync(string name, string description, ResourceId resourceId, DateTime endTime, List<Id> documentsIds, double plannedEffort, TaskReportType reportType,
            string planId, Guid workId, Id? projectId = null)
        {
            return Task.FromResult(new TaskInfo());
        }

        /// <summary>
        /// Reports false for every id and role, as do the stop, take, confirm, back, finish and
        /// hand transitions below.
        /// </summary>
        public Task<bool> StartTaskAsync(Id taskId, string role)
        {
            return Task.FromResult(false);
        }

        public Task<bool> StopTaskAsync(Id taskId, string role)
        {
            return Task.FromResult(false);
        }

        public Task<bool> TakeTaskToExecuteAsync(Id taskId, string role)
        {
            return Task.FromResult(false);
        }

        public Task<bool> ConfirmFinishedTaskStateAsync(Id taskId, string role)
        {
            return Task.FromResult(false);
        }

        public Task<bool> BackTaskToCompletionAsync(Id taskId, string role)
        {
            return Task.FromResult(false);
        }

        public Task<bool> FinishTaskAsync(Id taskId, string role)
        {
            return Task.FromResult(false);
        }

        public Task<bool> HandTaskAsync(Id taskId, string role)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Task.FromResult(false) is returned as a plain Task, so the bool is hidden from callers;
        /// the setters and deletions below do the same.
        /// </summary>
        public Task MarkTaskAsReadAsync(Id taskId)
        {
            return Task.FromResult(false);
        }

        public Task SetTaskNameAsync(Id taskId, string name)
        {
            return Task.FromResult(false);
        }

        public Task SetTaskDescriptionAsync(Id taskId, string description)
        {
            return Task.FromResult(false);
        }

        public Task SetTaskExecutorAsync(Id taskId, Resource resource)
        {
            return Task.FromResult(false);
        }

        public Task SetTaskEndTimeAsync(Id taskId, DateTime endTime)
        {
            return Task.FromResult(false);
        }

        public Task NavigateTaskAsync(Id taskId, TaskStatus state)
        {
            // Task.Run queues an empty delegate, so unlike the other members the returned task may
            // still be pending when the method returns.
            return System.Threading.Tasks.Task.Run(() => { });
        }

        public Task DeletePlanTasksAsync(string planId)
        {
            return Task.FromResult(false);
        }

        public Task DeleteTaskAsync(Guid workId, Id taskId)
        {
            return Task.FromResult(false);
        }

        public Task<bool> SentChatMessage(TaskInfo task, string message)
        {
            return Task.FromResult(false);
        }

        public CheckNotificationsResult CheckChangedNotifications()
        {
            // Builds a new result from null and 0 on each call, without looking at any
            // notifications.
            return new CheckNotificationsResult(null, 0);
        }

        public Task<List<TaskInfo>> GetAllTasksForPlan(Id plaId)
        {
            return Task.FromResult(new List<TaskInfo>());
        }

        public Task<List<TaskInfo>> GetAllTasks(bool actualOnly)
        {
            return Task.FromResult(new List<TaskInfo>());
        }
    }
}
