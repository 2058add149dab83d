/*
 * A plan editor is created through CreateAsync: the constructor resolves services and builds the
 * fixed commands, then InitAsync reads permissions, builds TaskItems (a project row followed by
 * the works) and prepares resources. Shown editors go on to build the gantt model, load subplans,
 * subscribe to the works and start a backup. Edits set _allowSave through TaskPropertyChanged and
 * the command handlers. SaveProjectAsync writes the works, checks the plan out, saves, checks it
 * in, drops the backup and can then run RefreshProjectAsync, which repeats the loading steps in
 * the same order. Undoable handlers push their inverse onto the shared UndoRedoManager instance
 * and set IgnorePush while applying, so their own changes are not recorded a second time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Elvedex.SYRELIN.Application.Async;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.Observers;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.Application.ViewModel.Ribbon;
using Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels;
using Elvedex.SYRELIN.Application.ViewModel.UndoRedo;
using Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels;
using Elvedex.SYRELIN.Application.ViewModel.WorkTools;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Controls.Models;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Properties;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.UndoRedoManager;
using Elvedex.SYRELIN.WpfTools.Commands;
using GroupViewModel = Elvedex.SYRELIN.Application.ViewModel.Ribbon.GroupViewModel;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Ядро редактора плана: создание, поля, сохранение, возврат к списку и обработчики команд,
    /// которые объявлены в остальных частях класса.
    /// </summary>
    public partial class PlanViewModel : NavigationTargetViewModel, IHaveCancellableActivities, IDisposable
    {
        #region Поля

        /// <summary>
        /// This editor's own factory; Dispose(false) disposes every command it created.
        /// </summary>
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        private readonly IPlanService _planService;
        private readonly ITaskService _taskService;
        private readonly IOuterTaskService _outerTaskService;
        private readonly ITaskJournalDataSource _taskJournalDataSource;
        private readonly IChatService _chatService;
        private readonly IUserService _userService;
        private readonly IDialogService _dialogService;
        private readonly IAttachDocumentService _attachDocumentService;
        private readonly IActiveUserService _activeUserService;
        private readonly IWorkDictionaryService _workDictionaryService;

        /// <summary>
        /// Null for editors made by the CreateAsync overload without a list, so it is read with ?.
        /// elsewhere.
        /// </summary>
        private readonly PlanListViewModel _planList;
        private readonly PlanListNavigationState _navigationState;

        /// <summary>
        /// Read in InitAsync from the current user info; until then it is null, which is why
        /// CanInsertAsTemplateChild uses ?..
        /// </summary>
        private WorkDictionaryPermission _workDictionaryPermission;
        private TemplatesPermission _templatesPermission;

        private ObservableCollection<GroupViewModel> _activityCommandGroups;
        private ObservableCollection<GroupViewModel> _taskCommandGroups;
        private ReadOnlyCollection<CommandViewModel> _reportCommands;
        private ReadOnlyCollection<object> _planCommands;
        private ReadOnlyCollection<object> _planStateCommands;
        private ReadOnlyCollection<object> _changePlanModeCommands;
        private ReadOnlyCollection<CommandViewModel> _additionalCommands;
        private ReadOnlyCollection<CommandViewModel> _taskCommands;
        private ReadOnlyCollection<CommandViewModel> _taskToPlanningCommands;

        private CommandViewModel _addCommand;
        private CommandViewModel _addStageCommand;
        private CommandViewModel _addSubPlanCommand;
        private CommandViewModel _addTaskFromPlanCommand;
        private CommandViewModel _addTaskFromTemplateCommand;
        private CommandViewModel _addSummaryTaskCommand;
        private CommandViewModel _deleteCommand;
        private CommandViewModel _selectTaskCommand;
        private CommandViewModel _editCommand;
        private CommandViewModel _addSubTask;
        private CommandViewModel _addMilestoneCommand;
        private CommandViewModel _planSettingsCommand;
        private CommandViewModel _levelResoucesCommand;
        private CommandViewModel _moveTaskCommand;
        private CommandViewModel _editBasePlansCommand;
        private RadioButtonViewModel _autoCalculateCommand;
        private RadioButtonViewModel _manualCalculateCommand;
        private CommandViewModel _expandTasksCommand;
        private CommandViewModel _collapseTasksCommand;
        private CommandViewModel _importProjectCommand;
        private CommandViewModel _exportProjectCommand;
        private CommandViewModel _exportToWordCommand;
        private CommandViewModel _exportToExcelCommand;
        private CommandViewModel _giveTaskCommand;
        private CommandViewModel _addToExistingTaskCommand;
        private CommandViewModel _comfirmFinishedTaskStatusCommand;
        private CommandViewModel _takeTaskToExecuteCommand;
        private CommandViewModel _backTaskToCompetionCommand;
        private CommandViewModel _finishTaskCommand;
        private CommandViewModel _revokeTaskCommand;
        private CommandViewModel _giveTaskToPalnningCommand;
        private CommandViewModel _takeTaskToPlanningToExecuteCommand;
        private CommandViewModel _finishTaskToPlanningCommand;
        private CommandViewModel _backTaskToPlanningToCompetionCommand;
        private CommandViewModel _comfirmFinishedTaskToPlanningStatusCommand;
        private CommandViewModel _revokeTaskToPlanningCommand;
        private CommandViewModel _selectTaskOnChartCommand;
        private CommandViewModel _scaleToFitCommand;
        private CommandViewModel _switchTaskType;
        private CommandViewModel _selectAllCommand;
        private CommandViewModel _copyCommand;
        private CommandViewModel _pastCommand;
        private CommandViewModel _cutCommand;
        private CommandViewModel _projectListCommand;
        private CommandViewModel _showActiveUserCommand;
        private StateViewModel _showChatCommand;

        private bool _isBusy;
        private bool _taskIsEditing;
        /// <summary>
        /// Set by edits and cleared after a save. The backup manager reads it through a lambda, so
        /// it always sees the current value.
        /// </summary>
        private bool _allowSave;
        private bool _showChat;
        private bool _showCriticalPath;
        private bool _showPlanGantt = true;
        private bool _showPreviousWorkPosition;
        private bool _isInPrintMode;
        /// <summary>
        /// Null means the value must be worked out again; RefreshProjectAsync resets it to null
        /// after reloading.
        /// </summary>
        private bool? _isPartialEditable;
        private bool? _removeAllBlockingDependencies;
        private string _nameFilterState = string.Empty;
        private ActivityFilterType _filtertype = ActivityFilterType.None;
        private DateTime _chartStartTime;
        private DateTime _chartEndTime;
        private IPlanActivity _selectedActivity;
        private List<Resource> _filteredResources = new List<Resource>();
        private List<ResourceViewModel> _projectResources = new List<ResourceViewModel>();
        private ResourceObserver _resourceObserver;
        /// <summary>
        /// Keyed by work GuidId, with one observer per work; AddResourceLoadObserver and
        /// RemoveResourceLoadObserver keep the event subscriptions and this map in step.
        /// </summary>
        private readonly Dictionary<Guid, ResourceLoadObserver> _resourceLoadObservers = new Dictionary<Guid, ResourceLoadObserver>();
        private ResourcesLoadViewModel _resourceModel;
        private Printing.PrintControlViewModel _printControlViewModel;
        private Task _refreshResourcesTask;
        private List<TaskInfo> _allGivenTaskForCurrentUser;
        /// <summary>
        /// SubPlanIds of the subplans that are loaded. As a set it stops one subplan from being
        /// loaded twice, and GetExcludedPlanIds keeps these plans out of plan selection.
        /// </summary>
        private readonly HashSet<string> _subplansIDs = new HashSet<string>();
        /// <summary>
        /// Created only for shown, partially editable editors when an IDataBaseService is
        /// available; stays null otherwise, so it is used with ?..
        /// </summary>
        private PlanBackupManager _planBackupManager;

        /// <summary>
        /// Скопированные (вырезанные) работы для вставки.
        /// </summary>
        private List<WorkViewModel> _clipboardWorks = new List<WorkViewModel>();

        #endregion

        #region Создание

        /// <summary>
        /// Инициализирует редактор плана. Команды, что создаются один раз (обновление,
        /// сохранение, отмена, повтор, печать), собираются здесь.
        /// </summary>
        protected PlanViewModel(ShortPlanViewModel plan, PlanListViewModel planList, PlanListNavigationState navigationState, IServiceProvider services)
            : base(NavigationType.Launcher, services)
        {
            PlanInfo = plan;
            _planList = planList;
            _navigationState = navigationState;

            _planService = services.GetService<IPlanService>();
            _taskService = services.GetService<ITaskService>();
            _outerTaskService = services.GetService<IOuterTaskService>();
            _taskJournalDataSource = services.GetService<ITaskJournalDataSource>();
            _chatService = services.GetService<IChatService>();
            _userService = services.GetService<IUserService>();
            _dialogService = services.GetService<IDialogService>();
            _attachDocumentService = services.GetService<IAttachDocumentService>();
            _activeUserService = services.GetService<IActiveUserService>();
            _workDictionaryService = services.GetService<IWorkDictionaryService>();

            // Refresh is disabled while IsBusy, which SaveProjectAsync sets during a save.
            RefreshCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(RefreshProjectAsync, () => !IsBusy, GetType().FullName, nameof(RefreshCommand)),
                Resources.Refresh, "Refresh", shortCut: "F5");
            // The ribbon save passes needUpdate true, so a successful save also reloads the plan
            // and rebuilds the gantt.
            SaveCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(() => SaveProjectAsync(true), () => IsPartialEditable && !IsBusy, GetType().FullName, nameof(SaveCommand)),
                Resources.Save, "Save", shortCut: "Ctrl+S");
            // Undo and redo act on the shared UndoRedoManager instance, which holds the entries
            // that handlers in this class push.
            UndoCommand = new CommandViewModel(_commandsFactory.CreateRelayCommand(param => UndoRedoManager.UndoRedoManager.Instance().Undo(), param => IsPartialEditable && UndoRedoManager.UndoRedoManager.Instance().CanUndo),
                Resources.Undo, "Undo", shortCut: "Ctrl+Z");
            RedoCommand = new CommandViewModel(_commandsFactory.CreateRelayCommand(param => UndoRedoManager.UndoRedoManager.Instance().Redo(), param => IsPartialEditable && UndoRedoManager.UndoRedoManager.Instance().CanRedo),
                Resources.Redo, "Redo", shortCut: "Ctrl+Y");
            // Printing needs at least one item and is disabled while the editor is already in
            // print mode.
            PrintCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnExecutePrintCommand, () => !IsInPrintMode && TaskItems.Any(), GetType().FullName, nameof(PrintCommand)),
                Resources.Print, "Print", shortCut: "Ctrl+P");
            ActionCommands = new ObservableCollection<CommandViewModel> { SaveCommand, UndoCommand, RedoCommand, RefreshCommand, PrintCommand };
            LayoutsGroup = new GroupViewModel();

            // The ribbon toggles run their setters asynchronously; CancelActivitiesAsync waits for
            // the update each wrapper has pending.
            ShowProjectTask = new CancellableLongUpdatingValue<bool>(SetShowProjectTaskAsync);
            ShowAllResourcesLoads = new CancellableLongUpdatingValue<bool>(SetShowAllResourcesLoadsAsync);
            // The editor starts by showing its own plan only.
            ShowedPlans = new ObservableCollection<ShortPlanViewModel> { plan };
        }

        /// <summary>
        /// Создаёт редактор плана.
        /// </summary>
        /// <param name="plan">План из списка.</param>
        /// <param name="needReload">Not read: the editor opens the plan as its caller loaded it
        /// (PlanUpdater.UpdatePlanAsync, from the plan's backup or from the service).</param>
        /// <param name="planList">Список планов, команды состояния которого показываются в
        /// плане.</param>
        /// <param name="navigationState">Вкладка списка, из которой открыт план.</param>
        /// <param name="services">Сервисы окна.</param>
        /// <param name="isShown">Редактор показывается: он строит диаграмму, загружает подпланы, ставит
        /// работы под строку проекта (см. LoadTaskItemsAsync) и ведёт резервную копию плана.</param>
        public static async Task<PlanViewModel> CreateAsync(ShortPlanViewModel plan, bool needReload, PlanListViewModel planList,
            PlanListNavigationState navigationState, IServiceProvider services, bool isShown = true)
        {
            // The constructor is protected, so callers go through CreateAsync, which finishes
            // loading before returning the editor.
            var viewModel = new PlanViewModel(plan, planList, navigationState, services);
            await viewModel.InitAsync(isShown);
            return viewModel;
        }

        /// <summary>
        /// Читает план из сервиса; план, которого сервис не вернул, - ошибка загрузки.
        /// </summary>
        private static async Task<Plan> GetPlanModelAsync(IPlanService planService, string planId)
        {
            Plan plan = await planService.GetPlanAsync(planId);
            // A null plan is turned into a load error, so callers such as RefreshProjectAsync stop
            // before changing any state.
            if (plan == null)
            {
                throw new Exception(ResourceHelper.PlanToProject(Resources.LoadPlanFailed, Resources.LoadPlanFailedNetwork));
            }
            return plan;
        }

        /// <summary>
        /// Редактор плана вне списка планов, который не показывается (для расчёта загрузки ресурсов
        /// по планам списка).
        /// </summary>
        public static Task<PlanViewModel> CreateAsync(ShortPlanViewModel plan, bool needReload, IServiceProvider services)
        {
            // Passes no plan list, the Plans tab and isShown false, so InitAsync stops before the
            // gantt, subplans and backup.
            return CreateAsync(plan, needReload, null, PlanListNavigationState.Plans, services, false);
        }

        private async Task InitAsync(bool isShown)
        {
            // Permissions are taken from ResourceCache.CurrentUserInfo, which must be set before
            // an editor is created.
            SyrelinUserInfo userInfo = ResourceCache.CurrentUserInfo;
            _workDictionaryPermission = userInfo.GetPermission<WorkDictionaryPermission>();
            _templatesPermission = userInfo.GetPermission<TemplatesPermission>();

            // TaskItems must exist before the steps below: SubscribeToTaskItems, the gantt model
            // and the work subscriptions all read it.
            await LoadTaskItemsAsync(isShown);
            // An editor opened from the list shares the list's custom-field collection; otherwise
            // it gets an empty one.
            PlanCustomFields = _planList?.PlanCustomFields ?? new ObservableCollection<PlanCustomFieldViewModel>();

            // Templates get no resource view models and no observer; _projectResources stays empty
            // and _resourceObserver stays null.
            if (!IsTemplate)
            {
                _projectResources = ResourceCache.AllowedResourcesList.Select(resource => new ResourceViewModel(resource)).ToList();
                _resourceObserver = new ResourceObserver(_projectResources);
            }

            UpdateFilteredResources();
            _allGivenTaskForCurrentUser = await _taskService.GetAllTasksForCurrentUserAsync();
            SubscribeToTaskItems();
            if (!isShown)
            {
                // Only its plan's name is read (LoadResourceConcretePlan): it builds no gantt, which
                // would bind the works it shares with the plan list to its own activities, and keeps
                // no backup of the plan.
                return;
            }
            // The gantt is built before subplans load, so LoadSubplanAsync can use each root's
            // gantt sort order, falling back to TaskID while no activity exists.
            CreateGanttModel();
            await LoadSubplansAsync();
            SubscribeToWorks();
            PlanInfo.IsOpened = true;

            var dataBaseService = Services.GetService<IDataBaseService>();
            // Backups are kept only for plans the user may edit, and only when a database service
            // is registered.
            if (IsPartialEditable && dataBaseService != null)
            {
                _planBackupManager = new PlanBackupManager(PlanInfo, dataBaseService, () => _allowSave, TakeWorksFromGantt);
                _planBackupManager.Start();
            }
        }

        /// <summary>
        /// The editor's own list: the plan's project row, named after the plan, then the plan's works.
        /// Its collection handler copies added works into PlanInfo.TaskItems; the row is not one of
        /// them, so it is not saved. In a shown editor the works stand one level below the row, as
        /// UpdateActivityAttributes takes them back on save (the top works at level 1 here); an editor
        /// that is not shown leaves the works it shares with the plan list as they are.
        /// </summary>
        private async Task LoadTaskItemsAsync(bool isShown)
        {
            ObservableCollection<WorkViewModel> works = await PlanInfo.GetTaskItemsAsync();
            // The top works stand at the lowest level: the stored one, or one deeper where an editor
            // was closed without the save that reloads the plan (a read-only plan).
            int topLevel = works.Select(task => task.IndentLevel).DefaultIfEmpty().Min();
            // IsPartialEditable is counted from the plan's top works.
            TopTaskItems = new ObservableCollection<WorkViewModel>(works.Where(task => task.IndentLevel <= topLevel));
            if (isShown)
            {
                foreach (WorkViewModel work in works)
                {
                    // Worked example: levels 2,3,3,2 give topLevel 2 and a shift of -1, so the
                    // levels become 1,2,2,1. Levels 0,1 shift by +1 to 1,2. Either way the top
                    // works end up at level 1, under the project row.
                    work.IndentLevel += 1 - topLevel;
                }
            }
            // The project row wraps a fresh Work that carries only the plan name;
            // IsProjectActivity marks it so predicates and selection can skip it.
            var projectRow = new WorkViewModel(new Work { TaskName = PlanInfo.PlanName }, PlanInfo) { IsProjectActivity = true };
            // The project row is always the first item, ahead of the works.
            TaskItems = new ObservableCollection<WorkViewModel>(new[] { projectRow }.Concat(works));
        }

        /// <summary>
        /// Модель диаграммы над работами плана; работы, добавленные или удалённые в диаграмме,
        /// попадают в TaskItems. Гантт плана получает модель через привязку к GanttModel.
        /// </summary>
        private void CreateGanttModel()
        {
            // The old model is kept until the new one is published, and disposed only after the
            // GanttModel change is raised.
            DataBoundPlanGantt oldModel = GanttModel;
            // Start falls back from the base start to the works' start to today. End falls back
            // from the base end to the works' end to start, so with no dates at all the gantt
            // covers today only.
            DateTime start = PlanInfo.BaseStartTime ?? PlanInfo.TasksStartTime ?? DateTime.Today;
            DateTime end = PlanInfo.BaseEndTime ?? PlanInfo.TasksEndTime ?? start;
            // A missing calendar or one marked as default uses the global default plan schedule.
            MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule schedule = PlanInfo.Calendar == null || PlanInfo.Calendar.IsDefaultShedule
                ? Elvedex.SYRELIN.Data.Settings.GlobalSettings.DefaultPlanShedule.Schedule
                : PlanInfo.Calendar.Schedule;
            // The callbacks pass works that the gantt adds or removes into TaskItems, so the gantt
            // and TaskItems stay in step.
            GanttModel = new DataBoundPlanGantt(TaskItems.Cast<IPlanActivityBoundObject>().ToList(), start, end, _projectResources, schedule, null,
                obj => TaskItems.Add((WorkViewModel)obj), obj => TaskItems.Remove((WorkViewModel)obj));
            // The gantt shows VisibleActivities: the built model hides the project row, and shows it
            // where the ribbon's ShowProjectTask says so (after a refresh).
            if (ShowProjectTask.Value)
            {
                GanttModel.ShowProjectActivity();
            }
            // The resource filter is copied onto the new model; a rebuilt gantt would otherwise
            // lose it.
            GanttModel.FilteredResources = FilteredResources;
            OnPropertyChanged(nameof(GanttModel));
            oldModel?.Dispose();
        }

        /// <summary>
        /// Подписывается на работы TaskItems: их изменения разрешают сохранение и ведут этапы,
        /// изменения ресурсов видит наблюдатель ресурсов. Перечитанный план приходит с новыми
        /// работами, поэтому подписка повторяется после каждого обновления. Подписка идёт после
        /// построения диаграммы и загрузки подпланов: они не меняют план.
        /// </summary>
        private void SubscribeToWorks()
        {
            foreach (WorkViewModel work in TaskItems)
            {
                // Removing before adding leaves exactly one handler per work, even when this runs
                // again for works that are already subscribed.
                work.PropertyChanged -= TaskPropertyChanged;
                work.PropertyChanged += TaskPropertyChanged;
                if (IsNotTemplate)
                {
                    // Only non-template editors create _resourceObserver in InitAsync, so resource
                    // events are hooked only under this check.
                    work.ResourcesChanged -= _resourceObserver.Observe;
                    work.ResourcesChanged += _resourceObserver.Observe;
                }
            }
        }

        /// <summary>
        /// Called before a refresh replaces the works and when disposing, so works that have been
        /// dropped stop reaching this editor.
        /// </summary>
        private void UnsubscribeFromWorks()
        {
            foreach (WorkViewModel work in TaskItems)
            {
                work.PropertyChanged -= TaskPropertyChanged;
                if (IsNotTemplate)
                {
                    work.ResourcesChanged -= _resourceObserver.Observe;
                }
            }
        }

        #endregion

        #region Свойства ядра

        public BaseChatViewModel PlanChat { get; private set; }

        /// <summary>
        /// Chat of the selected work; the project row has none.
        /// </summary>
        public BaseChatViewModel SelectedWorkChat => SelectedActivity == null || SelectedActivity.IsProjectActivity ? null : SelectedActivity.GetDataSource().Chat;

        public bool ShowChat
        {
            get { return _showChat; }
            set
            {
                _showChat = value;
                // The ribbon chat state is updated first; the two chat loads below are started
                // without being awaited, and each returns at once when it has nothing to do.
                ShowChatCommand.SetStateWithUpdate(value);
                OnPropertyChanged(nameof(ShowChat));
                OnPropertyChanged(nameof(IsNotShowTemplateChat));
                // The discards start the loads without waiting; the setter returns before any chat
                // is ready.
                _ = InitPlanChatAsync();
                _ = InitSelectedWorkChatAsync();
            }
        }

        private void SetShowChat(StateViewModel state, object parameter)
        {
            ShowChat = true;
        }

        private void SetHideChat(StateViewModel state, object parameter)
        {
            ShowChat = false;
        }

        public void OpenPlanChat()
        {
            // ShowChat is set before the event is raised, so chat loading has started when the
            // view opens the plan chat.
            ShowChat = true;
            CallEvent(OpenPlanChatEvent);
        }

        public void OpenWorkChat()
        {
            ShowChat = true;
            CallEvent(OpenWorkChatEvent);
        }

        /// <summary>
        /// Called when the selection changes: the edit predicates and the work chat are refreshed,
        /// and the work chat starts loading if the panel allows it.
        /// </summary>
        public void UpdateChatProperties()
        {
            OnPropertyChanged(nameof(IsSelectedTasksEditable));
            OnPropertyChanged(nameof(IsSelectedTaskCanBeDecomposed));
            OnPropertyChanged(nameof(SelectedWorkChat));
            _ = InitSelectedWorkChatAsync();
        }

        /// <summary>
        /// The plan's own chat, made once the chat panel is shown; like a work chat it is created on
        /// first open if the server has none.
        /// </summary>
        private async Task InitPlanChatAsync()
        {
            // The plan chat is created once; it stays null while IsNotShowTemplateChat is false.
            if (PlanChat != null || !IsNotShowTemplateChat)
                return;

            PlanChat = await NetworkChatViewModel.CreateAsync(_chatService, PlanInfo.Model);
            OnPropertyChanged(nameof(PlanChat));
        }

        /// <summary>
        /// Loads (on first open creates) the chat of the selected work while the chat panel is shown.
        /// </summary>
        private async Task InitSelectedWorkChatAsync()
        {
            // The project row has no chat, and nothing loads while the template chat condition
            // hides the panel.
            if (SelectedActivity == null || SelectedActivity.IsProjectActivity || !IsNotShowTemplateChat)
                return;

            // ChatInitializingAsync loads the work's chat, creating it on the server when none
            // exists (see summary), before the binding is refreshed.
            await SelectedActivity.GetDataSource().ChatInitializingAsync();
            OnPropertyChanged(nameof(SelectedWorkChat));
        }

        #endregion

        #region События

        public event EventHandler RebindEvent;
        public event Func<WorkEditViewModel, bool> EditTaskEvent;
        public event Func<PlanReportDialog, bool> PlanReportEvent;
        public event Func<SaveFileDialog, bool> ShowSaveFileDialog;
        public event Func<Window, bool> ShowDialog;
        public event Action SetMainTableForHidingResourceLoad;
        public event Action SetMainTableForShowingResourceLoad;
        public event EventHandler<ReturnEventArgs<WorkViewModel>> AddTaskEvent;
        public event EventHandler<ReturnEventArgs<WorkViewModel>> AddSummaryTaskEvent;
        public event EventHandler<ReturnEventArgs<WorkViewModel>> AddSummaryPlanningTaskEvent;
        public event EventHandler<ReturnEventArgs<WorkViewModel>> AddToSummaryPlanningTaskEvent;
        public event EventHandler<ReturnEventArgs<WorkViewModel>> InsertTaskEvent;
        public event EventHandler<ReturnEventArgs<InsertChildWorkEventArg>> InsertAsChildEvent;
        public event EventHandler<EventArg<PlanSelectionViewModel>> SelectPlan;
        public event EventHandler<DeleteWorksEventArgs> DeleteTaskEvent;
        public event EventHandler MoveUpEvent;
        public event EventHandler MoveDownEvent;
        public event EventHandler RefreshProjectEvent;
        public event EventHandler<EventArg<ActiveUsersViewModel>> ShowActiveUserEvent;
        public event EventHandler<EventArg<PlanMainData>> SettingPlan;
        public event EventHandler PlanSettingsChanged;
        public event EventHandler<ReturnEventArgs<PlanCustomFieldViewModel>> GenerateCustomFieldEvent;
        public event EventHandler<ReturnEventArgs<PlanCustomFieldViewModel>> RenameCustomFieldEvent;
        public event EventHandler<ReturnEventArgs<PlanCustomFieldViewModel>> RemoveCustomFieldEvent;
        public event EventHandler<ReturnEventArgs<PlanCustomFieldViewModel>> RetypeCustomFieldEvent;
        public event EventHandler NeedUpdateTableColumnsEvent;
        public event EventHandler ShowLayoutsDialog;
        public event EventHandler SaveUISettings;
        public event EventHandler RememberResourceLoadFiltering;
        public event EventHandler RecoverResourceLoadFiltering;
        public event EventHandler OpenPlanChatEvent;
        public event EventHandler OpenWorkChatEvent;
        public event EventHandler DisposeEvent;

        /// <summary>
        /// Null-safe raisers: an event with no subscribers is skipped.
        /// </summary>
        private void CallEvent(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
        }

        private void CallEvent<T>(EventHandler<ReturnEventArgs<T>> handler, T value)
        {
            handler?.Invoke(this, new ReturnEventArgs<T>(value));
        }

        #endregion

        #region Сохранение, обновление, возврат к списку

        /// <summary>
        /// Сохраняет план (слияние с серверной версией делает сервис планов).
        /// </summary>
        /// <param name="needUpdate">После сохранения перечитать план и перестроить диаграмму.</param>
        /// <returns>false, если план не удалось взять на изменение или сохранить.</returns>
        public async Task<bool> SaveProjectAsync(bool needUpdate = false)
        {
            // A plan the user cannot edit has nothing to save, so this counts as success;
            // OnNavigateBackAsync-style callers are not blocked by it.
            if (!IsPartialEditable)
            {
                return true;
            }

            // The earlier IsBusy value is restored in the finally block, so a save started while
            // already busy leaves the editor busy.
            var isBusy = IsBusy;
            try
            {
                IsBusy = true;
                // The order is fixed: works are written to the database, TaskItems are synced into
                // the model, and only then is the plan checked out and saved.
                await UpdateTasksInDataBaseAsync();
                PlanInfo.SynchTaskItems();
                // A null transaction means the plan could not be taken for editing; the user is
                // warned and false is returned, with IsBusy still restored.
                Transaction transaction = _planService.CheckPlanOut(PlanInfo.Model);
                if (transaction == null)
                {
                    MessageBox.Show(ResourceHelper.PlanToProject(Resources.CheckPlanOutFailed, Resources.CheckPlanOutFailedNetwork),
                        Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                bool saved;
                // The inner finally checks the plan back in even when saving or updating
                // attributes throws.
                try
                {
                    // Saving and the attribute update share one transaction; the update runs after
                    // SavePlanAsync whatever saved returns.
                    saved = await _planService.SavePlanAsync(PlanInfo.Model, transaction);
                    // The plan's settings (name, dates, initiator, responsible...) are the object's attributes, apart from its XML.
                    await _planService.UpdatePlanAttributesAsync(transaction, PlanInfo.Model, PlanInfo.Model.PlanInfo.GetSettingsAttributeForSave());
                }
                finally
                {
                    _planService.CheckPlanIn(transaction);
                }

                // Once the transaction is closed, the editor no longer counts as changed.
                _allowSave = false;
                var dataBaseService = Services.GetService<IDataBaseService>();
                // The local backup is removed only after a successful save, and only when a
                // database service exists.
                if (saved && dataBaseService != null)
                {
                    PlanBackupManager.DeleteBackup(PlanInfo.SaveId, dataBaseService);
                }

                // The reload happens only after a successful save; a failed save keeps the editor
                // as it is.
                if (saved && needUpdate)
                {
                    await RefreshProjectAsync();
                }
                return saved;
            }
            finally
            {
                IsBusy = isBusy;
            }
        }

        /// <summary>
        /// Строка проекта (сводная работа всего плана) показывается и скрывается моделью
        /// диаграммы; сроки плана пересчитываются.
        /// </summary>
        private async Task DisplayProjectTaskAsync()
        {
            // Showing or hiding the project row changes what the plan's times are computed over,
            // so they are recomputed straight after.
            GanttModel.ShowProjectActivity();
            await PlanInfo.UpdatePlanTasksTimesAsync();
        }

        private async Task HideProjectTaskAsync()
        {
            GanttModel.HideProjectActivity();
            await PlanInfo.UpdatePlanTasksTimesAsync();
        }

        private async Task OnSaveAndUpdatePlanExecutedAsync()
        {
            await SaveProjectAsync(true);
        }

        /// <summary>
        /// Перечитывает план из сервиса и перестраивает диаграмму.
        /// </summary>
        private async Task RefreshProjectAsync()
        {
            // The plan is read first. If the service returns nothing, GetPlanModelAsync throws
            // before any subscription or item is touched, and the editor keeps its current state.
            Plan plan = await GetPlanModelAsync(_planService, PlanInfo.Model.SaveId);

            // UI settings are saved before the model and gantt are replaced.
            CallEvent(SaveUISettings);
            // The old works are unsubscribed before LoadProjectAsync replaces them, so they stop
            // reaching this editor.
            UnsubscribeFromWorks();
            await PlanInfo.LoadProjectAsync(plan);
            // IsPartialEditable, reset below, is counted again from the new top works.
            await LoadTaskItemsAsync(true);
            // The steps from here on repeat InitAsync in the same order: task-item subscription,
            // gantt, subplans, then the work subscriptions.
            SubscribeToTaskItems();
            CreateGanttModel();
            await LoadSubplansAsync();
            SubscribeToWorks();
            _isPartialEditable = null;
            // Undo history does not survive a refresh; entries recorded before it are dropped.
            UndoRedoManager.UndoRedoManager.Instance().Clear();
            OnPropertyChanged(nameof(TaskItems));
            CallEvent(RefreshProjectEvent);
            // Command predicates are asked again, since editability and the items have changed.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Возврат к списку планов: план сохраняется, список открывается на той вкладке, с которой
        /// открыт план, и план в нём выделяется.
        /// </summary>
        private async Task OnNavigateBackAsync()
        {
            // When LoadSelectedPlanAsync returns false, the editor stays open and no navigation
            // happens.
            if (!await LoadSelectedPlanAsync())
            {
                return;
            }

            await NavigationManager.Instance.NavigatePlanListAsync(_navigationState, PlanInfo);
        }

        public async Task CancelActivitiesAsync()
        {
            // Waits for a pending toggle update, if any; a null task means nothing is running.
            await (ShowAllResourcesLoads.UpdateValueTask ?? Task.CompletedTask);
            await (ShowProjectTask.UpdateValueTask ?? Task.CompletedTask);
        }

        public void OnPluginUnLoaded()
        {
            _planBackupManager?.Stop();
        }

        public void Dispose()
        {
            // The parameterless Dispose also disposes the commands.
            Dispose(false);
        }

        /// <summary>
        /// Освобождает редактор; с saveCommands команды остаются рабочими (страница уходит, а
        /// модель ещё используется).
        /// </summary>
        public void Dispose(bool saveCommands)
        {
            // The collection handler and the work handlers are detached first, so nothing in
            // TaskItems calls back into a disposed editor.
            TaskItems.CollectionChanged -= TaskItemsCollectionChanged;
            UnsubscribeFromWorks();
            _planBackupManager?.Stop();
            // Removing the active-user mark is started but not awaited.
            _ = _activeUserService.RemoveActiveUserAsync(PlanInfo.Model);
            CallEvent(DisposeEvent);
            if (!saveCommands)
            {
                _commandsFactory.DisposeCommands();
            }
        }

        #endregion

        #region Выделение

        /// <summary>
        /// После перехода к плану выделяется работа, к которой шли (NavigationWorkGuid), если
        /// она задана; затем ссылка сбрасывается.
        /// </summary>
        public override async Task OnNavigatedAsync()
        {
            await base.OnNavigatedAsync();
            // Only editors the user may edit register the current user as active on the plan.
            if (IsPartialEditable)
            {
                await _activeUserService.AddActiveUserAsync(PlanInfo.Model);
            }
            // Guid.Empty means no work was targeted; the target is cleared after use, so it is
            // selected only once.
            if (NavigationWorkGuid != Guid.Empty)
            {
                SetSelection(NavigationWorkGuid);
                NavigationWorkGuid = Guid.Empty;
            }
        }

        /// <summary>
        /// Выделяет работу по идентификатору.
        /// </summary>
        /// <returns>false, если работы нет среди активностей диаграммы.</returns>
        public bool SetSelection(Guid workGuid)
        {
            // Returns false both when there is no gantt model and when no activity's source has
            // this guid.
            IPlanActivity activity = GanttModel?.AllActivities.FirstOrDefault(act => act.GetDataSource()?.GuidId == workGuid);
            if (activity == null)
            {
                return false;
            }

            // The selection list and the single selection are set together, so HasSelection holds;
            // the guid is then passed on through GC when that is set.
            SelectedActivities = new List<IPlanActivity> { activity };
            SelectedActivity = activity;
            GC?.SelectTaskByGuid(workGuid);
            return true;
        }

        private void SelectAllActivities()
        {
            // The project row is excluded; with no works, SelectedActivity becomes null.
            SelectedActivities = GanttModel.AllActivities.Where(act => !act.IsProjectActivity).ToList();
            SelectedActivity = SelectedActivities.FirstOrDefault();
        }

        private void ExecuteSelectTaskOnChart()
        {
            GC.SelectTaskByGuid(SelectedActivity.GetDataSource().GuidId);
        }

        private async Task OnSelectTaskAsync()
        {
            await LoadTaskInformationAsync();
        }

        private void ExpandTasks()
        {
            // Expanding includes the project row, while collapsing below skips it, so the plan row
            // itself never folds up.
            foreach (IPlanActivity activity in GanttModel.AllActivities.Where(act => act.IsSummary))
            {
                GanttModel.ExpandActivity(activity);
            }
        }

        private void CollapseTasks()
        {
            foreach (IPlanActivity activity in GanttModel.AllActivities.Where(act => act.IsSummary && !act.IsProjectActivity))
            {
                GanttModel.CollapseActivity(activity);
            }
        }

        #endregion

        #region Предикаты команд

        /// <summary>
        /// Both a non-empty selection list and a single selected activity are required.
        /// </summary>
        private bool HasSelection => SelectedActivities != null && SelectedActivities.Count > 0 && SelectedActivity != null;

        /// <summary>
        /// Activities whose source is not a WorkViewModel are skipped; a null selection gives an
        /// empty sequence.
        /// </summary>
        private IEnumerable<WorkViewModel> SelectedWorks =>
            SelectedActivities?.Select(act => act.GetDataSource<WorkViewModel>()).Where(work => work != null) ?? Enumerable.Empty<WorkViewModel>();

        private bool CanInsert()
        {
            // Base rule for every insert: the plan is editable and modifiable, not approved, and
            // not being printed.
            return IsEditableBase && !IsApproved && !IsInPrintMode && PlanInfo.CanBeModified;
        }

        private bool CanAdd()
        {
            // Nothing can be added while a work inside a subplan is selected; subplan works are
            // read-only.
            return CanInsert() && (SelectedActivity == null || !SelectedActivity.GetDataSource().IsSubplanChild);
        }

        private bool CanAddStage()
        {
            return CanAdd() && IsEnableAddTask;
        }

        private bool CanAddMilestone()
        {
            return CanAdd() && IsEnableAddTask;
        }

        private bool CanInsertTaskOnCurrentLevel()
        {
            return CanAdd() && IsEnableAddTask;
        }

        private bool CanInsertSummaryTaskOnCurrentLevel()
        {
            // A summary work can wrap at most one selected work.
            return CanInsertTaskOnCurrentLevel() && (SelectedActivities == null || SelectedActivities.Count <= 1);
        }

        private bool CanInsertAsChild()
        {
            return CanInsert() && IsSelectedTaskCanBeDecomposed;
        }

        private bool CanInsertAsSubplan()
        {
            // Subplans cannot be inserted into templates, nor while a subplan's own work is
            // selected.
            return CanInsert() && !IsTemplate && (SelectedActivity == null || !SelectedActivity.GetDataSource().IsSubplanChild);
        }

        private bool CanInsertAsTemplateChild()
        {
            // False while _templatesPermission is still null or denies reading templates.
            return CanInsert() && _templatesPermission?.CanReadTemplates == true;
        }

        private bool CanEdit()
        {
            return HasSelection && !IsInPrintMode && !IsSelectedActivityProjectTask;
        }

        private bool CanDelete()
        {
            return IsSelectedTasksEditable && !IsInPrintMode;
        }

        private bool CanSelectTask()
        {
            return HasSelection && !IsInPrintMode;
        }

        private bool CanMoveLeft()
        {
            // Level 1 is the top level under the project row (see LoadTaskItemsAsync), so works
            // there cannot move further left.
            return IsSelectedTasksEditable && SelectedActivities.All(act => act.IndentLevel > 1);
        }

        private bool CanMoveRight()
        {
            // Only the topmost selected activities are checked, and each must be indentable; while
            // GC is null the command is disabled.
            return IsSelectedTasksEditable && GC != null && GC.GetTopSelectedActivities(true).All(act => GC.CanIndent(act));
        }

        private bool CanMoveUp()
        {
            // Moving up or down works on exactly one selected activity.
            return IsSelectedTasksEditable && SelectedActivities.Count == 1;
        }

        private bool CanMoveDown()
        {
            return IsSelectedTasksEditable && SelectedActivities.Count == 1;
        }

        private bool CanBindTasks()
        {
            return IsSelectedTasksEditable && SelectedActivities.Count > 1;
        }

        private bool CanDeleteDependecy()
        {
            // Enabled when any selected activity has at least one predecessor or successor.
            return IsSelectedTasksEditable && SelectedActivities.Any(act => GanttModel.Dependencies.GetPredecessors(act).Any() || GanttModel.Dependencies.GetSuccessors(act).Any());
        }

        private bool CanSetPercent()
        {
            // A percent can be set only on leaf works that have no task issued for them.
            return IsSelectedTasksEditable && SelectedWorks.All(work => !work.IsParent && work.OuterTaskId == null);
        }

        private bool CanCorrectPlanToDate()
        {
            return IsEditable && TaskItems.Any() && !IsInPrintMode;
        }

        private bool CanChangeEnableMode(object parameter)
        {
            return IsEditable;
        }

        private bool CanExecuteCopyCommand()
        {
            return HasSelection && !IsInPrintMode && !IsSelectedActivityProjectTask;
        }

        private bool CanExecuteCutCommand()
        {
            return CanDelete();
        }

        private bool CanExecutePastCommand()
        {
            return _clipboardWorks.Count > 0 && CanInsert();
        }

        private bool CanGiveTasks()
        {
            // Tasks are issued only from plans, not templates, and every selected work must be a
            // modifiable leaf.
            return HasSelection && !IsTemplate && !IsInPrintMode && IsPlan && SelectedWorks.All(work => work.CanBeModified && !work.IsParent);
        }

        private bool CanExecuteGiveTask()
        {
            // A work whose task was already issued is accepted again only if that task can still
            // be started or stopped.
            return CanGiveTasks() && SelectedWorks.All(work => !work.TaskWasGiven || work.TaskInfo.CanBeStarted || work.TaskInfo.CanBeStopped);
        }

        private bool CanExecuteAddToExistingTask()
        {
            // A work can join an existing task only if it has none yet, or its task is broken off
            // or can still be stopped.
            return CanGiveTasks() && SelectedWorks.All(work => work.OuterTaskId == null || work.TaskInfo.StateIsBreak || work.TaskInfo.CanBeStopped);
        }

        private bool CanTakeToExecuteTask()
        {
            // The lifecycle predicates need an issued task in a fixed state for every selected
            // work: Hand to take a task, Start to finish it, Ready to confirm it or send it back.
            return HasSelection && !IsInPrintMode && SelectedWorks.All(work => work.OuterTaskId != null && work.TaskInfo.State == TaskStatus.Hand);
        }

        private bool CanFinishTask()
        {
            return HasSelection && !IsInPrintMode && SelectedWorks.All(work => work.OuterTaskId != null && work.TaskInfo.State == TaskStatus.Start);
        }

        private bool CanConfirmOnBackTask()
        {
            return HasSelection && !IsInPrintMode && SelectedWorks.All(work => work.OuterTaskId != null && work.TaskInfo.State == TaskStatus.Ready);
        }

        private bool CanRevokeTasks()
        {
            return HasSelection && !IsInPrintMode && SelectedWorks.All(work => work.OuterTaskId != null && work.TaskInfo.CanBeStopped);
        }

        private static WorkViewModel PlanningWork(WorkViewModel work)
        {
            // Planning-task commands act on the linked planning work when there is one, otherwise
            // on the work itself.
            return work.HasLinkedPlannigWork ? work.LinkedPlannigWork : work;
        }

        private bool CanGiveTaskToPlanning()
        {
            return CanGiveTasks();
        }

        private bool CanTakeToExecuteTaskToPlanning()
        {
            // The planning variants check OuterTaskToPlanningId and the state on the work chosen
            // by PlanningWork.
            return HasSelection && !IsInPrintMode && SelectedWorks.Select(PlanningWork).All(work => work.OuterTaskToPlanningId != null && work.TaskInfo.State == TaskStatus.Hand);
        }

        private bool CanFinishTaskToPlanning()
        {
            return HasSelection && !IsInPrintMode && SelectedWorks.Select(PlanningWork).All(work => work.OuterTaskToPlanningId != null && work.TaskInfo.State == TaskStatus.Start);
        }

        private bool CanConfirmOnBackTaskToPlanning()
        {
            return HasSelection && !IsInPrintMode && SelectedWorks.Select(PlanningWork).All(work => work.OuterTaskToPlanningId != null && work.TaskInfo.State == TaskStatus.Ready);
        }

        private bool CanRevokeTasksToPlanning()
        {
            return HasSelection && !IsInPrintMode && SelectedWorks.Select(PlanningWork).All(work => work.OuterTaskToPlanningId != null && work.TaskInfo.CanBeStopped);
        }

        #endregion

        #region Жизненный цикл задач

        private Task OnTakeTaskToExecuteAsync()
        {
            // Each handler passes the matching task-service method to ExecuteTaskActionAsync,
            // which applies it to the selection.
            return ExecuteTaskActionAsync(_taskService.TakeTaskToExecuteAsync);
        }

        private Task OnFinishTaskAsync()
        {
            return ExecuteTaskActionAsync(_taskService.FinishTaskAsync);
        }

        /// <summary>
        /// Возврат на доработку: фактический прогресс обнуляется.
        /// </summary>
        private Task OnBackTaskToCompletionAsync()
        {
            return ExecuteTaskActionAsync(_taskService.BackTaskToCompletionAsync, true);
        }

        private Task OnConfirmFinishedTaskStatusAsync()
        {
            return ExecuteTaskActionAsync(_taskService.ConfirmFinishedTaskStateAsync);
        }

        private Task OnTakeTaskToPlanningToExecuteAsync()
        {
            return ExecuteTaskToPlanningActionAsync(_taskService.TakeTaskToExecuteAsync);
        }

        private Task OnFinishTaskToPlanningAsync()
        {
            return ExecuteTaskToPlanningActionAsync(_taskService.FinishTaskAsync);
        }

        private Task OnBackTaskToPlanningToCompletionAsync()
        {
            // Unlike OnBackTaskToCompletionAsync, the planning variant passes no progress-reset
            // flag.
            return ExecuteTaskToPlanningActionAsync(_taskService.BackTaskToCompletionAsync);
        }

        private Task OnConfirmFinishedTaskToPlanningStatusAsync()
        {
            return ExecuteTaskToPlanningActionAsync(_taskService.ConfirmFinishedTaskStateAsync);
        }

        private bool ConfirmAction(string caption, string message)
        {
            // Only an explicit Yes confirms; closing the box counts as No.
            return MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private async Task ShowActiveUserAsync()
        {
            List<ActiveUser> users = await _activeUserService.GetActiveUsersAsync(PlanInfo.Model);
            var activeUsers = new ActiveUsersViewModel(users, PlanInfo.Model, Services);
            ShowActiveUserEvent?.Invoke(this, new EventArg<ActiveUsersViewModel>(activeUsers));
        }

        #endregion

        #region Создание работ

        /// <summary>
        /// Новая работа плана: начинается с сегодняшнего рабочего дня, текущий пользователь -
        /// инициатор; работа с трудоёмкостью получает 8 часов.
        /// </summary>
        private WorkViewModel GetNewTask(bool hasEffort, bool isStage = false)
        {
            // A new work starts today at 08:00, with its preferred and actual start the same;
            // effort is either 8 hours or zero.
            var start = DateTime.Today.AddHours(8);
            var work = new WorkViewModel(new Work
            {
                TaskId = GetNewTaskId(),
                TaskName = isStage ? Resources.Stage : Resources.NewTaskName,
                PreferredStartTime = start,
                StartTime = start,
                RequiredEffort = hasEffort ? TimeSpan.FromHours(8) : TimeSpan.Zero,
                IsStage = isStage,
                TaskInfo = new TaskInfo()
            }, PlanInfo)
            {
                Iniciator = ResourceCache.CurrentUser
            };
            // The plan's user rights are copied onto the new work before it is returned.
            InitCommonUserRights(work);
            return work;
        }

        /// <summary>
        /// Новая работа плана со свойствами source, но без выданных по source задач.
        /// </summary>
        private WorkViewModel CopyAsNewTask(WorkViewModel source)
        {
            // The copy starts as a new work of this plan. Its task info and both outer task ids
            // are cleared after copying, so whatever CopyPropertyFromWork brought over, the copy
            // carries no issued tasks.
            WorkViewModel copy = GetNewTask(true);
            copy.CopyPropertyFromWork(source);
            copy.TaskInfo = new TaskInfo();
            copy.OuterTaskId = null;
            copy.OuterTaskToPlanningId = null;
            return copy;
        }

        private int GetNewTaskId()
        {
            // Worked example: TaskIDs 0 (the project row), 1, 2 and 5 give a new id of 6; an empty
            // list gives 1.
            return TaskItems.Count == 0 ? 1 : TaskItems.Max(task => task.TaskID) + 1;
        }

        /// <summary>
        /// Права плана переносятся на новую работу.
        /// </summary>
        private void InitCommonUserRights(WorkViewModel work)
        {
            // Each plan right is cloned for users the work has no right for yet; a plan with null
            // UserRights adds nothing.
            foreach (UserRight right in PlanInfo.Model.UserRights ?? new List<UserRight>())
            {
                if (work.UserRights.All(existing => existing.UserId != right.UserId))
                {
                    work.UserRights.Add((UserRight)right.Clone());
                }
            }
        }

        private void UpdateSortOrderForShowingSummaryTaskMode()
        {
            SynchTaskItems();
        }

        private void SynchTaskItems()
        {
            // The model is synced from TaskItems, and BlockGanttControl is told to update.
            PlanInfo.SynchTaskItems();
            OnPropertyChanged(nameof(BlockGanttControl));
        }

        private async Task OnWorkDictionaryAsync()
        {
            WorkDictionary workDictionary = await _workDictionaryService.GetWorkDictionaryAsync();
            // The dialog is disposed by using, whatever its result.
            using (var dialog = new WorkDictionaryDialog(workDictionary, FilteredResources, false, _workDictionaryPermission))
            {
                // Cancelling the dialog, or confirming with no works selected, adds nothing.
                if (Helpers.Helper.LaunchDialog(dialog) != true || dialog.SelectedWorks == null)
                    return;
                // All dictionary works are added in one undo transaction, so a single undo removes
                // them together.
                using (new UndoTransaction("Add works from dictionary"))
                {
                    foreach (WorkDictionaryRecord record in dialog.SelectedWorks)
                    {
                        WorkViewModel work = GetNewTask(true);
                        work.TaskName = record.Name;
                        // The record's effort is a number of hours, for example 2.5 gives 2 h 30
                        // min.
                        work.RequiredEffort = TimeSpan.FromHours(record.Effort);
                        // The executor is set only when the record has one; otherwise the work
                        // keeps no fixed resource.
                        if (record.Executor != null)
                        {
                            work.ConstraintedResource = record.Executor;
                        }
                        OnAddTask(work);
                    }
                }
            }
        }

        /// <summary>
        /// Подплан: новая работа, ссылающаяся на другой план; его работы вставляются под неё
        /// только для чтения.
        /// </summary>
        private async Task OnAddSubplanAsync()
        {
            // The plan itself and its loaded subplans are left out of the choice.
            PlanSelectionViewModel selection = await PlanSelectionViewModel.CreateAsync(GetExcludedPlanIds(), IsTemplate);
            var args = new EventArg<PlanSelectionViewModel>(selection);
            // The handler is expected to run the selection; GetSelectedPlanAsync returns null when
            // nothing was chosen.
            SelectPlan?.Invoke(this, args);
            ShortPlanViewModel subplan = await GetSelectedPlanAsync(args.Data);
            // Choosing the plan itself adds nothing.
            if (subplan == null || subplan.SaveId == PlanInfo.SaveId)
                return;

            WorkViewModel work = GetNewTask(true);
            work.SubPlanId = subplan.SaveId;
            work.TaskName = subplan.PlanName;
            OnAddTask(work);
            // The work is always added, but the subplan's works are loaded only when its id was
            // not already in the set.
            if (TryToAddSubplanId(work))
            {
                await LoadSubplanAsync(work, work.PlanActivity?.SortOrder ?? work.TaskID, true);
            }
        }

        private Task OnAddTasksFromPlanAsync()
        {
            return AddTasksFromPlanAsync(false);
        }

        private Task OnAddTasksFromTemplateAsync()
        {
            return AddTasksFromPlanAsync(true);
        }

        /// <summary>
        /// Работы выбранного плана (шаблона) копируются дочерними работами выделенной работы.
        /// </summary>
        private async Task AddTasksFromPlanAsync(bool fromTemplate)
        {
            PlanSelectionViewModel selection = await PlanSelectionViewModel.CreateAsync(GetExcludedPlanIds(), IsTemplate, fromTemplate);
            var args = new EventArg<PlanSelectionViewModel>(selection);
            SelectPlan?.Invoke(this, args);
            ShortPlanViewModel source = await GetSelectedPlanAsync(args.Data);
            if (source == null)
                return;

            // Copies go under the selected work when there is one; otherwise they become top-level
            // works.
            WorkViewModel parent = SelectedActivity?.GetDataSource();
            using (new UndoTransaction("Add works from plan"))
            {
                var copies = new Dictionary<Guid, WorkViewModel>();
                // Works are copied in SortOrder, so where a parent sorts before its children, its
                // copy already exists when they are placed.
                foreach (WorkViewModel sourceWork in (await source.GetTaskItemsAsync()).OrderBy(work => work.SortOrder))
                {
                    WorkViewModel copy = CopyAsNewTask(sourceWork);
                    // Maps each source guid to its copy, so later children can find their new
                    // parent.
                    copies[sourceWork.GuidId] = copy;
                    // Parents are matched by comparing the source guid's string form with
                    // SavedParentTaskId.
                    WorkViewModel sourceParent = source.TaskItems.FirstOrDefault(work => work.GuidId.ToString() == sourceWork.Model.SavedParentTaskId);
                    // A copied parent wins, then the selected work, and otherwise the copy is
                    // added as a plain work.
                    if (sourceParent != null && copies.TryGetValue(sourceParent.GuidId, out WorkViewModel newParent))
                        InsertChildTask(copy, newParent);
                    else if (parent != null)
                        InsertChildTask(copy, parent);
                    else
                        OnAddTask(copy);
                }
            }
            // The model is synced once, after the whole undo transaction.
            SynchTaskItems();
        }

        /// <summary>
        /// Сам план и его подпланы не предлагаются к выбору.
        /// </summary>
        private List<object> GetExcludedPlanIds()
        {
            // The ids are boxed to object to match the parameter of
            // PlanSelectionViewModel.CreateAsync.
            return _subplansIDs.Cast<object>().Concat(new object[] { PlanInfo.SaveId }).ToList();
        }

        private async Task<ShortPlanViewModel> GetSelectedPlanAsync(PlanSelectionViewModel selection)
        {
            // Null when PlanView's dialog was cancelled.
            if (selection?.SelectedPlan == null)
                return null;
            // A plan already in the list's ActualPlans is reused; otherwise a new
            // ShortPlanViewModel is created for the chosen plan.
            return PlanListViewModel.ActualPlans.FirstOrDefault(plan => plan.SaveId == selection.SelectedPlan.Id)
                   ?? await ShortPlanViewModel.CreateAsync(selection.SelectedPlan, Services);
        }

        private bool TryToAddSubplanId(WorkViewModel work)
        {
            // HashSet.Add returns false for an id that is already present, and callers skip
            // loading in that case.
            return _subplansIDs.Add(work.SubPlanId);
        }

        /// <summary>
        /// Открытие и обновление плана загружают подпланы его корневых работ подпланов, как их
        /// добавление.
        /// </summary>
        private async Task LoadSubplansAsync()
        {
            // The set is rebuilt from the roots. ToList takes a snapshot, because loading a
            // subplan puts its works into TaskItems while the loop runs.
            _subplansIDs.Clear();
            foreach (WorkViewModel work in TaskItems.Where(task => task.IsSubPlanRoot).ToList())
            {
                if (TryToAddSubplanId(work))
                {
                    await LoadSubplanAsync(work, work.PlanActivity?.SortOrder ?? work.TaskID, true);
                }
            }
        }

        private Task<Plan> GetSubplanAsync(string subPlanId, bool needReference)
        {
            // needReference is not read here.
            return GetPlanModelAsync(_planService, subPlanId);
        }

        private int GetNewLowNoTopSubplanRootId(int subplanTasksCount)
        {
            // Worked example: with a next id of 11 and a subplan of 5 works, the root gets 16.
            return GetNewTaskId() + subplanTasksCount;
        }

        private async Task<int> UpdateSubplanTaskItems(WorkViewModel subplanRoot, int sortOrder, bool needReference)
        {
            return await LoadSubplanAsync(subplanRoot, sortOrder, needReference);
        }

        /// <summary>
        /// Сдвигает номера предшественников подплана на позицию его корня: "2FS" при корне с
        /// порядком 10 даёт "12FS".
        /// </summary>
        private static string GetShiftedPredecessorIndices(string predecessorLine, int shift)
        {
            var result = new List<string>();
            // Entries can be separated by commas or semicolons. Entries without a leading number
            // are dropped, and the result is joined with commas: "2FS; 3SS" with shift 10 gives
            // "12FS,13SS", and "x" gives "".
            foreach (string link in predecessorLine.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string trimmed = link.Trim();
                int digits = trimmed.TakeWhile(char.IsDigit).Count();
                if (digits == 0)
                    continue;
                // Only the leading digits are shifted; the link type and any lag after them are
                // kept as written.
                result.Add((int.Parse(trimmed.Substring(0, digits)) + shift) + trimmed.Substring(digits));
            }
            return string.Join(",", result);
        }

        private async Task OnDeleteSubplan()
        {
            WorkViewModel work = SelectedActivity.GetDataSource();
            // The id is removed from the set, so the same subplan can be added again later;
            // deletion itself asks for confirmation.
            _subplansIDs.Remove(work.SubPlanId);
            await OnDeleteItemsAsync(null, true);
        }

        #endregion

        #region Удаление, копирование, вставка

        /// <summary>
        /// Удаляет работы (по умолчанию - выделенные) вместе с дочерними; удаление отменяемо.
        /// </summary>
        private async Task OnDeleteItemsAsync(List<WorkViewModel> works, bool askConfirmation)
        {
            // Null means the current selection; with nothing to delete the method returns before
            // asking.
            works = works ?? SelectedWorks.ToList();
            if (works.Count == 0)
                return;
            if (askConfirmation && MessageBox.Show(Resources.RemoveWork + "?", Resources.Remove, MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            // Copies are taken before anything is removed, and the undo entry restores them
            // through RestoreDeletedWorks.
            var copies = works.Select(work => work.CopyWork()).ToList();
            UndoRedoManager.UndoRedoManager.Instance().Push(x => RestoreDeletedWorks(x), copies, "Delete works");
            // With IgnorePush set, the removals below record nothing further; the finally block
            // clears it even if removal throws.
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                // Handlers run while the works are still in TaskItems.
                DeleteTaskEvent?.Invoke(this, new DeleteWorksEventArgs(works));
                foreach (WorkViewModel work in works)
                {
                    TaskItems.Remove(work);
                }
                SynchTaskItems();
                _allowSave = true;
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
            // Plan times are recomputed after IgnorePush is cleared, so that recalculation is not
            // suppressed.
            await PlanInfo.UpdatePlanTasksTimesAsync();
        }

        private void RestoreDeletedWorks(List<WorkViewModel> works)
        {
            // The redo entry deletes the works again without asking for confirmation.
            UndoRedoManager.UndoRedoManager.Instance().Push(
                UndoRedoHelper.GetRedoActionForAsync<List<WorkViewModel>>(x => OnDeleteItemsAsync(x, false)), works, "Restore works");
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                foreach (WorkViewModel work in works)
                {
                    // Each work is put back by raising AddTaskEvent for it; the subscriber does
                    // the insertion.
                    CallEvent(AddTaskEvent, work);
                }
                SynchTaskItems();
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        private async Task DeleteAddedSummaryTask(UndoSummaryTaskDataState state)
        {
            // The child is found by comparing its guid's string form with the stored one; if it is
            // found, it is moved out of the summary before the summary is deleted.
            WorkViewModel child = TaskItems.FirstOrDefault(work => work.GuidId.ToString() == state.ChildWorkGuidId);
            if (child?.PlanActivity != null)
            {
                OnOutdentItem(new List<IPlanActivity> { child.PlanActivity });
            }
            await OnDeleteItemsAsync(new List<WorkViewModel> { state.SummaryWork }, false);
        }

        private void OnExecuteCopyCommand()
        {
            // The clipboard holds copies taken at copy time and replaces any earlier clipboard
            // content.
            _clipboardWorks = SelectedWorks.Select(work => work.CopyWork()).ToList();
        }

        private async Task ExecuteCutCommandAsync()
        {
            // Cut copies first, then deletes the same selection without asking.
            OnExecuteCopyCommand();
            await OnDeleteItemsAsync(SelectedWorks.ToList(), false);
        }

        /// <summary>
        /// Вставляет скопированные работы как новые (новые идентификаторы, без задач).
        /// </summary>
        private Task PrepareToPaste()
        {
            using (new UndoTransaction("Paste works"))
            {
                foreach (WorkViewModel source in _clipboardWorks)
                {
                    // Each paste makes fresh copies of the clipboard works, so pasting twice adds
                    // two independent sets.
                    OnAddTask(CopyAsNewTask(source));
                }
            }
            _allowSave = true;
            return Task.CompletedTask;
        }

        private void RestoreCopyWork(WorkViewModel copy)
        {
            // A work no longer in TaskItems is skipped.
            WorkViewModel work = TaskItems.FirstOrDefault(task => task.GuidId == copy.GuidId);
            if (work == null)
                return;
            // The work's current state is pushed as the inverse before the copy is applied with
            // recording off, so undo and redo alternate.
            UndoRedoManager.UndoRedoManager.Instance().Push(RestoreCopyWork, work.CopyWork());
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                work.CopyPropertyFromWork(copy);
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        private void RestoreCopyWorks(List<WorkViewModel> copies)
        {
            using (new UndoTransaction("Restore works"))
            {
                // All restorations share one undo transaction.
                copies.ForEach(RestoreCopyWork);
            }
        }

        private static List<WorkViewModel> CopyWorks(List<WorkViewModel> works)
        {
            return works.Select(work => work.CopyWork()).ToList();
        }

        #endregion

        #region Связи, проценты

        private void OnBindTasks()
        {
            // Links each pair of neighbours in sort order: for A, B, C this creates A→B and B→C.
            // Pairs the model refuses are skipped.
            List<IPlanActivity> ordered = SelectedActivities.OrderBy(act => act.SortOrder).ToList();
            using (new UndoTransaction("Link works"))
            {
                for (int i = 1; i < ordered.Count; i++)
                {
                    if (GanttModel.CanAddNewDependency(ordered[i - 1], ordered[i]))
                    {
                        GanttModel.CreateNewDependency(ordered[i - 1], ordered[i]);
                    }
                }
            }
        }

        private void OnDeleteDependency()
        {
            using (new UndoTransaction("Unlink works"))
            {
                foreach (IPlanActivity activity in SelectedActivities)
                {
                    // With several activities selected, only links whose two ends are both
                    // selected are removed; with one selected, all of its links are. The links are
                    // collected before any is removed.
                    foreach (IPlanActivityDependency link in GanttModel.Dependencies.GetPredecessors(activity).ToList()
                                 .Concat(GanttModel.Dependencies.GetSuccessors(activity).ToList())
                                 .Where(link => SelectedActivities.Contains(link.FromActivity) && SelectedActivities.Contains(link.ToActivity) || SelectedActivities.Count == 1)
                                 .Distinct().ToList())
                    {
                        GanttModel.Dependencies.Remove(link);
                    }
                }
            }
        }

        private void OnSetPercent(double percent)
        {
            using (new UndoTransaction("Set percent"))
            {
                foreach (WorkViewModel work in SelectedWorks)
                {
                    work.ComplitePercent = percent;
                }
            }
        }

        #endregion

        #region Корректировка, выравнивание, режим планирования

        private IEnumerable<CorrectWorkDataState> GetCurrentWorksState()
        {
            // Snapshot of scheduling fields per work, keyed by GuidId, taken before a correction
            // so it can be restored.
            return TaskItems.Select(work => new CorrectWorkDataState
            {
                GuidId = work.GuidId,
                StartTime = work.StartTime,
                PreferredStartTime = work.PreferredStartTime,
                RequiredEffort = work.RequiredEffort,
                Duration = work.Duration,
                PredecessorIndices = work.PredecessorIndices
            }).ToList();
        }

        private void RestoreCorrectedWorks(IEnumerable<CorrectWorkDataState> states)
        {
            RestoreStateBeforeLeveling(states);
        }

        private void SetStartTime(IPlanActivity activity, DateTime start)
        {
            // Preferred and actual start are both set to the same value.
            activity.PreferredStart = start;
            activity.Start = start;
        }

        /// <summary>
        /// Выравнивание: сначала собираются подвижные активности (CanMove спрашивает о блокирующих
        /// связях), затем модель двигает их так, чтобы нагрузка ресурсов не превышала доступной.
        /// </summary>
        private void LevelResources(IEnumerable<IPlanActivity> activities, bool includeCompletingTasks, DateTime start)
        {
            // The project row and activities that CanMove rejects are left in place; with none
            // movable, leveling does not run.
            List<IPlanActivity> movable = activities.Where(act => !act.IsProjectActivity && CanMove(act, includeCompletingTasks)).ToList();
            if (movable.Count == 0)
                return;
            GanttModel.LevelResources(includeCompletingTasks, start, movable);
        }

        /// <summary>
        /// async void matches the radio-button callback; SetPlanModeAsync catches its own errors.
        /// </summary>
        private async void SetAutoPlanModeAsync(RadioButtonViewModel button)
        {
            await SetPlanModeAsync(true);
        }

        private async void SetManualPlanModeAsync(RadioButtonViewModel button)
        {
            await SetPlanModeAsync(false);
        }

        private async Task SetPlanModeAsync(bool isAuto)
        {
            // Choosing the mode already set does nothing.
            if (PlanInfo.Model.IsAutoCalculateSummaryTask == isAuto)
                return;
            try
            {
                PlanInfo.Model.IsAutoCalculateSummaryTask = isAuto;
                OnPropertyChanged(nameof(IsAutoCalculate));
                OnPropertyChanged(nameof(IsNotAutoCalculate));
                GanttModel?.UpdateSummaryActivities();
                _allowSave = true;
                await PlanInfo.UpdatePlanTasksTimesAsync();
            }
            catch (Exception exception)
            {
                // Errors go to ErrorHandler instead of leaving the async void caller.
                ErrorHandler.HandleError(exception);
            }
        }

        /// <summary>
        /// Применяет новые свойства плана (отменяемо: отмена применяет старые).
        /// </summary>
        private async Task ChangePlanSettingsAsync(PlanSettingsInfo info)
        {
            // The old settings are read before applying. Undo calls this same method with them and
            // with the works' current state, marked IsUndoChanging.
            PlanMainData oldData = await PlanInfo.GetPlanMainDataAsync();
            UndoRedoManager.UndoRedoManager.Instance().Push(
                UndoRedoHelper.GetRedoActionForAsync<PlanSettingsInfo>(ChangePlanSettingsAsync),
                new PlanSettingsInfo(oldData, TaskItems, true));
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                await PlanInfo.SetPlanMainDataAsync(info.PlanMainData);
                PlanInfo.SetProjectInfo();
                // Only on undo are the works' saved starts, resources and initiator put back,
                // matched by GuidId.
                if (info.IsUndoChanging)
                {
                    foreach (PlanSettingsWorkState state in info.PlanSettingsWorkState)
                    {
                        WorkViewModel work = TaskItems.FirstOrDefault(task => task.GuidId == state.GuidId);
                        if (work == null)
                            continue;
                        work.PreferredStartTime = state.PreferredStartTime;
                        work.StartTime = state.StartTime;
                        work.Resources = state.Resources;
                        work.Iniciator = state.Iniciator;
                    }
                }
                // The schedule is chosen as in CreateGanttModel, default or own calendar; with no
                // GanttScheduleManager nothing changes.
                GanttScheduleManager?.SetGanttSchedule(PlanInfo.Calendar.IsDefaultShedule
                    ? Data.Settings.GlobalSettings.DefaultPlanShedule.Schedule
                    : PlanInfo.Calendar.Schedule);
                UpdateFilteredResources();
                _allowSave = true;
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(PlanTitle));
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        /// <summary>
        /// Редактирование базовых планов; выбранный базовый план становится базовой линией работ.
        /// Диалог меняет базовые планы сразу (кнопки подтверждения у него нет).
        /// </summary>
        private void EditBasePlans()
        {
            var basePlans = new BasePlanListViewModel(PlanInfo);
            using (var dialog = new BasePlanListDialog(basePlans))
            {
                Helpers.Helper.LaunchDialog(dialog);
                // The dialog applies changes directly, so the plan is marked changed whatever the
                // dialog returns.
                _allowSave = true;
                OnPropertyChanged(nameof(PlanInfo));
            }
        }

        /// <summary>
        /// Показывает у работ сроки выбранного базового плана (Guid.Empty — без базового плана).
        /// </summary>
        public void SetBasePlan(Guid basePlanId)
        {
            // Guid.Empty is passed on like any other id; every work gets the same base plan.
            foreach (WorkViewModel work in TaskItems)
            {
                work.SelectedBasePlanId = basePlanId;
            }
        }

        #endregion

        #region Загрузка ресурсов

        private void AddResourceLoadObserver(WorkViewModel work)
        {
            // Observers exist only while a ResourceModel is shown, one per work.
            if (ResourceModel == null || _resourceLoadObservers.ContainsKey(work.GuidId))
                return;
            // Each observer gets the plan model and the resource filter in effect at the time it
            // is created.
            var observer = new ResourceLoadObserver(PlanInfo.Model, FilteredResources);
            work.ResourcesChanged += observer.Observe;
            _resourceLoadObservers[work.GuidId] = observer;
        }

        private void RemoveResourceLoadObserver(WorkViewModel work)
        {
            if (_resourceLoadObservers.TryGetValue(work.GuidId, out ResourceLoadObserver observer))
            {
                work.ResourcesChanged -= observer.Observe;
                _resourceLoadObservers.Remove(work.GuidId);
            }
        }

        private async Task OnShowAllResourcesLoadsAsync(CancellationToken token)
        {
            // The filter is remembered before the table changes and recovered afterwards. If the
            // token is cancelled after the model is built, the table is not switched.
            CallEvent(RememberResourceLoadFiltering);
            ResourceModel = await ResourcesLoadViewModel.CreateAsync(PlanInfo, FilteredResources, Services, token);
            token.ThrowIfCancellationRequested();
            SetMainTableForShowingResourceLoad?.Invoke();
            CallEvent(RecoverResourceLoadFiltering);
        }

        private void OnHideAllResourcesLoads()
        {
            // The table is switched back before the model is cleared.
            SetMainTableForHidingResourceLoad?.Invoke();
            ResourceModel = null;
        }

        #endregion

        #region Настройки и пользовательские поля

        public void SavePlanSpecificSettings()
        {
            // These are application settings, so the values carry over to every plan the user
            // opens next.
            PlanSettings.Default.ShowCriticalPath = ShowCriticalPath;
            PlanSettings.Default.ShowCompletedTasks = ShowCompletedWork;
            PlanSettings.Default.ShowPlanGanttChart = ShowPlanGantt;
            PlanSettings.Default.Save();
        }

        public void RestorePlanSpecificSettings()
        {
            ShowCriticalPath = PlanSettings.Default.ShowCriticalPath;
            ShowCompletedWork = PlanSettings.Default.ShowCompletedTasks;
            ShowPlanGantt = PlanSettings.Default.ShowPlanGanttChart;
        }

        public void UpdateCustomFields()
        {
            // Every work refreshes its custom fields, and then the table columns are rebuilt.
            foreach (WorkViewModel work in TaskItems)
            {
                work.UpdateCustomFields();
            }
            CallEvent(NeedUpdateTableColumnsEvent);
        }

        /// <summary>
        /// Перемещает работу на позицию index среди детей parent (вверх или вниз по списку); отмену
        /// записывает вызывающий.
        /// </summary>
        public void MoveRows(IPlanActivity activity, IPlanActivity parent, int index)
        {
            // A null activity is ignored; a moved row counts as a change and the model is synced.
            if (activity == null)
                return;
            GanttModel.MoveActivity(activity, parent, index);
            _allowSave = true;
            SynchTaskItems();
        }

        private void TaskPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change of a work allows saving; an IsStage change also adds the work to
            // or removes it from PlanStages.
            _allowSave = true;
            if (e.PropertyName == nameof(WorkViewModel.IsStage) && sender is WorkViewModel work)
            {
                if (work.IsStage)
                    PlanStages.AddStage(work);
                else
                    PlanStages.RemoveStage(work);
            }
        }

        #endregion
    }
}
