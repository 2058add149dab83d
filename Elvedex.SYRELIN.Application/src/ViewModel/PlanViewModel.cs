/*
 * Builds the ribbon command surface of the plan view. Each command property wraps a handler and a
 * can-execute predicate, taken from this class, in a CommandViewModel or RadioButtonViewModel made
 * through _commandsFactory. Nearly every property stores its instance in a backing field on first
 * read with the ?? pattern, so later reads return the same object. The group and list properties
 * (ActivityCommandGroups, TaskCommandGroups and the ReadOnlyCollection properties) pull those
 * cached commands into the collections the ribbon binds to. The collections are also built once,
 * so values they test, such as _planList, _navigationState and IsTemplate, are read only at the
 * first access and later changes are not reflected.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Elvedex.SYRELIN.Application.ViewModel.Ribbon;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Reports.BaseReport;
using Task = System.Threading.Tasks.Task;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Common.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public partial class PlanViewModel : NavigationTargetViewModel
    {
        /// <summary>
        /// Lazily builds the six activity ribbon groups, in this order: add/edit/delete, level and
        /// order moves, percent completion, task dependencies, expand/collapse, and a scale
        /// container. The finished collection is kept in _activityCommandGroups and returned as-is
        /// on every later read.
        /// </summary>
        public ObservableCollection<GroupViewModel> ActivityCommandGroups
        {
            get
            {
                // Besides saving work, this early return is what keeps AddCommand.SubCommands from
                // getting the five sub-commands appended again on a second read, because
                // AddCommand is a cached instance shared across reads.
                if (_activityCommandGroups != null) return _activityCommandGroups;
                _activityCommandGroups = new ObservableCollection<GroupViewModel>();
                GroupViewModel group = new GroupViewModel();

                // The first dropdown entry adds a work through OnAddTask(true) and is enabled by
                // CanInsertTaskOnCurrentLevel. It is created inline and kept in no field, so it
                // can be reached only through AddCommand's sub-commands.
                AddCommand.SubCommands.Add(new CommandViewModel(_commandsFactory.CreateRelayCommand(param =>
                        OnAddTask(true),
                    param => CanInsertTaskOnCurrentLevel()),
                    Resources.WorkHeader, "", Resources.AddWork));
                // AddFromWorkDictionaryCommand returns a new instance on every read; the instance
                // read here is the one that lives in the dropdown from now on.
                AddCommand.SubCommands.Add(AddFromWorkDictionaryCommand);
                AddCommand.SubCommands.Add(AddSubPlanCommand);
                AddCommand.SubCommands.Add(AddTaskFromPlanCommand);
                AddCommand.SubCommands.Add(AddTaskFromTemplateCommand);
                // AddCommand goes into the group only after its five sub-commands are attached, so
                // the button carries the complete dropdown list.
                group.Buttons.Add(AddCommand);

                group.Buttons.Add(AddStageCommand);
                group.Buttons.Add(AddSubTaskCommand);
                group.Buttons.Add(AddSummaryTaskCommand);
                group.Buttons.Add(AddMilestoneCommand);
                group.Buttons.Add(EditCommand);
                group.Buttons.Add(DeleteCommand);

                _activityCommandGroups.Add(group);

                // The group variable is reused for each new ribbon group; the previous group has
                // already been added to _activityCommandGroups, so replacing the local reference
                // does not lose it.
                group = new GroupViewModel();

                // The level and order group holds four synchronous commands made inline. Each uses
                // its own predicate (CanMoveLeft, CanMoveRight, CanMoveUp, CanMoveDown) to decide
                // whether the selected row can move that way.
                group.Buttons.Add(new CommandViewModel(_commandsFactory.CreateRelayCommand(param => OnOutdentItem(),
                        param => CanMoveLeft()),
                    Resources.IncreaseLevel, "Outdent"));
                group.Buttons.Add(new CommandViewModel(_commandsFactory.CreateRelayCommand(param => OnIndentItem(),
                        param => CanMoveRight()),
                    Resources.DecreaseLevel, "Indent"));
                group.Buttons.Add(new CommandViewModel(_commandsFactory.CreateRelayCommand(param => OnMoveUpItem(),
                        param => CanMoveUp()),
                    Resources.MoveUp, "Up"));
                group.Buttons.Add(new CommandViewModel(_commandsFactory.CreateRelayCommand(param => OnMoveDownItem(),
                        param => CanMoveDown()),
                    Resources.MoveDown, "Down"));
                _activityCommandGroups.Add(group);

                group = new GroupViewModel();

                // The three percent commands are built by CreatePercentCommand with 25, 50 and
                // 100. They are wrapped in one CommandGroupViewModel, which takes up a single slot
                // in the group's Buttons.
                var commandGroup = new CommandGroupViewModel();
                commandGroup.Items.Add(CreatePercentCommand(25));
                commandGroup.Items.Add(CreatePercentCommand(50));
                commandGroup.Items.Add(CreatePercentCommand(100));
                group.Buttons.Add(commandGroup);

                _activityCommandGroups.Add(group);
                group = new GroupViewModel();
                // The dependency group pairs binding tasks (OnBindTasks, gated by CanBindTasks)
                // with removing a dependency (OnDeleteDependency, gated by CanDeleteDependecy).
                group.Buttons.Add(new CommandViewModel(_commandsFactory.CreateRelayCommand(param => OnBindTasks(),
                        param => CanBindTasks()),
                    Resources.BindWorks, "LinkTask"));
                group.Buttons.Add(new CommandViewModel(_commandsFactory.CreateRelayCommand(param => OnDeleteDependency(),
                        param => CanDeleteDependecy()),
                    Resources.DeleteDependency, "DislinkTask"));
                _activityCommandGroups.Add(group);

                // Expand and collapse reuse the cached commands whose can-execute predicates
                // return true unconditionally, so these two buttons are never disabled.
                group = new GroupViewModel();
                group.Buttons.Add(ExpandTasksCommand);
                group.Buttons.Add(CollapseTasksCommand);
                _activityCommandGroups.Add(group);

                group = new GroupViewModel();
                // The last group holds a RibbonScaleContainer rather than a command, so Buttons
                // accepts non-command items as well.
                group.Buttons.Add(new RibbonScaleContainer());
                _activityCommandGroups.Add(group);

                return _activityCommandGroups;
            }
        }

        /// <summary>
        /// Builds two ribbon groups on first read and caches them. The first takes its items from
        /// TaskCommands and the second from TaskToPlanningCommands, so the button order follows
        /// those lists.
        /// </summary>
        public ObservableCollection<GroupViewModel> TaskCommandGroups
        {
            get
            {
                if (_taskCommandGroups != null) return _taskCommandGroups;

                _taskCommandGroups = new ObservableCollection<GroupViewModel>();

                GroupViewModel group = new GroupViewModel();
                GroupViewModel groupPlanning = new GroupViewModel();

                // AddRange takes the items of the cached read-only lists at this moment; the lists
                // themselves never change after they are built, so the groups stay in step with
                // them.
                group.Buttons.AddRange(TaskCommands);
                groupPlanning.Buttons.AddRange(TaskToPlanningCommands);

                _taskCommandGroups.Add(group);
                _taskCommandGroups.Add(groupPlanning);

                return _taskCommandGroups;
            }
        }

        /// <summary>
        /// Runs OnAddAsync(true) asynchronously, gated by CanAdd; the type's full name and the
        /// property name are passed to the factory alongside. The same instance also serves as the
        /// parent of the add dropdown in ActivityCommandGroups.
        /// </summary>
        public CommandViewModel AddCommand => _addCommand ?? (_addCommand = new CommandViewModel(
                                                  _commandsFactory.CreateAsyncRelayCommand(() => OnAddAsync(true),
                                                        CanAdd, GetType().FullName, nameof(AddCommand)),
                                                  Resources.WorkHeader,
                                                  "Add"));

        /// <summary>
        /// Calls the same OnAddAsync as AddCommand but with a second true argument, and is gated by
        /// its own CanAddStage predicate.
        /// </summary>
        public CommandViewModel AddStageCommand =>
            _addStageCommand ?? (_addStageCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(() => OnAddAsync(true, true),
                                                        CanAddStage, GetType().FullName, nameof(AddCommand)),
                                                    Resources.Stage,
                                                    "AddStage"));

        /// <summary>
        /// Not cached: each read creates a new command and a new async relay. It is enabled only
        /// when the work dictionary permission allows reading tasks and CanInsert() also returns
        /// true; &amp;&amp; short-circuits, so CanInsert is not called when the permission is
        /// false.
        /// </summary>
        public CommandViewModel AddFromWorkDictionaryCommand => new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(OnWorkDictionaryAsync, () => _workDictionaryPermission.CanReadWorkDictionaryTasks && CanInsert(),
                GetType().FullName, nameof(AddFromWorkDictionaryCommand)), Resources.WorkFromDictionary);
        
        /// <summary>
        /// The label is chosen by ResourceHelper.PlanToProject between two resource strings,
        /// AttachedPlan and AttachedPlanNetwork; an empty string is passed in place of the literal
        /// the other commands pass.
        /// </summary>
        public CommandViewModel AddSubPlanCommand => _addSubPlanCommand ?? (_addSubPlanCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(OnAddSubplanAsync, CanInsertAsSubplan, GetType().FullName, nameof(AddSubPlanCommand)),
            ResourceHelper.PlanToProject(Resources.AttachedPlan, Resources.AttachedPlanNetwork), string.Empty));

        /// <summary>
        /// Shares CanInsertAsChild with AddSubTaskCommand, so adding works from another plan is
        /// enabled in exactly the same cases as inserting a sub-work.
        /// </summary>
        public CommandViewModel AddTaskFromPlanCommand => _addTaskFromPlanCommand ?? (_addTaskFromPlanCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(OnAddTasksFromPlanAsync, CanInsertAsChild,
                GetType().FullName, nameof(AddTaskFromPlanCommand)), ResourceHelper.PlanToProject(Resources.WorksFromPlan, Resources.WorksFromPlanNetwork), string.Empty));
        
        /// <summary>
        /// Gated by CanInsertAsTemplateChild rather than CanInsertAsChild, so template insertion
        /// follows its own rule.
        /// </summary>
        public CommandViewModel AddTaskFromTemplateCommand => _addTaskFromTemplateCommand ?? (_addTaskFromTemplateCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(OnAddTasksFromTemplateAsync, CanInsertAsTemplateChild,
                GetType().FullName, nameof(AddTaskFromTemplateCommand)), Resources.WorksFromTemplate, string.Empty));
        
        /// <summary>
        /// A synchronous relay command: OnAddSummaryTask runs on the calling thread, gated by
        /// CanInsertSummaryTaskOnCurrentLevel.
        /// </summary>
        public CommandViewModel AddSummaryTaskCommand => _addSummaryTaskCommand ?? (_addSummaryTaskCommand = new CommandViewModel(_commandsFactory.CreateRelayCommand(param => OnAddSummaryTask(), param => CanInsertSummaryTaskOnCurrentLevel()),
                                                        Resources.SummaryWork, "AddSummary", Resources.AddSummaryWork));

        /// <summary>
        /// Asynchronous delete through OnDeleteAsync, gated by CanDelete; the constructor also
        /// receives the RemoveWork text and the literal "Del".
        /// </summary>
        public CommandViewModel DeleteCommand => _deleteCommand ?? (_deleteCommand = new CommandViewModel(
                                                     _commandsFactory.CreateAsyncRelayCommand(OnDeleteAsync,
                                                         CanDelete, GetType().FullName, nameof(DeleteCommand)),
                                                     Resources.Remove, "Remove",
                                                     Resources.RemoveWork, "Del"));
        
        /// <summary>
        /// Runs OnSelectTaskAsync when CanSelectTask allows. This command is not placed in any
        /// group or list built in this code.
        /// </summary>
        public CommandViewModel SelectTaskCommand => _selectTaskCommand ?? (_selectTaskCommand = new CommandViewModel(
                                                         _commandsFactory.CreateAsyncRelayCommand(OnSelectTaskAsync,
                                                             CanSelectTask, GetType().FullName, nameof(SelectTaskCommand)),
                                                         Resources.SelectTask, "SelectTask",
                                                         Resources.SelectTaskWork, ""));

        /// <summary>
        /// Opens the selected task through OnEditTaskAsync when CanEdit allows; it appears in the
        /// first activity group next to DeleteCommand.
        /// </summary>
        public CommandViewModel EditCommand => _editCommand ?? (_editCommand = new CommandViewModel(
                                                   _commandsFactory.CreateAsyncRelayCommand(OnEditTaskAsync,
                                                       CanEdit, GetType().FullName, nameof(EditCommand)),
                                                   Resources.PropertiesHeader, "Properties",
                                                   Resources.EditWork, "Ctrl+O"));

        /// <summary>
        /// Inserts a child through OnInsertAsChild(false) synchronously; enabled by the same
        /// CanInsertAsChild predicate that gates AddTaskFromPlanCommand.
        /// </summary>
        public CommandViewModel AddSubTaskCommand => _addSubTask ?? (_addSubTask = new CommandViewModel(_commandsFactory.CreateRelayCommand(param => OnInsertAsChild(false), param => CanInsertAsChild()),
                                                         Resources.Subwork, "Subtask"));

        /// <summary>
        /// Calls the same OnAddAsync handler as AddCommand, but with false as the first argument,
        /// and is gated by CanAddMilestone instead of CanAdd.
        /// </summary>
        public CommandViewModel AddMilestoneCommand =>
            _addMilestoneCommand ?? (_addMilestoneCommand = new CommandViewModel(
                _commandsFactory.CreateAsyncRelayCommand(() => OnAddAsync(false),
                    CanAddMilestone, GetType().FullName, nameof(AddMilestoneCommand)),
                Resources.Milestone, "AddMilestone"));

        /// <summary>
        /// Holds the Excel export and then the MS Project export. ExportToWordCommand is not part
        /// of this list.
        /// </summary>
        public ReadOnlyCollection<CommandViewModel> ReportCommands
        {
            get
            {
                if (_reportCommands == null)
                {
                    var commands = new List<CommandViewModel> {ExportToExcelCommand, ExportProjectCommand};
                    _reportCommands = new ReadOnlyCollection<CommandViewModel>(commands);
                }
                return _reportCommands;
            }
        }

        /// <summary>
        /// Lists plan settings, plan correction and the plan list's reserve-resource command, plus
        /// base plans for non-template plans. When _planList is null, the null-conditional puts a
        /// null entry in the third position instead of throwing.
        /// </summary>
        public ReadOnlyCollection<object> PlanCommands
        {
            get
            {
                if (_planCommands == null)
                {
                    var commands = new List<object> { PlanSettingsCommand, MoveTaskCommand, _planList?.ReserveResourceCommand};
                    // IsTemplate is read only once, when the list is first built; the base plans
                    // button is appended last and only for non-template plans.
                    if (!IsTemplate) commands.Add(EditBasePlansCommand);
                    _planCommands = new ReadOnlyCollection<object>(commands);
                }
                return _planCommands;
            }
        }

        public ReadOnlyCollection<object> PlanStateCommands
        {
            get
            {
                // Stays empty when there is no plan list or when the navigation state is
                // Templates. The choice is made at first read and then kept for the life of the
                // cached collection.
                if (_planStateCommands == null)
                {
                    var commands = new List<object>();
                    // для шаблонов в этом поле не нужно заполнять команды
                    if (_planList != null && _navigationState != PlanListNavigationState.Templates)
                    {
                        // The state change command comes first, followed by one
                        // CommandGroupViewModel holding approve, send to archive and cancel
                        // launch, in that order.
                        commands.Add(_planList.ChangePlanStateCommand);
                        var archiveGroup = new CommandGroupViewModel();
                        archiveGroup.Items.Add(_planList.ApproveProjectCommand);
                        archiveGroup.Items.Add(_planList.SendProjectToArchiveCommand);
                        archiveGroup.Items.Add(_planList.CancelLaunchPlansCommand);
                        commands.Add(archiveGroup);
                    }
                    _planStateCommands = new ReadOnlyCollection<object>(commands);
                }
                return _planStateCommands;
            }
        }

        /// <summary>
        /// Holds the automatic and then the manual plan-mode radio buttons, both created with the
        /// same "PlanMode" string.
        /// </summary>
        public ReadOnlyCollection<object> ChangePlanModeCommands
        {
            get
            {
                if (_changePlanModeCommands == null)
                {
                    var commands = new List<object> { AutoCalculateCommand, ManualCalculateCommand };
                    _changePlanModeCommands = new ReadOnlyCollection<object>(commands);
                }
                return _changePlanModeCommands;
            }
        }

        /// <summary>
        /// A single-item list holding ShowActiveUserCommand, cached after the first read.
        /// </summary>
        public ReadOnlyCollection<CommandViewModel> AdditionalCommands
        {
            get
            {
                if (_additionalCommands == null)
                {
                    var commands = new List<CommandViewModel>{ShowActiveUserCommand};
                    _additionalCommands = new ReadOnlyCollection<CommandViewModel>(commands);
                }
                return _additionalCommands;
            }
        }

        /// <summary>
        /// Order in the task ribbon group: give, add to existing, take to execute, finish, back to
        /// completion, confirm finished, revoke. TaskCommandGroups copies this order.
        /// </summary>
        public ReadOnlyCollection<CommandViewModel> TaskCommands
        {
            get
            {
                if (_taskCommands == null)
                {
                    var commands = new List<CommandViewModel>
                        {GiveTaskCommand, AddToExistingTaskCommand, TakeTaskToExecuteCommand, FinishTaskCommand, BackTaskToCompletionCommand, ConfirmFinishedTaskStatusCommand, RevokeTaskCommand};
                    _taskCommands = new ReadOnlyCollection<CommandViewModel>(commands);
                }
                return _taskCommands;
            }
        }

        /// <summary>
        /// The six planning counterparts of TaskCommands, with no equivalent of
        /// AddToExistingTaskCommand; they form the second group in TaskCommandGroups.
        /// </summary>
        public ReadOnlyCollection<CommandViewModel> TaskToPlanningCommands
        {
            get
            {
                if (_taskToPlanningCommands == null)
                {
                    var commands = new List<CommandViewModel>
                        {
                            GiveTaskToPlanningCommand, TakeTaskToPlanningToExecuteCommand, FinishTaskToPlanningCommand, BackTaskToPlanningToCompletionCommand,
                            ConfirmFinishedTaskToPlanningStatusCommand, RevokeTaskToPlanningCommand
                        };
                    _taskToPlanningCommands = new ReadOnlyCollection<CommandViewModel>(commands);
                }
                return _taskToPlanningCommands;
            }
        }

        /// <summary>
        /// Enabled while IsEditable is true. The label is picked at first read: template properties
        /// in the Templates navigation state, otherwise a plan or project label chosen by
        /// ResourceHelper.PlanToProject.
        /// </summary>
        public CommandViewModel PlanSettingsCommand => _planSettingsCommand ?? (_planSettingsCommand = new CommandViewModel(
                                                           _commandsFactory.CreateAsyncRelayCommand(OnPlanSettingsAsync,
                                                                () => IsEditable, GetType().FullName, nameof(PlanSettingsCommand)),
                                                           _navigationState == PlanListNavigationState.Templates ? Resources.TemplateProperties : ResourceHelper.PlanToProject(Resources.PlanProperties, Resources.PlanPropertiesNetwork), "Properties"));

        /// <summary>
        /// Runs LevelResourcesAsync when CanLevelResources allows. This command is not placed in
        /// any collection built here.
        /// </summary>
        public CommandViewModel LevelResoucesCommand => _levelResoucesCommand ?? (_levelResoucesCommand = new CommandViewModel(
                                                            _commandsFactory.CreateAsyncRelayCommand(LevelResourcesAsync, CanLevelResources,
                                                                GetType().FullName, nameof(LevelResoucesCommand)),
                                                            Resources.LevelResources, "LevelResources"));

        /// <summary>
        /// Get-only auto-properties like this one and the five below can be assigned only from a
        /// constructor of the class, unlike the lazily built commands.
        /// </summary>
        public GroupViewModel LayoutsGroup { get; }

        public CommandViewModel RefreshCommand { get; }
        public CommandViewModel SaveCommand { get; }
        public CommandViewModel UndoCommand { get; }
        public CommandViewModel RedoCommand { get; }
        public CommandViewModel PrintCommand { get; }


        /// <summary>
        /// Also a get-only auto-property, so the collection instance is fixed once the object is
        /// constructed; ActionCommandsVisibility beside it is hard-coded to true.
        /// </summary>
        public ObservableCollection<CommandViewModel> ActionCommands { get; }
        public bool ActionCommandsVisibility => true;

        /// <summary>
        /// Synchronous plan correction through OnCorrectPlanToDate, gated by CanCorrectPlanToDate.
        /// Like PlanSettingsCommand, its label depends on _navigationState as it is when the
        /// command is first created.
        /// </summary>
        public CommandViewModel MoveTaskCommand => _moveTaskCommand ?? (_moveTaskCommand = new CommandViewModel(
            _commandsFactory.CreateRelayCommand(param => OnCorrectPlanToDate(), param => CanCorrectPlanToDate()),
            _navigationState == PlanListNavigationState.Templates ? Resources.TemplateCorrectionHeader : ResourceHelper.PlanToProject(Resources.PlanCorrectionHeader, Resources.PlanCorrectionHeaderNetwork), "Correct"));
        
        /// <summary>
        /// Enabled under the same IsEditable condition as PlanSettingsCommand; it is added to
        /// PlanCommands only for non-template plans.
        /// </summary>
        public CommandViewModel EditBasePlansCommand => _editBasePlansCommand ?? (_editBasePlansCommand = new CommandViewModel(
                                                            _commandsFactory.CreateRelayCommand(param => EditBasePlans(), param => IsEditable),
                                                            Resources.BasePlansHeader, "AddBasePlan"));

        /// <summary>
        /// Gets the mode label, the "PlanMode" string, SetAutoPlanModeAsync as its action,
        /// IsAutoCalculate, and CanChangeEnableMode as its gate. ManualCalculateCommand mirrors it
        /// with IsNotAutoCalculate, so the two radio buttons test opposite conditions.
        /// </summary>
        public RadioButtonViewModel AutoCalculateCommand =>
            _autoCalculateCommand ?? (_autoCalculateCommand = new RadioButtonViewModel(Resources.AutoPlanMode, "PlanMode",
                                          SetAutoPlanModeAsync,
                                          Resources.AutoPlanMode,
                                          IsAutoCalculate, "AutoPlanMode",
                                          CanChangeEnableMode));

        /// <summary>
        /// Same layout as AutoCalculateCommand, with SetManualPlanModeAsync as the action and the
        /// same CanChangeEnableMode gate.
        /// </summary>
        public RadioButtonViewModel ManualCalculateCommand =>
            _manualCalculateCommand ?? (_manualCalculateCommand = new RadioButtonViewModel(Resources.ManualPlanMode,
                                            "PlanMode",
                                            SetManualPlanModeAsync,
                                            Resources.ManualPlanMode,
                                            IsNotAutoCalculate, "ManualPlanMode", CanChangeEnableMode));

        public CommandViewModel ExpandTasksCommand => _expandTasksCommand ?? (_expandTasksCommand = new CommandViewModel(
                                                          _commandsFactory.CreateRelayCommand(param => ExpandTasks(),
                                                              param => true),
                                                          Resources.MaximizeWorks, "MaximizeTasks"));

        public CommandViewModel CollapseTasksCommand => _collapseTasksCommand ?? (_collapseTasksCommand = new CommandViewModel(
                                                            _commandsFactory.CreateRelayCommand(param => CollapseTasks(),
                                                                param => true),
                                                            Resources.MinimizeWorks, "MinimizeTasks"));

        /// <summary>
        /// Enabled only while PlanInfo.IsFinish equals false, so a finished plan cannot be imported
        /// into. Not placed in any collection built here.
        /// </summary>
        public CommandViewModel ImportProjectCommand => _importProjectCommand ?? (_importProjectCommand = new CommandViewModel(
                                                            _commandsFactory.CreateRelayCommand(param => Import(),
                                                                param => PlanInfo.IsFinish == false),
                                                            Resources.ImportFromMSProject, ""));

        /// <summary>
        /// Uses the factory overload without a can-execute predicate, so the MS Project export gets
        /// no gate from this code.
        /// </summary>
        public CommandViewModel ExportProjectCommand => _exportProjectCommand ?? (_exportProjectCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(
                                                                ExportToProjectAsync, GetType().FullName, nameof(ExportProjectCommand)),
                                                            Resources.ExportToMSProject, "Project"));

        /// <summary>
        /// Synchronous Word report through CreatePlanReport with OutputPluginType.Word; unlike the
        /// Excel export, it is not listed in ReportCommands.
        /// </summary>
        public CommandViewModel ExportToWordCommand => _exportToWordCommand ?? (_exportToWordCommand = new CommandViewModel(_commandsFactory.CreateRelayCommand(
                                                               param => CreatePlanReport(OutputPluginType.Word)),
                                                           Resources.ExportToMSWord, "Word"));

        /// <summary>
        /// Same CreatePlanReport path as the Word export, with OutputPluginType.Excel; it is the
        /// first entry in ReportCommands.
        /// </summary>
        public CommandViewModel ExportToExcelCommand => _exportToExcelCommand ?? (_exportToExcelCommand = new CommandViewModel(_commandsFactory.CreateRelayCommand(
                                                               param => CreatePlanReport(OutputPluginType.Excel)),
                                                           Resources.ExportToMSExcel, "Excel"));

        /// <summary>
        /// Runs OnGiveTaskAsync when CanExecuteGiveTask allows; it is the first button of the task
        /// group.
        /// </summary>
        public CommandViewModel GiveTaskCommand =>
            _giveTaskCommand ?? (_giveTaskCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnGiveTaskAsync, CanExecuteGiveTask, GetType().FullName, nameof(GiveTaskCommand)),
                Resources.IssueTask, "IssueTask"));

        /// <summary>
        /// Links the selected work to an existing task through OnAddToExitingTaskAsync, gated by
        /// CanExecuteAddToExistingTask; the LinkWithTask text is passed twice.
        /// </summary>
        public CommandViewModel AddToExistingTaskCommand => _addToExistingTaskCommand ?? (_addToExistingTaskCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnAddToExitingTaskAsync,
                                                                CanExecuteAddToExistingTask, GetType().FullName, nameof(AddToExistingTaskCommand)),
                                                            Resources.LinkWithTask, "LinkWithTask",
                                                            Resources.LinkWithTask));

        /// <summary>
        /// Shares CanConfirmOnBackTask with BackTaskToCompletionCommand, so confirming finished
        /// status and sending a task back are enabled and disabled together.
        /// </summary>
        public CommandViewModel ConfirmFinishedTaskStatusCommand => _comfirmFinishedTaskStatusCommand ?? (_comfirmFinishedTaskStatusCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(
                                                                         OnConfirmFinishedTaskStatusAsync, CanConfirmOnBackTask, GetType().FullName, nameof(ConfirmFinishedTaskStatusCommand)),
                                                                     Resources.ConfirmFinished, "FinishTask",
                                                                     Resources.ConfirmFinishedTask));

        /// <summary>
        /// Runs OnTakeTaskToExecuteAsync when CanTakeToExecuteTask allows; it sits third in
        /// TaskCommands.
        /// </summary>
        public CommandViewModel TakeTaskToExecuteCommand => _takeTaskToExecuteCommand ?? (_takeTaskToExecuteCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnTakeTaskToExecuteAsync,
                                                                CanTakeToExecuteTask, GetType().FullName, nameof(TakeTaskToExecuteCommand)),
                                                            Resources.TakeToExecute, "TakeTaskToExecute",
                                                            Resources.TakeTaskToExecute));

        /// <summary>
        /// The handler differs from ConfirmFinishedTaskStatusCommand, but the gate is the same
        /// CanConfirmOnBackTask predicate.
        /// </summary>
        public CommandViewModel BackTaskToCompletionCommand => _backTaskToCompetionCommand ?? (_backTaskToCompetionCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnBackTaskToCompletionAsync,
                                                                   CanConfirmOnBackTask, GetType().FullName, nameof(BackTaskToCompletionCommand)),
                                                               Resources.BackToCompletion, "BackTaskToCompletion",
                                                               Resources.BackTaskToCompletion));

        /// <summary>
        /// Runs OnFinishTaskAsync when CanFinishTask allows; the FinishTask text is used both as
        /// label and as the later text argument.
        /// </summary>
        public CommandViewModel FinishTaskCommand => _finishTaskCommand ?? (_finishTaskCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnFinishTaskAsync, CanFinishTask,
                                                         GetType().FullName, nameof(FinishTaskCommand)),
                                                     Resources.FinishTask, "ReadyTask", Resources.FinishTask));

        /// <summary>
        /// Runs OnRevokeTasksAsync when CanRevokeTasks allows; it is the last button of the task
        /// group.
        /// </summary>
        public CommandViewModel RevokeTaskCommand => _revokeTaskCommand ?? (_revokeTaskCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnRevokeTasksAsync, CanRevokeTasks,
                                                           GetType().FullName, nameof(RevokeTaskCommand)),
                                                       Resources.RevokeTask, "StopTask", Resources.RevokeTask));

        /// <summary>
        /// Planning counterpart of GiveTaskCommand, with its own handler and the
        /// CanGiveTaskToPlanning gate; it is the first entry in TaskToPlanningCommands.
        /// </summary>
        public CommandViewModel GiveTaskToPlanningCommand => _giveTaskToPalnningCommand ?? (_giveTaskToPalnningCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnGiveTaskToPlanningAsync,
                                                                 CanGiveTaskToPlanning, GetType().FullName, nameof(GiveTaskToPlanningCommand)),
                                                             Resources.GiveTaskToPlanning, "GiveTaskToPlanning"));

        /// <summary>
        /// Planning counterpart of TakeTaskToExecuteCommand, gated by
        /// CanTakeToExecuteTaskToPlanning and second in TaskToPlanningCommands.
        /// </summary>
        public CommandViewModel TakeTaskToPlanningToExecuteCommand => _takeTaskToPlanningToExecuteCommand ?? (_takeTaskToPlanningToExecuteCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(
                                                                          OnTakeTaskToPlanningToExecuteAsync, CanTakeToExecuteTaskToPlanning, GetType().FullName, nameof(TakeTaskToPlanningToExecuteCommand)),
                                                                      Resources.TakeToPlanningToExecute,
                                                                      "TakeTaskToExecuteToPlanning"));
    }
}
