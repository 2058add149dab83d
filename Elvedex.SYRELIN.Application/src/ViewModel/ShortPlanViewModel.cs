using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MelleRa.GanttControls.HierarchicalModel;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.PlanStages;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using LocalizedResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// A plan as the plan list, the plan editor and its works see it: the plan model with its
    /// works, project, responsible person and author, the values the list shows and sorts by, the
    /// rules of what the current user and the plan state allow, and the plan main data the
    /// properties dialog edits. A row that groups plans in the list has PlanList set.
    /// </summary>
    public partial class ShortPlanViewModel : BaseViewModel, IPlan
    {
        #region Fields

        private readonly IServiceProvider _services;
        private readonly IPlanService _planService;
        private readonly IProjectService _projectService;
        private ObservableCollection<WorkViewModel> _taskItems;
        private ObservableCollection<BasePlanViewModel> _basePlans;
        private List<CustomFieldViewModel> _customFields = new List<CustomFieldViewModel>();
        private double _complitePercent;
        private bool _isOpened;
        private bool _showProgress = true;
        private bool _showCompletedWork;
        private bool _hasNewChatMessage;

        #endregion

        #region Constructors

        private ShortPlanViewModel(IServiceProvider services, PlanListViewModel planList)
        {
            _services = services;
            _planService = services?.GetService<IPlanService>();
            _projectService = services?.GetService<IProjectService>();
            ParentPlanList = planList;
        }

        /// <summary>
        /// Creates the view model over a loaded plan. Without a project view model the project is
        /// read through the project service. A null plan gives null.
        /// </summary>
        public static async Task<ShortPlanViewModel> CreateAsync(Plan plan, IServiceProvider services, ProjectViewModel project = null,
            PlanListViewModel planList = null)
        {
            if (plan == null)
            {
                return null;
            }

            var viewModel = new ShortPlanViewModel(services, planList);
            await viewModel.LoadProjectAsync(plan, project);
            return viewModel;
        }

        /// <summary>
        /// Loads the plan the list row describes; a plan that can no longer be read gives null.
        /// </summary>
        public static async Task<ShortPlanViewModel> CreateAsync(PlanInfoViewModel planInfo, IServiceProvider services)
        {
            Plan plan = await services.GetService<IPlanService>().GetPlanAsync(planInfo.Id);
            return await CreateAsync(plan, services, planInfo.Project);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised after State changes.
        /// </summary>
        public event EventHandler PlanStateChanged;

        #endregion

        #region Model

        public Plan Model { get; private set; }

        public PlanListViewModel ParentPlanList { get; }

        public string SaveId => Model.SaveId;

        public string PlanName
        {
            get => Model.PlanInfo.Name;
            set
            {
                if (Model.PlanInfo.Name == value)
                {
                    return;
                }

                Model.PlanInfo.Name = value;
                OnPropertyChanged(nameof(PlanName));
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Name => PlanName;

        public PlanState State
        {
            get => Model.State;
            set
            {
                if (Model.State == value)
                {
                    return;
                }

                Model.PreviousState = Model.State;
                Model.State = value;
                OnPropertyChanged(nameof(State));
                OnPropertyChanged(nameof(IsTemplate));
                OnPropertyChanged(nameof(IsEditableByPlanState));
                PlanStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Resource Autor { get; private set; }

        public Resource Responsible { get; private set; }

        public ProjectViewModel Project { get; private set; }

        /// <summary>
        /// The project's name, or the "without project" text.
        /// </summary>
        public string ProjectShowabeName => Project == null || Project.Id == null ? LocalizedResources.WithoutProject : Project.FullName;

        public int? Priority => Model.Priority;

        public double? PlannedCost => Model.PlannedCost;

        public double? PaidCost => Model.PaidCost;

        public double? BaseEffort => Model.BaseEffort;

        public double? ComplitePercent => _complitePercent;

        public DateTime? BaseStartTime => Model.BaseStartTime;

        public DateTime? BaseEndTime => Model.BaseEndTime;

        /// <summary>
        /// Base duration of the plan, stored in days.
        /// </summary>
        public TimeSpan? BaseDuration => TimeSpan.FromDays(Model.PlanInfo.BaseDuration);

        public DateTime? TasksStartTime => Model.TasksStartTime;

        public DateTime? TasksEndTime => Model.TasksEndTime;

        public TimeSpan? TasksDuration => TimeSpan.FromDays(Model.TasksDurationDays);

        /// <summary>
        /// Start and end of the works that have really started and finished.
        /// </summary>
        public DateTime? ProjectRealStartTime => TaskItems?.Where(work => work.RealStartTime != null).Select(work => work.RealStartTime).Min();

        public DateTime? ProjectRealEndTime => TaskItems != null && TaskItems.Count > 0 && TaskItems.All(work => work.RealEndTime != null)
            ? TaskItems.Max(work => work.RealEndTime)
            : null;

        public PlanShedule Calendar => Model.Calendar;

        public WorkTimeSchedule Shedule => Calendar?.Schedule;

        public TaskReportType TaskReportType => Model.TaskReportType;

        public bool AutocalcRealEffortAndProgress => Model.AutocalcRealEffortAndProgress;

        public bool IsAutoCalculateSummaryTask => Model.IsAutoCalculateSummaryTask;

        /// <summary>
        /// Plans count in resource loads; a template counts only while it is open.
        /// </summary>
        public bool IsCountingInResourseLoad => !IsTemplate;

        public bool IsDisableAddTask => Model.IsDisableAddTask;

        public bool IsApproved => Model.IsApproved;

        public bool IsDeleted => Model.IsDeleted;

        public bool IsTemplate => State == PlanState.Template;

        public bool IsStarted => State == PlanState.Started;

        public bool IsFinish => State == PlanState.Finished;

        public ObservableCollection<BasePlanViewModel> BasePlans => _basePlans;

        public PlanStagesViewModel PlanStages { get; private set; }

        #endregion

        #region Works

        public ObservableCollection<WorkViewModel> TaskItems
        {
            get { return _taskItems; }
            set
            {
                _taskItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The works by their GuidId as text, the form Work.ParentTaskId has.
        /// </summary>
        public Dictionary<string, WorkViewModel> WorkDictionary { get; } = new Dictionary<string, WorkViewModel>();

        public async Task<ObservableCollection<WorkViewModel>> GetTaskItemsAsync()
        {
            if (_taskItems == null)
            {
                await LoadProjectAsync(await _planService.GetPlanAsync(SaveId));
            }

            return _taskItems;
        }

        /// <summary>
        /// Takes the plan: its works, project, people, base plans and stages.
        /// </summary>
        public Task LoadProjectAsync(Plan plan)
        {
            return LoadProjectAsync(plan, null);
        }

        private async Task LoadProjectAsync(Plan plan, ProjectViewModel project)
        {
            Model = plan;
            Autor = ResourceCache.GetResourceById(plan.AutorId);
            Responsible = plan.ResponsibleId != null ? ResourceCache.GetResourceById(plan.ResponsibleId.Value) : null;
            if (project != null)
            {
                Project = project;
            }
            else if (plan.ProjectId != null)
            {
                Project = new ProjectViewModel(await _projectService.GetProjectAsync(plan.ProjectId.Value), _projectService);
            }
            else
            {
                Project = new ProjectViewModel(SYRELIN.Data.Models.Project.Empty, _projectService);
            }

            if (_basePlans != null)
            {
                _basePlans.CollectionChanged -= OnBasePlansChanged;
            }

            _basePlans = new ObservableCollection<BasePlanViewModel>((plan.BasePlans ?? new ObservableCollection<BasePlan>()).Select(basePlan => new BasePlanViewModel(basePlan)));
            _basePlans.CollectionChanged += OnBasePlansChanged;
            PlanStages = new PlanStagesViewModel(plan.PlanStages);

            _taskItems = new ObservableCollection<WorkViewModel>((plan.TaskItems ?? new ObservableCollection<Work>()).Select(work => new WorkViewModel(work, this)));
            SynchTaskItems();
            UpdateCustomFieldList(plan.PlanCustomFields.Select(field => new PlanCustomFieldViewModel(field)));
            UpdateComplitePercent();
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Brings the plan's works (Model.TaskItems, WorkDictionary) in line with TaskItems, in
        /// their order: the editor, the import and the backup change the view models, then call it.
        /// </summary>
        public void SynchTaskItems()
        {
            Model.TaskItems = new ObservableCollection<Work>(_taskItems.Select(item => item.Model));
            WorkDictionary.Clear();
            foreach (WorkViewModel item in _taskItems)
            {
                WorkDictionary[item.GuidId.ToString()] = item;
            }

            OnPropertyChanged(nameof(TaskItems));
        }

        /// <summary>
        /// Sets the plan's works period from its works: the earliest start, the latest end and
        /// the days between.
        /// </summary>
        public Task UpdatePlanTasksTimesAsync()
        {
            if (TaskItems == null || TaskItems.Count == 0)
            {
                Model.TasksStartTime = null;
                Model.TasksEndTime = null;
                Model.TasksDurationDays = 0;
            }
            else
            {
                DateTime start = TaskItems.Min(work => work.StartTime);
                DateTime end = TaskItems.Max(work => work.EndTime);
                Model.TasksStartTime = start;
                Model.TasksEndTime = end;
                Model.TasksDurationDays = (end - start).TotalDays;
            }

            OnPropertyChanged(nameof(TasksStartTime));
            OnPropertyChanged(nameof(TasksEndTime));
            OnPropertyChanged(nameof(TasksDuration));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The plan's percent complete: the works that have no children, weighed by their effort
        /// (plainly averaged when no work has effort).
        /// </summary>
        public void UpdateComplitePercent()
        {
            List<WorkViewModel> leaves = TaskItems?.Where(work => !work.IsParent).ToList() ?? new List<WorkViewModel>();
            double effort = leaves.Sum(work => work.Effort);
            if (leaves.Count == 0)
            {
                _complitePercent = 0;
            }
            else if (effort > 0)
            {
                _complitePercent = leaves.Sum(work => work.ComplitePercent * work.Effort) / effort;
            }
            else
            {
                _complitePercent = leaves.Average(work => work.ComplitePercent);
            }

            OnPropertyChanged(nameof(ComplitePercent));
        }

        /// <summary>
        /// Records the works' current dates as the given base plan.
        /// </summary>
        public void UpdateTasksBaselines(Guid basePlanId)
        {
            if (TaskItems == null)
            {
                return;
            }

            foreach (WorkViewModel work in TaskItems)
            {
                work.Baselines[basePlanId] = new SyrelinTimePeriod(work.StartTime, work.EndTime);
            }
        }

        /// <summary>
        /// A work's change of its dates or progress updates the plan's period and percent.
        /// </summary>
        public void PropertyChangedHandler(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(WorkViewModel.StartTime):
                case nameof(WorkViewModel.EndTime):
                    UpdatePlanTasksTimesAsync();
                    break;
                case nameof(WorkViewModel.ComplitePercent):
                case nameof(WorkViewModel.Effort):
                    UpdateComplitePercent();
                    break;
            }
        }

        private void OnBasePlansChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            Model.BasePlans = new ObservableCollection<BasePlan>(_basePlans.Select(basePlan => basePlan.Model));
        }

        #endregion

        #region Custom fields

        /// <summary>
        /// The plan's values of the custom fields: a number field sums the works at the top level,
        /// a text field is empty.
        /// </summary>
        public IEnumerable<CustomFieldViewModel> CustomFields => _customFields;

        public Dictionary<string, CustomFieldViewModel> CustomFieldsDictionary { get; } = new Dictionary<string, CustomFieldViewModel>();

        public void UpdateCustomFieldList(IEnumerable<PlanCustomFieldViewModel> planCustomFields)
        {
            _customFields = new List<CustomFieldViewModel>();
            CustomFieldsDictionary.Clear();
            foreach (PlanCustomFieldViewModel field in planCustomFields)
            {
                CustomFieldViewModel value = CustomFieldsHelper.CreateCustomFieldViewModel(field.Type, field.Guid);
                if (value is DoubleCustomFieldViewModel doubleValue && TaskItems != null)
                {
                    doubleValue.SetValueSilent(TaskItems.Where(work => work.ParentTask == null)
                        .Sum(work => (work.CustomFields.FirstOrDefault(x => x.GuidId == field.Guid) as DoubleCustomFieldViewModel)?.DoubleValue ?? 0));
                }

                _customFields.Add(value);
                CustomFieldsDictionary[field.Guid.ToString()] = value;
            }

            OnPropertyChanged(nameof(CustomFields));
            OnPropertyChanged(nameof(CustomFieldsDictionary));
        }

        #endregion

        #region Rights and state

        /// <summary>
        /// What the current user may do with the plan's works: the right the plan grants the user,
        /// full rights when it grants none.
        /// </summary>
        public AccessLevel RealAccessLevel
        {
            get
            {
                UserRight userRight = UserRightsExtension.GetUserRightForResource(Model.UserRights, ResourceCache.CurrentUserId);
                return userRight?.Access == null ? AccessLevel.ReadWrite : userRight.GetRealAccess();
            }
        }

        public bool CanModifiedBy(ResourceId userId)
        {
            UserRight userRight = UserRightsExtension.GetUserRightForResource(Model.UserRights, userId);
            return userRight?.Access == null || userRight.GetRealAccess() == AccessLevel.ReadWrite;
        }

        public bool CanReadBy(ResourceId userId)
        {
            return !IsDeniedFor(userId);
        }

        public bool IsDeniedFor(ResourceId userId)
        {
            UserRight userRight = UserRightsExtension.GetUserRightForResource(Model.UserRights, userId);
            return userRight?.Access != null && userRight.GetRealAccess() == AccessLevel.Deny;
        }

        /// <summary>
        /// The current user may change the plan.
        /// </summary>
        public bool CanBeModified => CanModifiedBy(ResourceCache.CurrentUserId);

        /// <summary>
        /// The plan denies the current user any access.
        /// </summary>
        public bool HasCurrentUserBlocked => IsDeniedFor(ResourceCache.CurrentUserId);

        public bool CanEditByUserRights => CanBeModified;

        /// <summary>
        /// A plan that is neither finished, cancelled nor deleted can be edited.
        /// </summary>
        public bool IsEditableByPlanState => !IsDeleted && State != PlanState.Finished && State != PlanState.Archived;

        /// <summary>
        /// The list may edit the plan's attributes when the user may change the plan and its state
        /// allows it.
        /// </summary>
        public bool CanEditAttributes => !IsGroup && CanBeModified && IsEditableByPlanState;

        /// <summary>
        /// A plan not yet running can be launched, a running one finished.
        /// </summary>
        public bool CanStart => CanBeModified && !IsDeleted && (State == PlanState.Planned || State == PlanState.Booked);

        public bool CanFinish => CanBeModified && !IsDeleted && State == PlanState.Started;

        /// <summary>
        /// A finished plan can be sent to the archive.
        /// </summary>
        public bool CanSendToArchive => CanBeModified && !IsDeleted && State == PlanState.Finished;

        #endregion

        #region Plan main data

        public async Task<PlanMainData> GetPlanMainDataAsync()
        {
            return await Task.FromResult(new PlanMainData
            {
                Mode = PlanDialogMode.Simple,
                State = State,
                Name = PlanName,
                BaseStartTime = Model.BaseStartTime,
                BaseEndTime = Model.BaseEndTime,
                BaseEffort = Model.BaseEffort,
                Responsible = Responsible,
                Iniciator = Autor,
                Project = Project,
                Priority = Model.Priority,
                PlannedCost = Model.PlannedCost,
                Payments = Model.Payments?.ToList() ?? new List<Payment>(),
                AcceptanceCertificates = Model.AcceptanceCertificates?.ToList() ?? new List<AcceptanceCertificate>(),
                PlanSchedule = Model.Calendar,
                TaskReportType = Model.TaskReportType,
                AutocalcRealEffortAndProgress = Model.AutocalcRealEffortAndProgress,
                IsAutoCalculateSummaryTask = Model.IsAutoCalculateSummaryTask,
                TaskType = Model.IsDisableAddTask ? TaskType.FromDictionary : TaskType.All
            });
        }

        /// <summary>
        /// Writes the dialog's data into the plan. A new plan made from a plan or a template takes
        /// copies of the selected plan's works.
        /// </summary>
        public async Task SetPlanMainDataAsync(PlanMainData data)
        {
            Model.PlanInfo.Name = data.Name;
            Model.BaseStartTime = data.BaseStartTime;
            Model.BaseEndTime = data.BaseEndTime;
            Model.BaseEffort = data.BaseEffort;
            Model.ResponsibleId = data.Responsible?.ResourceId;
            Responsible = data.Responsible;
            if (data.Iniciator != null)
            {
                Model.AutorId = data.Iniciator.ResourceId;
                Autor = data.Iniciator;
            }
            Project = data.Project ?? new ProjectViewModel(SYRELIN.Data.Models.Project.Empty, _projectService);
            Model.Priority = data.Priority;
            Model.PlannedCost = data.PlannedCost;
            Model.Payments = data.Payments;
            Model.AcceptanceCertificates = data.AcceptanceCertificates;
            if (data.PlanSchedule != null)
            {
                Model.Calendar = data.PlanSchedule;
            }

            Model.TaskReportType = data.TaskReportType;
            Model.AutocalcRealEffortAndProgress = data.AutocalcRealEffortAndProgress;
            Model.IsAutoCalculateSummaryTask = data.IsAutoCalculateSummaryTask;
            Model.IsDisableAddTask = data.TaskType == TaskType.FromDictionary;

            if (data.Mode != PlanDialogMode.Simple && data.SelectedBasePlan != null)
            {
                Plan basePlan = await _planService.GetPlanAsync(data.SelectedBasePlan.Id);
                if (basePlan != null)
                {
                    _taskItems = new ObservableCollection<WorkViewModel>(basePlan.TaskItems.Select(work => new WorkViewModel((Work)work.Clone(), this)));
                }
            }

            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Writes the project of the view model into the plan.
        /// </summary>
        public void SetProjectInfo()
        {
            Model.ProjectId = Project?.Id;
            Model.PlanInfo.ProjectId = Project?.Id;
            OnPropertyChanged(nameof(Project));
            OnPropertyChanged(nameof(ProjectShowabeName));
        }

        #endregion

        #region List state

        /// <summary>
        /// Plans of a group row; null for a plan row.
        /// </summary>
        public List<ShortPlanViewModel> PlanList { get; set; }

        public bool IsGroup => PlanList != null;

        /// <summary>
        /// A group row of the plan list: its Name is the group's name, its plans are in PlanList.
        /// </summary>
        public static ShortPlanViewModel CreateGroup(string name, List<ShortPlanViewModel> plans)
        {
            return new ShortPlanViewModel(null, null) { Model = new Plan { PlanInfo = { Name = name } }, PlanList = plans };
        }

        /// <summary>
        /// The plan is open in the editor or in its properties dialog.
        /// </summary>
        public bool IsOpened
        {
            get => _isOpened;
            set
            {
                _isOpened = value;
                OnPropertyChanged(nameof(IsOpened));
            }
        }

        public bool IsProcessedAfterLoading { get; set; }

        public bool ShowProgress
        {
            get => _showProgress;
            set
            {
                _showProgress = value;
                OnPropertyChanged(nameof(ShowProgress));
            }
        }

        public bool ShowCompletedWork
        {
            get => _showCompletedWork;
            set
            {
                _showCompletedWork = value;
                OnPropertyChanged(nameof(ShowCompletedWork));
            }
        }

        public bool HasNewChatMessage => _hasNewChatMessage;

        public void NotifyHasNewChatMessage()
        {
            _hasNewChatMessage = true;
            OnPropertyChanged(nameof(HasNewChatMessage));
        }

        /// <summary>
        /// Set while the list saves a changed value of the column, so the cell is not edited
        /// again meanwhile.
        /// </summary>
        public bool IsBusyPlanName { get; set; }

        public bool IsBusyPriority { get; set; }

        public bool IsBusyBaseStartTime { get; set; }

        public bool IsBusyBaseEndTime { get; set; }

        public bool IsBusyPlannedCost { get; set; }

        public bool IsBusyBaseEffort { get; set; }

        public bool IsBusyProject { get; set; }

        public bool IsBusyInitiator { get; set; }

        public bool IsBusyResponsible { get; set; }

        public bool IsBusyDurationPlanned { get; set; }

        #endregion
    }
}
