/*
 * Issues the selected plan works as outer tasks through the task service, issues them "to
 * planning" by adding a linked planning work under a planning summary task, and revokes issued
 * tasks. Each command checks the plan out with CheckOutPlanForGiveTask, walks SelectedActivities,
 * and checks the plan back in inside a finally block. The two give commands check each work with
 * CanRegiveGivenOtherUserTask, GetResourceForTask and IsIniciatorCorrect, collect problems in a
 * MessageDictionary and show them once after the loop. They save and refresh the plan only when at
 * least one task was given. The filter flags at the top combine the activity, resource and
 * initiator filter states into one IsFiltered value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.Common;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.Layouts;
using Elvedex.SYRELIN.Application.ViewModel.PlanStages;
using Elvedex.SYRELIN.Application.ViewModel.WorkTools;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Controls;
using Elvedex.SYRELIN.Controls.Models;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.UndoRedoManager;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public partial class PlanViewModel : NavigationTargetViewModel
    {
        #region Данные и свойства

        /// <summary>
        /// True when a filter type other than None is chosen or the name filter text is not empty.
        /// </summary>
        public bool IsActivityFiltered => FilterType != ActivityFilterType.None || !string.IsNullOrEmpty(NameFilterState);

        /// <summary>
        /// A null list counts as unfiltered; any IsAllChecked value other than true counts as
        /// filtered.
        /// </summary>
        public bool IsResourceFiltered => ResourceFilterList != null && ResourceFilterList.IsAllChecked != true;

        public bool IsInitiatorFiltered => InitiatorFilterList != null && InitiatorFilterList.IsAllChecked != true;

        /// <summary>
        /// True if any one of the three filter kinds is active.
        /// </summary>
        public bool IsFiltered => IsActivityFiltered || IsResourceFiltered || IsInitiatorFiltered;

        public LayoutsDialogViewModel LayoutsDialogViewModel { get; set; }

        public PlanStagesViewModel PlanStages => PlanInfo.PlanStages;

        #endregion

        #region Метод
        #region Вспомогательные

        /// <summary>
        /// Предупреждение на удаление реальной работы.
        /// </summary>
        /// <param name="work">Работа.</param>
        /// <param name="message">Сообщение.</param>
        /// <returns>Требуется ли подтверждение.</returns>
        private bool ResetWorkAlert(WorkViewModel work, out string message)
        {
            // Stays empty when the work carries no real execution data, so callers only read it
            // after a true result.
            message = string.Empty;
            // Any one sign of real execution triggers the alert: an outer task id, progress above
            // zero, a real effort above zero, or a real start or end time. Because && binds
            // tighter than ||, the effort test needs both a value and a positive duration.
            if (work.OuterTaskId.HasValue ||
                work.ComplitePercent > 0 ||
                work.RealEffort.HasValue && work.RealEffort.Value > TimeSpan.Zero ||
                work.RealStartTime.HasValue ||
                work.RealEndTime.HasValue)
            {
                // The message names the work so the user knows which row the confirmation is
                // about.
                message = string.Format(Resources.ResetRealWorkDataAlert, work.TaskName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Вычислить роль пользователя для конкретной работы.
        /// </summary>
        /// <param name="work">Работа.</param>
        /// <returns>Роль пользователя для данной работы.</returns>
        private static string GetRole(WorkViewModel work)
        {
            Resource currentUser = ResourceCache.CurrentUser;
            // The initiator test runs first, so a user who is both initiator and responsible gets
            // the initiator role.
            if (work.Iniciator.ResourceId == currentUser.ResourceId)
            {
                return "&initiator";
            }

            // The null-conditional makes a work without a resource fall through to the empty role.
            if (work.Resource?.ResourceId == currentUser.ResourceId)
            {
                return "&responsible";
            }

            // An empty role is passed to the task service when the current user is neither
            // initiator nor responsible.
            return string.Empty;
        }

        /// <summary>
        /// Вычислить роль пользователя для конкретной работы.
        /// </summary>
        /// <param name="work">Работа.</param>
        /// <returns>Роль пользователя для данной работы.</returns>
        private static string GetRole(TaskInfo work)
        {
            // Same rule as the WorkViewModel overload, applied to task data; RevokeTaskAsync uses
            // this one.
            Resource currentUser = ResourceCache.CurrentUser;
            if (work.Iniciator.ResourceId == currentUser.ResourceId)
            {
                return "&initiator";
            }

            if (work.Resource?.ResourceId == currentUser.ResourceId)
            {
                return "&responsible";
            }

            return string.Empty;
        }

        #endregion

        #region Передача работ

        /// <summary>
        /// Стартовать/остановить/контролировать задачи.
        /// </summary>
        private async Task OnGiveTaskAsync()
        {
            // Declared outside the loop, so the value left by one work is still present when the
            // next work starts.
            var taskWasGived = false;
            bool anyTaskWasGived = false;
            // Collects per-work problems so they appear in one message after the loop instead of
            // one dialog per work.
            MessageDictionary messageDictionary = new MessageDictionary();
            // Loaded before checkout; CanRegiveGivenOtherUserTask uses this list for every
            // selected work.
            List<OuterTask> outerTasks = await _outerTaskService.GetOuterTasksAsync(PlanInfo.Model);
            // The plan stays checked out for the whole loop and is checked in by the finally block
            // even if a service call throws.
            Transaction transaction = CheckOutPlanForGiveTask();
            try
            {
            // ToList takes a snapshot, so changes to the selection during the awaits do not affect
            // the loop.
            foreach (var planActivity in SelectedActivities.ToList())
            {
                WorkViewModel work = planActivity.GetDataSource<WorkViewModel>();
                bool taskCreated = false;
                // Stays Cancel when no reset alert was shown. Later it decides whether the stop
                // confirmation is asked, so the user is never asked twice about the same work.
                MessageBoxResult result = MessageBoxResult.Cancel;
                if (ResetWorkAlert(work, out string message))
                {
                    result = MessageBox.Show(message, Resources.GivingTask,
                        MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    // Cancelling the reset alert skips only this work; the rest of the selection
                    // is still processed.
                    if (result == MessageBoxResult.Cancel)
                    {
                        continue;
                    }
                }

                // Both checks must pass. GetResourceForTask also supplies the resource id that
                // CreateTaskAsync requires.
                if (CanRegiveGivenOtherUserTask(outerTasks, work) && GetResourceForTask(work, messageDictionary, out var resourceId))
                {
                    // A task that was given and can be started is started. If the current user is
                    // also its responsible resource, it is then taken to execution, but only if
                    // the start succeeded.
                    if (work.TaskWasGiven && work.TaskInfo.CanBeStarted)
                    {
                        if (!IsIniciatorCorrect(work, messageDictionary))
                        {
                            continue;
                        }

                        taskWasGived = await _taskService.StartTaskAsync(work.OuterTaskId.Value, GetRole(work));
                        if (work.TaskInfo.ResourceId == ResourceCache.CurrentUserId)
                        {
                            if (taskWasGived)
                            {
                                taskWasGived = await _taskService.TakeTaskToExecuteAsync(work.OuterTaskId.Value, GetRole(work));
                            }
                        }

                        // A failed start or take is reported as YouAreNotAuthor for this work.
                        if (!taskWasGived)
                        {
                            messageDictionary.AddWork(MessageDictionary.YouAreNotAuthor, work);
                        }
                        else
                        {
                            // Task data is re-read after a successful start, and the work's GuidId
                            // is mapped to the outer task id.
                            work.TaskInfo = await _taskService.GetTaskInfoAsync(work.OuterTaskId.Value);
                            await _outerTaskService.AddOuterTaskAsync(PlanInfo.Model, work.GuidId.ToString(), work.OuterTaskId.Value);
                        }
                    }
                    else if (!work.TaskWasGiven)
                    {
                        // A work with no given task gets a new one; taskCreated marks that the
                        // real start time must be restored below.
                        taskCreated = taskWasGived = await CreateTaskAsync(work, resourceId);
                    }
                    else if (work.TaskWasGiven && work.TaskInfo.CanBeStopped)
                    {
                        if (!IsIniciatorCorrect(work, messageDictionary))
                        {
                            continue;
                        }

                        // True only when no reset alert was shown. Example: a work with
                        // ComplitePercent 20 shows the alert, the user answers OK, so result is OK
                        // and the stop runs without a second dialog.
                        bool askQuestion = result == MessageBoxResult.Cancel;
                        if (await StopTaskAsync(work, askQuestion))
                        {
                            await _outerTaskService.RemoveOuterTaskAsync(PlanInfo.Model, work.GuidId.ToString());
                            taskCreated = taskWasGived = await CreateTaskAsync(work, resourceId);
                        }
                    }

                    // Any single success is enough to trigger the save after the loop.
                    anyTaskWasGived |= taskWasGived;
                    // Real data is cleared for every work that passed the checks, whichever branch
                    // ran.
                    await ClearFacts(work);
                    // Runs after ClearFacts. The RealStartTime that CreateTaskAsync set has just
                    // been wiped, so it is written again from the task's start time.
                    if (taskCreated)
                    {
                        work.RealStartTime = work.TaskInfo.StartTime;
                    }
                }
            }

            // Problems from all works are shown together, once, after the loop.
            if (messageDictionary.Count > 0)
            {
                messageDictionary.ShowMessage();
            }

            }
            finally
            {
                // The check-in runs before the save, so OnSaveAndUpdatePlanExecutedAsync runs with
                // the plan already checked in.
                _planService.CheckPlanIn(transaction);
            }
            if (anyTaskWasGived)
            {
                await OnSaveAndUpdatePlanExecutedAsync();
            }

            // Asks WPF to re-query CanExecute, because the given state of the selected works has
            // changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Сбросить фактические данные по работе.
        /// </summary>
        /// <param name="work">Работа.</param>
        /// <returns>Задача.</returns>
        private async Task ClearFacts(WorkViewModel work)
        {
            // The method contains no await, so it completes synchronously and callers get an
            // already finished task. Real effort and dates are reset to null and progress to zero.
            work.RealEffort = null;
            work.RealEndTime = null;
            work.RealStartTime = null;
            work.ComplitePercent = 0;
        }

        /// <summary>
        /// Передать объект на планирование/остановить объект в режиме планирования.
        /// </summary>
        private async Task OnGiveTaskToPlanningAsync()
        {
            bool anyTaskWasGived = false;
            MessageDictionary messageDictionary = new MessageDictionary();
            List<OuterTask> outerTasks = await _outerTaskService.GetOuterTasksAsync(PlanInfo.Model);
            Transaction transaction = CheckOutPlanForGiveTask();
            try
            {
            foreach (var planActivity in SelectedActivities.ToList())
            {
                // Reset for each work here, unlike in OnGiveTaskAsync, so a success on one work is
                // not carried to the next.
                var taskWasGived = false;
                WorkViewModel work = planActivity.GetDataSource<WorkViewModel>();
                if (CanRegiveGivenOtherUserTask(outerTasks, work) && GetResourceForTask(work, messageDictionary, out var resourceId))
                {
                    // Uses the work's own task data if it was given to planning; otherwise uses
                    // the linked planning work's data, which may be null.
                    TaskInfo taskInfo = work.TaskWasGivenToPlanning && work.TaskInfo != null ? work.TaskInfo : work.LinkedPlannigWork?.TaskInfo;
                    WorkViewModel givedTaskWork;
                    // задача доступна для старта в режиме планирования.
                    if (work.TaskWasGivenToPlanning && taskInfo != null && taskInfo.CanBeStarted)
                    {
                        // The planning task lives on the linked planning work when one exists,
                        // otherwise on the work itself.
                        givedTaskWork = work.HasLinkedPlannigWork ? work.LinkedPlannigWork : work;
                        if (!IsIniciatorCorrect(givedTaskWork, messageDictionary))
                        {
                            continue;
                        }

                        // если находится статусе проекта - просто создаем задачу.
                        if (givedTaskWork.TaskInfo.State == TaskStatus.DontHand)
                        {
                            // In the not-given state the old mapping for the source work is
                            // removed and a new planning task is created on the same planning
                            // work.
                            await _outerTaskService.RemoveOuterTaskAsync(PlanInfo.Model, work.GuidId.ToString());
                            taskWasGived = await CreateTaskAsync(givedTaskWork, resourceId, true);
                            if (taskWasGived)
                            {
                                // The link makes later revoke and re-give calls find the planning
                                // work through LinkedPlannigWork.
                                LinkWorksByTask(work, givedTaskWork);
                            }
                        }
                        else
                        {
                            // Any other startable state is sent back to completion using the
                            // planning task id.
                            taskWasGived = await _taskService.BackTaskToCompletionAsync(givedTaskWork.OuterTaskToPlanningId.Value, GetRole(givedTaskWork));
                            if (!taskWasGived)
                            {
                                messageDictionary.AddWork(MessageDictionary.YouAreNotAuthor, work);
                            }
                            else
                            {
                                givedTaskWork.TaskInfo = await _taskService.GetTaskInfoAsync(givedTaskWork.OuterTaskToPlanningId.Value);
                                await _outerTaskService.AddOuterTaskAsync(PlanInfo.Model, givedTaskWork.GuidId.ToString(), givedTaskWork.OuterTaskToPlanningId.Value);
                            }
                        }
                    }
                    else if (!work.TaskWasGivenToPlanning)
                    {
                        // The new planning work and its insertion are grouped in one undo
                        // transaction.
                        using (UndoTransaction undoTransaction = new UndoTransaction("Add child activity with task"))
                        {
                            // Creates the planning work that will carry the task. The task name
                            // comes from Resources.PlanningTask formatted with the source work's
                            // name.
                            givedTaskWork = GetNewTask(false, false);

                            // The planning work starts today at 08:00 local time with an
                            // eight-hour effort. For example, when run on any day, both start
                            // fields become that day at 08:00.
                            var time = DateTime.Today.AddHours(8);
                            givedTaskWork.TaskName = string.Format(Resources.PlanningTask, work.TaskName);
                            givedTaskWork.PreferredStartTime = time;
                            givedTaskWork.StartTime = time;
                            givedTaskWork.RequiredEffort = TimeSpan.FromHours(8);
                            // Resources and description are copied from the source work, so the
                            // planning task goes to the same performer with the same text.
                            givedTaskWork.Resources = work.Resources;
                            givedTaskWork.Description = work.Description;
                            // The work is placed under a planning summary task before the task is
                            // created for it.
                            InsertWorkBefore(givedTaskWork);
                            taskWasGived = await CreateTaskAsync(givedTaskWork, resourceId, true);
                            if (taskWasGived)
                            {
                                LinkWorksByTask(work, givedTaskWork);
                            }

                            // Set after the insertion whether or not task creation succeeded,
                            // because the new work is already in the plan.
                            _allowSave = true;
                        }
                    }
                    else if (work.TaskWasGivenToPlanning && taskInfo != null && taskInfo.CanBeStopped)
                    {
                        givedTaskWork = work.HasLinkedPlannigWork ? work.LinkedPlannigWork : work;
                        if (!IsIniciatorCorrect(givedTaskWork, messageDictionary))
                        {
                            continue;
                        }

                        if (await StopTaskAsync(givedTaskWork))
                        {
                            await _outerTaskService.RemoveOuterTaskAsync(PlanInfo.Model, givedTaskWork.GuidId.ToString());
                            // The name, start, effort, resources and description are reapplied
                            // exactly as for a new planning work before the task is created again.
                            var time = DateTime.Today.AddHours(8);
                            givedTaskWork.TaskName = string.Format(Resources.PlanningTask, work.TaskName);
                            givedTaskWork.PreferredStartTime = time;
                            givedTaskWork.StartTime = time;
                            givedTaskWork.RequiredEffort = TimeSpan.FromHours(8);
                            givedTaskWork.Resources = work.Resources;
                            givedTaskWork.Description = work.Description;
                            taskWasGived = await CreateTaskAsync(givedTaskWork, resourceId, true);
                            if (taskWasGived)
                            {
                                LinkWorksByTask(work, givedTaskWork);
                            }
                        }
                    }

                    anyTaskWasGived |= taskWasGived;
                    // Real data is cleared on the source work, not on the planning work.
                    await ClearFacts(work);
                }
            }

            if (messageDictionary.Count > 0)
            {
                messageDictionary.ShowMessage();
            }

            }
            finally
            {
                _planService.CheckPlanIn(transaction);
            }
            if (anyTaskWasGived)
            {
                await OnSaveAndUpdatePlanExecutedAsync();
            }

            CommandManager.InvalidateRequerySuggested();
        }

        private void InsertWorkBefore(WorkViewModel work)
        {
            // An editable planning summary task is reused if one exists; otherwise a new one is
            // created.
            if (TaskItems.Any(x => x.IsPlanningSummaryTask && !x.IsReadOnly))
            {
                OnAddToExistingPlanningSummaryTask(work);
            }
            else
            {
                OnAddToNewPlanningSummaryTask(work);
            }
        }

        private void OnAddToNewPlanningSummaryTask(WorkViewModel work)
        {
            WorkViewModel summaryWork;
            // Pushes are suppressed while the summary is built, so its setup is not recorded as
            // separate undo steps. OnAddPlanningSummaryTask then records one step for both works.
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                summaryWork = GetNewTask(true, false);
                summaryWork.TaskName = Resources.Planning;
                summaryWork.IsPlanningSummaryTask = true;
                summaryWork.PreferredStartTime = work.StartTime;
                summaryWork.StartTime = work.StartTime;
            }
            finally
            {
                // Resetting in finally keeps undo recording from staying off if the setup throws.
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }

            OnAddPlanningSummaryTask(summaryWork, work);
        }

        private void OnAddToExistingPlanningSummaryTask(WorkViewModel work)
        {
            // The undo entry deletes the added work again through OnDeleteItemsAsync.
            UndoRedoManager.UndoRedoManager.Instance().Push(
                UndoRedoHelper.GetRedoActionForAsync<List<WorkViewModel>>(x => OnDeleteItemsAsync(x, false)),
                new List<WorkViewModel>()
                {
                    work
                },
                "");
            // The steps after the recorded entry run with pushes suppressed, so undo removes the
            // work in one step.
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                UpdateResourcesPool(work);
                this.CallEvent(AddToSummaryPlanningTaskEvent, work);
                UpdateSortOrderForShowingSummaryTaskMode();
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        private void OnAddPlanningSummaryTask(WorkViewModel summaryWork, WorkViewModel childWork)
        {
            // One undo entry removes both the new summary and its child.
            UndoRedoManager.UndoRedoManager.Instance().Push(
                UndoRedoHelper.GetRedoActionForAsync<List<WorkViewModel>>(x => OnDeleteItemsAsync(x, false)),
                new List<WorkViewModel>()
                {
                    summaryWork, childWork
                },
                "");
            UpdateResourcesPool(summaryWork);
            UpdateResourcesPool(childWork);
            // The summary is announced before the child is inserted under it with
            // InsertAsChildEvent.
            this.CallEvent(AddSummaryPlanningTaskEvent, summaryWork);
            this.CallEvent(InsertAsChildEvent, new InsertChildWorkEventArg(summaryWork, childWork, true));
            // The sort order is refreshed after both works are added.
            UpdateSortOrderForShowingSummaryTaskMode();
        }

        private void LinkWorksByTask(WorkViewModel planningWork, WorkViewModel givedWorkViewModel)
        {
            // The link is stored on the source work only. Callers read it back through
            // LinkedPlannigWork and HasLinkedPlannigWork.
            planningWork.LinkedPlannigWork = givedWorkViewModel;
        }

        /// <summary>
        /// Выдать ресурсу работы права, необходимые для её декомпозиции.
        /// </summary>
        /// <param name="work">Работа.</param>
        private static void SetWorkDecompositionRights(WorkViewModel work)
        {
            // Only the first rights entry for the work's resource is examined and updated. When
            // that entry already allows decomposition, the method returns before
            // UpdateRealAccessLevel.
            UserRight workUserRule = work.UserRights.FirstOrDefault(rights => rights.UserId == work.Resource.ResourceId);

            // With no existing entry, the resource gets decomposition access on the work. It also gets
            // read access on the parent plan, but only if it cannot already read it.
            if (workUserRule == null)
            {
                // Добавляется необходимый уровень доступа
                work.UserRights.Add(new UserRight(work.Resource, AccessLevel.ReadDecompose));
                // Сам план должен быть прочитан
                if (!work.ParentPlan.CanReadBy(work.Resource.ResourceId))
                {
                    // The read right is added to the plan model's rights list, not to the work's.
                    work.ParentPlan.Model.UserRights.Add(new UserRight(work.Resource, AccessLevel.Read));
                }
            }
            else
            {
                // Если уже можно разбивать, то не переписываются права
                if (work.CanDecomposedBy(work.Resource.ResourceId))
                    return;
                    
                // Обновляется необходимый уровень доступа
                workUserRule.Access = AccessLevel.ReadDecompose;
            }

            // Обновляет уровнь доступности Работы
            work.UpdateRealAccessLevel();
        }


        /// <summary>
        /// Отменить задачи, выданные на планирование.
        /// </summary>
        private async Task OnRevokeTasksToPlanningAsync()
        {
            Transaction transaction = CheckOutPlanForGiveTask();
            try
            {
            // Iterates the live selection without a snapshot, unlike the give commands.
            foreach (var planActivity in SelectedActivities)
            {
                WorkViewModel currentWork = planActivity.GetDataSource<WorkViewModel>();
                // The linked planning work holds the planning task when it exists, so it is
                // checked first.
                var work = currentWork.LinkedPlannigWork ?? currentWork;
                if (work.OuterTaskToPlanningId.HasValue)
                {
                    // Task data is read fresh from the service rather than taken from the work.
                    TaskInfo taskInfo = await _taskService.GetTaskInfoAsync(work.OuterTaskToPlanningId.Value);
                    if (taskInfo != null)
                    {
                        // Only a stoppable task is revoked. In every case the work's task data is
                        // refreshed and written to the database.
                        if (taskInfo.CanBeStopped)
                        {
                            await RevokeTaskAsync(taskInfo);
                        }

                        // Re-read after the revoke so the work stores the task's new state.
                        work.TaskInfo = await _taskService.GetTaskInfoAsync(work.OuterTaskToPlanningId.Value);
                        await UpdateTaskInDataBaseAsync(work);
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
        /// Отменить выданные задачи.
        /// </summary>
        private async Task OnRevokeTasksAsync()
        {
            Transaction transaction = CheckOutPlanForGiveTask();
            try
            {
            // Same flow as the planning revoke, but it uses the ordinary outer task id of the
            // selected work itself.
            foreach (var planActivity in SelectedActivities)
            {
                var work = planActivity.GetDataSource<WorkViewModel>();
                if (work.OuterTaskId.HasValue)
                {
                    TaskInfo taskInfo = await _taskService.GetTaskInfoAsync(work.OuterTaskId.Value);
                    if (taskInfo != null)
                    {
                        if (taskInfo.CanBeStopped)
                        {
                            await RevokeTaskAsync(taskInfo);
                        }

                        work.TaskInfo = await _taskService.GetTaskInfoAsync(work.OuterTaskId.Value);
                        await UpdateTaskInDataBaseAsync(work);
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
        /// Запись в выданную работу бизнес-идентификатора текущего пользователя
        /// </summary>
        /// <param name="work"></param>
        private void SetCurrentUserAsIniciator(WorkViewModel work)
        {
            // The current user replaces a missing initiator or a different one.
            if (work.Iniciator == null || work.Iniciator.ResourceId != ResourceCache.CurrentUserId)
            {
                work.Iniciator = ResourceCache.CurrentUser;
            }
        }

        /// <summary>
        /// Проверка инициатора выдачи работы на валидность.
        /// </summary>
        /// <param name="work"></param>
        /// <param name="messageDictionary"></param>
        /// <returns></returns>
        private static bool IsIniciatorCorrect(WorkViewModel work, MessageDictionary messageDictionary)
        {
            // A missing initiator or one that is not the current user is recorded as
            // WrongIniciator, and the work is skipped.
            if (work.Iniciator == null || !ResourceCache.IsCurrentUser(work.Iniciator))
            {
                messageDictionary.AddWork(MessageDictionary.WrongIniciator, work);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Остановить задачу.
        /// </summary>
        /// <param name="work">Работа.</param>
        /// <param name="askQuestion">Спрашивать пользователя о расторжении работы.</param>
        /// <returns>Остановлена ли работа.</returns>
        private async Task<bool> StopTaskAsync(WorkViewModel work, bool askQuestion = true)
        {
            bool wasStopped = false;
            // Short-circuit: the confirmation dialog is shown only when askQuestion is true.
            if (!askQuestion ||
                MessageBox.Show(string.Format(Resources.ContinueStopTask, work.TaskName), Resources.ChangeTask,
                    MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
            {
                // Read before the revoke, because both outer ids are cleared further down.
                Id? outerTaskId = work.GetOuterTaskId();
                if (await RevokeTaskAsync(work.TaskInfo))
                {
                    TaskInfo alreadyGivedTask =
                        _allGivenTaskForCurrentUser?.FirstOrDefault(t => t.Id == outerTaskId.Value);
                    if (alreadyGivedTask != null)
                    {
                        // The cached copy among the current user's given tasks is moved back to
                        // the not-given status, so it reflects the stop without a reload.
                        alreadyGivedTask.State = TaskStatus.DontHand;
                    }

                    // An empty TaskInfo and cleared ids leave the work with no link to the stopped
                    // task.
                    work.TaskInfo = new TaskInfo();
                    work.OuterTaskId = null;
                    work.OuterTaskToPlanningId = null;
                    wasStopped = true;
                }
            }

            return wasStopped;
        }

        private async Task<bool> RevokeTaskAsync(TaskInfo task)
        {
            // The stop request carries the current user's role for this task, as computed by
            // GetRole.
            bool result = await _taskService.StopTaskAsync(task.Id, GetRole(task));
            if (!result)
            {
                // The user is warned, and false lets callers skip the follow-up steps.
                MessageBox.Show(Resources.UnableStopTask, $"{Resources.Warning}.",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return result;
        }

        /// <summary>
        /// Создать новую задачу.
        /// </summary>
        /// <param name="work">Работа.</param>
        /// <returns>Выдана ли задача.</returns>
        private async Task<bool> CreateTaskAsync(WorkViewModel work, ResourceId? resourceId, bool toPlanning = false)
        {
            // A task cannot be given without a performer, so a missing id throws instead of
            // returning false.
            if (resourceId == null)
            {
                throw new Exception(Resources.TryIssueTaskWithoutResource);
            }

            // Сначала указывается имя плана потом имя задачи
            string taskName = GetGivenTaskName(work);

            // Done before giving, so that later IsIniciatorCorrect checks on this work pass for
            // the current user.
            SetCurrentUserAsIniciator(work);

            // Attachment ids come from the attached documents; with no documents the list starts
            // empty.
            List<Id> attachments = work.AttachedDocuments?.Select(document => document.Id).ToList() ??
                                     new List<Id>();
            // Если работа в руте, первый документ в прикреплениях - паспорт проекта
            if (work.ParentProjectId != null && !attachments.Contains(work.ParentProjectId.Value))
            {
                // The parent project id is put first, and only when it is not already in the list.
                attachments.Insert(0, work.ParentProjectId.Value);
            }
            // An empty list is passed to the service as null.
            if (attachments.Count == 0)
            {
                attachments = null;
            }
            TaskInfo task = await _taskService.GiveTaskAsync(taskName, work.Description, resourceId.Value, work.EndTime,
                attachments, work.Effort, PlanInfo.TaskReportType, work.ParentPlan.Model.SaveId, work.GuidId, PlanInfo.Project?.Id);

            // A failed give leaves the work unchanged.
            if (task == null)
            {
                return false;
            }

            // A planning task's id goes to OuterTaskToPlanningId and the ordinary id is cleared.
            // An empty description is replaced with NeedDecomposeString, both on the work and on
            // the remote task.
            if (toPlanning)
            {
                work.OuterTaskId = null;
                work.OuterTaskToPlanningId = task.Id;
                if (string.IsNullOrWhiteSpace(work.Description))
                {
                    work.Description = Resources.NeedDecomposeString;
                    await _taskService.SetTaskDescriptionAsync(
                        work.OuterTaskToPlanningId.Value,
                        Resources.NeedDecomposeString);
                }

                // The returned task data gets the final description locally, without another read.
                task.Text = work.Description;
            }
            else
            {
                // An ordinary task's id goes to OuterTaskId and any planning id is cleared.
                work.OuterTaskId = task.Id;
                work.OuterTaskToPlanningId = null;
            }

            work.TaskInfo = task;
            work.RealStartTime = work.TaskInfo.StartTime;

            // Keeps the current user's given-task cache in step, then maps the work's GuidId to
            // the new task id.
            UpdateCurrentUserGivenTasksCollection(work.TaskInfo);
            await _outerTaskService.AddOuterTaskAsync(PlanInfo.Model, work.GuidId.ToString(), task.Id);
            return true;
        }

        /// <summary>
        /// Получить имя выданной задачи (включая имя плана).
        /// </summary>
        /// <returns>Имя задачи.</returns>
        private string GetGivenTaskName(WorkViewModel work)
        {
            // With a plan name the result is, for example, "Design [Plan A]"; without one it is
            // just the work name.
            return PlanInfo.PlanName == null ? work.TaskName : $"{work.TaskName} [{PlanInfo.PlanName}]";
        }

        /// <summary>
        /// Получить ресурс для выдачи задачи.
        /// </summary>
        /// <param name="work">Работа.</param>
        /// <param name="messageDictionary">Сообщения в случае ошибки.</param>
        /// <param name="resourceId">Полученный ResourceId.</param>
        /// <returns>Признак тогог, что получилось найти ресурс для выдачи задачи.</returns>
        private static bool GetResourceForTask(WorkViewModel work, MessageDictionary messageDictionary, out ResourceId? resourceId)
        {
            resourceId = null;
            // A work with no resource text is rejected with MissResource.
            if (string.IsNullOrEmpty(work.Resources))
            {
                messageDictionary.AddWork(MessageDictionary.MissResource, work);
                return false;
            }

            if (work.Resource != null)
            {
                // Company groups and positions cannot receive tasks. A department receives the
                // task through its chief, and only if it has child resources and a chief id.
                switch (work.Resource.ResourceRole)
                {
                    case ResourceRole.GroupCompany:
                        messageDictionary.AddWork(MessageDictionary.WrongResourceCompany, work);
                        return false;
                    case ResourceRole.Position:
                        messageDictionary.AddWork(MessageDictionary.WrongResourcePost, work);
                        return false;
                    case ResourceRole.Department:
                        if (!work.Resource.HasChild)
                        {
                            messageDictionary.AddWork(MessageDictionary.MissDepartmentEmployee, work);
                            return false;
                        }

                        resourceId = work.Resource.ChiefId;
                        if (resourceId == null)
                        {
                            messageDictionary.AddWork(MessageDictionary.MissLeader, work);
                            return false;
                        }

                        return true;
                }
            }

            // Any other resource, or no resolved Resource object, falls through to the parsed
            // resource text, and the key of its first entry is used.
            var resourcesUsageList = Helper.ResourcesUsageList(work.Resources);
            resourceId = resourcesUsageList.First().Key;
            return true;
        }

        #endregion
        #endregion
    }
}
