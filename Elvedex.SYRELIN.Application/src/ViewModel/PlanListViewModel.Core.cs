/*
 * Core of the plan list. It holds the plan collections per folder; filters, sorts and groups the
 * visible plans; and runs the commands that open, edit, delete, restore and change the state of
 * plans. Actual plans and their infos are static and shared. The finished, archived, deleted and
 * template lists are loaded on first request and stay null until then, and null lists are skipped
 * when plans move between lists. State-changing commands act on the plan opened from the list, or
 * else on the selection, under IsBusy with errors reported, and then rebuild the launch/rollback
 * command and re-filter. The view is driven through events rather than direct calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Navigation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using MelleRa.ProjectModel;
using MelleRa.Windows.Controls.FlexyGantt;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.Tools.StateCalculators;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.Layouts;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Controls.Models;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.PlanAttributes;
using Elvedex.SYRELIN.Data.Properties;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.WpfTools.Commands;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Ядро списка планов: загрузка списков по папкам, выделение, команды смены состояния планов,
    /// события для представления.
    /// </summary>
    public partial class PlanListViewModel : NavigationTargetViewModel, IHaveCancellableActivities, IDisposable
    {
        #region Поля ядра

        /// <summary>
        /// The list opens on the Plans tab; NavigationState changes it and marks the list for
        /// refiltering.
        /// </summary>
        private PlanListNavigationState _navigationStateValue = PlanListNavigationState.Plans;
        private bool _isBusy;
        /// <summary>
        /// Sorting starts ascending; Sort reads this together with SortedColumnType and
        /// SortedColumnGuid.
        /// </summary>
        private bool _isAscending = true;
        /// <summary>
        /// The default column for name filtering; setting it raises no notification.
        /// </summary>
        private PlanListColumnType _filterColumn = PlanListColumnType.PlanName;
        private LayoutsDialogViewModel _layoutsDialogViewModel;
        private CommandViewModel _openPlanCommand;
        private CommandViewModel _addProjectCommand;
        private CommandViewModel _restorePlanCommand;
        private CommandViewModel _fullDeletePlanCommand;
        private CommandViewModel _workDictionaryCommand;
        private CommandViewModel _projectsTreeCommand;
        private CommandViewModel _customFieldsCommand;
        private CommandViewModel _resourceSchedulersCommand;
        private CommandViewModel _importPlanCommand;
        private CommandViewModel _showResourceLoadsCommand;
        /// <summary>
        /// The relay command behind ChangePlanStateCommand when that command was last built as
        /// Rollback. The selection handler compares the cached command with it to tell which
        /// variant is showing.
        /// </summary>
        private System.Windows.Input.ICommand _rollbackCommand;

        #endregion

        #region Списки планов

        /// <summary>
        /// Актуальные планы (общие для всех окон, которым нужен список планов).
        /// </summary>
        public static ObservableCollection<ShortPlanViewModel> ActualPlans { get; } = new ObservableCollection<ShortPlanViewModel>();

        /// <summary>
        /// Описания актуальных планов.
        /// </summary>
        public static PlanInfoDictionary ActualPlansInfo { get; private set; } = new PlanInfoDictionary();

        /// <summary>
        /// Each WasLoaded flag is true once its folder list exists, even when the list is empty.
        /// The Get...Async methods use these flags to decide whether to read from the service.
        /// </summary>
        public bool FinishePlansWasLoaded => _finishedPlans != null;

        public bool ArchivedPlansWasLoaded => _archivedPlans != null;

        public bool DeletedPlansWasLoaded => _deletedPlans != null;

        public bool TemplatesWasLoaded => _templates != null;

        /// <summary>
        /// Планы, показанные в таблице после фильтрации.
        /// </summary>
        public IList<ShortPlanViewModel> FiltredProjects
        {
            get { return _filtred; }
            set
            {
                // Sort runs right after and stores a new sorted list in _filtred, so the getter
                // then returns that list in display order, not the list that was assigned.
                _filtred = value;
                OnPropertyChanged(nameof(FiltredProjects));
                Sort();
            }
        }

        /// <summary>
        /// Строки групп (при группировке) в порядке показа; планы группы - в её PlanList.
        /// </summary>
        public List<ShortPlanViewModel> Groups { get; private set; } = new List<ShortPlanViewModel>();

        /// <summary>
        /// Строки таблицы: при группировке - группы (их планы - дочерние строки); иначе показанные планы.
        /// </summary>
        public IList<ShortPlanViewModel> TableRows => Groups.Any() ? Groups : FiltredProjects;

        /// <summary>
        /// Группировка планов; установка группирует заново, как команда группировки.
        /// </summary>
        public PlanListGroupType? GroupType
        {
            get { return _groupType; }
            set
            {
                // A null value is ignored. The setter stores nothing itself: DoGrouping stores the
                // group type, updates the grouping buttons, saves the setting and re-sorts.
                if (value != null)
                {
                    DoGrouping(null, value.Value);
                }
            }
        }

        /// <summary>
        /// Radio-style state buttons, one per PlanListGroupType value; DoGrouping keeps exactly the
        /// chosen one pressed.
        /// </summary>
        public CommandGroupViewModel GroupingCommands { get; private set; }

        /// <summary>
        /// Загрузить актуальные планы; запрещённые текущему пользователю пропускаются.
        /// </summary>
        public async Task LoadActualPlansAsync()
        {
            // ActualPlans is cleared and refilled in place because other windows hold the same
            // collection instance. ActualPlansInfo is replaced by a new dictionary built from the
            // loaded view models.
            List<ShortPlanViewModel> plans = await LoadPlansAsync(PlanServiceFolder.Actual);
            ActualPlans.Clear();
            ActualPlans.AddRange(plans);
            ActualPlansInfo = new PlanInfoDictionary(plans.Select(plan => new PlanInfoViewModel(plan)));
        }

        /// <summary>
        /// Перечитать описания актуальных планов из сервиса.
        /// </summary>
        public async Task LoadActualPlansInfoAsync()
        {
            // Only the infos are re-read, without plan view models, so ActualPlans stays as it is.
            List<PlanInfo> infos = await _planService.GetPlansInfosAsync(PlanServiceFolder.Actual);
            ActualPlansInfo = new PlanInfoDictionary(infos);
        }

        private async Task LoadFinishedPlansAsync()
        {
            // A new collection object is assigned each time, and the folder's info dictionary is
            // rebuilt from the same view models, so the two match right after loading.
            _finishedPlans = new ObservableCollection<ShortPlanViewModel>(await LoadPlansAsync(PlanServiceFolder.Finished));
            _finishedPlansInfo = new PlanInfoDictionary(_finishedPlans.Select(plan => new PlanInfoViewModel(plan)));
        }

        private async Task LoadArchivedPlansAsync()
        {
            _archivedPlans = new ObservableCollection<ShortPlanViewModel>(await LoadPlansAsync(PlanServiceFolder.Archived));
            _archivedPlansInfo = new PlanInfoDictionary(_archivedPlans.Select(plan => new PlanInfoViewModel(plan)));
        }

        private async Task LoadDeletedPlansAsync()
        {
            _deletedPlans = new ObservableCollection<ShortPlanViewModel>(await LoadPlansAsync(PlanServiceFolder.Deleted));
            _deletedPlansInfo = new PlanInfoDictionary(_deletedPlans.Select(plan => new PlanInfoViewModel(plan)));
        }

        private async Task LoadTemplatesAsync()
        {
            _templates = new ObservableCollection<ShortPlanViewModel>(await LoadPlansAsync(PlanServiceFolder.Templates));
            _templatePlanInfos = new PlanInfoDictionary(_templates.Select(plan => new PlanInfoViewModel(plan)));
        }

        /// <summary>
        /// Планы одной папки, кроме тех, к которым у текущего пользователя нет доступа.
        /// </summary>
        private async Task<List<ShortPlanViewModel>> LoadPlansAsync(PlanServiceFolder folder)
        {
            var result = new List<ShortPlanViewModel>();
            Plan[] plans = await _planService.GetPlansAsync(folder);
            // Null entries from the service are skipped, and so are plans that IsDeniedFor rejects
            // for the current user.
            foreach (Plan plan in plans.Where(plan => plan != null && !IsDeniedFor(plan, ResourceCache.CurrentUserId)))
            {
                // Plans are created one after another, in service order. CreateAsync may return
                // null, and such plans are left out of the result.
                ShortPlanViewModel planViewModel = await ShortPlanViewModel.CreateAsync(plan, Services, null, this);
                if (planViewModel != null)
                {
                    result.Add(planViewModel);
                }
            }

            return result;
        }

        public async Task<ObservableCollection<ShortPlanViewModel>> GetFinishedPlansAsync()
        {
            // Loads only on first use; after that, the same collection object is returned,
            // including the changes that moves between lists have made to it.
            if (!FinishePlansWasLoaded)
                await LoadFinishedPlansAsync();
            return _finishedPlans;
        }

        public async Task<ObservableCollection<ShortPlanViewModel>> GetArchivedPlansAsync()
        {
            if (!ArchivedPlansWasLoaded)
                await LoadArchivedPlansAsync();
            return _archivedPlans;
        }

        public async Task<ObservableCollection<ShortPlanViewModel>> GetDeletedPlansAsync()
        {
            if (!DeletedPlansWasLoaded)
                await LoadDeletedPlansAsync();
            return _deletedPlans;
        }

        public async Task<ObservableCollection<ShortPlanViewModel>> GetTemplatesAsync()
        {
            if (!TemplatesWasLoaded)
                await LoadTemplatesAsync();
            return _templates;
        }

        /// <summary>
        /// The three public methods share one caching routine, and each passes getter and setter
        /// lambdas for its own static field.
        /// </summary>
        public static Task<PlanInfoDictionary> GetFinishedPlanInfoDictionaryAsync(IServiceProvider services)
        {
            return GetPlanInfoDictionaryAsync(services, PlanServiceFolder.Finished, () => _finishedPlansInfo, infos => _finishedPlansInfo = infos);
        }

        public static Task<PlanInfoDictionary> GetArchivedPlanInfoDictionaryAsync(IServiceProvider services)
        {
            return GetPlanInfoDictionaryAsync(services, PlanServiceFolder.Archived, () => _archivedPlansInfo, infos => _archivedPlansInfo = infos);
        }

        public static Task<PlanInfoDictionary> GetTemplateInfoDictionaryAsync(IServiceProvider services)
        {
            return GetPlanInfoDictionaryAsync(services, PlanServiceFolder.Templates, () => _templatePlanInfos, infos => _templatePlanInfos = infos);
        }

        /// <summary>
        /// Описания планов папки читаются из сервиса один раз и дальше берутся из кэша.
        /// </summary>
        private static async Task<PlanInfoDictionary> GetPlanInfoDictionaryAsync(IServiceProvider services, PlanServiceFolder folder,
            Func<PlanInfoDictionary> getCached, Action<PlanInfoDictionary> setCached)
        {
            // The service is called only while the field is null. After that, the cached
            // dictionary is returned until something assigns the field again, for example
            // LoadFinishedPlansAsync for the finished folder.
            if (getCached() == null)
            {
                List<PlanInfo> infos = await services.GetService<IPlanService>().GetPlansInfosAsync(folder);
                setCached(new PlanInfoDictionary(infos));
            }

            return getCached();
        }

        private async Task<IEnumerable<PlanInfoViewModel>> GetBasePlanInfoViewModelsAsync()
        {
            // The base plan infos are wrapped in a new dictionary and passed through
            // GetNotDeniedPlansAsync, the same filter used for templates below.
            return await GetNotDeniedPlansAsync(new PlanInfoDictionary(await GetCachedBasePlanInfosAsync()));
        }

        private async Task<IEnumerable<PlanInfoViewModel>> GetBaseTemplateInfoViewModelsAsync()
        {
            return await GetNotDeniedPlansAsync(await GetTemplateInfoDictionaryAsync(Services));
        }

        /// <summary>
        /// Имена планов того же состояния (для проверки уникальности имени).
        /// </summary>
        private async Task<IEnumerable<string>> PlanCollectionByStateAsync(PlanState state)
        {
            // Template names are checked against the template infos, which are loaded on demand.
            // Every other state is checked against the actual plans only, so names used by
            // finished or archived plans are not considered.
            if (state == PlanState.Template)
            {
                return (await GetTemplateInfoDictionaryAsync(Services)).Select(info => info.Name);
            }

            return ActualPlansInfo.Select(info => info.Name);
        }

        #endregion

        #region Выделение и навигация

        public ObservableCollection<ShortPlanViewModel> SelectedPlans
        {
            get
            {
                // Created on first read, so the CollectionChanged handler is attached exactly
                // once.
                if (_selectedPlans == null)
                {
                    _selectedPlans = new ObservableCollection<ShortPlanViewModel>();
                    _selectedPlans.CollectionChanged += (sender, args) =>
                    {
                        // Запуск или откат - по состоянию выделенных планов.
                        if (_changePlanStateCommand != null && (_changePlanStateCommand.Command == _rollbackCommand) != IsRollback())
                        {
                            // The cached command is dropped only when its variant no longer fits
                            // the selection, and it is rebuilt on the next read of
                            // ChangePlanStateCommand. Example: moving the selection from a started
                            // plan to a finished one turns Launch into Rollback.
                            _changePlanStateCommand = null;
                            OnPropertyChanged(nameof(ChangePlanStateCommand));
                        }
                        UpdateCommandsState();
                    };
                }
                return _selectedPlans;
            }
        }

        /// <summary>
        /// The first selected plan, or null with an empty selection; commands that use it first
        /// check that the count is 1.
        /// </summary>
        public ShortPlanViewModel SelectedPlan => SelectedPlans.FirstOrDefault();

        /// <summary>
        /// Открытый план (при переходе в план) или выделенные в списке планы.
        /// </summary>
        private IEnumerable<ShortPlanViewModel> NavigatedOrSelectedPlans =>
            _currentNavigatedPlan != null ? new[] { _currentNavigatedPlan } : SelectedPlans.Where(plan => plan != null);

        /// <summary>
        /// While a plan is open, _currentNavigatedPlan (set by UpdateChangePlanStateCommand) makes
        /// the state commands act on that plan alone and ignore the list selection.
        /// OnNavigatedAsync clears it on return.
        /// </summary>
        private bool AnyPlanSelected => NavigatedOrSelectedPlans.Any();

        public PlanListNavigationState NavigationState
        {
            get { return _navigationStateValue; }
            set
            {
                // Re-selecting the current tab does nothing, so the list is not marked for
                // refiltering.
                if (_navigationStateValue == value)
                    return;
                _navigationStateValue = value;
                // Refiltering for the new tab is deferred until OnNavigatedAsync sees this flag.
                _needRefreshOnNavigated = true;
                OnPropertyChanged(nameof(NavigationState));
                OnPropertyChanged(nameof(IsEditable));
                // The add commands are rebuilt because their titles and the plan-based entry
                // depend on the tab.
                GenerateAddProjectCommands();
            }
        }

        public bool CanChangeViewState => !IsBusy;

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // Repeating the same value neither notifies nor re-queries the commands.
                if (_isBusy == value)
                    return;
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                UpdateCommandsState();
            }
        }

        /// <summary>
        /// On the Deleted tab the reports ribbon is disabled.
        /// </summary>
        public bool IsDisableReportsRibbon => NavigationState == PlanListNavigationState.Deleted;

        public bool CanOpenFastReport
        {
            get { return _canOpenFastReport; }
            set
            {
                _canOpenFastReport = value;
                OnPropertyChanged(nameof(CanOpenFastReport));
            }
        }

        public FlexyTable FlexyTable { get; set; }

        public IValidationChecker ValidationChecker { get; set; }

        public LayoutsDialogViewModel LayoutsDialogViewModel
        {
            get { return _layoutsDialogViewModel; }
            set
            {
                // Only the change of LayoutsCommand is announced; the command itself is kept in a
                // separate field.
                _layoutsDialogViewModel = value;
                UpdateLayoutsCommands();
            }
        }

        public override async Task OnNavigatedAsync()
        {
            await base.OnNavigatedAsync();
            // Returning from a plan: the plan is no longer the subject of the state commands.
            _currentNavigatedPlan = null;
            // The refresh after a tab change runs once, and only after a period filter has been
            // set; while PeriodFilterState is null the flag stays set for a later return.
            if (_needRefreshOnNavigated && PeriodFilterState != null)
            {
                _needRefreshOnNavigated = false;
                await FilterPlansAsync();
            }
            // Raised on every return to the list, whether or not refiltering took place.
            OnNavigatedEvent?.Invoke(this, new EventArg<bool>(true));
            UpdateCommandsState();
        }

        /// <summary>
        /// Запоминает план, в который выполняется переход (null - выделение списка), и обновляет
        /// команды смены состояния под него.
        /// </summary>
        public void UpdateChangePlanStateCommand(ShortPlanViewModel plan)
        {
            // Passing null returns the state commands to the list selection.
            _currentNavigatedPlan = plan;
            // The cached launch/rollback command is dropped so that it is rebuilt for the new
            // subject plan.
            _changePlanStateCommand = null;
            OnPropertyChanged(nameof(ChangePlanStateCommand));
            UpdateCommandsState();
        }

        public void RaiseNeedSelectPlan(ShortPlanViewModel plan = null)
        {
            // With no plan, an empty list is sent, never null.
            RaiseNeedSelectPlans(plan == null ? new List<ShortPlanViewModel>() : new List<ShortPlanViewModel> { plan });
        }

        private void RaiseNeedSelectPlans(IList<ShortPlanViewModel> plans)
        {
            NeedSelectPlans?.Invoke(this, new EventArg<IList<ShortPlanViewModel>>(plans));
        }

        private void RaiseBeforeNeedSelectPlans()
        {
            BeforeNeedSelectPlans?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateValidation()
        {
            UpdateCommandsState();
        }

        private void UpdateCommandsState()
        {
            // Each filter state in _updatingStates recomputes whether it is enabled, and the
            // approve and reserve buttons refresh their pressed and enabled look.
            foreach (IFilterState state in _updatingStates)
            {
                state.UpdateEnablingState();
            }
            _approveProjectCommand?.UpdateButtonProperties();
            _reserveResourceCommand?.UpdateButtonProperties();
            // Asks WPF to raise RequerySuggested, so commands bound to it re-query CanExecute.
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region События

        /// <summary>
        /// Carries the new plan's main data; the async argument lets the handler do awaited work.
        /// </summary>
        public event EventHandler<AsyncEventArg<PlanMainData>> AddNewPlan;

        /// <summary>
        /// Handlers receive the main data of the selected plan for editing; OpenPlanSettingsAsync
        /// reads Data afterwards to learn the result.
        /// </summary>
        public event EventHandler<EventArg<PlanMainData>> SettingPlan;

        /// <summary>
        /// Raised before a selection request, so the view can prepare for it.
        /// </summary>
        public event EventHandler BeforeNeedSelectPlans;

        /// <summary>
        /// Asks the view to select the listed plans in its grid.
        /// </summary>
        public event EventHandler<EventArg<IList<ShortPlanViewModel>>> NeedSelectPlans;

        /// <summary>
        /// The view shows the dialog and returns whether the user confirmed it.
        /// </summary>
        public event Func<SaveFileDialog, bool> ShowSaveFileDialog;

        public event EventHandler<EventArg<List<string>>> GetAllColumnHeaders;

        public event EventHandler<ReturnEventArgs<PlanCustomFieldViewModel>> GenerateCustomFieldEvent;

        public event EventHandler<ReturnEventArgs<PlanCustomFieldViewModel>> RenameCustomFieldEvent;

        public event EventHandler<ReturnEventArgs<PlanCustomFieldViewModel>> RemoveCustomFieldEvent;

        public event EventHandler<ReturnEventArgs<PlanCustomFieldViewModel>> RetypeCustomFieldEvent;

        public event EventHandler ShowLayoutsDialog;

        /// <summary>
        /// The handler shows the calendars dialog; whatever it leaves in Data is saved afterwards.
        /// </summary>
        public event EventHandler<EventArg<ResourceShedulesViewModel>> LaunchResourceSchedulers;

        /// <summary>
        /// Always raised with true, after every navigation back to the list.
        /// </summary>
        public event EventHandler<EventArg<bool>> OnNavigatedEvent;

        public event EventHandler OnScaleEvent;

        public event EventHandler<EventArg<bool>> ShowResourceLoadsEvent;

        /// <summary>
        /// Shared helper for the four custom field events: it wraps the field in ReturnEventArgs
        /// and does nothing when no handler is attached.
        /// </summary>
        private void CallEvent<T>(EventHandler<ReturnEventArgs<T>> handler, T value)
        {
            handler?.Invoke(this, new ReturnEventArgs<T>(value));
        }

        #endregion

        #region Фильтрация, группировка, сортировка

        public PlanListColumnType FilterColumn
        {
            get { return _filterColumn; }
            // A plain field with no notification; views reading it are not told when it changes.
            set { _filterColumn = value; }
        }

        public Guid FilterColumnGuid { get; set; }

        public SyrelinTimePeriod PeriodFilterState
        {
            get { return _periodFilterState; }
            set
            {
                _periodFilterState = value;
                OnPropertyChanged(nameof(PeriodFilterState));
            }
        }

        public bool IsAscending
        {
            get { return _isAscending; }
            set
            {
                _isAscending = value;
                OnPropertyChanged(nameof(IsAscending));
            }
        }

        public PlanListColumnType SortedColumnType { get; set; }

        public Guid SortedColumnGuid { get; set; }

        /// <summary>
        /// Только мои планы: автор или ответственный - текущий пользователь.
        /// </summary>
        private IEnumerable<ShortPlanViewModel> FilterByCreator(IEnumerable<ShortPlanViewModel> plans)
        {
            // With "all plans" chosen, the sequence is returned unchanged.
            if (!_showMyPlans)
                return plans;
            // && binds tighter than ||, so a plan passes when its author is the current user, or
            // when its responsible is; a null author or responsible simply fails its own half.
            return plans.Where(plan => plan.Autor != null && ResourceCache.IsCurrentUser(plan.Autor)
                                       || plan.Responsible != null && ResourceCache.IsCurrentUser(plan.Responsible));
        }

        /// <summary>
        /// Фильтр вкладки "Планы": по состоянию за период (PlanStateCalculator) и по автору.
        /// Завершённые планы подгружаются, только когда они входят в выбранное состояние.
        /// </summary>
        private async Task FilterPlansByStateAsync()
        {
            var plans = new List<ShortPlanViewModel>(ActualPlans);
            // FilteredPlanState.None stands for every state, so it also pulls in the finished
            // plans.
            if (_statusFilterState == FilteredPlanState.None || _statusFilterState.HasFlag(FilteredPlanState.Finish))
            {
                plans.AddRange(await GetFinishedPlansAsync());
            }

            // When no period has been chosen, the period of type None is used.
            SyrelinTimePeriod period = PeriodFilterState ?? SyrelinTimePeriod.GetPeriodFromType(TimePeriodType.None);
            // The calculated flags are ANDed with the chosen set, so a plan that matches any one
            // of several chosen flags is kept.
            IEnumerable<ShortPlanViewModel> byState = _statusFilterState == FilteredPlanState.None
                ? plans
                : plans.Where(plan => (PlanStateCalculator.Instanse.GetFilteredPlanState(plan, period) & _statusFilterState) != 0);
            // Assigning FiltredProjects triggers Sort through its setter.
            FiltredProjects = FilterByCreator(byState).ToList();
        }

        /// <summary>
        /// These handlers are async void because the command callbacks return void; errors inside
        /// RunFilterAsync are already handled there.
        /// </summary>
        private async void FilterByStateAsync(StateViewModel state, object parameter)
        {
            await SetStatusFilterStateAsync((FilteredPlanState)parameter);
        }

        private async Task SetStatusFilterStateAsync(FilteredPlanState filteredState)
        {
            // The filter value is stored first, then the buttons are synced, then the list is
            // filtered, so FilterPlansAsync sees the new state.
            _statusFilterState = filteredState;
            SelectOnly(_statusFilterCommands, filteredState);
            await RunFilterAsync();
        }

        public async void SetStatusFilterState(FilteredPlanState filteredState)
        {
            await SetStatusFilterStateAsync(filteredState);
        }

        private async void FilterByPeriod(StateViewModel state, object parameter)
        {
            await SetPeriodFilterStateAsync((TimePeriodType)parameter);
        }

        private async Task SetPeriodFilterStateAsync(TimePeriodType periodType)
        {
            // The enum is turned into a concrete period here; the setter announces the change.
            PeriodFilterState = SyrelinTimePeriod.GetPeriodFromType(periodType);
            SelectOnly(_periodFilterCommands, periodType);
            await RunFilterAsync();
        }

        public async void SetPeriodFilterState(TimePeriodType periodType)
        {
            await SetPeriodFilterStateAsync(periodType);
        }

        private async void FilterByOwnerAsync(StateViewModel state, object parameter)
        {
            await SetShowMyPlansFilterAsync((bool)parameter);
        }

        private async Task SetShowMyPlansFilterAsync(bool showMyPlans)
        {
            _showMyPlans = showMyPlans;
            // The two owner buttons are set to opposite states so that exactly one looks pressed.
            _creatorFilterCommandAll?.SetStateWithUpdate(!showMyPlans);
            _creatorFilterCommandMy?.SetStateWithUpdate(showMyPlans);
            await RunFilterAsync();
        }

        public async void SetShowMyPlansFilter(bool showMyPlans)
        {
            await SetShowMyPlansFilterAsync(showMyPlans);
        }

        private async void FilterByName(PlanListSearchCommandViewModel search, object text)
        {
            // A parameter that is not a string counts as an empty search text.
            await RunFilterAsync(null, text as string ?? string.Empty);
        }

        /// <summary>
        /// Фильтрация с обработкой ошибок (обработчики команд не возвращают задачу).
        /// </summary>
        private async Task RunFilterAsync(object filterColumn = null, string nameFilterState = null)
        {
            try
            {
                // A null filterColumn is passed through unchanged.
                await FilterPlansAsync(filterColumn, nameFilterState);
            }
            catch (Exception exception)
            {
                ErrorHandler.HandleError(exception);
            }
        }

        /// <summary>
        /// Из группы состояний отмечается только вариант с данным параметром.
        /// </summary>
        private static void SelectOnly(CommandGroupViewModel group, object parameter)
        {
            // A missing group or item list is a no-op.
            if (group?.Items == null)
                return;
            foreach (StateViewModel state in group.Items.OfType<StateViewModel>())
            {
                // The static Equals compares boxed values, so an enum parameter matches an item
                // whose parameter has the same value; every other item is switched off.
                state.SetStateWithUpdate(Equals(state.Parameter, parameter));
            }
        }

        private void DoGrouping(StateViewModel state, object parameter)
        {
            // The parameter must be a boxed PlanListGroupType; any other type throws
            // InvalidCastException on unboxing.
            _groupType = (PlanListGroupType)parameter;
            SelectOnly(GroupingCommands, parameter);
            // The choice is stored as an int in the user settings and saved at once.
            PlanListSettings.Default.GroupedType = (int)_groupType.Value;
            PlanListSettings.Default.Save();
            OnPropertyChanged(nameof(GroupType));
            Sort();
        }

        /// <summary>
        /// Сортирует показанные планы по выбранной колонке и раскладывает их по группам.
        /// </summary>
        public void Sort()
        {
            // With no filtered list, the groups are emptied and all dependent properties
            // announced, so the table shows nothing.
            if (_filtred == null)
            {
                Groups = new List<ShortPlanViewModel>();
                OnPropertyChanged(nameof(Groups));
                OnPropertyChanged(nameof(TableRows));
                return;
            }

            // Тот же сравнитель, которым GroupedProjectsSorter сортирует планы внутри групп.
            var sorter = new Tools.GroupedProjectsComparers.ShortPlanViewModelSorter(IsAscending, SortedColumnType, SortedColumnGuid);
            // OrderBy is stable, so plans the sorter treats as equal keep their filtered order.
            List<ShortPlanViewModel> list = _filtred.OrderBy(plan => plan, sorter).ToList();
            Groups = new List<ShortPlanViewModel>();
            // A null or Unknown group type means a flat list: Groups stays empty and TableRows
            // falls back to the plans.
            if (_groupType != null && _groupType != PlanListGroupType.Unknown)
            {
                // Groups are cut from the already sorted list, so plans inside each group keep the
                // sort order. Example: grouping by Creator with plans by A, B and A, in that
                // order, gives group A with two plans and group B with one.
                Groups.AddRange(list.GroupBy(GetGroupName).Select(group => ShortPlanViewModel.CreateGroup(group.Key, group.ToList())));
                // Group rows are ordered by the group key in the same direction as the plans.
                Groups.Sort(new Tools.GroupedProjectsComparers.GroupedProjectsSorter(IsAscending, _groupType.Value, IsAscending, SortedColumnType, SortedColumnGuid));
            }
            // The field is assigned directly rather than through FiltredProjects, because the
            // setter would call Sort again.
            _filtred = list;
            OnPropertyChanged(nameof(Groups));
            OnPropertyChanged(nameof(FiltredProjects));
            OnPropertyChanged(nameof(TableRows));
        }

        private string GetGroupName(ShortPlanViewModel plan)
        {
            switch (_groupType)
            {
                case PlanListGroupType.ProjectStructure:
                    // Plans without a project id share one "not defined" group; the rest are
                    // grouped by their displayable project name.
                    return plan.Project?.Id == null ? Tools.GroupedProjectsComparers.GroupedProjectsSorter.ProjectNotDefined : plan.ProjectShowabeName;
                case PlanListGroupType.Creator:
                    return plan.Autor?.Name ?? Tools.GroupedProjectsComparers.GroupedProjectsSorter.PersonNotDefined;
                case PlanListGroupType.Responsible:
                    return plan.Responsible?.Name ?? Tools.GroupedProjectsComparers.GroupedProjectsSorter.PersonNotDefined;
                case PlanListGroupType.AgreedStart:
                    return Application.Converters.GroupTimesConverter.GetTimeGroupName(plan.BaseStartTime);
                case PlanListGroupType.AgreedFinal:
                    return Application.Converters.GroupTimesConverter.GetTimeGroupName(plan.BaseEndTime);
                case PlanListGroupType.State:
                    return plan.State.ToString();
                default:
                    // Not reached from Sort, which skips grouping when the type is null or
                    // Unknown.
                    return string.Empty;
            }
        }

        #endregion

        #region Команды

        /// <summary>
        /// Each command is built on first read and cached in its field, and its CanExecute lambda
        /// is evaluated later, against the state at that moment.
        /// </summary>
        public CommandViewModel OpenCommand => _openPlanCommand ?? (_openPlanCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(OpenSelectedPlanAsync, () => SelectedPlans.Count == 1 && !IsBusy, GetType().FullName, nameof(OpenCommand)),
            Resources.Open, "Open"));

        /// <summary>
        /// Besides running a simple add, this command is the parent whose sub-commands
        /// GenerateAddProjectCommands replaces.
        /// </summary>
        public CommandViewModel AddProjectCommand => _addProjectCommand ?? (_addProjectCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(() => AddProjectAsync(PlanDialogMode.Simple), () => CanChangeViewState && IsEditable && NavigationState != PlanListNavigationState.Deleted && NavigationState != PlanListNavigationState.Arhived,
                GetType().FullName, nameof(AddProjectCommand)),
            ResourceHelper.PlanToProject(Resources.AddPlan, Resources.AddPlanNetwork), "Add"));

        /// <summary>
        /// Deleting needs CanDeletePlans, and on the Templates tab it also needs the permission to
        /// edit templates.
        /// </summary>
        public CommandViewModel DeleteProjectCommand => _deletePlanCommand ?? (_deletePlanCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(DeletePlansAsync, () => CanDeletePlans() && (NavigationState != PlanListNavigationState.Templates || _templatesPermission.CanEditTemplates),
                GetType().FullName, nameof(DeleteProjectCommand)),
            ResourceHelper.PlanToProject(Resources.PlanDelete, Resources.PlanDeleteNetwork), "Remove"));

        /// <summary>
        /// Restore and full delete are offered only on the Deleted tab.
        /// </summary>
        public CommandViewModel RestorePlanCommand => _restorePlanCommand ?? (_restorePlanCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(RestorePlansAsync, () => NavigationState == PlanListNavigationState.Deleted && CanRestorePlans(),
                GetType().FullName, nameof(RestorePlanCommand)),
            Resources.Restore, "Restore"));

        public CommandViewModel FullDeletePlanCommand => _fullDeletePlanCommand ?? (_fullDeletePlanCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(FullDeletePlansAsync, () => NavigationState == PlanListNavigationState.Deleted && CanDeletePlans(),
                GetType().FullName, nameof(FullDeletePlanCommand)),
            ResourceHelper.PlanToProject(Resources.FullDeletePlan, Resources.FullDeletePlanNetwork), "Remove"));

        /// <summary>
        /// SelectedPlan is read only after the count is confirmed to be 1, so it is not null there.
        /// </summary>
        public CommandViewModel SettingsCommand => _settingsCommand ?? (_settingsCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(OpenPlanSettingsAsync, () => SelectedPlans.Count == 1 && SelectedPlan.CanEditAttributes,
                GetType().FullName, nameof(SettingsCommand)),
            Resources.PropertiesHeader, "Properties"));

        public CommandViewModel RefreshCommand => _refreshCommand ?? (_refreshCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(RefreshWithBusyAsync, () => CanChangeViewState, GetType().FullName, nameof(RefreshCommand)),
            Resources.Refresh, "Refresh"));

        /// <summary>
        /// Enabled only for a single selected plan that has a project id.
        /// </summary>
        public CommandViewModel GoToProjectCommand => _goToProjectCommand ?? (_goToProjectCommand = new CommandViewModel(
            _commandsFactory.CreateRelayCommand(param => GoToProject(), param => SelectedPlans.Count == 1 && SelectedPlan.Project?.Id != null),
            Resources.GoToProject, "GoToProject"));

        public CommandViewModel ScaleCommand => _scaleCommand ?? (_scaleCommand = new CommandViewModel(
            _commandsFactory.CreateRelayCommand(param => OnScaleEvent?.Invoke(this, EventArgs.Empty)),
            Resources.Scale, "Scale"));

        /// <summary>
        /// Запуск планов (или откат завершённых планов в работу).
        /// </summary>
        public CommandViewModel ChangePlanStateCommand => _changePlanStateCommand ?? (_changePlanStateCommand = IsRollback()
            ? new CommandViewModel(_rollbackCommand = _commandsFactory.CreateAsyncRelayCommand(RollbackPlansAsync, CanRollbackPlans, GetType().FullName, nameof(ChangePlanStateCommand)),
                Resources.Rollback, "Rollback")
            : new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(LaunchPlansAsync, CanLaunchPlans, GetType().FullName, nameof(ChangePlanStateCommand)),
                ResourceHelper.PlanToProject(Resources.PlanLaunch, Resources.PlanLaunchNetwork), "Launch"));

        /// <summary>
        /// The CanExecute methods for finish, archive and cancel-launch all look at
        /// NavigatedOrSelectedPlans, so while a plan is open they judge that plan.
        /// </summary>
        public CommandViewModel FinishProjectCommand => _finishProjectCommand ?? (_finishProjectCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(FinishPlansAsync, CanFinishPlans, GetType().FullName, nameof(FinishProjectCommand)),
            Resources.Finish, "Finish"));

        public CommandViewModel SendProjectToArchiveCommand => _sendProjectToArchiveCommand ?? (_sendProjectToArchiveCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(SendPlansToArchiveAsync, CanSendPlansToArchive, GetType().FullName, nameof(SendProjectToArchiveCommand)),
            ResourceHelper.PlanToProject(Resources.PlanArchive, Resources.PlanArchiveNetwork), "Archive"));

        public CommandViewModel CancelLaunchPlansCommand => _cancelLaunchPlansCommand ?? (_cancelLaunchPlansCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(CancelLaunchPlansAsync, CanCancelLaunchPlans, GetType().FullName, nameof(CancelLaunchPlansCommand)),
            Resources.Cancelation, "CancelLaunch"));

        /// <summary>
        /// Утверждение плана (повторное нажатие снимает утверждение).
        /// </summary>
        public StateViewModel ApproveProjectCommand => _approveProjectCommand ?? (_approveProjectCommand = new StateViewModel(
            ResourceHelper.PlanToProject(Resources.ApprovedPlan, Resources.ApprovedPlanNetwork),
            (state, param) => RunPlansAction(plans => SetApprovedAsync(plans, true)),
            (state, param) => RunPlansAction(plans => SetApprovedAsync(plans, false)),
            false, "Approve", null,
            param => CanApprovePlans() || CanDisapprovePlans(),
            param => IsPlansApproved()));

        /// <summary>
        /// Бронирование ресурсов: план переходит в состояние Booked и обратно в Planned.
        /// </summary>
        public StateViewModel ReserveResourceCommand => _reserveResourceCommand ?? (_reserveResourceCommand = new StateViewModel(
            Resources.ReserveResources,
            (state, param) => RunPlansAction(plans => ChangePlansStateAsync(plans, PlanState.Booked)),
            (state, param) => RunPlansAction(plans => ChangePlansStateAsync(plans, PlanState.Planned)),
            false, "ReserveResources", null,
            param => AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanBeModified && (plan.State == PlanState.Planned || plan.State == PlanState.Booked)),
            param => AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.State == PlanState.Booked)));

        /// <summary>
        /// Export needs exactly one selected plan; the open plan is not considered.
        /// </summary>
        public CommandViewModel ExportPlanCommand => _onExportPlanCommand ?? (_onExportPlanCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(ExportSelectedPlanAsync, () => SelectedPlans.Count == 1, GetType().FullName, nameof(ExportPlanCommand)),
            Resources.ExportToPilot, "Export"));

        public CommandViewModel ImportPlanCommand => _importPlanCommand ?? (_importPlanCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(ImportPlanFromFileAsync, () => CanChangeViewState && IsEditable, GetType().FullName, nameof(ImportPlanCommand)),
            ResourceHelper.PlanToProject(Resources.ImportPlan, Resources.ImportPlanNetwork), "Import"));

        /// <summary>
        /// Enabled whenever the shared actual plans collection is non-empty, regardless of the
        /// selection.
        /// </summary>
        public CommandViewModel ExportAllPlansToMsProjectCommand => _exportAllPlansToMsProjectCommand ?? (_exportAllPlansToMsProjectCommand = new CommandViewModel(
            _commandsFactory.CreateRelayCommand(param => OnExportAllPlansToMsProjectCommand(), param => ActualPlans.Any()),
            Resources.ExportToMSProject, "Project"));

        public CommandViewModel OpenFastReportCommand => _openFastReportCommand ?? (_openFastReportCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(OpenFastReport, IsCanOpenFastReport, GetType().FullName, nameof(OpenFastReportCommand)),
            "FastReport", "FastReport"));

        /// <summary>
        /// Comparing with true treats a missing permission object as no right.
        /// </summary>
        public CommandViewModel WorkDictionaryCommand => _workDictionaryCommand ?? (_workDictionaryCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(EditWorkDictionaryAsync, () => _workDictionaryPermission?.CanReadWorkDictionaryTasks == true,
                GetType().FullName, nameof(WorkDictionaryCommand)),
            Resources.WorkFromDictionary, "WorkDictionary"));

        public CommandViewModel ProjectsTreeCommand => _projectsTreeCommand ?? (_projectsTreeCommand = new CommandViewModel(
            _commandsFactory.CreateRelayCommand(OpenProjectDialog),
            Resources.ProjectStructureTitle, "Projects"));

        public CommandViewModel CustomFieldsCommand => _customFieldsCommand ?? (_customFieldsCommand = new CommandViewModel(
            _commandsFactory.CreateRelayCommand(param => OpenCustomFieldsDialog()),
            Resources.NewCustomizableField, "CustomFields"));

        /// <summary>
        /// Загрузка всех ресурсов по всем планам (ResourceLoadsDialog, который открывает представление).
        /// </summary>
        public CommandViewModel ShowResourceLoadsCommand => _showResourceLoadsCommand ?? (_showResourceLoadsCommand = new CommandViewModel(
            _commandsFactory.CreateRelayCommand(() => ShowResourceLoadsEvent?.Invoke(this, new EventArg<bool>(true))),
            Resources.EmployeesLoad, "ResourcesLoad"));

        /// <summary>
        /// The calendars are read fresh from the schedule service each time the command runs.
        /// </summary>
        public CommandViewModel ResourceSchedulersCommand => _resourceSchedulersCommand ?? (_resourceSchedulersCommand = new CommandViewModel(
            _commandsFactory.CreateRelayCommand(async param =>
            {
                // The dialog edits the stored calendars and clears Data when it is not accepted.
                var schedules = new System.Collections.ObjectModel.ObservableCollection<ResourceSheet.SheduleViewModel>(
                    (await _scheduleService.GetResourceWorkSchedulesAsync()).Select(schedule => new ResourceSheet.SheduleViewModel(schedule)));
                var args = new EventArg<ResourceShedulesViewModel>(new ResourceShedulesViewModel(ResourceCache.AllowedResourcesList, schedules, _scheduleService));
                LaunchResourceSchedulers?.Invoke(this, args);
                // With no handler attached, Data stays set, so the schedules just read are saved
                // back unchanged.
                if (args.Data != null)
                {
                    await args.Data.SaveSchedulesAsync();
                }
            }),
            Resources.PlanCalendar, "Calendars"));

        /// <summary>
        /// Both fields are assigned elsewhere; the properties only expose them.
        /// </summary>
        public StateViewModel ShowChatCommand => _showChatCommand;

        public CommandViewModel LayoutsCommand => _layoutsCommand;

        /// <summary>
        /// Команды добавления плана под текущую вкладку: пустой, на основе шаблона, на основе
        /// плана.
        /// </summary>
        private void GenerateAddProjectCommands()
        {
            // Rebuilt on every tab change; on the Templates tab the empty entry is titled as a
            // template.
            _addEmptyPlanCommand = new CommandViewModel(
                _commandsFactory.CreateAsyncRelayCommand(() => AddProjectAsync(PlanDialogMode.Simple), () => CanChangeViewState && IsEditable, GetType().FullName, nameof(_addEmptyPlanCommand)),
                NavigationState == PlanListNavigationState.Templates ? Resources.TemplateHeader : ResourceHelper.PlanToProject(Resources.AddPlan, Resources.AddPlanNetwork));
            _addTemplateBasedPlanCommand = new CommandViewModel(
                _commandsFactory.CreateAsyncRelayCommand(() => AddProjectAsync(PlanDialogMode.TemplateBase), () => CanChangeViewState && IsEditable, GetType().FullName, nameof(_addTemplateBasedPlanCommand)),
                Resources.WorksFromTemplate);
            _addPlanBasedPlanCommand = new CommandViewModel(
                _commandsFactory.CreateAsyncRelayCommand(() => AddProjectAsync(PlanDialogMode.PlanBase), () => CanChangeViewState && IsEditable, GetType().FullName, nameof(_addPlanBasedPlanCommand)),
                ResourceHelper.PlanToProject(Resources.WorksFromPlan, Resources.WorksFromPlanNetwork));

            // _addPlanCommand is the cached AddProjectCommand, so its sub-commands are replaced in
            // place and the parent button stays the same object.
            _addPlanCommand = AddProjectCommand;
            _addPlanCommand.SubCommands.Clear();
            _addPlanCommand.SubCommands.Add(_addEmptyPlanCommand);
            _addPlanCommand.SubCommands.Add(_addTemplateBasedPlanCommand);
            // Шаблон на основе плана не создаётся.
            if (NavigationState != PlanListNavigationState.Templates)
                _addPlanCommand.SubCommands.Add(_addPlanBasedPlanCommand);
        }

        private void UpdateLayoutsCommands()
        {
            // Lets the view re-read LayoutsCommand after the layouts dialog model is replaced.
            OnPropertyChanged(nameof(LayoutsCommand));
        }

        private void OnShowLayoutsDialog(object param)
        {
            ShowLayoutsDialog?.Invoke(this, EventArgs.Empty);
        }

        private Task RefreshWithBusyAsync()
        {
            // Refresh errors are reported through RunBusyAsync.
            return RunBusyAsync(RefreshAsync);
        }

        private Task OpenSelectedPlanAsync()
        {
            ShortPlanViewModel plan = SelectedPlan;
            // With no selection, the method returns a completed task and does not raise busy.
            if (plan == null)
                return Task.CompletedTask;
            return RunBusyAsync(async () =>
            {
                // The plan is read again (or restored from its backup) before it opens; a plan that is gone stays closed.
                if (!await PlanUpdater.UpdatePlanAsync(plan, true, _planService, _dataBaseService))
                    return;
                // The plan becomes the subject of the state commands before navigation, so Launch,
                // Finish and the others act on it while it is open.
                UpdateChangePlanStateCommand(plan);
                // The current tab is passed along with the plan so the plan view knows which
                // folder it was opened from.
                PlanViewModel planViewModel = await PlanViewModel.CreateAsync(plan, true, this, NavigationState, Services);
                await NavigationManager.Instance.NavigateAsync(planViewModel);
            });
        }

        /// <summary>
        /// Действие под индикатором занятости; ошибка показывается пользователю.
        /// </summary>
        private async Task RunBusyAsync(Func<Task> action)
        {
            // IsBusy is set inside the try, so the finally clears it on every path. Calls are not
            // meant to nest: an inner finally would clear IsBusy while the outer action still
            // runs.
            try
            {
                IsBusy = true;
                await action();
            }
            catch (Exception exception)
            {
                ErrorHandler.HandleError(exception);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OpenPlanSettingsAsync()
        {
            // Unlike the state commands, editing properties does not run under IsBusy and does not
            // go through RunBusyAsync.
            ShortPlanViewModel plan = SelectedPlan;
            var arg = new EventArg<PlanMainData>(await plan.GetPlanMainDataAsync());
            SettingPlan?.Invoke(this, arg);
            // Диалог отменён: данные обнуляются.
            if (arg.Data == null)
                return;
            // The edited data is applied to the plan view model before anything is saved;
            // SetProjectInfo then refreshes the project shown for the plan.
            await plan.SetPlanMainDataAsync(arg.Data);
            plan.SetProjectInfo();
            // The plan is checked out for both writes and checked back in by the finally, even
            // when a save throws; the exception then leaves this method.
            Transaction transaction = _planService.CheckPlanOut(plan.Model);
            try
            {
                await _planService.SavePlanAsync(plan.Model, transaction);
                await _planService.UpdatePlanAttributesAsync(transaction, plan.Model, plan.Model.PlanInfo.GetSettingsAttributeForSave());
            }
            finally
            {
                _planService.CheckPlanIn(transaction);
            }
            // Refiltering lets the changed name, dates or owner affect the filters, sorting and
            // grouping.
            await FilterPlansAsync();
        }

        private void GoToProject()
        {
            // With no selection or no project, nothing happens.
            Id? projectId = SelectedPlan?.Project?.Id;
            if (projectId != null)
                _objectNavigationService.NavigateObject(projectId.Value);
        }

        #endregion

        #region Смена состояния планов

        /// <summary>
        /// Rollback is offered only when every open or selected plan is Finished. An empty set
        /// gives false, so Launch is the default variant. Example: two finished plans give
        /// Rollback; one finished and one started plan give Launch.
        /// </summary>
        private bool IsRollback()
        {
            return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.State == PlanState.Finished);
        }

        /// <summary>
        /// The same test as IsRollback, plus CanBeModified for every plan, so Rollback can be shown
        /// but disabled.
        /// </summary>
        private bool CanRollbackPlans()
        {
            return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanBeModified && plan.State == PlanState.Finished);
        }

        /// <summary>
        /// Cancelling a launch needs every plan to be Started and modifiable.
        /// </summary>
        private bool CanCancelLaunchPlans()
        {
            return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanBeModified && plan.State == PlanState.Started);
        }

        private Task LaunchPlansAsync()
        {
            return RunPlansActionAsync(plans => ChangePlansStateAsync(plans, PlanState.Started));
        }

        private Task RollbackPlansAsync()
        {
            // Rollback returns finished plans to Started, the same target as launch; the variants
            // differ in which plans their CanExecute admits.
            return RunPlansActionAsync(plans => ChangePlansStateAsync(plans, PlanState.Started));
        }

        private Task CancelLaunchPlansAsync()
        {
            // Cancelling a launch returns started plans to Planned, which stays within
            // ActualPlans.
            return RunPlansActionAsync(plans => ChangePlansStateAsync(plans, PlanState.Planned));
        }

        private Task FinishPlansAsync()
        {
            return RunPlansActionAsync(plans => ChangePlansStateAsync(plans, PlanState.Finished));
        }

        private Task SendPlansToArchiveAsync()
        {
            return RunPlansActionAsync(plans => ChangePlansStateAsync(plans, PlanState.Archived));
        }

        /// <summary>
        /// async void because StateViewModel callbacks return void; errors are still handled inside
        /// RunBusyAsync.
        /// </summary>
        private async void RunPlansAction(Func<List<ShortPlanViewModel>, Task> action)
        {
            await RunPlansActionAsync(action);
        }

        /// <summary>
        /// Действие над открытым или выделенными планами под индикатором занятости; после него
        /// списки перефильтровываются.
        /// </summary>
        private Task RunPlansActionAsync(Func<List<ShortPlanViewModel>, Task> action)
        {
            // The plan set is fixed before the busy action starts; an empty set does nothing and
            // does not raise busy.
            List<ShortPlanViewModel> plans = NavigatedOrSelectedPlans.ToList();
            if (plans.Count == 0)
                return Task.CompletedTask;
            return RunBusyAsync(async () =>
            {
                await action(plans);
                // Команда "Запуск/Откат" пересоздаётся под новое состояние.
                _changePlanStateCommand = null;
                OnPropertyChanged(nameof(ChangePlanStateCommand));
                // The refilter is skipped while no period filter has been set.
                if (PeriodFilterState != null)
                    await FilterPlansAsync();
            });
        }

        /// <summary>
        /// Переводит планы в новое состояние (сервис переносит их в папку этого состояния) и
        /// перекладывает их между списками.
        /// </summary>
        private async Task ChangePlansStateAsync(IEnumerable<ShortPlanViewModel> plans, PlanState newState)
        {
            // Plans already in the target state are skipped, so repeated commands make no service
            // calls for them.
            foreach (ShortPlanViewModel plan in plans.Where(plan => plan.State != newState).ToList())
            {
                PlanState oldState = plan.State;
                // PreviousState records the old state on the model before the new one is set and
                // saved. Example: launching a Planned plan stores Planned and moves nothing,
                // because both states map to ActualPlans; finishing it later moves it to the
                // finished list when that list is loaded.
                plan.Model.PreviousState = oldState;
                plan.State = newState;
                await _planService.UpdatePlanStateAsync(plan.Model);
                MovePlanBetweenLists(plan, oldState, newState);
            }
        }

        private async Task SetApprovedAsync(IEnumerable<ShortPlanViewModel> plans, bool isApproved)
        {
            // Plans that already have the requested approval are skipped.
            foreach (ShortPlanViewModel plan in plans.Where(plan => plan.IsApproved != isApproved).ToList())
            {
                // Only the approval attribute is written, not the whole plan, and the plan is not
                // checked out for it.
                plan.Model.IsApproved = isApproved;
                await _planService.UpdatePlanAttributesAsync(plan.Model, new SyrelinPlanAttributeInfo(PlanAttributeType.IsApproved, isApproved));
            }
        }

        private async Task DeletePlansAsync()
        {
            List<ShortPlanViewModel> plans = NavigatedOrSelectedPlans.ToList();
            if (plans.Count == 0)
                return;
            // The warning lists every plan name, separated by commas, between the two message
            // parts.
            string message = ResourceHelper.PlanToProject(Resources.DeletedPlanWarningMessagePart1, Resources.DeletedPlanWarningMessagePart1Network)
                             + " " + string.Join(", ", plans.Select(plan => plan.PlanName)) + " " + Resources.DeletedPlanWarningMessagePart2;
            // Anything but OK, including closing the box, cancels the deletion.
            if (System.Windows.MessageBox.Show(message, Resources.Warning, System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning)
                != System.Windows.MessageBoxResult.OK)
                return;
            await RunPlansActionAsync(async list =>
            {
                foreach (ShortPlanViewModel plan in list)
                {
                    // Each plan is moved on the server first, then flagged and taken out of every
                    // list. It is added to the deleted list only when that list is loaded;
                    // otherwise the next load of the deleted folder reads it from the service.
                    await _planService.MovePlanToDeletedAsync(plan.Model);
                    plan.Model.IsDeleted = true;
                    RemoveFromLists(plan);
                    if (DeletedPlansWasLoaded)
                    {
                        _deletedPlans.Add(plan);
                        AddInfo(_deletedPlansInfo, plan);
                    }
                }
                // The selection is cleared because the affected plans have left the visible lists.
                SelectedPlans.Clear();
            });
        }

        private Task RestorePlansAsync()
        {
            return RunPlansActionAsync(async list =>
            {
                foreach (ShortPlanViewModel plan in list)
                {
                    // The restore runs inside a check-out; the finally checks the plan back in
                    // even when the restore throws.
                    Transaction transaction = _planService.CheckPlanOut(plan.Model);
                    try
                    {
                        await _planService.RestorePlanFromDeletedAsync(plan.Model, transaction);
                    }
                    finally
                    {
                        _planService.CheckPlanIn(transaction);
                    }
                    plan.Model.IsDeleted = false;
                    RemoveFromLists(plan);
                    // The plan goes back to the list for its own state, for example a Finished
                    // plan to the finished list if that list is loaded, and anything not mapped
                    // there to ActualPlans.
                    AddToList(plan, plan.State);
                }
                SelectedPlans.Clear();
            });
        }

        private Task FullDeletePlansAsync()
        {
            return RunPlansActionAsync(async list =>
            {
                foreach (ShortPlanViewModel plan in list)
                {
                    // The full delete runs without a check-out, and the plan is then dropped from
                    // every list and dictionary.
                    await _planService.FullDeletePlanAsync(plan.Model);
                    RemoveFromLists(plan);
                }
                SelectedPlans.Clear();
            });
        }

        private void MovePlanBetweenLists(ShortPlanViewModel plan, PlanState oldState, PlanState newState)
        {
            // States that map to the same list object need no move, for example Planned and
            // Started, which both map to ActualPlans. Two unloaded lists are both null and also
            // compare equal, so a move between them is skipped, together with its info
            // dictionaries.
            if (GetFolderList(oldState) == GetFolderList(newState))
                return;
            RemoveFromLists(plan);
            AddToList(plan, newState);
        }

        /// <summary>
        /// Список, в котором лежат планы данного состояния (null - список ещё не загружался).
        /// </summary>
        private ICollection<ShortPlanViewModel> GetFolderList(PlanState state)
        {
            // Every state not listed here maps to the shared actual plans, so only Finished,
            // Archived and Template have lists of their own.
            switch (state)
            {
                case PlanState.Finished:
                    return _finishedPlans;
                case PlanState.Archived:
                    return _archivedPlans;
                case PlanState.Template:
                    return _templates;
                default:
                    return ActualPlans;
            }
        }

        private PlanInfoDictionary GetFolderInfos(PlanState state)
        {
            switch (state)
            {
                case PlanState.Finished:
                    return _finishedPlansInfo;
                case PlanState.Archived:
                    return _archivedPlansInfo;
                case PlanState.Template:
                    return _templatePlanInfos;
                default:
                    return ActualPlansInfo;
            }
        }

        private void AddToList(ShortPlanViewModel plan, PlanState state)
        {
            ICollection<ShortPlanViewModel> list = GetFolderList(state);
            // A null list, or one that already holds the plan, is left alone; the info is still
            // added when its dictionary exists.
            if (list != null && !list.Contains(plan))
                list.Add(plan);
            AddInfo(GetFolderInfos(state), plan);
        }

        private static void AddInfo(PlanInfoDictionary infos, ShortPlanViewModel plan)
        {
            // Infos are keyed by SaveId, so each plan is added at most once to a dictionary.
            if (infos != null && !infos.Contains(plan.SaveId))
                infos.Add(new PlanInfoViewModel(plan));
        }

        private void RemoveFromLists(ShortPlanViewModel plan)
        {
            // The plan is removed from every list and dictionary it may sit in, so callers do not
            // need to know where it was; unloaded ones are null and skipped.
            foreach (ICollection<ShortPlanViewModel> list in new ICollection<ShortPlanViewModel>[] { ActualPlans, _finishedPlans, _archivedPlans, _deletedPlans, _templates })
            {
                list?.Remove(plan);
            }
            foreach (PlanInfoDictionary infos in new[] { ActualPlansInfo, _finishedPlansInfo, _archivedPlansInfo, _deletedPlansInfo, _templatePlanInfos })
            {
                if (infos != null && infos.Contains(plan.SaveId))
                    infos.Remove(plan.SaveId);
            }
        }

        #endregion

        #region Создание и импорт планов

        /// <summary>
        /// Создатель плана получает на него права владельца.
        /// </summary>
        private static void SetCreatorRightForPlan(Plan plan)
        {
            // A plan without a rights list gets an empty one before the check.
            if (plan.UserRights == null)
                plan.UserRights = new List<UserRight>();
            // An existing right of the current user is kept as it is, whatever its level; only a
            // missing right is added, as ReadWrite.
            if (plan.UserRights.GetUserRightForResource(ResourceCache.CurrentUserId) == null)
            {
                plan.UserRights.Add(new UserRight(ResourceCache.CurrentUser, AccessLevel.ReadWrite));
            }
        }

        /// <summary>
        /// Имя, уже занятое планом того же состояния, заменяется на новое, введённое в диалоге.
        /// </summary>
        /// <returns>false, если пользователь отказался от ввода имени.</returns>
        private static bool RenamePlanIfNeeded(Plan plan, HashSet<string> existingPlanNames)
        {
            // A null name counts as empty, and a name not yet taken returns true without a dialog.
            if (!existingPlanNames.Contains(plan.ProjectName ?? string.Empty))
                return true;
            // The dialog gets the set of taken names, so the new name can be compared with them.
            var dialog = new NewPlanNameDialog(plan.PlanInfo, existingPlanNames);
            if (Helpers.Helper.LaunchDialog(dialog) != true)
                return false;
            plan.ProjectName = dialog.NewName;
            return true;
        }

        /// <summary>
        /// Импортированный план не наследует ни выданных задач, ни их журналов.
        /// </summary>
        private static void CorrectTaskJournals(Plan plan)
        {
            // The outer task ids and task info of every work are reset.
            foreach (Work work in plan.TaskItems)
            {
                work.OuterTaskId = null;
                work.OuterTaskToPlanningId = null;
                work.TaskInfo = new TaskInfo();
            }
        }

        /// <summary>
        /// Переводит предшественников задачи MS Project (по UID) в номера импортированных работ:
        /// "3SS+ 2" для задачи с UID 3, ставшей второй работой, даёт "2SS+ 2". Ссылки на
        /// пропущенные задачи отбрасываются.
        /// </summary>
        private static string GetPredecessorIndicesFromProjectTasks(List<ProjectTask> allProjectTasks, List<ProjectTask> importedTasks, ProjectTask projectTask)
        {
            // A task with no predecessors gives an empty string, not null.
            if (string.IsNullOrWhiteSpace(projectTask.PredecessorIndices))
                return string.Empty;
            var result = new List<string>();
            // Links are split on commas or semicolons. Each link is read as leading digits,
            // matched against ProjectTask.ID, followed by a suffix that is kept as written.
            // Example: "5FS,7", where task 5 was not imported and task 7 became the first work,
            // gives "1".
            foreach (string link in projectTask.PredecessorIndices.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string trimmed = link.Trim();
                int digits = trimmed.TakeWhile(char.IsDigit).Count();
                // A link that does not start with a digit is dropped, and so is a number too large
                // for int.
                if (digits == 0 || !int.TryParse(trimmed.Substring(0, digits), out int uid))
                    continue;
                ProjectTask predecessor = allProjectTasks.FirstOrDefault(task => task.ID == uid);
                int index = predecessor == null ? -1 : importedTasks.IndexOf(predecessor);
                if (index < 0)
                    continue;
                // IndexOf is zero-based while work numbers start at 1, hence index + 1.
                result.Add((index + 1) + trimmed.Substring(digits));
            }
            return string.Join(",", result);
        }

        /// <summary>
        /// Первый ресурс назначения MS Project: "Иванов[50%],Петров" даёт (Иванов, 50); без
        /// процентов - 100.
        /// </summary>
        private static KeyValuePair<string, decimal> GetMsProjectResource(string assignedResources)
        {
            if (string.IsNullOrWhiteSpace(assignedResources))
                return new KeyValuePair<string, decimal>(null, 0);
            // Only the first comma-separated entry is read; later resources are ignored.
            string first = assignedResources.Split(',')[0].Trim();
            int bracket = first.IndexOf('[');
            if (bracket < 0)
                return new KeyValuePair<string, decimal>(first, 100);
            // The closing bracket and percent sign are stripped before parsing with the invariant
            // culture. Example: "X[75%]" gives 75, and text that does not parse gives 100.
            string units = first.Substring(bracket + 1).TrimEnd(']').TrimEnd('%').Trim();
            decimal value = decimal.TryParse(units, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal parsed) ? parsed : 100;
            // The name is the text before the bracket, trimmed.
            return new KeyValuePair<string, decimal>(first.Substring(0, bracket).Trim(), value);
        }

        #endregion

        #region Пользовательские поля

        private void RetypeCustomFields(System.Collections.ObjectModel.ObservableCollection<PlanCustomFieldViewModel> changedFields)
        {
            foreach (var changedField in changedFields)
            {
                // Fields are matched by Guid; the event is raised only when the type really
                // changed.
                var field = PlanCustomFields.FirstOrDefault(x => x.Guid.Equals(changedField.Guid));
                if (field != null && field.Type != changedField.Type)
                {
                    field.Type = changedField.Type;
                    CallEvent(RetypeCustomFieldEvent, field);
                }
            }
        }

        private void RemoveCustomFields(System.Collections.ObjectModel.ObservableCollection<PlanCustomFieldViewModel> changedFields)
        {
            // Fields missing from the edited set are removed. ToList takes a snapshot first,
            // because removing from PlanCustomFields while the query enumerates it would throw.
            foreach (var field in PlanCustomFields.Where(x => changedFields.All(y => !y.Guid.Equals(x.Guid))).ToList())
            {
                PlanCustomFields.Remove(field);
                CallEvent(RemoveCustomFieldEvent, field);
            }
        }

        private void AddNewCustomFields(System.Collections.ObjectModel.ObservableCollection<PlanCustomFieldViewModel> changedFields)
        {
            // Fields whose Guid is not yet known are added. ToList fixes the set first, because
            // the query reads PlanCustomFields, and that collection grows inside the loop.
            foreach (var field in changedFields.Where(x => PlanCustomFields.All(y => !y.Guid.Equals(x.Guid))).ToList())
            {
                PlanCustomFields.Add(field);
                CallEvent(GenerateCustomFieldEvent, field);
            }
        }

        #endregion

        #region Чат, дерево проектов, финансы

        public bool ShowChat
        {
            get { return _showChat; }
            set
            {
                // The chat button is synced without raising its own action again, and then the
                // change is announced.
                _showChat = value;
                _showChatCommand?.SetStateWithUpdate(value);
                OnPropertyChanged(nameof(ShowChat));
            }
        }

        private void SetShowChat(StateViewModel state, object parameter)
        {
            ShowChat = true;
        }

        private void SetHideChat(StateViewModel state, object parameter)
        {
            ShowChat = false;
            // Hiding the chat also drops the mark that it was opened from a notification.
            _showChatFromNavigation = false;
        }

        /// <summary>
        /// Открыть чат по переходу из уведомления.
        /// </summary>
        public void ShowChatFromNavigation()
        {
            // The flag is set before ShowChat, so anything reacting to the ShowChat change already
            // sees it.
            _showChatFromNavigation = true;
            ShowChat = true;
        }

        public static List<IProjectTreeItem> GetProjectsTreeItems(IServiceProvider services)
        {
            // Loaded once and then shared through the static field; later calls return the same
            // list.
            if (_projectTreeItems == null)
                UpdateProjectTreeItems(services);
            return _projectTreeItems;
        }

        /// <summary>
        /// Корни дерева проектов перечитываются из сервиса проектов.
        /// </summary>
        private static void UpdateProjectTreeItems(IServiceProvider services)
        {
            var projectService = services.GetService<IProjectService>();
            // The roots are read synchronously and converted with the same project service,
            // replacing the whole cached list.
            _projectTreeItems = projectService.GetProjectTreeItems()
                .Select(item => Helpers.Helper.GetTreeItemModel(item, projectService))
                .ToList();
        }

        private Task UpdateFinancialContour()
        {
            // Runs through _updateFinancialContourTask, which CancelActivitiesAsync cancels.
            return _updateFinancialContourTask.ExecuteAsync();
        }

        /// <summary>
        /// Финансовый контур доступен только с правом на финансы: без него плановая и оплаченная
        /// стоимость планов не показываются.
        /// </summary>
        private Task UpdateFinancialContourAsync(CancellationToken token)
        {
            // Throws OperationCanceledException if cancellation was requested before it ran;
            // otherwise it only re-announces the two permission properties.
            token.ThrowIfCancellationRequested();
            OnPropertyChanged(nameof(FinancePermission));
            OnPropertyChanged(nameof(CanReadFinancialContour));
            return Task.CompletedTask;
        }

        #endregion

        #region IHaveCancellableActivities, IDisposable

        public async Task CancelActivitiesAsync()
        {
            // Only the financial contour update is cancellable here.
            await _updateFinancialContourTask.CancelAsync();
        }

        public void Dispose()
        {
            // Commands built lazily from _commandsFactory are disposed with it, along with the
            // layouts commands and the search filter command.
            _commandsFactory.DisposeCommands();
            _layoutsCommandsFactory.DisposeCommands();
            _searchFilterCommand?.Dispose();
        }

        #endregion
    }
}
