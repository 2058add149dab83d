/*
 * Implements the plan's editing commands: adding tasks, milestones, summary and child tasks,
 * deleting, editing task properties, indenting, outdenting, moving rows and changing plan
 * settings. Most commands push one undo entry onto the shared UndoRedoManager singleton first.
 * They then set its IgnorePush flag while they raise events or change the Gantt model, and clear
 * it in a finally block, so the nested changes do not add entries of their own. New works come
 * from GetNewTask, and their resources are registered in the plan's resource pool before the
 * insertion events are raised. TaskItemsCollectionChanged mirrors every change to TaskItems into
 * PlanInfo.TaskItems, handler subscriptions and stages, then recalculates task times.
 */
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Async;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Properties;
using Elvedex.SYRELIN.Application.Services;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Elvedex.SYRELIN.Application.ViewModel.Observers;
using Elvedex.SYRELIN.Application.ViewModel.PlanStages;
using Elvedex.SYRELIN.Application.ViewModel.UndoRedo;
using Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels;
using Elvedex.SYRELIN.Application.ViewModel.WorkTools;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Controls;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.UndoRedoManager;
using Elvedex.SYRELIN.WpfTools;
using MelleRa.Windows.Controls.Gantt.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public partial class PlanViewModel : NavigationTargetViewModel
    {
        #region AddSummaryTask

        /// <summary>
        /// Creates the summary work with pushes ignored, so building it and naming it are not undo
        /// steps. A new empty child is made only when there is no selection or the project row is
        /// selected. Otherwise the selected activity is wrapped under the summary.
        /// </summary>
        void OnAddSummaryTask()
        {
            WorkViewModel summaryWork;
            WorkViewModel childWork;
            // The finally resets the flag even if GetNewTask throws, so later commands still
            // record undo entries.
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                summaryWork = GetNewTask(true);
                summaryWork.TaskName = Ru.SYRELIN.Localization.Properties.Resources.SummaryTaskName;
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }

            if (SelectedActivity == null || SelectedActivity.IsProjectActivity)
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                try
                {
                    childWork = GetNewTask(true);
                }
                finally
                {
                    UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                }
                OnAddSummaryTask(summaryWork, childWork);
            }
            else
            {
                OnAddSummaryTask(summaryWork);
            }
        }

        /// <summary>
        /// Wraps the selected task: one undo entry runs DeleteAddedSummaryTask with the selected
        /// work's GuidId and the new summary. The event and the indent then run with pushes
        /// ignored, so the whole operation undoes as one step. SelectedActivity is non-null here
        /// because the caller takes this path only when a non-project activity is selected.
        /// </summary>
        void OnAddSummaryTask(WorkViewModel summaryWork)
        {
            var undoSummaryTaskDataState = new UndoSummaryTaskDataState
            {
                ChildWorkGuidId = SelectedActivity.GetDataSource().GuidId.ToString(),
                SummaryWork = summaryWork,
            };
            UndoRedoManager.UndoRedoManager.Instance().Push(UndoRedoHelper.GetRedoActionForAsync<UndoSummaryTaskDataState>(DeleteAddedSummaryTask),
                undoSummaryTaskDataState);



            try
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                this.CallEvent(AddSummaryTaskEvent, summaryWork);
                OnIndentItem();
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        /// <summary>
        /// Both works are new, so a single undo entry deletes the pair through OnDeleteItemsAsync
        /// with false. The child is inserted with a null parent and a true flag, unlike
        /// InsertChildTask, which passes the real parent and false.
        /// </summary>
        void OnAddSummaryTask(WorkViewModel summaryWork, WorkViewModel childWork)
        {
            UndoRedoManager.UndoRedoManager.Instance().Push(
                UndoRedoHelper.GetRedoActionForAsync<List<WorkViewModel>>(x => OnDeleteItemsAsync(x, false)),
                    new List<WorkViewModel>() { summaryWork, childWork });

            try
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;

                UpdateResourcesPool(summaryWork);
                UpdateResourcesPool(childWork);

                this.CallEvent(AddTaskEvent, summaryWork);

                this.CallEvent(InsertAsChildEvent, new InsertChildWorkEventArg(null, childWork, true));

                // Runs after both insertions so the new rows take part in the sort order update.
                UpdateSortOrderForShowingSummaryTaskMode();
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }
        #endregion


        #region Delete

       /// <summary>
       /// A single selected task that is an editable subplan root goes to OnDeleteSubplan. Any
       /// other selection, including several tasks that contain a subplan root, goes to
       /// OnDeleteItemsAsync with a null list and true.
       /// </summary>
       async Task OnDeleteAsync()
        {
            if (SelectedActivities.Count == 1)
            {
                var workToDelete = SelectedActivity.GetDataSource();
                if (workToDelete.IsSubPlanRoot && workToDelete.IsEditableAsSubplanRoot)
                {
                    await OnDeleteSubplan();
                    return;
                }
            }
            await OnDeleteItemsAsync(null, true);
        }
        #endregion

        #region EditTask

        /// <summary>
        /// Builds a SimplePlanActivity from the selected activity and opens the edit dialog through
        /// EditTaskEvent. The pre-edit state is pushed for undo only when the handler returns true,
        /// and then the changes are saved.
        /// </summary>
        async Task OnEditTaskAsync()
        {
            if (_taskIsEditing)
            {
                return;// защита от повторного 2-го вызова, когда пользователь два раза быстро нажимает на свойства задачи
            }
            try
            {

                _taskIsEditing = true;
                var work = SelectedActivity.GetDataSource();
                SimplePlanActivity activity;

                // With several tasks selected, Effort keeps its default. Only a single selection
                // carries the selected activity's CumulativeEffort.
                if (SelectedActivities.Count > 1)
                {
                    activity = new SimplePlanActivity(GanttModel)
                    {
                        Id = SelectedActivity.Id,
                        Parent = SelectedActivity.Parent,
                    };
                }
                else
                {
                    activity = new SimplePlanActivity(GanttModel)
                    {
                        Id = SelectedActivity.Id,
                        Parent = SelectedActivity.Parent,
                        Effort = SelectedActivity.CumulativeEffort
                    };
                }
                // The same assignment objects are added to the new activity's own list.
                foreach (var resourceAssignment in SelectedActivity.Assignments)
                {
                    activity.Assignments.Add(resourceAssignment);
                }
                var workEditViewModel = await WorkEditViewModel.CreateAsync(work,
                    FilteredResources,
                    activity,
                    SelectedActivities,
                    PlanInfo,
                    Services,
                    SelectedActivity);
                
                // With no handler, or a handler returning false, nothing is pushed, saved or
                // written.
                if (EditTaskEvent != null && EditTaskEvent(workEditViewModel))
                {
                    // The snapshot is taken before SaveChanges, so undo restores the values from
                    // before the dialog. A single edit copies one work. A multi edit copies the
                    // data source of each selected activity and restores them with
                    // RestoreCopyWorks.
                    if (workEditViewModel.IsSingleEditModel)
                    {
                        UndoRedoManager.UndoRedoManager.Instance().Push(RestoreCopyWork, work.CopyWork());
                    }
                    else
                    {
                        UndoRedoManager.UndoRedoManager.Instance().Push(RestoreCopyWorks,
                        CopyWorks(SelectedActivities.Select(s => (s as DataBoundPlanActivity).DataSource as WorkViewModel).ToList()));
                    }

                    // Property changes made by SaveChanges add no separate undo entries. Only a
                    // single edit is written to the database here.
                    UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                    try
                    {
                        IsBusy = true;
                        workEditViewModel.SaveChanges();
                        if (workEditViewModel.IsSingleEditModel)
                        {
                            await UpdateGivenTaskInDataBaseAsync(work);
                        }
                    }
                    finally
                    {
                        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                        IsBusy = false;
                    }
                }
            }
            finally
            {
                // Reset in finally, so a cancelled dialog or an exception does not leave the
                // command blocked.
                _taskIsEditing = false;
            }
        }
        #endregion

        #region AddTask

        /// <summary>
        /// With hasEffort false the work becomes a milestone: it gets the milestone name and zero
        /// RequiredEffort. isStage is passed through to GetNewTask.
        /// </summary>
        void OnAddTask(bool hasEffort, bool isStage = false)
        {
            WorkViewModel work;
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                work = GetNewTask(true, isStage);
                if (!hasEffort)
                {
                    work.TaskName = Ru.SYRELIN.Localization.Properties.Resources.MilestoneTaskName;
                    work.RequiredEffort = new TimeSpan(0);
                }
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }

            OnAddTask(work);
        }

        /// <summary>
        /// The undo entry deletes just this work. Resources are registered before AddTaskEvent is
        /// raised.
        /// </summary>
        void OnAddTask(WorkViewModel work)
        {
            UndoRedoManager.UndoRedoManager.Instance().Push(
                UndoRedoHelper.GetRedoActionForAsync<List<WorkViewModel>>(x => OnDeleteItemsAsync(x, false)),
                    new List<WorkViewModel>() { work });
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                UpdateResourcesPool(work);
                this.CallEvent(AddTaskEvent, work);
                UpdateSortOrderForShowingSummaryTaskMode();
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }



        private void UpdateResourcesPool(WorkViewModel addedWorkViewModel)
        {
            UpdateResourcesPool(addedWorkViewModel.Model);
        }

        /// <summary>
        /// Does nothing unless the plan calendar uses a resource pool. The initiator and the
        /// resource are each registered.
        /// </summary>
        private void UpdateResourcesPool(Work addedWork)
        {
            if (!PlanInfo.Calendar.UseResourcesPool)
            {
                return;
            }
            if (addedWork.Iniciator != null)
            {
                UpdateResourcesPool(addedWork.Iniciator);
            }
            if (addedWork.Resource != null)
            {
                UpdateResourcesPool(addedWork.Resource);
            }
            else
            {
                if (!string.IsNullOrEmpty(addedWork.Resources))
                {
                    // When Resource is null, the first key of the parsed Resources string is
                    // looked up in ResourceCache and stored as the work's Resource. This call
                    // therefore writes to the work as well as to the pool.
                    var id = addedWork.Resources.ResourcesUsageList().Keys.First();
                    addedWork.Resource = ResourceCache.GetResourceById(id);
                    UpdateResourcesPool(addedWork.Resource);
                }
            }

        }

        /// <summary>
        /// A resource with id 0 is skipped. A schedule is added only once per ResourceId, so
        /// repeated calls for the same resource change nothing. The resource reaches
        /// FilteredResources, and possibly the load view, only when no ancestor already has a
        /// schedule.
        /// </summary>
        private void UpdateResourcesPool(Resource resource)
        {
            if (resource.ResourceId.Value == 0)
            {
                return;
            }
            if (PlanInfo.Calendar.ResourceShedules.All(r => r.ResourceId != resource.ResourceId))
            {
                PlanInfo.Calendar.ResourceShedules.Add(new ResourcePlanShedule { ResourceId = resource.ResourceId });
                if (CanAddResourceFromPool(resource))
                {
                    FilteredResources.Add(resource);
                    if (ShowAllResourcesLoads.Value)
                        ResourceModel?.AddResourceLoad(resource);
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain until a parent is missing or has id 0. Example: for C with
        /// parent B and grandparent A, if A already has a schedule the result is false. If none of
        /// B or A has one, it is true.
        /// </summary>
        private bool CanAddResourceFromPool(Resource resource)
        {
            ResourceId? parentResourceId = resource.ParentResourceId;
            while (parentResourceId.HasValue && parentResourceId.Value.Value != 0)
            {
                ResourceId? intParentId = parentResourceId;
                if (PlanInfo.Calendar.ResourceShedules.Any(resSched => resSched.ResourceId == intParentId))
                {
                    return false;
                }
                // Each next ancestor is read from ResourceCache by the current parent id.
                parentResourceId = ResourceCache.GetResourceById(intParentId.Value).ParentResourceId;
            }
            return true;
        }
        #endregion

        #region InsertAsChild

        /// <summary>
        /// The new child starts at the selected task's start time. It copies RequiredEffort only
        /// when the selected task is not itself a parent. _allowSave is set in finally whether or
        /// not insertion succeeded.
        /// </summary>
        void OnInsertAsChild(bool needSelect = false)
        {
            WorkViewModel work = null;
            try
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                work = GetNewTask(false);
                var selectedActivity = SelectedActivity.GetDataSource();
                work.PreferredStartTime = selectedActivity.StartTime;
                work.StartTime = selectedActivity.StartTime;
                if (!selectedActivity.IsParent)
                {
                    work.RequiredEffort = selectedActivity.RequiredEffort;
                }

                // IgnorePush is lowered only for this push, so this entry records the insertion.
                // The push inside InsertChildTask runs after the flag is set again.
                try
                {
                    UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                    UndoRedoManager.UndoRedoManager.Instance().Push(
                        UndoRedoHelper.GetRedoActionForAsync<List<WorkViewModel>>(x => OnDeleteItemsAsync(x, false)),
                            new List<WorkViewModel>() { work });
                }
                finally
                {
                    UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                }
                InsertChildTask(work, selectedActivity);
                UpdateSortOrderForShowingSummaryTaskMode();
                SynchTaskItems();
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                _allowSave = true;

                // work stays null when GetNewTask throws, so nothing is selected in that case.
                if (needSelect && work != null)
                {
                    SelectTaskActivity(work);
                }
            }
        }

        /// <summary>
        /// Matches by TaskID among all activities. With no match, the current selection is kept.
        /// </summary>
        private void SelectTaskActivity(WorkViewModel task)
        {
            var selectedActivity = GanttModel.AllActivities.FirstOrDefault(av => av.GetDataSource().TaskID == task.TaskID);
            if (selectedActivity != null)
            {
                SelectedActivity = selectedActivity;
            }
        }


        /// <summary>
        /// When no parent is given, the selected task is used. The parent's copy is taken before
        /// the event is raised. Undo deletes the added child and then restores the parent's earlier
        /// fields from that copy.
        /// </summary>
        private void InsertChildTask(WorkViewModel task, WorkViewModel parentTask = null)
        {
            InitCommonUserRights(task);
            if (parentTask == null)
            {
                parentTask = SelectedActivity.GetDataSource();
            }
            UndoRedoManager.UndoRedoManager.Instance().Push(
                UndoRedoHelper.GetRedoActionForAsync<UndoRedoInsertChildTaskStateData>(async x =>
                {
                    await OnDeleteItemsAsync(x.AddedChildWorks, false);
                    RestoreCopyWork(x.SourceParentWork);
                }),
                    new UndoRedoInsertChildTaskStateData(new List<WorkViewModel> { task }, parentTask.CopyWork()),
                    "Add child task");

            UpdateResourcesPool(task);
            this.CallEvent(InsertAsChildEvent, new InsertChildWorkEventArg(parentTask, task, false));
        }
        #endregion

        #region TasksCollectionChanged

        /// <summary>
        /// Removing before adding keeps exactly one subscription, however often this method is
        /// called.
        /// </summary>
        private void SubscribeToTaskItems()
        {
            TaskItems.CollectionChanged -= TaskItemsCollectionChanged;
            TaskItems.CollectionChanged += TaskItemsCollectionChanged;
        }
        /// <summary>
        /// Keeps PlanInfo.TaskItems, stages, property subscriptions and, outside templates,
        /// resource observers in step with TaskItems. Replace and Move actions are not handled and
        /// only trigger the time recalculation at the end.
        /// </summary>
        private async void TaskItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    foreach (WorkViewModel newWork in e.NewItems)
                    {
                        // Remove-then-add stops a work that is added again from getting a second
                        // handler.
                        newWork.PropertyChanged -= TaskPropertyChanged;
                        newWork.PropertyChanged += TaskPropertyChanged;

                        if (newWork.IsStage)
                        {
                            PlanStages.AddStage(newWork);
                        }

                        if (IsNotTemplate)
                        {
                            newWork.ResourcesChanged += _resourceObserver.Observe;
                            AddResourceLoadObserver(newWork);
                        }

                        PlanInfo.TaskItems.Add(newWork);
                    }
                    OnPropertyChanged(nameof(BlockGanttControl));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (WorkViewModel removableWork in e.OldItems)
                    {
                        removableWork.PropertyChanged -= TaskPropertyChanged;
                        if (removableWork.IsStage)
                        {
                            PlanStages.RemoveStage(removableWork);
                        }

                        if (IsNotTemplate)
                        {
                            removableWork.ResourcesChanged -= _resourceObserver.Observe;
                            RemoveResourceLoadObserver(removableWork);
                        }
                        PlanInfo.TaskItems.Remove(removableWork);
                    }
                    OnPropertyChanged(nameof(BlockGanttControl));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // On Reset the event carries no old items, so PlanInfo.TaskItems is the list
                    // of what to unhook. A copy is iterated because the loop removes from that
                    // same collection.
                    foreach (WorkViewModel oldWork in PlanInfo.TaskItems.ToList())
                    {
                        oldWork.PropertyChanged -= TaskPropertyChanged;
                        if (IsNotTemplate)
                        {
                            oldWork.ResourcesChanged -= _resourceObserver.Observe;
                            RemoveResourceLoadObserver(oldWork);
                        }
                        PlanInfo.TaskItems.Remove(oldWork);
                    }
                    // If clearing re-enters this handler with Reset, the nested call finds Count 0
                    // and does not clear again, so the recursion stops there.
                    if (TaskItems.Count > 0)
                    {
                        TaskItems.Clear();
                    }

                    // Stages are cleared directly, because the per-work RemoveStage calls are not
                    // made on Reset.
                    PlanStages.Stages.Clear();
                    break;
            }
            // Runs after every action, so task times are recalculated even for unhandled actions.
            await PlanInfo.UpdatePlanTasksTimesAsync();
        }

        #endregion

        #region Indent-Outdent

        void OnIndentItem()
        {
            var topList = GC.GetTopSelectedActivities(true);
        
            OnIndentItem(topList);
            GC.ScrollingService.ScrollIntoView(SelectedActivity);
        }

        /// <summary>
        /// If any activity in the list fails CanIndent, nothing changes and no undo entry is
        /// pushed. Inside one transaction, the entry stores copies of the works from
        /// GetPrevSiblingActivity (nulls dropped, one copy per Id) and each moved activity's start
        /// and predecessors. Undo outdents, restores those copies, and then restores the starts and
        /// predecessors.
        /// </summary>
        void OnIndentItem(List<IPlanActivity> topList)
        {
            foreach (var act in topList)
            {
                if (!GC.CanIndent(act))
                {
                    return;
                }
            }

            using (new UndoTransaction("Ident work"))
            {
               
                var movedWorksCopy = topList.Select(act => GC.GetPrevSiblingActivity(act, topList)).Where(act => act != null)
                    .GroupBy(act => act.Id).Select(grp => grp.First()).ToList()
                    .Select(act => act.GetDataSource().CopyWork()).ToList();

                // Keyed by Id, because GetActivityIndex returns Id. The list must not hold two
                // activities with the same Id, or ToDictionary throws.
                Dictionary<int, Tuple<int, string, DateTime>> activitiesRestoreInfo = topList.ToDictionary(activity => activity.Id, activity => new Tuple<int, string, DateTime>(GetActivityIndex(activity), activity.GetDataSource().PredecessorIndices, activity.PreferredStart));
                UndoRedoManager.UndoRedoManager.Instance().Push(
                     x =>
                     {
                         OnOutdentItem(x.MovedActivities);

                         x.ParentWorksCopies.ForEach(RestoreCopyWork);
                          foreach (var activity in x.MovedActivities)
                         {
                             UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                             try
                             {
                                  WorkViewModel work = activity.GetDataSource();
                                  var info = activitiesRestoreInfo[activity.Id];
                                  work.PreferredStartTime = info.Item3;
                                  work.StartTime = info.Item3;
                                  work.PredecessorIndices = string.Empty;
                                  work.PredecessorIndices = info.Item2;
                              }
                             finally
                             {
                                 UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                             }
                         }
                     }, new { MovedActivities = topList, ParentWorksCopies = movedWorksCopy }, "Indent works");

                try
                {
                    IsBusy = true;
                    // Only the entry pushed above records this step. The model change itself is
                    // made with pushes ignored, and TaskItems is synchronised afterwards.
                    UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                    try
                    {
                        GanttModel.IndentActivities(topList);
                    }
                    finally
                    {
                        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                    }
                    SynchTaskItems();
                }
                finally
                {
                    IsBusy = false;
                }
            }

           
        }

        void OnOutdentItem()
        {
            var topList = GC.GetTopSelectedActivities(true);
          OnOutdentItem(topList);
            GC.ScrollingService.ScrollIntoView(SelectedActivity);
        }

        /// <summary>
        /// Sorts the caller's list in place by Id. When undo passes the list stored by an indent
        /// entry, that stored list is reordered as well. The undo entry re-indents the same
        /// activities.
        /// </summary>
        void OnOutdentItem(List<IPlanActivity> topItems)
        {
            try
            {
                IsBusy = true;
                topItems.Sort((lhs, rhs) => GetActivityIndex(lhs).CompareTo(GetActivityIndex(rhs)));
                using (new UndoTransaction("Outdent work"))
                {
                    UndoRedoManager.UndoRedoManager.Instance().Push(x => OnIndentItem(x.MovedActivities),
                            new { MovedActivities = topItems }, "Outdent works");
                    // Outdenting goes from the highest SortOrder down. For example, rows with
                    // SortOrder 3 and 7 are handled 7 first.
                    IOrderedEnumerable<IPlanActivity> orderedTopItems = topItems.OrderByDescending(a => a.SortOrder);
                    GanttModel.OutdentActivities(orderedTopItems);
                    SynchTaskItems();
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns Id, so every ordering and lookup that uses this method goes by Id, not by row
        /// position.
        /// </summary>
        private int GetActivityIndex(IPlanActivity activityView)
        {
            return activityView.Id;
        }

        #endregion


        /// <summary>
        /// Moving is done by the event handler. TaskItems is then synchronised and the selection is
        /// scrolled into view, in that order for both directions.
        /// </summary>
        void OnMoveUpItem()
        {
            CallEvent(MoveUpEvent);
            SynchTaskItems();
            GC.ScrollingService.ScrollIntoView(SelectedActivity);
        }

        void OnMoveDownItem()
        {
            CallEvent(MoveDownEvent);
            SynchTaskItems();
            GC.ScrollingService.ScrollIntoView(SelectedActivity);

        }
        #region PlanSettingsChanged

        /// <summary>
        /// Continues only if Data is non-null after the SettingPlan handlers run, so a handler can
        /// clear it to cancel. Time constraints on every activity are reset before the new settings
        /// are applied, and PlanSettingsChanged is raised last.
        /// </summary>
        async Task OnPlanSettingsAsync()
        {
            var settingsArg = new EventArg<PlanMainData>(await PlanInfo.GetPlanMainDataAsync());
            SettingPlan?.Invoke(this, settingsArg);
            if (settingsArg.Data != null)
            {
                foreach (var activity in GanttModel.AllActivities)
                {
                    activity.ResetTimeConstraints();
                }
                await ChangePlanSettingsAsync(new PlanSettingsInfo(settingsArg.Data, TaskItems, false));
                PlanSettingsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
