/*
 * Exposes the plan view's Gantt commands and the state properties their enabling checks and
 * bindings read. Each command is built by _commandsFactory on first access and cached in a backing
 * field, so all bindings share one instance. Editability is layered: IsEditableBase checks
 * template permission and plan state, IsEditable adds the modify and approval checks, and
 * IsPartialEditable chooses between them once. Changes that can be undone push an inverse action
 * onto the UndoRedoManager singleton, then set IgnorePush so the changes they cause are not
 * recorded, clearing it in a finally block. Display toggles store their value on PlanInfo or a
 * field, raise OnPropertyChanged, and pass the change on to GanttModel or ProgressBar when those
 * exist.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Async;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.GanttControl.Extensions;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.UndoRedoManager;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Application.ViewModel.Reports;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonServices;
using Elvedex.SYRELIN.Controls.Models;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Controls.Scheduling;

// ReSharper disable once CheckNamespace

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Класс представляющий собой прослойку между Gantt и представлением
    /// </summary>
    public partial class PlanViewModel : NavigationTargetViewModel
    {
        /// <summary>
        /// The async relay command pairs OnFinishTaskToPlanningAsync with CanFinishTaskToPlanning
        /// and is identified by the type's full name plus the property name.
        /// </summary>
        public CommandViewModel FinishTaskToPlanningCommand =>
            _finishTaskToPlanningCommand ??
            (_finishTaskToPlanningCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(
                OnFinishTaskToPlanningAsync, CanFinishTaskToPlanning, GetType().FullName,
                nameof(FinishTaskToPlanningCommand)), Resources.FinishTaskToPlanning, "ReadyTaskToPlanning"));

        /// <summary>
        /// Uses the same CanConfirmOnBackTaskToPlanning predicate as
        /// ConfirmFinishedTaskToPlanningStatusCommand, so the two commands are always enabled or
        /// disabled together; the last argument is a second resource string passed after the icon
        /// name.
        /// </summary>
        public CommandViewModel BackTaskToPlanningToCompletionCommand =>
            _backTaskToPlanningToCompetionCommand ??
            (_backTaskToPlanningToCompetionCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(
                OnBackTaskToPlanningToCompletionAsync, CanConfirmOnBackTaskToPlanning, GetType().FullName,
                nameof(BackTaskToPlanningToCompletionCommand)), Resources.BackToCompletion, "BackTaskToCompletionToPlanning",
                Resources.BackTaskToPlanningToCompletion));

        /// <summary>
        /// Same enabling predicate as BackTaskToPlanningToCompletionCommand, but runs the
        /// confirmation handler.
        /// </summary>
        public CommandViewModel ConfirmFinishedTaskToPlanningStatusCommand =>
            _comfirmFinishedTaskToPlanningStatusCommand ??
            (_comfirmFinishedTaskToPlanningStatusCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(
                OnConfirmFinishedTaskToPlanningStatusAsync,
                CanConfirmOnBackTaskToPlanning, GetType().FullName,
                nameof(ConfirmFinishedTaskToPlanningStatusCommand)), Resources.ConfirmFinished, "FinishTaskToPlanning",
                Resources.ConfirmFinishedTaskToPlanning));

        /// <summary>
        /// Enabled by CanRevokeTasksToPlanning.
        /// </summary>
        public CommandViewModel RevokeTaskToPlanningCommand =>
            _revokeTaskToPlanningCommand ??
            (_revokeTaskToPlanningCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(
                OnRevokeTasksToPlanningAsync, CanRevokeTasksToPlanning, GetType().FullName,
                nameof(RevokeTaskToPlanningCommand)), Resources.RevokeTaskToPlanning, "StopTaskToPlanning"));

        /// <summary>
        /// Synchronous command on the Space key; it needs a selected activity and is disabled in
        /// print mode.
        /// </summary>
        public CommandViewModel SelectTaskOnChartCommand =>
            _selectTaskOnChartCommand ??
            (_selectTaskOnChartCommand = new CommandViewModel(
                _commandsFactory.CreateRelayCommand(param => ExecuteSelectTaskOnChart(),
                    param => SelectedActivity != null && !IsInPrintMode),
                Resources.GoToStartOfWork, shortCut: "Space"));

        /// <summary>
        /// Enabled only while TaskItems has at least one element; an empty plan gives nothing to
        /// fit.
        /// </summary>
        public CommandViewModel ScaleToFitCommand => _scaleToFitCommand ??
                                                     (_scaleToFitCommand = new CommandViewModel(
                                                          _commandsFactory.CreateAsyncRelayCommand(
                                                              OnExecuteScaleToFitCommand,
                                                              () => TaskItems.Any(), GetType().FullName,
                                                              nameof(ScaleToFitCommand)),
                                                          Resources.Scale));

        /// <summary>
        /// The display name and icon given here are only initial values, because
        /// CanSwitchTypeExecute rewrites both each time the enabling state is queried.
        /// </summary>
        public CommandViewModel SwitchTaskType => 
            _switchTaskType ??
            (_switchTaskType = new CommandViewModel(
                _commandsFactory.CreateRelayCommand(
                    param => OnExecuteSwitchTaskType(),
                    param => CanSwitchTypeExecute()),
                Resources.SwitchToStage, iconPath: "ChangeOnTask"));

        /// <summary>
        /// Toggles IsStage on each given activity, or on SelectedActivities when called with null.
        /// Because toggling twice restores the original state, the undo action is simply this same
        /// method on the same activities.
        /// </summary>
        private void OnExecuteSwitchTaskType(IList<IPlanActivity> selectedActivities = null)
        {
            selectedActivities = selectedActivities ?? SelectedActivities;
            // On replay, the method gets a new list built from the stored activities, so it never
            // falls back to the selection that is current at replay time.
            UndoRedoManager.UndoRedoManager.Instance().Push(x => OnExecuteSwitchTaskType(new List<IPlanActivity>(x.Activities)),
                new { Activities = selectedActivities });

            try
            {
                // IgnorePush keeps pushes raised by the IsStage changes from becoming separate
                // undo steps; the finally block clears it even when a setter throws.
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                foreach (var selectedActivity in selectedActivities)
                {
                    selectedActivity.GetDataSource().IsStage = !selectedActivity.GetDataSource().IsStage;
                }
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        /// <summary>
        /// Enabling check with a side effect on the command's text and icon. It returns true only
        /// for a non-empty selection where every work has a non-zero TaskID, is not read-only, and
        /// all are stages or all are not. A mixed selection, an empty selection, or print mode
        /// returns false and resets the text to the default.
        /// </summary>
        private bool CanSwitchTypeExecute()
        {
            if (IsInPrintMode)
            {
                UpdateSwitchTaskTypeCommandText();
                return false;
            }
            if (SelectedActivities != null && SelectedActivities.Count > 0)
            {
                var activities = SelectedActivities.Select(act => act.GetDataSource<WorkViewModel>()).ToList();
                // TaskID 0 is what IsSelectedActivityProjectTask tests for, so a selection
                // containing that work fails both checks.
                bool isStage = activities.All(work => work.TaskID != 0 && work.IsStage && !work.IsReadOnly);
                // The second All checks the opposite uniform case; for example, two tasks plus one
                // stage fails both checks, so the command is disabled.
                if (isStage || activities.All(work => work.TaskID != 0 && !work.IsStage && !work.IsReadOnly))
                {
                    UpdateSwitchTaskTypeCommandText(isStage);
                    return true;
                }
            }
            UpdateSwitchTaskTypeCommandText();
            return false;
        }

        /// <summary>
        /// With isStage true the command offers "switch to task" with the ChangeOnStage icon
        /// swapped out for ChangeOnTask. In every other case, including each disabled case, it
        /// offers "switch to stage".
        /// </summary>
        private void UpdateSwitchTaskTypeCommandText(bool isStage = false)
        {
            SwitchTaskType.SetDisplayName(isStage ? Resources.SwitchToTask : Resources.SwitchToStage);
            SwitchTaskType.ImagePath = isStage ? "ChangeOnTask" : "ChangeOnStage";
        }

        /// <summary>
        /// Fits the plan into the chart. The time per chart pixel is set to 1.2 × plan duration ÷
        /// VisibleArea(), so the plan fills about 1/1.2 of the visible width. Example: a 100-day
        /// plan with VisibleArea() = 1000 gives 0.12 days per pixel.
        /// </summary>
        private async Task OnExecuteScaleToFitCommand()
        {
            var plan = GC.GanttModel.ProjectActivity;
            var currentLength = plan.End - plan.Start;
            // The cast to long truncates any fractional tick.
            var newChartPixelLength = TimeSpan.FromTicks((long)(1.2 * currentLength.Ticks / GC.VisibleArea()));
            //Без этой задержки GC не успевает правильно перемасштабировать. Проверяется быстродействием хост машины.
            GC.UpdateChartPixelLength(newChartPixelLength);
            // The sleep runs on a thread-pool thread, so the UI thread is free during the wait.
            await Task.Run(() => Thread.Sleep((200)));
            // Passes Guid.Empty when nothing is selected.
            GC.SelectTaskByGuid(SelectedActivity?.GetDataSource().GuidId ?? Guid.Empty); //восстанавливаем выбор работы
            GC.ScrollToPlanStart();
        }

        /// <summary>
        /// Always enabled; its display name is empty, so only the icon and the Ctrl+A shortcut
        /// identify it.
        /// </summary>
        public CommandViewModel SelectAllCommand =>
            _selectAllCommand ?? (_selectAllCommand = new CommandViewModel(
                _commandsFactory.CreateRelayCommand(
                    param => SelectAllActivities(),
                    param => true),
                string.Empty, iconPath: "SelectAll", shortCut: "Ctrl+A"));

        /// <summary>
        /// Copy is a synchronous relay command, while paste and cut below are async.
        /// </summary>
        public CommandViewModel CopyCommand =>
            _copyCommand ?? (_copyCommand = new CommandViewModel(
                _commandsFactory.CreateRelayCommand(
                    param => OnExecuteCopyCommand(),
                    param => CanExecuteCopyCommand()),
                Resources.Copy1, iconPath: "Copy", shortCut: "Ctrl+C"));

        /// <summary>
        /// Execution goes through PrepareToPaste, guarded by CanExecutePastCommand.
        /// </summary>
        public CommandViewModel PasteCommand =>
            _pastCommand ?? (_pastCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(
                PrepareToPaste, CanExecutePastCommand, GetType().FullName, nameof(PasteCommand)),
                                                                 Resources.Paste, iconPath: "Paste", shortCut: "Ctrl+V"));

        public CommandViewModel CutCommand =>
            _cutCommand ?? (_cutCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(
                                                                   ExecuteCutCommandAsync,
                                                                   CanExecuteCutCommand, GetType().FullName,
                                                                   nameof(CutCommand)),
                                                               Resources.Cut, iconPath: "Cut", shortCut: "Ctrl+X"));

        /// <summary>
        /// The caption is chosen by ResourceHelper.PlanToProject from the plan-list and network
        /// resource strings.
        /// </summary>
        public CommandViewModel ProjectListCommand =>
            _projectListCommand ??
            (_projectListCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnNavigateBackAsync,
                GetType().FullName,
                nameof(ProjectListCommand)),
                                                        ResourceHelper.PlanToProject(Resources.ReturnToPlanList,
                                                                                     Resources
                                                                                         .ReturnToPlanListNetwork)));

        /// <summary>
        /// Enabled while IsEditable is true; reading IsEditable can also refresh the calculate
        /// commands (see its getter).
        /// </summary>
        public CommandViewModel ShowActiveUserCommand => _showActiveUserCommand ??
                                                         (_showActiveUserCommand =
                                                              new CommandViewModel(
                                                                  _commandsFactory.CreateAsyncRelayCommand(
                                                                      ShowActiveUserAsync,
                                                                      () => IsEditable, GetType().FullName,
                                                                      nameof(ShowActiveUserCommand)),
                                                                  Resources.CurrentUsersHeader,
                                                                  iconPath: "Users"));

        /// <summary>
        /// Builds a new, uncached command on each call. The caption and icon name both come from
        /// the number, e.g. 50 gives "50 %" and icon "50Percent".
        /// </summary>
        private CommandViewModel CreatePercentCommand(double percent)
        {
            return new CommandViewModel(
                _commandsFactory.CreateRelayCommand(
                    param => OnSetPercent(percent),
                    param => CanSetPercent()),
                $"{percent} %", iconPath: $"{percent}Percent");
        }

        /// <summary>
        /// Toggle state whose show and hide handlers are SetShowChat and SetHideChat, with ShowChat
        /// as the current value.
        /// </summary>
        public StateViewModel ShowChatCommand => _showChatCommand ?? (_showChatCommand = new StateViewModel(Resources.Correspondence,
                                                                          SetShowChat,
                                                                          SetHideChat, ShowChat,
                                                                          nameof(ShowChat),
                                                                          Resources.Correspondence));

        public ObservableCollection<ShortPlanViewModel> ShowedPlans { get; }

        /// <summary>
        /// Permisson for read/edit custom fields
        /// </summary>
        public bool AdditionallyTabVisible => true;

        public bool IsApproved => PlanInfo.IsApproved;

        /// <summary>
        /// The last computed IsEditable result, kept so the getter can detect a change.
        /// </summary>
        private bool _isEditable = false; //Для обновления данных в команде

        /// <summary>
        /// Recomputed on every read: base editability, PlanInfo.CanBeModified and not approved.
        /// When the result differs from the cached one, it is stored and the auto and manual
        /// calculate commands re-evaluate their enabling. Those commands therefore only follow
        /// editability changes when something reads this property.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                var localIsEditable = IsEditableBase && PlanInfo.CanBeModified && !IsApproved;
                if (_isEditable != localIsEditable)
                {
                    _isEditable = localIsEditable;
                    AutoCalculateCommand.UpdateEnablingState();
                    ManualCalculateCommand.UpdateEnablingState();
                }
                return _isEditable;
            }
        }



        /// <summary>
        /// In the Templates navigation state, the templates permission must allow editing; in any
        /// other state only PlanInfo.IsEditableByPlanState decides.
        /// </summary>
        public bool IsEditableBase
        {
            get 
            {
                if (_navigationState == PlanListNavigationState.Templates)
                {
                    if (!_templatesPermission.CanEditTemplates)
                        return false;
                }

                return PlanInfo.IsEditableByPlanState; 
            }
        }

        public bool IsTemplate => PlanInfo.Model.State == PlanState.Template;

        /// <summary>
        /// True only for a non-template plan with the chat shown.
        /// </summary>
        public bool IsNotShowTemplateChat => !IsTemplate && ShowChat;

        public bool IsArchived => PlanInfo.Model.State == PlanState.Archived;

        public bool IsDeleted => PlanInfo.IsDeleted;

        /// <summary>
        /// True only when the state is neither Template nor Archived and the plan is not deleted.
        /// </summary>
        public bool IsPlan => !IsTemplate && !IsArchived && !IsDeleted;

        public bool IsLayoutsVisible => false;

        public IProgressBar ProgressBar { get; set; }

        public IGanttScheduleSetter GanttScheduleManager { get; set; }

        public ShortPlanViewModel PlanInfo { get; protected set; }

        public ResourceId PlanAuthorId => PlanInfo.Model.AutorId;

        public CancellableLongUpdatingValue<bool> ShowProjectTask { get; }

        /// <summary>
        /// Records an undo step holding the current value, then applies the new value and shows or
        /// hides the project task. The token is not used here.
        /// </summary>
        private async Task SetShowProjectTaskAsync(bool value, IValueSetter<bool> valueSetter, CancellationToken token)
        {
            try
            {
                // ShowProjectTask.Value is read here, before SetValueAndNotify changes it, so the
                // undo step stores the previous value.
                UndoRedoManager.UndoRedoManager.Instance().Push(UndoRedoShowProjectTaskAsync(), ShowProjectTask.Value);
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                valueSetter.SetValueAndNotify(value);
                if (value)
                    await DisplayProjectTaskAsync();
                else
                    await HideProjectTaskAsync();
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        /// <summary>
        /// Undo operation that sends a stored bool back through ShowProjectTask.UpdateValueAsync,
        /// which runs SetShowProjectTaskAsync again.
        /// </summary>
        private UndoRedoOperation<bool> UndoRedoShowProjectTaskAsync()
        {
            return UndoRedoHelper.GetRedoActionForAsync<bool>(x => ShowProjectTask.UpdateValueAsync(x));
        }

        public ObservableCollection<WorkViewModel> TaskItems { get; set; }

        public ObservableCollection<PlanCustomFieldViewModel> PlanCustomFields { get; set; }

        /// <summary>
        /// Resources from navigation tree.
        /// </summary>
        public List<ResourceViewModel> ProjectResources => _projectResources;

        /// <summary>
        /// Filtering Resources From Calendar or from Common list 
        /// </summary>
        private void UpdateFilteredResources()
        {
            // When the calendar uses a resources pool, the list keeps only allowed resources that
            // have a schedule in the plan calendar and pass CanAddResourceFromPool. Otherwise it
            // is the whole allowed tree. Before GanttModel exists, the result is only stored in
            // _filteredResources.
            if (PlanInfo.Calendar.UseResourcesPool)
            {
                // Each allowed resource is matched against the calendar's schedules by ResourceId.
                var resourcesPools = ResourceCache.AllowedResourcesList.Where(
                                                       r => PlanInfo.Calendar.ResourceShedules.Any(
                                                                rs => rs.ResourceId == r.ResourceId))
                                                  .ToList();

                _filteredResources = resourcesPools.Where(CanAddResourceFromPool).ToList();
            }
            else
            {
                _filteredResources = ResourceCache.AllowedResourcesTree;
            }

            if (GanttModel != null)
            {
                GanttModel.FilteredResources = FilteredResources;
            }
        }

        /// <summary>
        /// Removes every decomposition right from each task, including duplicates. The loop
        /// searches again after each removal rather than removing inside an enumeration of the same
        /// list.
        /// </summary>
        private void RemoveDecompositionRights()
        {
            foreach (var taskItem in TaskItems)
            {
                var rightDeleteDecomposition = taskItem.UserRights.FirstOrDefault(ur => ur.Access == AccessLevel.ReadDecompose);
                while (rightDeleteDecomposition != null)
                {
                    taskItem.UserRights.Remove(rightDeleteDecomposition);
                    rightDeleteDecomposition = taskItem.UserRights.FirstOrDefault(ur => ur.Access == AccessLevel.ReadDecompose);
                }
            }
        }

        /// <summary>
        /// Linearize Function
        /// </summary>
        private List<Resource> LinearizeResourcePool(List<Resource> poolResources)
        {
            var resultResources = new List<Resource>();
            resultResources.AddRange(poolResources);
            foreach (var child in poolResources)
            {
                if (child.HasChild)
                {
                    var delinearized = LinearizeResourcePool(child.Resources);
                    resultResources.AddRange(delinearized);
                }
            }

            return resultResources;
        }

        public List<Resource> FilteredResources => _filteredResources;

        public IGanttsSynchronizer GanttsSynchronizer { get; set; }

        public IGanttScrollViewSetter GannGanttScrollViewSetter { get; set; }

        /// <summary>
        /// Stored on PlanInfo rather than in this class.
        /// </summary>
        public bool ShowProgress
        {
            get { return PlanInfo.ShowProgress; }
            set
            {
                PlanInfo.ShowProgress = value;
                OnPropertyChanged(nameof(ShowProgress));
            }
        }

        public CancellableLongUpdatingValue<bool> ShowAllResourcesLoads { get; }

        /// <summary>
        /// The new value is shown at once. Turning it on waits for any running
        /// _refreshResourcesTask before loading. If cancellation was requested, the finally block
        /// restores the old value, even when loading throws. Turning it off runs synchronously.
        /// </summary>
        private async Task SetShowAllResourcesLoadsAsync(bool newValue, IValueSetter<bool> setter,
            CancellationToken token)
        {
            setter.SetValueAndNotify(newValue);
            if (newValue)
            {
                try
                {
                    if (_refreshResourcesTask != null)
                        await _refreshResourcesTask;
                    await OnShowAllResourcesLoadsAsync(token);
                }
                finally
                {
                    // Reverts the visible value so a cancelled load does not leave the toggle on.
                    if (token.IsCancellationRequested)
                        setter.SetValueAndNotify(setter.GetOldvalue());
                }
            }
            else
            {
                OnHideAllResourcesLoads();
            }
        }

        public ResourcesLoadViewModel ResourceModel
        {
            get => _resourceModel;
            private set
            {
                _resourceModel = value;
                OnPropertyChanged(nameof(ResourceModel));
            }
        }

        public bool ShowCompletedWork
        {
            get { return PlanInfo.ShowCompletedWork; }
            set
            {
                PlanInfo.ShowCompletedWork = value;
                OnPropertyChanged(nameof(ShowCompletedWork));
            }
        }

        public bool ShowPlanGantt
        {
            get { return _showPlanGantt; }
            set
            {
                _showPlanGantt = value;
                OnPropertyChanged(nameof(ShowPlanGantt));
            }
        }

        public bool ShowPreviousWorkPosition
        {
            get { return _showPreviousWorkPosition; }
            set
            {
                _showPreviousWorkPosition = value;
                OnPropertyChanged(nameof(ShowPreviousWorkPosition));
            }
        }

        /// <summary>
        /// Passes the state to GanttModel when it exists; before that, only the field is set.
        /// </summary>
        public bool ShowCriticalPath
        {
            get { return _showCriticalPath; }
            set
            {
                _showCriticalPath = value;
                GanttModel?.ShowCriticalActivities(_showCriticalPath);
                OnPropertyChanged(nameof(ShowCriticalPath));
            }
        }

        /// <summary>
        /// Acts only on a real change, so assigning true twice shows the progress bar once; no
        /// property change is raised.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (_isBusy == value)
                    return;
                _isBusy = value;
                if (_isBusy)
                    ProgressBar?.ShowProgressBar();
                else
                    ProgressBar?.HideProgressBar();
            }
        }

        /// <summary>
        /// Determines is has partial editable tasks.
        /// Full editing when no partial editable.
        /// </summary>
        public bool IsPartialEditable
        {
            // Computed on the first read and cached in _isPartialEditable, so later changes to
            // tasks or editability are not reflected while the cache holds a value. If any top
            // task can be modified, it uses IsEditableBase, which ignores approval and
            // PlanInfo.CanBeModified; otherwise it uses the full IsEditable.
            get
            {
                if (!_isPartialEditable.HasValue)
                {
                    _isPartialEditable = TopTaskItems.Any(task => task.CanBeModified)
                                             ? IsEditableBase
                                             : IsEditable;
                }

                return _isPartialEditable.Value;
            }
        }

        public bool IsInPrintMode
        {
            get { return _isInPrintMode; }
            set
            {
                // Entering print mode sets IsOptionCommandsNotEmpty to null and shows the option
                // commands; leaving sets it to false and hides them.
                _isInPrintMode = value;
                if (_isInPrintMode)
                {
                    IsOptionCommandsNotEmpty = null;
                    IsOptionCommandsShown = true;
                }
                else
                {
                    IsOptionCommandsNotEmpty = false;
                    IsOptionCommandsShown = false;
                }
                OnPropertyChanged(nameof(IsInPrintMode));
            }
        }

        public bool IsAutoCalculate
        {
            // Read from PlanInfo with no change notification of its own.
            get { return PlanInfo.IsAutoCalculateSummaryTask; }
        }

        public bool IsNotAutoCalculate
        {
            get { return !IsAutoCalculate; }
        }

        public ObservableCollection<WorkViewModel> TopTaskItems { get; set; }

        public IList<IPlanActivity> SelectedActivities { get; set; }

        public DataBoundPlanGantt GanttModel { get; private set; }

        public SyrelinGanttControl GC { get; set; }

        public PlanGanttControl PlanGanttControl { get; set; }

        public IPlanActivity SelectedActivity
        {
            get
            {
                return _selectedActivity;
            }
            // Raises the change and refreshes chat properties on every assignment, even when the
            // value is the same.
            set
            {
                _selectedActivity = value;
                OnPropertyChanged(nameof(SelectedActivity));
                UpdateChatProperties();
            }
        }

        public bool IsWorkEditFinished { get; set; }

        public Guid NavigationWorkGuid { get; set; }

        public bool IsSelectedTasksEditable
        {
            // False for a null or empty selection or any activity with Id 0. Otherwise it needs
            // base editability, no approval, and every selected work modifiable and not a subplan
            // child.
            get
            {
                if (SelectedActivities == null || !SelectedActivities.Any())
                    return false;

                if (SelectedActivities.Any(act => act.Id == 0))
                    return false;

                if (IsEditableBase && !IsApproved)
                {
                    return SelectedActivities.All(
                        act => act.GetDataSource<WorkViewModel>().CanBeModified && !act.GetDataSource<WorkViewModel>().IsSubplanChild);
                }

                return false;
            }
        }


        public bool IsSelectedTaskCanBeDecomposed
        {
            // Needs exactly one selected activity with a non-zero Id, base editability, no
            // approval, CanBeDecomposed, and no OuterTaskId.
            get
            {
                if (SelectedActivities == null || SelectedActivities.Count != 1  || SelectedActivity == null || SelectedActivity.Id == 0)
                    return false;

                if (IsEditableBase && !IsApproved && SelectedActivity.GetDataSource().CanBeDecomposed)
                {
                    return SelectedActivity.GetDataSource().OuterTaskId == null;
                }

                return false;
            }
        }

        public bool IsEnableAddTask => !PlanInfo.IsDisableAddTask && !IsApproved;

        /// <summary>
        /// A plan counts as a template here when _resourceObserver was never set.
        /// </summary>
        private bool IsNotTemplate => _resourceObserver != null;

        /// <summary>
        /// Blocked when the plan is finished, has no tasks, or is not even partially editable.
        /// </summary>
        public virtual bool BlockGanttControl => PlanInfo.IsFinish || PlanInfo.TaskItems.Count == 0 || !IsPartialEditable;

        /// <summary>
        /// True for a single selected work whose TaskID is 0.
        /// </summary>
        public bool IsSelectedActivityProjectTask => SelectedActivity != null && SelectedActivities.Count == 1 &&
                                                     SelectedActivity.GetDataSource<WorkViewModel>().TaskID == 0;

        public string Title
        {
            // Name plus a suffix, chosen in order: the approved text when approved, nothing when
            // editable, LimitedEditing when partially editable, otherwise ReadOnly followed by the
            // lock notice. The lock lookup runs on every read, even when the result is not used.
            get
            {
                var lockedUser = _userService.GetLockedUser(PlanInfo.Model.SaveId);

                var userBlockedInfo = lockedUser != null
                                          ? $". {Resources.BlockedDocByUser} {lockedUser.Name}."
                                          : string.Empty;

                var ex = IsApproved
                             ? $" {ResourceHelper.PlanToProject(Resources.ApprovedPlan, Resources.ApprovedPlanNetwork)}."
                             : IsEditable
                                 ? string.Empty
                                 : IsPartialEditable
                                     ? Resources.LimitedEditing
                                     : Resources.ReadOnly + userBlockedInfo;

                return PlanInfo.PlanName + ex;
            }
        }

        /// <summary>
        /// Example: a template named X gives the Template resource followed by a space and "X" in
        /// double quotes.
        /// </summary>
        public string PlanTitle => (IsTemplate ? Resources.Template : Resources.Plan1)
                                   + " \"" + PlanInfo.PlanName + "\"";

        public string NameFilterState
        {
            get { return _nameFilterState; }
            set
            {
                // IsFiltered is raised together with the filter value, so filter indicators update
                // on each change; FilterType does the same.
                _nameFilterState = value;
                OnPropertyChanged(nameof(IsFiltered));
                OnPropertyChanged(nameof(NameFilterState));
            }
        }

        public CheckedResources ResourceFilterList { get; set; }

        public CheckedResources InitiatorFilterList { get; set; }

        public ActivityFilterType FilterType
        {
            get { return _filtertype; }
            set
            {
                _filtertype = value;
                OnPropertyChanged(nameof(IsFiltered));
                OnPropertyChanged(nameof(FilterType));
            }
        }
    }
}
