/*
 * Opens, reloads and expands plan content for PlanViewModel. LoadSelectedPlanAsync saves the
 * current project when it is partially editable, reloads it from the plan service and marks it
 * closed; its result tells the caller whether that went ahead. LoadSubplanAsync pulls another
 * plan's tasks into the Gantt model below a work item in two passes, first inserting items and
 * then recreating their dependencies, and returns the advanced sort order.
 * LoadTaskInformationAsync attaches a chat view model to the selected task. The busy flag and
 * DataBoundPlanGantt.IsBuildingModel are set around each batch and reset in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using MelleRa.Windows.Controls.Gantt.Model;
using Elvedex.SYRELIN.Application.View.Extensions;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public partial class PlanViewModel : NavigationTargetViewModel
    {
        private delegate Task<bool> ChangeTaskStateActionAsync(Id taskId, string role);

        private enum CheckingPathMoving { Both, Predecessors, Successors }

        public delegate double ResourceCapacityProviderDelegate(IGanttResource resource);

        public async Task<bool> LoadSelectedPlanAsync()
        {
            // The caller's busy state is remembered so that only a call which set IsBusy itself
            // clears it. This leaves an outer operation's flag intact when calls nest.
            var isBusy = IsBusy;
            var needSaveCurrentProject = true;

            try
            {
                if (!isBusy)
                {
                    IsBusy = true;
                }

                // Without partial editing no save is attempted and needSaveCurrentProject stays
                // true, so the plan is still closed below.
                if (!IsPartialEditable)
                {
                    CallEvent(SaveUISettings);
                }
                else
                {
                    // Passing false to the save call; a false result skips the reload, and the
                    // plan is left open below.
                    needSaveCurrentProject = await SaveProjectAsync(false);
                    if (needSaveCurrentProject)
                    {
                        CallEvent(SaveUISettings);

                        // The plan is fetched again by SaveId after saving. A null result throws,
                        // and the exception reaches the caller after the finally block restores
                        // IsBusy.
                        var plan = await _planService.GetPlanAsync(PlanInfo.Model.SaveId);

                        if (plan == null)
                        {
                            throw new Exception(ResourceHelper.PlanToProject(Resources.LoadPlanFailed, Resources.LoadPlanFailedNetwork));
                        }

                        await PlanInfo.LoadProjectAsync(plan);
                    }
                }

                // Closing the plan and stopping the backup manager happen only when saving
                // succeeded or was not needed.
                if (needSaveCurrentProject)
                {
                    PlanInfo.IsOpened = false;

                    _planBackupManager?.Stop();
                }
            }
            finally
            {
                if (!isBusy)
                {
                    IsBusy = false;
                }
            }

            return needSaveCurrentProject;
        }

        /// <summary>
        /// Appends the subplan's task items below work and returns the sort order as advanced by
        /// any nested subplan roots. On failure it returns the sortOrder it was given.
        /// </summary>
        public async Task<int> LoadSubplanAsync(WorkViewModel work, int sortOrder, bool needReference)
        {
            var subPlanId = work.SubPlanId;

            try
            {
                if (GanttModel == null)
                {
                    throw new Exception("GanttModel == null");
                }

                // The collection handler is detached while items are inserted. The outer finally
                // calls SubscribeToTaskItems whether loading succeeds or fails.
                TaskItems.CollectionChanged -= TaskItemsCollectionChanged;
                TaskItems.CollectionChanged -= TaskItemsCollectionChanged;

                var subplan = await GetSubplanAsync(subPlanId, needReference);

                if (work?.PlanActivity?.Parent != null)
                {
                    GanttModel.ExpandActivity(work?.PlanActivity?.Parent);
                }

                // The work item becomes a read-only placeholder named after the loaded subplan.
                work.IsReadOnly = true;
                work.IsReadOnlyFromSubplan = true;
                work.SubplanNameAddition = subplan.ProjectName;
                work.TaskName = work.SubplanNameAddition;

                if (subplan.TaskItems != null)
                {
                    var shortPlan = await ShortPlanViewModel.CreateAsync(subplan, Services, null, _planList);
                    // Inserted items sit one level deeper than the work item; for example, a work
                    // item at level 0 yields items at level 1.
                    var nestingLevel = work.SubplanNestingLevel + 1;
                    var depenciesByInserted = new Dictionary<WorkViewModel, string>();

                    try
                    {
                        IsBusy = true;

                        try
                        {
                            DataBoundPlanGantt.IsBuildingModel = true;

                            foreach (var taskItem in shortPlan.TaskItems)
                            {
                                taskItem.IsReadOnly = true;
                                taskItem.IsReadOnlyFromSubplan = true;
                                taskItem.SubplanNestingLevel = nestingLevel;

                                // A task whose saved parent id matches the GuidId of an existing
                                // item is inserted under that item. Otherwise it goes directly
                                // under the work item's activity.
                                var parentTaskItem = TaskItems.FirstOrDefault(x => x.GuidId.ToString() == taskItem.Model.SavedParentTaskId);

                                // Predecessor strings are held back and cleared so that no
                                // dependency is created before every item of the subplan exists.
                                // The second pass below applies them.
                                if (!string.IsNullOrWhiteSpace(taskItem.PredecessorIndices))
                                {
                                    depenciesByInserted[taskItem] = taskItem.PredecessorIndices;
                                    taskItem.PredecessorIndices = string.Empty;
                                }

                                var newActivity = GanttModel?.InsertNewItemInParent(taskItem, parentTaskItem?.PlanActivity ?? work.PlanActivity, -1, true);

                                if (newActivity != null)
                                {
                                    if (taskItem.Calendare?.Schedule != null)
                                    {
                                        newActivity.Model.WorkTimeSchedule = taskItem.Calendare.Schedule;
                                    }
                                }

                                // Only subplan roots inside the loaded plan continue past this
                                // point. When TryToAddSubplanId returns false, such a root is left
                                // without its own content.
                                if (!taskItem.IsSubPlanRoot)
                                {
                                    continue;
                                }

                                taskItem.IsReadOnly = true;

                                if (!TryToAddSubplanId(taskItem))
                                {
                                    continue;
                                }

                                // The nested root gets a new id derived from the subplan's item
                                // count. UpdateSubplanTaskItems then loads its content and returns
                                // the advanced sort order.
                                taskItem.TaskID = GetNewLowNoTopSubplanRootId(shortPlan.TaskItems.Count);
                                sortOrder = await UpdateSubplanTaskItems(taskItem, sortOrder, true);
                            }
                        }
                        finally
                        {
                            DataBoundPlanGantt.IsBuildingModel = false;
                            // The activity tree is rebuilt once after the whole batch rather than
                            // after each insertion.
                            GanttModel?.UpdateActivityTree();
                        }

                        try
                        {
                            DataBoundPlanGantt.IsBuildingModel = true;

                            if (GanttModel != null)
                            {
                                foreach (var kvp in depenciesByInserted)
                                {
                                    var insertedItem = kvp.Key.PlanActivity;
                                    var predecessorLine = kvp.Value;

                                    // Saved indices use the subplan's own numbering, so they are
                                    // shifted by the work item's sort order, or by its TaskID when
                                    // it has no activity.
                                    GanttModel.CreateNewDependency(insertedItem, GetShiftedPredecessorIndices(predecessorLine, work.PlanActivity?.SortOrder ?? work.TaskID));
                                }

                                GanttModel.UpdateActivityDependencies(null);
                            }
                        }
                        finally
                        {
                            DataBoundPlanGantt.IsBuildingModel = false;
                        }
                    }
                    finally
                    {
                        work.IsReadOnly = true;
                        work.IsReadOnlyFromSubplan = true;
                        IsBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed load unlinks the work item and drops its id from the subplan id list.
                // The message uses work.TaskName, which may already hold the subplan name if the
                // failure came after the rename.
                work.SubPlanId = string.Empty;
                _subplansIDs.Remove(subPlanId);
                IsBusy = false;

                ErrorHandler.HandleError(
                    string.Format(
                        ResourceHelper.PlanToProject(Resources.CannotLoadSubplan, Resources.CannotLoadSubplanNetwork),
                        work.TaskName,
                        ex.Message),
                    ex);
            }
            finally
            {
                SubscribeToTaskItems();
            }

            return sortOrder;
        }

        public async Task LoadTaskInformationAsync()
        {
            // Returns without loading in three cases: nothing is selected, the selection is the
            // project row shown first under ShowProjectTask, or no outer task id can be found.
            var task = SelectedActivity?.GetDataSource();

            if (task == null)
            {
                return;
            }

            if (ShowProjectTask.Value && TaskItems.FirstOrDefault()?.GuidId == task.GuidId)
            {
                return;
            }

            // For a task linked to planning work, the chat is created from the linked work's outer
            // id but stored on the selected task.
            var taskModel = task.HasLinkedPlannigWork ? task.LinkedPlannigWork : task;
            var taskId = taskModel?.GetOuterTaskId();
            if (taskId == null)
            {
                return;
            }

            task.Chat = await PluginChatViewModel.CreateAsync(taskId.Value, _taskService);
            // Bindings to SelectedWorkChat are told to re-read once the chat is attached.
            OnPropertyChanged(nameof(SelectedWorkChat));
        }
    }
}
