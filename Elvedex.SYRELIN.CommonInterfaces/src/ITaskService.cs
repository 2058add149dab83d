/*
 * Declares the task operations the client depends on. They cover queries by user, id, id list or
 * plan, creating a task, moving it through its states under a named role, editing its fields,
 * deleting, navigation, chat and a notification check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface ITaskService
    {
        Task<List<TaskInfo>> GetAllTasksForCurrentUserAsync();
        Task<TaskInfo> GetTaskInfoAsync(Id taskId);
        /// <summary>
        /// Results are keyed by task id. loadFullTaskInfo defaults to true, so callers that want
        /// lighter records must pass false.
        /// </summary>
        Task<Dictionary<Id, TaskInfo>> GetTasksInfoAsync(List<Id> taskIds, bool loadFullTaskInfo = true);

        Task<TaskInfo> GiveTaskAsync(string name, string description, ResourceId resourceId, DateTime endTime, List<Id> documentsIds,
            double plannedEffort, TaskReportType reportType, string planId, Guid workId, Id? projectId = null);
        
        /// <summary>
        /// Each lifecycle call from here to HandTaskAsync takes the acting role as a string and
        /// reports its outcome as a bool.
        /// </summary>
        Task<bool> StartTaskAsync(Id taskId, string role);
        Task<bool> StopTaskAsync(Id taskId, string role);
        Task<bool> TakeTaskToExecuteAsync(Id taskId, string role);
        Task<bool> ConfirmFinishedTaskStateAsync(Id taskId, string role);
        Task<bool> BackTaskToCompletionAsync(Id taskId, string role);
        Task<bool> FinishTaskAsync(Id taskId, string role);
        Task<bool> HandTaskAsync(Id taskId, string role);
        Task MarkTaskAsReadAsync(Id taskId);

        Task SetTaskNameAsync(Id taskId, string name);
        Task SetTaskDescriptionAsync(Id taskId, string description);
        Task SetTaskExecutorAsync(Id taskId, Resource resource);
        Task SetTaskEndTimeAsync(Id taskId, DateTime endTime);

        Task DeletePlanTasksAsync(string planId);
        Task DeleteTaskAsync(Guid workId, Id taskId);

        /// <summary>
        /// TaskStatus here means the model enum, through the alias at the top, not the one in
        /// System.Threading.Tasks.
        /// </summary>
        Task NavigateTaskAsync(Id taskId, TaskStatus state);

        Task<bool> SentChatMessage(TaskInfo task, string message);

        CheckNotificationsResult CheckChangedNotifications();
        
        Task<List<TaskInfo>> GetAllTasksForPlan(Id plaId);
        Task<List<TaskInfo>> GetAllTasks(bool actualOnly);
    }
}
