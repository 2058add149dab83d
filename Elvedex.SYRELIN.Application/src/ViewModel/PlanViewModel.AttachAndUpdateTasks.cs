/*
 * Links the works of a plan to outer tasks from the task service. It also changes the state of
 * those tasks for the selected Gantt rows, writes edited work data back to the tasks, and imports
 * works from an XML file. To attach, the selected rows are collected and a dialog is shown per row
 * before the plan is checked out. Each candidate is then checked against the plan's outer-task
 * links and CanAttachTaskAsync, and AttachTaskAsync links it. The plan is checked in again, and
 * the plan is saved only if something was attached. The state actions follow the same
 * check-out/check-in pattern. The save path orders the works as the Gantt shows them, then sends
 * the task service only the subject, description, end time or executor that differ from the stored
 * TaskInfo.
 */
namespace Elvedex.SYRELIN.Application.ViewModel
{
    #region Using namespaces...

    #region System
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Win32;
    #endregion

    #region SYRELIN.Application
    using Elvedex.SYRELIN.Application.Helpers;
    using Elvedex.SYRELIN.Application.Navigation;
    using Elvedex.SYRELIN.Application.View.Extensions;
    using Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels;
    #endregion

    #region SYRELIN.Common
    using Elvedex.SYRELIN.Common.Extensions;
    using Elvedex.SYRELIN.Common.Helpers;
    using Localization = Ru.SYRELIN.Localization;
    using Helper = Elvedex.SYRELIN.Application.Helpers.Helper;
    #endregion

    #region SYRELIN.Data
    using Elvedex.SYRELIN.Data;
    using Elvedex.SYRELIN.Data.Models;
    using Elvedex.SYRELIN.DatabaseCache;
    using Elvedex.SYRELIN.GanttControl.Interfaces;
    #endregion

    #endregion

    /// <summary>
    /// Компоновка работ с описанием плана.
    /// </summary>
    public partial class PlanViewModel : NavigationTargetViewModel
    {
        #region Private members

