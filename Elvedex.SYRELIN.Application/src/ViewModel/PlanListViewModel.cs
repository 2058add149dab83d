/*
 * Backs the plan list screen. CreateAsync is the normal way to build it, because the constructor
 * is private. It first prepares ResourceCache and then constructs the instance. Next, Init builds
 * the ribbon's grouping, owner, status, period and search command groups, and InitCustomFields and
 * LoadActualPlansAsync load data. Filter and grouping states go into one list, and each state's
 * CanExecute is wrapped so the state only works while CanChangeViewState holds. Custom plan fields
 * are edited on clones in a dialog. On confirmation they are renamed, retyped, removed and added
 * in that order, then saved and pushed to each listed plan.
 */
using Microsoft.Extensions.DependencyInjection;
using Elvedex.Common.Annotations;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Async;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Services;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.Ribbon;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Controls.Models;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Properties;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Merge;
using Elvedex.SYRELIN.WpfTools.Commands;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Ru.SYRELIN.Localization.Properties;
using Telerik.Windows.Controls;
using Localization = Ru.SYRELIN.Localization;
using Helper = Elvedex.SYRELIN.Application.Helpers.Helper;
namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    ///     Класс-контекст списка планов.
    /// </summary>
    public partial class PlanListViewModel : NavigationTargetViewModel, IHaveCancellableActivities, IDisposable
    {
        #region Поля

        /// <summary>
        /// Creates the relay commands for this view model; the constructor uses it to build the
        /// layouts command.
        /// </summary>
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        /// <summary>
        /// Current grouping, read from PlanListSettings.Default.GroupedType in the constructor.
        /// SetDefaultGrouppingCommand looks for the grouping state whose Parameter equals this
        /// value, so the stored setting must match one of the seven grouping options, or First
        /// throws.
        /// </summary>
        private System.Nullable<Elvedex.SYRELIN.Controls.Models.PlanListGroupType> _groupType;
        /// <summary>
        /// Set to Actual in InitStatusFilterCommand, matching the status option that starts
        /// checked.
        /// </summary>
        private FilteredPlanState _statusFilterState;
        private System.Collections.Generic.IList<ShortPlanViewModel> _filtred;
        private CommandGroupViewModel _statusFilterCommands;
        /// <summary>
        /// Kept so the Actual status option can be reached directly; it is the one status option
        /// created as already checked.
        /// </summary>
        private StateViewModel _actualStateFilter;
        private CommandGroupViewModel _periodFilterCommands;
        private CommandGroupViewModel _searchFilterCommand;
        /// <summary>
        /// Kept so the "not defined" period option can be reached directly; it is the only period
        /// option created as already checked.
        /// </summary>
        private StateViewModel _periodNoneFilter;
        private StateViewModel _creatorFilterCommandAll;
        private StateViewModel _creatorFilterCommandMy;
        private CommandViewModel _addEmptyPlanCommand;
        private CommandViewModel _addTemplateBasedPlanCommand;
        private CommandViewModel _addPlanBasedPlanCommand;
        /// <summary>
        /// InitCreatorFilterCommands reads this to pick which owner option starts checked. While it
        /// is false, "All" is checked and "Mine" is not.
        /// </summary>
        private bool _showMyPlans;
        private bool _showChat;

        /// <summary>
        /// Удаленные планы
        /// </summary>
        private Elvedex.Common.Collection.ObservableCollection<ShortPlanViewModel> _deletedPlans;

        /// <summary>
        ///     Завершенные планы.
        /// </summary>
        private Elvedex.Common.Collection.ObservableCollection<ShortPlanViewModel> _finishedPlans;

        /// <summary>
        /// Архивные плаы
        /// </summary>
        private Elvedex.Common.Collection.ObservableCollection<ShortPlanViewModel> _archivedPlans;

        /// <summary>
        /// Шаблоны планов.
        /// </summary>
        private Elvedex.Common.Collection.ObservableCollection<ShortPlanViewModel> _templates;

        /// <summary>
        /// Список интерфейсов, которые поддерживают классический интерфейс обновления состояния.
        /// </summary>
        private readonly System.Collections.Generic.List<Elvedex.SYRELIN.Application.Interfaces.IFilterState> _updatingStates;
        /// <summary>
        /// Описания удалённых планов.
        /// </summary>
        private static PlanInfoDictionary _deletedPlansInfo;

        /// <summary>
        /// Описания завершённых планов.
        /// </summary>
        private static PlanInfoDictionary _finishedPlansInfo;

        /// <summary>
        /// Описания архивных планов.
        /// </summary>
        private static PlanInfoDictionary _archivedPlansInfo;

        /// <summary>
        /// Описания шаблонов.
        /// </summary>
        private static PlanInfoDictionary _templatePlanInfos;

        #region Сервисы

        /// <summary>
        /// Every service below is resolved once in the constructor with the generic GetService
        /// extension, which returns null for a service that is not registered.
        /// </summary>
        private readonly IPlanService _planService;
        private readonly IPlanFileService _planFileService;
        private readonly IWorkDictionaryService _workDictionaryService;
        private readonly IDataBaseService _dataBaseService;
        private readonly ITaskJournalDataSource _taskJournalDataSource;
        private readonly IActiveUserService _activeUserService;
        private readonly IObjectNavigationService _objectNavigationService;
        private readonly IScheduleService _scheduleService;
        private readonly IUserService _userService;
        private readonly ICustomFieldsService _customFieldsService;

        #endregion

        /// <summary>
        ///  Необходимое право на работу со справочниками.
        /// </summary>
        private WorkDictionaryPermission _workDictionaryPermission;

        /// <summary>
        /// Необходимое право на работу с шаблонами.
        /// </summary>
        private TemplatesPermission _templatesPermission;

        /// <summary>
        /// Необходимое право на работу с расписаниями.
        /// </summary>
        private SchedulesPermission _schedulesPermission;

        /// <summary>
        /// Необходимое право на финаныы.
        /// </summary>
        private FinancePermission _financePermission;

        /// <summary>
        /// Необходимое право на табеля.
        /// </summary>
        private EffortReportsPermission _timeSheetsPermission;

        /// <summary>
        /// Выделенные планы.
        /// </summary>
        private ObservableCollection<ShortPlanViewModel> _selectedPlans;
        /// <summary>
        /// Starts as true; no method in this document reads it.
        /// </summary>
        private bool _needRefreshOnNavigated = true;
        /// <summary>
        /// Wraps UpdateFinancialContourAsync in a CancellableTask, created once per instance in the
        /// constructor.
        /// </summary>
        private CancellableTask _updateFinancialContourTask;
        /// <summary>
        /// Backing field of PlanCustomFields; it stays null until InitCustomFields runs.
        /// </summary>
        private ObservableCollection<PlanCustomFieldViewModel> _planCustomFields;

        /// <summary>
        /// Функция, выполняющая активацию окна добавления/изменения проекта.
        /// </summary>
        public Func<PlanMainData, PlanDialogMode> AddPlan;

        /// <summary>
        ///     Функция, запускающая отчет "Состояние работ".
        /// </summary>
        public Func<AllTasksReportDialog, bool> AllTasksReport;

        /// <summary>
        ///     Действие для закрытия popup меню RibbonView.
        /// </summary>
        public Action CloseRibbonPopup;

        #endregion

        #region Поля OptionCommands

        /// <summary>
        ///  Команды меню приложения для этого контекста.
        /// </summary>
        private ObservableCollection<CommandViewModel> _applicationMenuItems;

        private CommandViewModel _exportAllPlansToMsProjectCommand;

        private CommandViewModel _addPlanCommand;

        private CommandViewModel _openFastReportCommand;

        private StateViewModel _approveProjectCommand;

        private StateViewModel _reserveResourceCommand;
        private ShortPlanViewModel _currentNavigatedPlan;

        #endregion
        #region Commands

        /// <summary>
        /// Starts with an empty delegate, so the invocation list is never null and raising the
        /// event needs no null check.
        /// </summary>
        public event EventHandler<EventArg<string>> ExportPlan = delegate { };

        /// <summary>
        /// Same empty-delegate start as ExportPlan, so raising this event needs no null check.
        /// </summary>
        public event EventHandler<EventArg<string>> ImportPlan = delegate { };

        /// <summary>
        /// Команда "Обновить содержимое".
        /// </summary>
        private CommandViewModel _refreshCommand;

        /// <summary>
        /// Команда "Перейти к проекту".
        /// </summary>
        private CommandViewModel _goToProjectCommand;

        private CommandViewModel _openCommand;

        private CommandViewModel _scaleCommand;

        /// <summary>
        /// Команда "Удалить".
        /// </summary>
        private CommandViewModel _deletePlanCommand;

        private CommandViewModel _settingsCommand;

        /// <summary>
        /// Команда "Изменить состояние" плана(Запуск или откат плана).
        /// </summary>

        private CommandViewModel _changePlanStateCommand;

        /// <summary>
        /// Команда "Передать проект в архив".
        /// </summary>
        private CommandViewModel _sendProjectToArchiveCommand;

        /// <summary>
        /// Команда "Завершить проект".
        /// </summary>
        private CommandViewModel _finishProjectCommand;

        /// <summary>
        /// Команда "Экспортировать (в файл)".
        /// </summary>
        private CommandViewModel _onExportPlanCommand;
        #endregion

        /// <summary>
        /// Команда прервать запуск выбранных в списке планов 
        /// </summary>
        private CommandViewModel _cancelLaunchPlansCommand;

        /// <summary>
        ///  Корневые элементы для всех элементов дерева проекта.
        /// </summary>
        private static System.Collections.Generic.List<IProjectTreeItem> _projectTreeItems;

        /// <summary>
        ///  Флаг, показывающий, проходит ли в данный момент инициализация чата.
        /// </summary>
        private bool _initializingChat;

        /// <summary>
        /// Состояние фильтра "По периоду".
        /// </summary>
        private Elvedex.SYRELIN.Data.Models.SyrelinTimePeriod _periodFilterState;
        /// <summary>
        /// Tab collections used by the screen; no method in this document fills them.
        /// </summary>
        private ObservableCollection<TabViewModel> _tabs;
        private int _selectedTabIndex;
        private ObservableCollection<TabViewModel> _deletedTabs;
        private ObservableCollection<TabViewModel> _archiveTabs;
        private ObservableCollection<TabViewModel> _plansTabs;
        private ObservableCollection<TabViewModel> _templatesTab;
        private readonly CommandsFactory _layoutsCommandsFactory = new CommandsFactory();
        private CommandViewModel _layoutsCommand;
        private StateViewModel _showChatCommand;
        private bool _showChatFromNavigation;

        private PlanListNavigationState _navigationState;

        private System.Windows.Data.IValueConverter _projectStructureConverter = new Elvedex.SYRELIN.Application.Converters.ProjectToProjectStructureConverter();

        private bool _canOpenFastReport = true;

        /// <summary>
        /// Starts as the empty string rather than null, so code reading the name filter before any
        /// search gets a usable value.
        /// </summary>
        public string NameFilterState { get; set; } = string.Empty;

        #region Инициализация и сброс

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PlanListViewModel"/>.
        /// </summary>
        /// <param name="services">
        /// Сервисы, переданные приложением.
        /// </param>
        private PlanListViewModel(IServiceProvider services) : base(NavigationType.Launcher, services)
        {
            // The separator lines and messages around service resolution mark this step in the
            // plugin load log, so a failure here can be placed during startup.
            FileLogger.PluginLoadLog("===============================================================================================================");
            FileLogger.PluginLoadLog("Инициализация сервисов");
            _planService = Services.GetService<IPlanService>();
            _planFileService = Services.GetService<IPlanFileService>();
            _workDictionaryService = Services.GetService<IWorkDictionaryService>();
            _dataBaseService = Services.GetService<IDataBaseService>();
            _taskJournalDataSource = Services.GetService<ITaskJournalDataSource>();
            _activeUserService = Services.GetService<IActiveUserService>();
            _objectNavigationService = Services.GetService<IObjectNavigationService>();
            _scheduleService = Services.GetService<IScheduleService>();
            _userService = Services.GetService<IUserService>();
            _customFieldsService = Services.GetService<ICustomFieldsService>();
            FileLogger.PluginLoadLog("Инициализация сервисов завершена");
            FileLogger.PluginLoadLog("---------------------------------------------------------------------------------------------------------------");

            // Casts the stored integer setting to PlanListGroupType; InitGrouppingCommand later
            // checks the matching grouping option.
            _groupType = (PlanListGroupType)PlanListSettings.Default.GroupedType;

            // Copies the base class's NavigationCommands into a new list. The Init steps then
            // append every filter and grouping state. InitUpdatebaleStates must run after all of
            // them, because only states in this list get the CanChangeViewState gate.
            _updatingStates = new List<IFilterState>(NavigationCommands);

            // Only the task object is created here; nothing in this document starts it.
            _updateFinancialContourTask = new CancellableTask(UpdateFinancialContourAsync);

            // Built with the shared _commandsFactory and made checkable, so the ribbon shows it as
            // a toggle that runs OnShowLayoutsDialog.
            _layoutsCommand = new CommandViewModel(_commandsFactory.CreateRelayCommand(OnShowLayoutsDialog), Localization.Properties.Resources.Layouts, "Layouts")
            {
                IsCheckable = true,
            };

            // Toggle for the correspondence panel. It passes SetShowChat and SetHideChat together
            // with ShowChat, and uses the "Correspondence" resource for both the caption and the
            // last argument.
            _showChatCommand = new StateViewModel(
                                      Localization.Properties.Resources.Correspondence,
                                      SetShowChat,
                                      SetHideChat,
                                      ShowChat,
                                      "ShowChat",
                                      Localization.Properties.Resources.Correspondence);
        }

        /// <summary>
        /// Выполняет начальную инициализацию.
        /// </summary>
        private void Init()
        {
            // Order matters. The four filter groups are added to CommandGroups and OptionCommands
            // in the order owner, status, period, search. InitUpdatebaleStates must come after
            // every method that appends to _updatingStates. The grouping group is only assigned to
            // GroupingCommands, not added to those two collections.
            InitGrouppingCommand();
            InitCreatorFilterCommands();
            InitStatusFilterCommand();
            InitPeriodFilterCommands();
            InitSearchCommand();
            InitUpdatebaleStates();
            GenerateAddProjectCommands();
        }

        /// <summary>
        /// The only public way to get an instance. It awaits each step in sequence, so the returned
        /// view model already has commands, custom fields and actual plans loaded.
        /// </summary>
        public static async Task<PlanListViewModel> CreateAsync(IServiceProvider services)
        {
            FileLogger.PluginLoadLog("(PlanListViewModel) Инициализация списка планов");

            // Services are handed to ResourceCache before its refresh calls, which come next.
            ResourceCache.SetServices(services);

            await ResourceCache.RefreshResourcesAsync();
            await ResourceCache.RefreshCurrentUserInfoAsync();

            // Construction resolves services and builds the layouts and chat commands. Init then
            // adds the ribbon groups, so it has to follow the constructor.
            var newInstance = new PlanListViewModel(services);
            newInstance.Init();
            // Custom field descriptions are loaded before the actual plans.
            await newInstance.InitCustomFields();
            await newInstance.LoadActualPlansAsync();
            // Sets the period filter to the "none" period, matching the period option that starts
            // checked.
            newInstance.PeriodFilterState = SyrelinTimePeriod.GetPeriodFromType(TimePeriodType.None);

            FileLogger.PluginLoadLog("(PlanListViewModel) Инициализация списка планов завершена");

            return newInstance;
        }

        /// <summary>
        /// Refreshes user info before resources, does not call ResourceCache.SetServices, and skips
        /// Init and InitCustomFields. An instance from here therefore has no ribbon filter groups,
        /// and PlanCustomFields stays null.
        /// </summary>
        internal static async Task<PlanListViewModel> TestCreateAsync(IServiceProvider services)
        {
            await ResourceCache.RefreshCurrentUserInfoAsync();
            await ResourceCache.RefreshResourcesAsync();

            var newInstance = new PlanListViewModel(services);
            await newInstance.LoadActualPlansAsync();
            newInstance.PeriodFilterState = SyrelinTimePeriod.GetPeriodFromType(TimePeriodType.None);

            return newInstance;
        }

        /// <summary>
        /// Builds a one-item "Search" group whose item calls FilterByName.
        /// </summary>
        private void InitSearchCommand()
        {
            _searchFilterCommand = new CommandGroupViewModel
            {
                Name = Localization.Properties.Resources.Search,
                Items =
                    new List<object>
                    {
                        new PlanListSearchCommandViewModel(FilterByName)
                    }
            };

            // OfType keeps only items implementing IFilterState, so the search item gets the
            // CanChangeViewState gate only if its type implements that interface.
            _updatingStates.AddRange(_searchFilterCommand.Items
                                                           .OfType<IFilterState>());

            // Each filter group is added to both CommandGroups and OptionCommands, so it appears
            // in both places.
            CommandGroups.Add(_searchFilterCommand);
            OptionCommands.Add(_searchFilterCommand);
        }

        /// <summary>
        /// Five period options, each calling FilterByPeriod and carrying its TimePeriodType as
        /// Parameter: None, Week, Month, Quarter and Year.
        /// </summary>
        private void InitPeriodFilterCommands()
        {
            // The third argument true creates this option already checked, so "not defined" is the
            // starting period.
            _periodNoneFilter = new StateViewModel(Localization.Properties.Resources.NotDefined1, FilterByPeriod, true)
            {
                Parameter = TimePeriodType.None
            };

            _periodFilterCommands = new CommandGroupViewModel
            {
                Name = Localization.Properties.Resources.Period,
                Items =
                    new List<object>
                    {
                        _periodNoneFilter,

                        new StateViewModel(Localization.Properties.Resources.Week, FilterByPeriod) {Parameter = TimePeriodType.Week},
                        new StateViewModel(Localization.Properties.Resources.Month, FilterByPeriod) {Parameter = TimePeriodType.Month},
                        new StateViewModel(Localization.Properties.Resources.Quarter, FilterByPeriod) {Parameter = TimePeriodType.Quarter},
                        new StateViewModel(Localization.Properties.Resources.Year, FilterByPeriod) {Parameter = TimePeriodType.Year},
                    }
            };

            _updatingStates.AddRange(_periodFilterCommands.Items
                                                          .OfType<IFilterState>());

            CommandGroups.Add(_periodFilterCommands);
            OptionCommands.Add(_periodFilterCommands);
        }

        /// <summary>
        /// Eight status options share FilterByStateAsync and differ only in their FilteredPlanState
        /// Parameter. The field is set to Actual first so it matches the option created as checked.
        /// </summary>
        private void InitStatusFilterCommand()
        {
            _statusFilterState = FilteredPlanState.Actual;
            // Only this option gets true as its initial state, with the four trailing arguments
            // passed as null, so "Actual" is the checked status at start.
            _actualStateFilter = new StateViewModel(
                Localization.Properties.Resources.Actual,
                FilterByStateAsync,
                true,
                null,
                null,
                null,
                null)
                                {
                                    Parameter = FilteredPlanState.Actual
                                };

            _statusFilterCommands = new CommandGroupViewModel
            {
                Name = Localization.Properties.Resources.Plans.PlanToProject(Localization.Properties.Resources.PlansNetwork),
                Items =
                    new List<object>
                    {
                        new StateViewModel(Localization.Properties.Resources.All, FilterByStateAsync)
                        {
                            // FilteredPlanState.None is the "All" option, meaning no status
                            // restriction.
                            Parameter = FilteredPlanState.None
                        },
                        _actualStateFilter,
                        new StateViewModel(Localization.Properties.Resources.InDeveloping, FilterByStateAsync)
                        {
                            Parameter = FilteredPlanState.Planed
                        },
                        new StateViewModel(Localization.Properties.Resources.OutOfDateStartHeader, FilterByStateAsync)
                        {
                            Parameter = FilteredPlanState.OutOfDateStart
                        },
						new StateViewModel(Localization.Properties.Resources.InWork, FilterByStateAsync)
                        {
                            Parameter = FilteredPlanState.Start
                        },
                        new StateViewModel(Localization.Properties.Resources.OutOfDateEndHeader, FilterByStateAsync)
                        {
                            Parameter = FilteredPlanState.OutOfDateEnd
                        },
                        new StateViewModel(Localization.Properties.Resources.CompleteAllTasks, FilterByStateAsync)
                        {
                            Parameter = FilteredPlanState.Complite
                        },
                        new StateViewModel(Localization.Properties.Resources.Finished, FilterByStateAsync)
                        {
                            Parameter = FilteredPlanState.Finish
                        }
                    }
            };

            _updatingStates.AddRange(_statusFilterCommands.Items
                                                          .OfType<IFilterState>());

            CommandGroups.Add(_statusFilterCommands);
            OptionCommands.Add(_statusFilterCommands);
        }

        /// <summary>
        /// Two owner options share FilterByOwnerAsync. "All" carries false as Parameter and "Mine"
        /// carries true. Their initial states are opposite values of _showMyPlans, so exactly one
        /// starts checked.
        /// </summary>
        private void InitCreatorFilterCommands()
        {
            _creatorFilterCommandAll = new StateViewModel(
                Localization.Properties.Resources.All,
                FilterByOwnerAsync,
                !_showMyPlans)
            {
                Parameter = false
            };

            _creatorFilterCommandMy = new StateViewModel(
                Localization.Properties.Resources.Mine,
                FilterByOwnerAsync,
                _showMyPlans)
            {
                Parameter = true
            };

            // The owner group is held only in a local and in the collections it is added to; no
            // field keeps a reference to it.
            CommandGroupViewModel ownerGroup = new CommandGroupViewModel
            {
                Name = Localization.Properties.Resources.Show,
                Items =
                    new List<object>
                    {
                        _creatorFilterCommandAll,
                        _creatorFilterCommandMy
                    }
            };

            _updatingStates.AddRange(ownerGroup.Items
                                               .OfType<IFilterState>());

            CommandGroups.Add(ownerGroup);
            OptionCommands.Add(ownerGroup);
        }

        /// <summary>
        /// Seven grouping options, each calling DoGrouping with a PlanListGroupType Parameter.
        /// Unknown stands for "no grouping". The group goes to GroupingCommands rather than to
        /// CommandGroups and OptionCommands.
        /// </summary>
        private void InitGrouppingCommand()
        {
            GroupingCommands = new CommandGroupViewModel
            {
                Name = Localization.Properties.Resources.GroupingHeader,
                Items =
                    new List<object>
                    {
                        new StateViewModel(Localization.Properties.Resources.None, DoGrouping) { Parameter = PlanListGroupType.Unknown},
                        new StateViewModel(Localization.Properties.Resources.ProjectHeader.ProjectToProjectStructure(Localization.Properties.Resources.ProjectStructureHeader), DoGrouping)
                        {
                            Parameter = PlanListGroupType.ProjectStructure
                        },
                        new StateViewModel(Localization.Properties.Resources.InitiatorHeader, DoGrouping)
                        {
                            Parameter = PlanListGroupType.Creator
                        },
                        new StateViewModel(Localization.Properties.Resources.ResponsibleHeader, DoGrouping)
                        {
                            Parameter = PlanListGroupType.Responsible
                        },
                        new StateViewModel(Localization.Properties.Resources.StartDateHeader, DoGrouping)
                        {
                            Parameter = PlanListGroupType.AgreedStart
                        },
                        new StateViewModel(Localization.Properties.Resources.EndDateHeader, DoGrouping)
                        {
                            Parameter = PlanListGroupType.AgreedFinal
                        },
                        new StateViewModel(Localization.Properties.Resources.StateHeader, DoGrouping)
                        {
                            Parameter = PlanListGroupType.State
                        }
                    }
            };

            // Checks the option matching the saved grouping before the states are registered for
            // gating.
            SetDefaultGrouppingCommand(GroupingCommands.Items.OfType<StateViewModel>());

            _updatingStates.AddRange(GroupingCommands.Items.OfType<IFilterState>());
        }

        /// <summary>
        /// Each state's CanExecute is replaced by a wrapper. The wrapper calls the previous
        /// predicate, treats a missing one as true, and then requires CanChangeViewState, read at
        /// call time. For example, with no previous predicate and CanChangeViewState false, the
        /// state cannot run; with a previous predicate returning false, it cannot run either way.
        /// </summary>
        private void InitUpdatebaleStates()
        {
            foreach (var state in _updatingStates)
            {
                // The previous predicate is copied into a local inside the loop so each wrapper
                // calls its own state's predicate and not its replacement, which would recurse.
                var oldCanExecute = state.CanExecute;

                state.CanExecute = param => (oldCanExecute?.Invoke(param) ?? true) && CanChangeViewState;
            }
        }

        private void SetDefaultGrouppingCommand(IEnumerable<StateViewModel> groupingCommands)
        {
            // Equals compares the boxed enum Parameter with the boxed nullable. A nullable with a
            // value boxes as its enum, so equal enums match.
            groupingCommands.First(p => Equals(p.Parameter, _groupType)).State = true;
        }

        #endregion

        /// <summary>
        /// A new empty collection is assigned first, raising PropertyChanged. Descriptions are then
        /// added one by one; a null result from the service leaves the collection empty rather than
        /// null.
        /// </summary>
        private async Task InitCustomFields()
        {
            FileLogger.PluginLoadLog("(Plans Custom Fields) Получение списка пользовательских полей");
            PlanCustomFields = new ObservableCollection<PlanCustomFieldViewModel>();
            var fields = await _customFieldsService.GetCustomFieldDescriptions();
            fields?.ForEach(x => PlanCustomFields.Add(new PlanCustomFieldViewModel(x)));
            FileLogger.PluginLoadLog("(Plans Custom Fields) Получение списка пользовательских полей завершено");
        }

        public ObservableCollection<PlanCustomFieldViewModel> PlanCustomFields
        {
            get { return _planCustomFields; }
            // Raises PropertyChanged on every assignment, even when the same instance is set
            // again.
            set
            {
                _planCustomFields = value;
                OnPropertyChanged(nameof(PlanCustomFields));
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; it returns to the caller at its first
        /// await.
        /// </summary>
        public async void OpenCustomFieldsDialog()
        {
            // The dialog works on clones, so edits leave the live fields untouched unless the
            // dialog is confirmed. It is read-only when the current user lacks
            // CanEditCustomFields. The using block disposes the dialog after the changes are
            // applied.
            using (var dialog = new PlanCustomFieldsDialog(ClonePlanCustomFields(),
                                                           GetFlexyGanttColumnHeaders(),
                                                           !ResourceCache.CurrentUserInfo.GetPermission<CustomFieldsPermission>().CanEditCustomFields,
                                                           Services.GetService<IMessageBoxService>()))
            {
                // LaunchDialog gives a nullable result; null counts the same as false, so closing
                // without confirming changes nothing.
                if (!(Helper.LaunchDialog(dialog) ?? false))
                {
                    return;
                }

                if (dialog?.ViewModel?.Fields != null)
                {
                    await ApplyCustomFieldChanges(dialog.ViewModel.Fields);
                }
            }
        }

        /// <summary>
        /// Fetches the column headers once and gives the same list to every Clone call. The result
        /// is a new collection, so edits in the dialog cannot reach PlanCustomFields.
        /// </summary>
        private ObservableCollection<PlanCustomFieldViewModel> ClonePlanCustomFields()
        {
            var collection = new ObservableCollection<PlanCustomFieldViewModel>();
            var uniqueHeaders = GetFlexyGanttColumnHeaders();
            foreach (var item in PlanCustomFields)
            {
                collection.Add(item.Clone(uniqueHeaders));
            }

            return collection;
        }

        /// <summary>
        /// Asks the view for its Gantt column headers through the GetAllColumnHeaders event.
        /// Handlers fill the list inside the argument. With no handler attached, the method returns
        /// the empty list it started with.
        /// </summary>
        private List<string> GetFlexyGanttColumnHeaders()
        {
            var eventArg = new EventArg<List<string>>(new List<string>());

            GetAllColumnHeaders?.Invoke(this, eventArg);

            return eventArg.Data;
        }

        /// <summary>
        /// Applies the dialog result in four steps: rename, retype, remove, then add. The full
        /// PlanCustomFields model list is then saved through the service, and the updated list is
        /// pushed to the plans.
        /// </summary>
        private async Task ApplyCustomFieldChanges(System.Collections.ObjectModel.ObservableCollection<PlanCustomFieldViewModel> changedFields)
        {
            RenameCustomFields(changedFields);
            RetypeCustomFields(changedFields);
            RemoveCustomFields(changedFields);
            AddNewCustomFields(changedFields);

            await _customFieldsService.SaveCustomFieldDescriptions(PlanCustomFields.Select(x => x.Model));

            // ActualPlans and FiltredProjects are joined without removing duplicates, so a plan in
            // both lists gets UpdateCustomFieldList twice.
            var plans = new ObservableCollection<ShortPlanViewModel>();
            plans.AddRange(ActualPlans);
            plans.AddRange(FiltredProjects);

            foreach (var plan in plans)
            {
                plan.UpdateCustomFieldList(PlanCustomFields);
            }

            // The collection instance stays the same, so PropertyChanged is raised explicitly to
            // make bindings re-read the edited fields.
            OnPropertyChanged(nameof(PlanCustomFields));
        }

        /// <summary>
        /// Matches each edited field to a live one by Guid. An edited field with no Guid match is
        /// skipped here. When a match is found and the names differ, the live field takes the new
        /// name and RenameCustomFieldEvent is raised with it. For example, "Cost" edited to "Costs"
        /// renames the field and raises the event, while an unchanged "Cost" does nothing.
        /// </summary>
        private void RenameCustomFields(System.Collections.ObjectModel.ObservableCollection<PlanCustomFieldViewModel> changedFields)
        {
            foreach (var changedField in changedFields)
            {
                var field = PlanCustomFields.FirstOrDefault(x => x.Guid.Equals(changedField.Guid));
                // string.Equals is ordinal and case-sensitive, so a change only in letter case,
                // such as "cost" to "Cost", also counts as a rename.
                if (field != null && !field.Name.Equals(changedField.Name))
                {
                    field.Name = changedField.Name;
                    this.CallEvent(RenameCustomFieldEvent, field);
                }
            }
        }
    }
}
