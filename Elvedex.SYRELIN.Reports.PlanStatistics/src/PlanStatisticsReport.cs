/*
 * Builds a statistics report for one plan and hands it to the base report machinery as a key/value
 * dictionary. It counts tasks and subtasks by finish status, counts the resources in three roles
 * that have tasks, and works out the completion percentage and total cost. The roles are picked by
 * a substring in the resource description. Localized labels are added to the same dictionary.
 * DoReport builds the dictionary from the plan given at construction, and the cost entry is passed
 * through a finance permission check before the dictionary is returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Reports.BaseReport;
using Localization = Ru.SYRELIN.Localization;

namespace Elvedex.SYRELIN.Reports.PlanStatistics
{
    /// <summary>
    /// The Export attribute lets MEF compose this class as an IReport, and the plan arrives through
    /// the importing constructor.
    /// </summary>
    [Export(typeof(IReport))]
    public class PlanStatisticsReport : ReportBase
    {
        private readonly Plan _plan;

        [ImportingConstructor]
        public PlanStatisticsReport([Import(typeof(Plan))]Plan plan)
        {
            _plan = plan;
        }

        public override string Description => ResourceHelper.PlanToProject(Localization.Properties.Resources.PlanStaistics, Localization.Properties.Resources.PlanStaisticsNetwork);
        
        protected override void DoReport(OutputPluginType outputPluginType, string fileName, bool showWhenDone)
        {
            // The dictionary is built from the injected plan on every call, so it reflects the
            // plan's state at report time.
            var dictionary = CreateOutputDictionary(_plan);
            Report(outputPluginType, fileName, showWhenDone, dictionary);
        }

        protected Dictionary<string, object> CreateOutputDictionary(Plan plan)
        {
            var resources = ResourceCache.AllResourcesList;

            // Each filtered list is materialized once, so the nine later counts do not re-run the
            // substring filter over all resources.
            var engineers = GetResources("Инженер", resources).ToArray();
            var gips = GetResources("ГИП", resources).ToArray();
            var chiefs = GetResources("Начальник отдела", resources).ToArray();

            // The FINISHED and NOT_FINISHED counts split every task in two, and the subtask pair
            // splits only tasks that pass IsChildTask; COMPLETED_WORK_PERCENT is a string with a
            // trailing percent sign.
            var dictionary = new Dictionary<string, object>
            {
                {"PLAN_NAME", plan.ProjectName},
                {"TASKS_COUNT", plan.TaskItems.Count()},
                {"TASK_DESCRIPTION", GetTaskDescriptions(plan, resources)},
                {"FINISHED_TASKS_COUNT", plan.TaskItems.Count(x => x.Status == TaskStatus.Finish)},
                {"NOT_FINISHED_TASKS_COUNT", plan.TaskItems.Count(x => x.Status != TaskStatus.Finish)},
                {"FINISHED_SUBTASKS_COUNT", plan.TaskItems.Count(x => IsChildTask(x) && x.Status == TaskStatus.Finish)},
                {"NOT_FINISHED_SUBTASKS_COUNT", plan.TaskItems.Count(x => IsChildTask(x) && x.Status != TaskStatus.Finish)},
                {"GIP_COUNT", GetResourcesWithTasksCount(gips, plan.TaskItems)},
                {"GIP_TASKS_COUNT", GetTasksCountForResources(plan, gips)},
                {"GIP_SUBTASKS_COUNT", GetSubTasksCountForResources(plan, gips)},

                {"CHIEF_COUNT", GetResourcesWithTasksCount(chiefs, plan.TaskItems)},
                {"CHIEF_TASKS_COUNT", GetTasksCountForResources(plan, chiefs)},
                {"CHIEF_SUBTASKS_COUNT", GetSubTasksCountForResources(plan, chiefs)},

                {"ENGINEER_COUNT", GetResourcesWithTasksCount(engineers, plan.TaskItems)},
                {"ENGINEER_TASKS_COUNT", GetTasksCountForResources(plan, engineers)},
                {"ENGINEER_SUBTASKS_COUNT", GetSubTasksCountForResources(plan, engineers)},

                {"WORK_COUNT", GetWorkCount(plan)},
                {"COMPLETED_WORK_PERCENT", $"{GetWorkCompletePercent(plan)}%"},
                {"ALL_WORK_COST", GetPlanCost(plan)},
                {"WORKS_FROM_THEM", Localization.Properties.Resources.WorksFromThem},
                {"DESCRIPTION", Localization.Properties.Resources.DescriptionHeader1},
                {"WORKS", Localization.Properties.Resources.WorksHeader},
                {"SUBWORKS", Localization.Properties.Resources.Subworks},
                {"TOTAL", Localization.Properties.Resources.Total},
                {"FINISHED", Localization.Properties.Resources.Done},
                {"UNFINISHED", Localization.Properties.Resources.Undone},
                {"GIPS", Localization.Properties.Resources.InvolveGIPs},
                {"CHIEFS", Localization.Properties.Resources.InvolveChiefs},
                {"ENGINEERS", Localization.Properties.Resources.InvolveEngineers},
                {"COUNT_WORKS_IN_PLAN", ResourceHelper.PlanToProject(Localization.Properties.Resources.CountWorksInPlan, Localization.Properties.Resources.CountWorksInPlanNetwork)},
                {"FROM_THEM", Localization.Properties.Resources.FromThem},
                {"IS_FINISHED", Localization.Properties.Resources.IsFinished},
                {"PLAN_COST", ResourceHelper.PlanToProject(Localization.Properties.Resources.PlanCost, Localization.Properties.Resources.PlanCostNetwork) }
            };
            // Only the ALL_WORK_COST key is listed for the finance check, using the current user's
            // FinancePermission, and the dictionary returned by the helper replaces the local one.
            dictionary = PermissionHelper.CheckReportDictionaryOnFinancePermission(ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>(), dictionary, new List<string>
            {
                "ALL_WORK_COST"
            });

            return CheckOnEmptyObjects(dictionary);
        }

        private double GetPlanCost(Plan plan)
        {
            // Tasks with IsParent set are skipped, so only non-parent costs are added; a plan with
            // no such tasks gives 0.
            return plan.TaskItems.Where(task => !task.IsParent).Sum(task => task.Cost);
        }

        private string[] GetTaskDescriptions(Plan plan, IEnumerable<Resource> resources)
        {
            var taskDescriptions = plan.TaskItems.OrderBy(x => x.SortOrder).Select(x => GetTaskDescription(x, resources)).ToArray();

            // An empty plan yields a one-element array holding an empty string instead of an empty
            // array.
            return taskDescriptions.Any() ? taskDescriptions : new[] { string.Empty };
        }

        private bool IsChildTask(Work task)
        {
            // A task counts as a subtask only if it is flagged as a child and its parent's TaskId
            // is not 0.
            return task.IsChildTask && task.ParentTask.TaskId != 0;
        }

        private int GetSubTasksCountForResources(Plan plan, IEnumerable<Resource> resources)
        {
            return plan.TaskItems.Count(x => IsChildTask(x) && x.GetResource(resources) != null);
        }

        private int GetTasksCountForResources(Plan plan, IEnumerable<Resource> resources)
        {
            // Each task counts once if GetResource finds any resource from the given list for it.
            return plan.TaskItems.Count(x => x.GetResource(resources) != null);
        }

        private int GetResourcesWithTasksCount(IEnumerable<Resource> resources, IEnumerable<Work> tasks)
        {
            // Distinct counts each matched resource once, by Resource equality; three tasks
            // assigned to two engineers give 2.
            return tasks.Select(x => x.GetResource(resources)).Where(x => x != null).Distinct().Count();
        }

        private IEnumerable<Resource> GetResources(string description, IEnumerable<Resource> resources)
        {
            // The match is a case-sensitive substring test, so a description containing two role
            // strings puts the resource in both groups, while resources with a null or empty
            // description never match.
            return resources.Where(x => !string.IsNullOrEmpty(x.Description) && x.Description.Contains(description));
        }

        private string GetTaskDescription(Work task, IEnumerable<Resource> resources)
        {
            var resource = task.GetResource(resources);

            // F0 rounds the percent to a whole number; a task with no matching resource gives text
            // such as "Design - 45% " with a trailing space.
            return $"{task.TaskName} - {task.ComplitePercent:F0}% {(resource == null ? string.Empty : resource.Name)}";
        }

        private int GetWorkCount(Plan plan)
        {
            // Tasks with IsBreakedTask set are left out of the work count and, through
            // GetWorkCompletePercent, out of the percentage.
            return plan.TaskItems.Count(x => !x.IsBreakedTask);
        }

        private int GetWorkCompletePercent(Plan plan)
        {
            int allWorksCount = GetWorkCount(plan);
            int completedWorksCount = plan.TaskItems.Count(x => !x.IsBreakedTask && x.Status == TaskStatus.Finish);

            // This guard prevents division by zero when the plan has no counted works; no finished
            // works also returns 0 directly.
            if (completedWorksCount == 0 || allWorksCount == 0)
            {
                return 0;
            }

            // The cast truncates: 7 finished out of 9 works gives 77.77 and returns 77.
            return (int)((double)completedWorksCount / allWorksCount * 100);
        }
    }
}