        /// <summary>
        /// Attaches selected tasks to the plan
        /// </summary>
        /// <returns></returns>
        private async Task OnAddToExitingTaskAsync()
        {
            Helper.Log("===============================================================================================================", PlanInfo.PlanName);
            Helper.Log("Зашли в прикрепление", PlanInfo.PlanName);

            // Rows are gathered, dialogs shown and running tasks stopped before the plan is
            // checked out, so the plan lock is not held while the user answers dialogs.
            List<AttachedTaskInfo> tasksForBinding = await GetTaskForAttachingAsync();

            // An empty list means no selected row qualified or every dialog was cancelled;
            // returning here avoids opening a check-out at all.
            if (tasksForBinding.Count == 0)
            {
                Helper.Log("!!!Не получили задачи для прикрепления", PlanInfo.PlanName);
                return;
            }

            // The check-out throws if it fails, so the exception leaves before the try and no
            // check-in is attempted; taskWasGived records whether at least one attach succeeded.
            Transaction transaction = CheckOutPlanForGiveTask();
            var taskWasGived = false;
            try
            {

            // The plan's links are read once, before the loop, so links added by AttachTaskAsync
            // during this loop are not in this list.
            List<OuterTask> outerTasks = await _outerTaskService.GetOuterTasksAsync(PlanInfo.Model);

            foreach (AttachedTaskInfo attachedTaskInfo in tasksForBinding)
            {
                Helper.Log("Прикрепляем к задаче " + attachedTaskInfo.Work.TaskName + " задание " + attachedTaskInfo.TaskInfo.Subject, PlanInfo.PlanName);

                // The || short-circuits: when this exact work–task pair is already linked, no
                // confirmation is asked. Otherwise CanRegiveGivenOtherUserTask returns false only
                // if the user declines to re-give a work that is linked but has no own task id.
                var canAttach = outerTasks.FirstOrDefault(x => x.TaskGuid == attachedTaskInfo.Work.GuidId.ToString() && x.OuterTaskId == attachedTaskInfo.TaskInfo.Id) != null || CanRegiveGivenOtherUserTask(outerTasks, attachedTaskInfo.Work);
                if (canAttach)
                {
                    // Even after the link check passes, CanAttachTaskAsync can still refuse, and
                    // it shows its own warning when it does.
                    canAttach = await CanAttachTaskAsync(attachedTaskInfo, PlanInfo);
                }

                if (canAttach)
                {
                    await AttachTaskAsync(attachedTaskInfo);
                    taskWasGived = true;
                    Helper.Log("Прикрепили", PlanInfo.PlanName);
                }
                else
                {
                    Helper.Log("!!!Не прикрепили", PlanInfo.PlanName);
                }

                Helper.Log("===============================================================================================================", PlanInfo.PlanName);
            }

            }
            finally
            {
             // Check-in sits in finally so the plan lock is released even if an attach or a
             // service call throws.
             _planService.CheckPlanIn(transaction);
            }

            // Saving runs after the check-in and only when at least one task was attached.
            if (taskWasGived)
            {
                await OnSaveAndUpdatePlanExecutedAsync();
            }

            // Makes WPF re-query CanExecute, since the commands' availability depends on the
            // works' task state that may have just changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Applies a state-change delegate (given the outer task id and role, returning success) to
        /// each selected row's outer task under one plan check-out; resetProgress clears effort and
        /// percent after the refresh.
        /// </summary>
        private async Task ExecuteTaskActionAsync(ChangeTaskStateActionAsync action, bool resetProgress = false)
        {
            Transaction transaction = CheckOutPlanForGiveTask();
            try
            {

            foreach (var row in SelectedActivities)
            {
                WorkViewModel work = row.GetDataSource<WorkViewModel>();
                
                // Rows without an outer task are skipped silently.
                if (work.OuterTaskId != null)
                {
                    // If the work's resource differs from the task's executor (see
                    // GetNewResourceId), the task is stopped and re-assigned before the action
                    // runs.
                    var newExecutorId = GetNewResourceId(work);
                    if (newExecutorId != null)
                    {
                        Resource newExecutor = ResourceCache.GetResourceById(newExecutorId.Value);
                        if (newExecutor != null)
                        {
                            await _taskService.StopTaskAsync(work.TaskInfo.Id, GetRole(work));
                            await UpdateTaskExecutorAsync(work, newExecutor.ResourceId);
                        }
                    }

                    // Only a successful action leads to re-reading the task; a failed one leaves
                    // the work untouched.
                    if (await action(work.OuterTaskId.Value, GetRole(work)))
                    {
                        TaskInfo taskInfo = await _taskService.GetTaskInfoAsync(work.OuterTaskId.Value);

                        if (taskInfo != null)
                        {
                            work.TaskInfo = taskInfo;
                            work.RealStartTime = taskInfo.StartTime;
                            work.RealEndTime = taskInfo.EndTime;

                            // A finished task always shows 100, e.g. an EndTime with a reported 80
                            // % becomes 100; an open task keeps the service's percent.
                            work.ComplitePercent = work.RealEndTime == null ? taskInfo.ComplitePercent : 100;

                            // Applied after the percent line, so a reset wins even for a finished
                            // task.
                            if (resetProgress)
                            {
                                work.RealEffort = TimeSpan.Zero;
                                work.ComplitePercent = 0;
                            }

                            // Pushes any remaining differences (executor, subject, description,
                            // end time) from the work to the task.
                            await UpdateTaskInDataBaseAsync(work);
                        }
                    }
                }
            }

            }
            finally
            {
                _planService.CheckPlanIn(transaction);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Same flow as ExecuteTaskActionAsync, but it targets the planning task id, with no
        /// progress reset.
        /// </summary>
        private async Task ExecuteTaskToPlanningActionAsync(ChangeTaskStateActionAsync action)
        {
            Transaction transaction = CheckOutPlanForGiveTask();
            try
            {

            foreach (var row in SelectedActivities)
            {
                WorkViewModel work = row.GetDataSource<WorkViewModel>();

                // When a linked planning work exists, its fields and its planning task are the
                // ones updated, not the selected row's.
                if (work.HasLinkedPlannigWork)
                {
                    work = work.LinkedPlannigWork;
                }

                if (work.OuterTaskToPlanningId != null)
                {
                    var newExecutorId = GetNewResourceId(work);
                    if (newExecutorId != null)
                    {
                        Resource newExecutor = ResourceCache.GetResourceById(newExecutorId.Value);
                        if (newExecutor != null)
                        {
                            await _taskService.StopTaskAsync(work.OuterTaskToPlanningId.Value, GetRole(work));
                            await UpdateTaskExecutorAsync(work, newExecutor.ResourceId);
                        }
                    }

                    if (await action(work.OuterTaskToPlanningId.Value, GetRole(work)))
                    {
                        TaskInfo taskInfo = await _taskService.GetTaskInfoAsync(work.OuterTaskToPlanningId.Value);

                        if (taskInfo != null)
                        {
                            work.TaskInfo = taskInfo;
                            work.RealStartTime = taskInfo.StartTime;
                            work.RealEndTime = taskInfo.EndTime;

                            work.ComplitePercent = work.RealEndTime == null ? taskInfo.ComplitePercent : 100;

                            await UpdateTaskInDataBaseAsync(work);
                        }
                    }
                }
            }

            }
            finally
            {
                _planService.CheckPlanIn(transaction);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Проверка возможности выполнения прикрепления
        /// (проверка на уже прикрепленное задание и на неприкрепленную работу).
        /// </summary>
        /// <param name="attachedTaskInfo">Задание.</param>
        /// <param name="planInfo">План.</param>
        /// <returns>Признак возможности прикрепления.</returns>
        private async Task<bool> CanAttachTaskAsync(AttachedTaskInfo attachedTaskInfo, ShortPlanViewModel planInfo)
        {
            // The general failure text is the default; it is replaced below only for the "attached
            // to another work of this plan" case.
            var message = Localization.Properties.Resources.AttachFailed;
            var isAttached = false;

            // Refuses only when the task has a plan and the journal marks it attached. A task from
            // another plan is always refused. Within this plan it is refused only if its current
            // work is in this plan's items and is a different work, so re-attaching to the same
            // work passes.
            if (attachedTaskInfo.TaskInfo.PlanId != Id.Empty && await _taskJournalDataSource.GetAttachedAsync(attachedTaskInfo.TaskInfo.Id))
            {
                if (attachedTaskInfo.TaskInfo.PlanId.Value.ToString() == attachedTaskInfo.Work.ParentPlan.SaveId)
                {
                    if (planInfo.TaskItems.Any(x => x.Model.GuidId == attachedTaskInfo.TaskInfo.WorkId))
                    {
                        // Задача уже прикреплена ко этой работе
                        isAttached = attachedTaskInfo.TaskInfo.WorkId != attachedTaskInfo.Work.GuidId;

                        if (isAttached)
                        {
                            message = Localization.Properties.Resources.AttachFailed2;
                        }
                    }
                }
                else
                {
                    isAttached = true;
                }
            }

            if (isAttached)
            {
                // The warning is shown here, so callers only need the returned flag.
                MessageBox.Show(message, Localization.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return !isAttached;
        }

        private async Task<List<AttachedTaskInfo>> GetTaskForAttachingAsync()
        {
            // The selection is copied to an array before any await, so the loop walks the rows
            // selected at the start.
            IPlanActivity[] activities = SelectedActivities.ToArray();

            var tasksForBinding = new List<AttachedTaskInfo>();

            foreach (var row in activities)
            {
                WorkViewModel work = row.GetDataSource<WorkViewModel>();
                // Rows with no task, or whose task is in the break state, go straight to the
                // dialog; TaskInfo is read only when OuterTaskId is set, thanks to the
                // short-circuit.
                if(work.OuterTaskId == null || work.TaskInfo.StateIsBreak)
                {
                    AttachedTaskInfo attachingTask = await GetAttachedTaskInfoAsync(work);

                    if (attachingTask != null)
                    {
                        tasksForBinding.Add(attachingTask);
                    }
                    else
                    {
                        Helper.Log("!!!attachingTask==null", PlanInfo.PlanName);
                    }
                }
                else if(work.TaskInfo.CanBeStopped)
                {
                    // A running task that can be stopped is stopped first; if stopping fails, the
                    // row is skipped. Rows whose task cannot be stopped are skipped without a log.
                    if (await StopTaskAsync(work, true))
                    {
                        AttachedTaskInfo attachingTask = await GetAttachedTaskInfoAsync(work);
                        if (attachingTask != null)
                        {
                            tasksForBinding.Add(attachingTask);
                        }

                        // The old link for this work is removed after a successful stop even when
                        // the dialog was cancelled and nothing was added.
                        await _outerTaskService.RemoveOuterTaskAsync(PlanInfo.Model, work.GuidId.ToString());
                    }
                }
            }

            return tasksForBinding;
        }

        /// <summary>
        /// Получает задание, к которому необходимо привязать выделенные работы.
        /// </summary>
        /// <param name="work">Работа.</param>
        /// <returns>Задача.</returns>
        private async  Task<AttachedTaskInfo> GetAttachedTaskInfoAsync(WorkViewModel work)
        {
            TaskInfo taskInfo = await _dialogService.OpenTaskDialogAsync(work.Resource);
            // A cancelled dialog (null) becomes a null result, which the callers skip.
            return taskInfo == null ? null : new AttachedTaskInfo(work, taskInfo);
        }

        private bool CanRegiveGivenOtherUserTask(IEnumerable<OuterTask> outerTasks, WorkViewModel work)
        {
            // The link is matched by the work's guid only, whatever task id it holds; a null list
            // yields no link.
            var outerTask = outerTasks?.FirstOrDefault(o => o.TaskGuid == work.GuidId.ToString());

            // The user is asked only when a link exists for the work but the work has no own outer
            // task id; every other case returns true.
            if (work.GetOuterTaskId() == null && outerTask != null)
            {
                if (!ConfirmAction(Localization.Properties.Resources.Confirm,
                        string.Format(Localization.Properties.Resources.AttachedByOtherUserQuestion, work.TaskName)))
                {
                    return false;
                }                
            }

            return true;
        }


        /// <summary>
        /// Проверка плана после присваивания задачи.
        /// </summary>
        /// <returns>Транкзакция, присвоившая задачу.</returns>
        private Transaction CheckOutPlanForGiveTask()
        {
            // A null transaction means the check-out failed; turning it into an exception keeps
            // callers from running without a lock.
            Transaction transaction =
                _planService.CheckPlanOut(PlanInfo.Model);

            if (transaction == null)
            {
                throw new Exception(Localization.Properties.Resources.CheckPlanOutFailed.PlanToProject(Localization.Properties.Resources.CheckPlanOutFailedNetwork));
            }

            return transaction;
        }
        
        /// <summary>
        /// Прикрепляет работу к задаче от другого плана.
        /// </summary>
        /// <param name="attachedTaskInfo"></param>
        private async Task AttachTaskAsync(AttachedTaskInfo attachedTaskInfo)
        {
            // Task fields are copied onto the work first because
            // SetComplitePercentForAttachingTask reads RealStartTime, RealEndTime and RealEffort.
            var work = attachedTaskInfo.Work;
            var taskInfo = attachedTaskInfo.TaskInfo;

            work.Iniciator = taskInfo.Iniciator;
            UpdateWorkResource(attachedTaskInfo);
            work.Description = taskInfo.Text;

            work.RealStartTime = taskInfo.StartTime;
            work.RealEndTime = taskInfo.EndTime;
            
            work.RealEffort = taskInfo.ActualDuration;
            
            SetComplitePercentForAttachingTask(work);

            // OuterTaskId must be set here; every following call reads its Value.
            work.OuterTaskId = taskInfo.Id;

            // Marks the task as attached in the journal with this plan's save id and the work's
            // guid.
            await _taskJournalDataSource.SetTaskWasAttachedPropertyAsync(work.OuterTaskId.Value, true, PlanInfo.SaveId, work.GuidId.ToString(), PlanInfo.Project?.Id);

            // TaskInfo is re-read after the journal change, and the given-tasks collection is then
            // updated from it.
            work.TaskInfo = await _taskService.GetTaskInfoAsync(work.OuterTaskId.Value);

            UpdateCurrentUserGivenTasksCollection(work.TaskInfo);

            work.CombineWorkAndTaskAttachments();

            // Устанавливаем привязку план-задача-работа
            await _outerTaskService.AddOuterTaskAsync(PlanInfo.Model, work.GuidId.ToString(), work.OuterTaskId.Value);

            // The end time is pushed to the task only when the current user is the task's
            // initiator.
            if (ResourceCache.IsCurrentUser(taskInfo.Iniciator))
            {
                await _taskService.SetTaskEndTimeAsync(work.OuterTaskId.Value, work.EndTime);
            }

            // Report type and planned effort are stored per task id, so the plan's report type and
            // the work's effort follow the task.
            await _taskJournalDataSource.SaveTaskReportTypeAsync(work.OuterTaskId.Value, PlanInfo.TaskReportType);
            await _taskJournalDataSource.SaveTaskPlannedEffortAsync(work.OuterTaskId.Value, work.Effort);

        }

        /// <summary>
        /// Обновляет исполнителя задачи при необходимости.
        /// </summary>
        /// <param name="attachedTaskInfo">Прикрепленная задача.</param>
        private static void UpdateWorkResource(AttachedTaskInfo attachedTaskInfo)
        {
            var work = attachedTaskInfo.Work;
            var taskInfo = attachedTaskInfo.TaskInfo;

            // Runs only when the task has an executor and the work has none or a different one.
            if (taskInfo.Resource != null && (work.Resource == null || work.Resource.ResourceId != taskInfo.Resource.ResourceId))
            {
                string resource;
                ResourceId resourceId = taskInfo.Resource.ResourceId;
                
                // With no existing assignments only the serialized id is stored; otherwise the new
                // executor gets the capacity of the first existing assignment, and the other
                // assignments are dropped.
                if (string.IsNullOrEmpty(work.Resources))
                {
                    resource = resourceId.Serialize();
                }
                else
                {
                    decimal userCapasity = work.Resources.ResourcesUsageList().First().Value;
                    resource = resourceId.GetAssigmentsString(userCapasity);
                }

                work.Resources = resource;
            }
        }

        /// <summary>
        /// Остлеживает, какие задачи уже поставлены текущему пользователю на выполнение.
        /// </summary>
        /// <param name="newTask">Задание,  поставленное/прикрепленное текущему пользователю.</param>
        private void UpdateCurrentUserGivenTasksCollection(TaskInfo newTask)
        {
            // A null collection means the given tasks were never loaded, so there is nothing to
            // track.
            if (_allGivenTaskForCurrentUser == null)
            {
                return;
            }

            // Matched by task Id; for an existing entry only IsAttachedTask is refreshed, and
            // other fields stay as they were.
            var oldTask = _allGivenTaskForCurrentUser.FirstOrDefault(task => task.Id == newTask.Id);
            if (oldTask != null)
            {
                oldTask.IsAttachedTask = newTask.IsAttachedTask;
            }
            else
            {
                _allGivenTaskForCurrentUser.Add(newTask);
            }
        }

        /// <summary>
        /// Рассчитывает степень выполнения прикрепленной задачи по задаче и фактически затраченному времени на задачу.
        /// </summary>
        /// <param name="work">Работа, к которой прикреплена задача.</param>
        private static void SetComplitePercentForAttachingTask(WorkViewModel work)
        {
            var percent = 0.0;

            // An unstarted task is 0 and a finished one is 100. Between them the percent is actual
            // hours over planned Effort, e.g. 6 h of 8 gives 75.
            if (work.RealStartTime != null)
            {
                if (work.RealEndTime != null)
                {
                    percent = 100.0;
                }
                else
                {
                    // A missing actual effort or zero planned effort gives 0, which also avoids
                    // dividing by zero.
                    if (work.RealEffort == null || work.Effort == 0)
                    {
                        percent = 0.0;
                    }
                    else
                    {
                        percent = 100.0 * work.RealEffort.Value.TotalHours / work.Effort;
                    }
                }
            }

            // Overrun is capped, e.g. 12 h of 8 gives 150, stored as 100.
            work.ComplitePercent = percent < 100 ? percent : 100;
        }

        /// <summary>
        /// Сохраняет в базе обновленный план с работами и прикрепленными документами.
        /// </summary>
        private async Task UpdateTasksInDataBaseAsync()
        {
            // Indent levels and order are taken from the Gantt first, and the loop then runs over
            // the newly sorted collection.
            TakeWorksFromGantt();
            foreach (var work in PlanInfo.TaskItems)
            {
                await UpdateGivenTaskInDataBaseAsync(work);
            }
        }

        /// <summary>
        /// Забирает работы плана из диаграммы Ганта в том виде, в котором план сохраняется (и
        /// резервируется): уровни и порядок берутся у активностей.
        /// </summary>
        private void TakeWorksFromGantt()
        {
            foreach (var work in PlanInfo.TaskItems)
            {
                UpdateActivityAttributes(work);
            }

            // TaskItems is replaced with a new sorted collection, so any holder of the old
            // collection keeps the old order.
            PlanInfo.TaskItems = new ObservableCollection<WorkViewModel>(PlanInfo.TaskItems.OrderBy(x => x.SortOrder));           
        }

        private async Task UpdateChatPartisipantsAsync(WorkViewModel work)
        {
            if (work?.Chat == null)
            {
                return;
            }

            // Notification flags are set only when the chat is dirty, and only for the initiator
            // or resource whose field changed.
            if (work.Chat.IsDirty)
            {
                if (work.IsInitiatorDirty && work.Iniciator != null)
                {
                    await _chatService.SetIsNotifiedFlag(work.Iniciator.ResourceId,
                        work.Chat.Participant.Chat.Id, 
                        true);
                }

                if (work.IsResourceDirty && work.Resource != null)
                {
                    await _chatService.SetIsNotifiedFlag(work.Resource.ResourceId,
                        work.Chat.Participant.Chat.Id, 
                        true);
                }
            }
        }

        /// <summary>
        /// Обновляет аттрибуты активности диаграммы Ганта.
        /// </summary>
        /// <param name="work">Работа.</param>
        private void UpdateActivityAttributes(WorkViewModel work)
        {
            // A work without an activity throws, which stops TakeWorksFromGantt partway and with
            // it the whole save.
            if (work.PlanActivity == null)
            {
                throw new Exception(work.TaskName + " does not contain activity!");
            }

            // Attribute.IndentLevel = Activity.IndentLevel - 1 because of old version problem
            work.IndentLevel = work.PlanActivity.IndentLevel - 1;

            work.SortOrder = work.PlanActivity.SortOrder;
        }

        /// <summary>
        /// Обновляет прикрепленную задачу в базе (только для своей работы).
        /// </summary>
        /// <param name="work">Ресурс</param>
        private async Task UpdateGivenTaskInDataBaseAsync(WorkViewModel work)
        {
            // Task-side updates need a writable work the current user may modify, with a live,
            // unfinished task and no linked planning work handling it.
            if (!work.Model.IsReadOnly && work.CanModifiedBy(work.CurrentUserId))
            {
                if ((work.OuterTaskId != null || work.OuterTaskToPlanningId != null)
                    && work.TaskInfo != null
                    && work.TaskInfo.Id != Id.Empty
                    && work.TaskInfo.IsNotFinishedTask
                    && !work.HasLinkedPlannigWork)
                {
                    await UpdateTaskInDataBaseAsync(work);
                    await UpdateAttachedDocumentsAsync(work);
                }
            }

            // The journal is saved whenever it is not read-only, independently of the task-side
            // conditions above.
            if (!work.IsTaskJournalReadOnly)
            {
                await UpdateTaskJournalAsync(work);
            }

        }

        private Task UpdateAttachedDocumentsAsync(WorkViewModel work)
        {
            return work.UpdateDataSourceAttachmentsAsync(_attachDocumentService);
        }

        private async Task UpdateTaskJournalAsync(WorkViewModel task)
        {

            // Update PlannedEffort if necessary
            if (task.Effort != task.TaskInfo.PlannedEffortHoursFromJournal)
            {
                // Planned effort is written only when it differs from the journal's stored hours.
                await _taskJournalDataSource.SaveTaskPlannedEffortAsync(task.TaskInfo.Id, task.Effort);
            }

            // Update Journal if necessary
            if (task.TaskJournal != null && !task.TaskJournal.Equals(task.TaskInfo.TaskJournal))
            {
                // Before saving, every record is stamped with the task and plan ids and flagged
                // modified, so all of them are written.
                foreach (TaskJournalRecord record in task.TaskJournal.TaskJournalRecords)
                {
                    record.TaskId = task.TaskInfo.Id;
                    record.PlanId = task.TaskInfo.PlanId;
                    record.IsModified = true;
                }

                await _taskJournalDataSource.SaveTaskJournalToDataBaseAsync(task.TaskInfo.Id, task.TaskJournal);
            }


        }

        /// <summary>
        /// Обновляет прикрепленную задачу в базе.
        /// </summary>
        /// <param name="work">Ресурс</param>
        private async Task UpdateTaskInDataBaseAsync(WorkViewModel work)
        {
            // A work with a linked planning work is skipped unless its task was given.
            if (work.HasLinkedPlannigWork
                && !work.TaskWasGiven)
            {
                return;
            }

            // All three checks read TaskInfo before any service call below, so they compare
            // against the task as it was stored.
            bool needUpdateName = NeedUpdateName(work);
            bool needUpdateDescription = NeedUpdateDescription(work);
            bool needUpdatePlanEndTime = NeedUpdatePlannEndTime(work);

            // An executor change is done as stop, re-assign, start, so the task restarts under the
            // new executor.
            var newExecutorId = GetNewResourceId(work);
            if (newExecutorId != null)
            {
                await _taskService.StopTaskAsync(work.TaskInfo.Id, GetRole(work));
                await UpdateTaskExecutorAsync(work, newExecutorId.Value);
                await _taskService.StartTaskAsync(work.TaskInfo.Id, GetRole(work));
            }

            if (needUpdateName)
            {
                await UpdateTaskSubjectAsync(work);
            }

            if (needUpdateDescription)
            {
                await UpdateTaskDescriptionAsync(work);
            }

            if (needUpdatePlanEndTime)
            {
                await UpdateTaskTermsAsync(work);
            }

        }

        private static ResourceId? GetNewResourceId(WorkViewModel work)
        {
            // Returns the executor to assign, or null when none should change. Null is returned
            // for no resource, an unchanged executor, or a group with no children. A resource with
            // children yields its chief, unless the chief is missing or already the executor. Any
            // other resource yields its own id.
            if (work.Resource == null)
            {
                return null;
            }

            if (work.Resource.Equals(work.TaskInfo.Resource))
            {
                return null;
            }

            if (work.Resource.IsGroup && !work.Resource.HasChild)
            {
                // группа без ответственного
                return null;
            }

            if (work.Resource.HasChild)
            {
                ResourceId? chiefId = work.Resource.ChiefId;
                
                if (chiefId == null)
                {
                    return null;
                }

                if (IsExutorAsChiefTheSame(work))
                {
                    return null;
                }

                return chiefId;
            }

            return work.Resource.ResourceId;
        }

        private static bool IsExutorAsChiefTheSame(WorkViewModel work)
        {
            // Without a current executor on the task this is false, so a chief would be assigned.
            if (work.Resource.HasChild && work.TaskInfo.Resource != null)
            {
                return work.Resource.ChiefId.Equals(work.TaskInfo.Resource.ResourceId);
            }

            return false;
        }

        private bool NeedUpdateName(WorkViewModel work)
        {
            // The subject is compared with GetGivenTaskName, not with TaskName directly.
            return work.TaskInfo.Subject != GetGivenTaskName(work);
        }

        private bool NeedUpdateDescription(WorkViewModel task)
        {
            // Both sides pass through the same trimming helper, so differences it removes do not
            // trigger an update.
            string newDescription = task.TaskInfo.Text.GetTrimmedNotNullString();
            string oldDescription = task.Description.GetTrimmedNotNullString();

            return newDescription != oldDescription;
        }

        private bool NeedUpdatePlannEndTime(WorkViewModel task)
        {
            // Without a deadline on the task the end time is always written.
            if (task.TaskInfo.CriticalTime != null)
            {
                // Dates are compared by day only, so a time-of-day shift is not written back. The
                // deadline is stored in UTC, so it is compared in local time, like EndTime.
                return task.EndTime.RoundToDays() != task.TaskInfo.CriticalTime.Value.ToLocalTime().RoundToDays();
            }
            
            return true;
        }

        private Task UpdateTaskSubjectAsync(WorkViewModel task)
        {
            Helper.Log(string.Format("Обновляю имя задания {0} с {1} на {2}", task.TaskName, task.TaskInfo.Subject.GetTrimmedNotNullString(), GetGivenTaskName(task).GetTrimmedNotNullString()), PlanInfo.PlanName + "_tasks");     
            // The name is trimmed before sending, matching the logged value.
            return _taskService.SetTaskNameAsync(task.TaskInfo.Id, GetGivenTaskName(task).GetTrimmedNotNullString());
        }

        private Task UpdateTaskDescriptionAsync(WorkViewModel task)
        {
            Helper.Log(string.Format("Обновляю текст задания {0} с {1} на {2}", task.TaskName, task.TaskInfo.Text.GetTrimmedNotNullString(), task.Description.GetTrimmedNotNullString()), PlanInfo.PlanName + "_tasks");
            // The trimmed description is sent, the same form NeedUpdateDescription compared.
            return _taskService.SetTaskDescriptionAsync(task.TaskInfo.Id, task.Description.GetTrimmedNotNullString());
        }

        private async Task UpdateTaskTermsAsync(WorkViewModel task)
        {
            Helper.Log(string.Format("Обновляю срок окончания задания {0} с {1} на {2}", task.TaskName, task.TaskInfo.CriticalTime, task.EndTime), PlanInfo.PlanName + "_tasks");
            // Sends the work's EndTime as the task's new end time.
            await _taskService.SetTaskEndTimeAsync(task.TaskInfo.Id, task.EndTime);
        }

        private async Task UpdateTaskExecutorAsync(WorkViewModel work, ResourceId newExecutorId)
        {

            Id taskId = work.TaskInfo.Id;
            // The resource is looked up here but is used only by the plain executor change.
            Resource newResource = ResourceCache.GetResourceById(newExecutorId);

            // When the new executor is the current user, or the current executor is the current
            // user, the task is recreated instead of being re-assigned.
            if (NeedRegiveMySelfTask(work, newExecutorId))
            {
                await RegiveMySelfTaskAsync(work, newExecutorId);
            }
            else
            {
                await _taskService.SetTaskExecutorAsync(taskId, newResource);
            }
        }

        private async Task RegiveMySelfTaskAsync(WorkViewModel work, ResourceId newExecutorId)
        {
            // The attached mark is cleared and the full journal is read before CreateTaskAsync;
            // that journal is then saved under work.TaskInfo.Id as it stands afterwards.
            await _taskJournalDataSource.SetTaskWasAttachedPropertyAsync(work.TaskInfo.Id, false, null, null, PlanInfo.Project?.Id);
            var fullTaskJournal = await WorkViewModel.GetTaskJournalModelAsync(work, _taskJournalDataSource);
            await CreateTaskAsync(work, newExecutorId, work.TaskWasGivenToPlanning);
            await _taskJournalDataSource.SaveTaskJournalToDataBaseAsync(work.TaskInfo.Id, fullTaskJournal);
        }

        private bool NeedRegiveMySelfTask(WorkViewModel work, ResourceId newExecutorId)
        {
            // True if the new executor is the same employee as the current user, or if the current
            // executor is the current user.
            return ResourceCache.IsSameEmployee(newExecutorId, ResourceCache.CurrentUserId)
                   || (work.TaskInfo.Resource != null && ResourceCache.IsCurrentUser(work.TaskInfo.Resource));
        }

        #endregion
        
        /// <summary>
        /// Импортирует работы из файла *.XML.
        /// </summary>
        private void Import()
        {
            Stream myStream = Stream.Null;

            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Project XML Files | *.xml"
            };

            // ShowDialog returns a nullable bool; only an explicit true goes on, so cancel and
            // close do nothing.
            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    myStream = openFileDialog.OpenFile();
                    // The using disposes the opened stream even when parsing throws.
                    using (myStream)
                    {
                        var Project = MelleRa.ProjectModel.Project.FromStream(myStream);
                        // Each imported work goes into the gantt under the last imported work one
                        // level above it, a top one under the project row; the works and sub-plans
                        // already there stay where they are.
                        var parents = new Dictionary<int, IPlanActivity>();
                        foreach (var importedTask in Project.Tasks)
                        {
                            var task = new WorkViewModel
                            {
                                ParentPlan = PlanInfo,
                                TaskID = TaskItems.Count + 1,
                                StartTime = importedTask.StartDate,
                                PreferredStartTime = importedTask.PreferredStartTime,
                                RequiredEffort = importedTask.Effort,
                                Duration = importedTask.Duration,
                                IndentLevel = importedTask.IndentLevel,
                                ComplitePercent = importedTask.ProgressPercent,
                                TaskName = importedTask.TaskName,
                                TaskInfo = new TaskInfo(),
                                Resources = string.IsNullOrEmpty(importedTask.AssignedResources) ? null : importedTask.AssignedResources
                            };
                            TaskItems.Add(task);
                            // The parent is the latest insert one level up; with no entry the
                            // parent is null. For levels 1,2,2,1,2 the two level-2 items go under
                            // the first level-1 and the last under the second.
                            parents.TryGetValue(importedTask.IndentLevel - 1, out IPlanActivity parent);
                            // The inserted activity becomes the newest parent for its level.
                            parents[importedTask.IndentLevel] = GanttModel.InsertNewItemInParent(task, parent, -1, false);
                        }

                        // The tree is rebuilt once after all inserts, then the view is told to
                        // rebind.
                        GanttModel.UpdateActivityTree();
                        CallEvent(RebindEvent);
                    }
                }
                catch (IOException)
                {
                    MessageBox.Show(Localization.Properties.Resources.AccessToFileFailed, Localization.Properties.Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
