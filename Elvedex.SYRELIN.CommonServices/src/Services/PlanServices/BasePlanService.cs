/*
 * Provides shared plan-processing steps for plan services: resolving ids on a loaded plan into
 * cached resources, merging plan XML, and filling tasks from an external task service.
 * ProcessPlanTasksAfterLoading gives each task its schedule and resolved people before calling
 * DeployPlansTasks. MergePlanChanges either takes the current XML as is or three-way merges it
 * with the server copy, depending on whether the server still matches SourceXml.
 * FullLoadFromTaskInfoAsync asks the task service once for all linked ids, then imports or unlinks
 * each given task.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Settings;
using Elvedex.SYRELIN.Merge;

namespace Elvedex.SYRELIN.CommonServices.Services.PlanServices
{
    public abstract class BasePlanService
    {
        protected readonly IResourceCacheProvider _resourceCache;
        protected readonly ITaskService _taskService;

        protected BasePlanService(IResourceCacheProvider resourceCache, ITaskService taskService)
        {
            _resourceCache = resourceCache;
            _taskService = taskService;
        }

        protected void InitUserRights(Plan plan)
        {
            foreach (UserRight userRight in plan.UserRights)
                userRight.User = _resourceCache.GetResourceById(userRight.UserId);
        }

        protected void ProcessPlanTasksAfterLoading(Plan plan)
        {
            foreach (Work task in plan.TaskItems)
            {
                // A task uses the plan's own calendar when there is one, and otherwise the global
                // default schedule.
                task.Calendare.PlanShedule = plan.Calendar ?? GlobalSettings.DefaultPlanShedule;
                UpdateTask(task);
            }

            // DeployPlansTasks runs once, after every task has its schedule and resolved
            // resources.
            plan.DeployPlansTasks();
        }

        private void UpdateTask(Work task)
        {
            task.Iniciator = _resourceCache.GetResourceById(task.InitiatorId);
            // The task's Resource is the one keyed first in the usage map. When there is no usage,
            // Resource is left unchanged.
            var usage = task.Resources.ResourcesUsageList();
            if (usage.Any())
            {
                task.Resource = _resourceCache.GetResourceById(usage.Keys.First());
            }
            foreach (var userRight in task.UserRights)
            {
                userRight.User = _resourceCache.GetResourceById(userRight.UserId);
            }
        }
        protected string MergePlanChanges(Plan plan, string serverData, string currentData)
        {
            // These two checks only log mismatches between IndentLevel and ParentTaskId; the merge
            // continues either way.
            if (plan.TaskItems.Where(t => t.ParentTaskId == "" && t.IndentLevel > 0).Any())
            {
                FileLogger.Log(@"ВНИМАНИЕ! Найдена ошибка у задач level > 0, а parentid не задан", plan.ProjectName);
            }
            if (plan.TaskItems.Where(t => t.ParentTaskId != "" && t.IndentLevel == 0).Any())
            {
                FileLogger.Log("ВНИМАНИЕ! Найдена ошибк у задач level == 0, а parentid задан", plan.ProjectName);
            }

            FileLogger.Log("Сортируем текущую версию плана.", plan.ProjectName);
            // The current XML is reordered by sort order first, so it is the sorted form that is
            // stored or merged.
            currentData = XmlMerge.OrderTasksBySortOrder(currentData);
            FileLogger.Log("План взят на редактирование.", plan.ProjectName);
            string resultData;
            // If the server copy still equals the XML the plan was loaded from, the current
            // version is taken whole and also becomes the new SourceXml.
            if (serverData == plan.SourceXml)
            {
                FileLogger.Log(
                    "Подготавливаем атрибут для сохранения текущей версии, т.к. исходный == серверному.", plan.ProjectName);
                resultData = currentData;
                plan.SourceXml = currentData;
            }
            else
            {
                DateTime d1 = DateTime.Now;
                FileLogger.Log("SourceXml:\r\n" + plan.SourceXml, plan.ProjectName);
                FileLogger.Log("CurrentXml:\r\n" + currentData, plan.ProjectName);
                FileLogger.Log("ServerXml:\r\n" + serverData, plan.ProjectName);
                // Otherwise the original, current and server XML are passed to XmlMerge in that
                // order, after all three are written to the log. SourceXml is not changed on this
                // branch.
                var xmlMerge = new XmlMerge(
                    plan.SourceXml,
                    currentData,
                    serverData, plan.ProjectName
                    );
                FileLogger.Log("Merge планов.", plan.ProjectName);
                resultData = xmlMerge.MergePlan();
                FileLogger.Log("ResultXml:\r\n" + resultData, plan.ProjectName);
                TimeSpan tm = DateTime.Now - d1;

                FileLogger.Log("Завершено. Время merge: " + tm.ToString(), plan.ProjectName);
            }
            return resultData;
        }

        protected async Task FullLoadFromTaskInfoAsync(Plan plan, bool loadFullTaskInfo = true)
        {
            // Each task contributes OuterTaskId if it is set, or else OuterTaskToPlanningId. Tasks
            // with neither are dropped and duplicates are removed. For example, tasks with ids 5,
            // 5 and none produce one request for [5].
            var taskIds = plan.TaskItems
                .Select(task => task.OuterTaskId ?? task.OuterTaskToPlanningId)
                .Where(taskId => taskId != null)
                .Select(taskId => taskId.Value).Distinct().ToList();
            var tasksInfo = await _taskService.GetTasksInfoAsync(taskIds, loadFullTaskInfo);
            // A null answer leaves every task untouched.
            if (tasksInfo == null)
                return;
            // && binds tighter than ||, so the empty-Guid check applies only to tasks given to
            // planning, not to tasks with TaskWasGiven set.
            foreach (var task in plan.TaskItems.Where(task => task.TaskWasGiven || task.TaskWasGivenToPlanning && task.LinkedPlannigWorkGuid == Guid.Empty))
            {
                var info =
                    tasksInfo.FirstOrDefault(
                        pair => pair.Key == (task.OuterTaskId ?? task.OuterTaskToPlanningId));
                // When no pair matches, FirstOrDefault yields a default pair whose Value is null.
                // That task then loses both outer ids.
                if (info.Value == null)
                {
                    task.OuterTaskId = null;
                    task.OuterTaskToPlanningId = null;
                }
                else
                {
                    task.TaskInfo = info.Value;
                    task.ImportFromTaskInfo(plan);
                }
            }
        }
    }
}
