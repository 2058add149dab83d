/*
 * Edits one or several plan activities in the work dialog and writes the edits back on save.
 * CreateAsync first runs the private constructor, which builds the properties child model, gathers
 * the user rights and sets up attachments. It then loads the outer task info and, for a single
 * outer task, builds the task journal. Events keep the journal and the properties model in step:
 * planned effort goes to the journal, and real effort or completion percent come back, depending
 * on the plan's report type. SaveChanges takes the single-edit path when exactly one activity is
 * selected, otherwise the multi-edit path over all selected works.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Ru.SYRELIN.Localization.Properties;
using MelleRa.Windows.Controls.Gantt.Model;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels;
using Elvedex.SYRELIN.Application.ViewModel.UserRights;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels
{
    /// <summary>
    /// Get instances only through CreateAsync. The constructor alone leaves the task info and task
    /// journal unloaded.
    /// </summary>
    public class WorkEditViewModel : BaseViewModel, IDisposable
    {
        #region Приватные переменные

        private RelayCommand _sendChatMessageCommand;
        private string _newChatMessage;

        private CommandsFactory _commandsFactory = new CommandsFactory();
        private System.IServiceProvider _services;
        private readonly ITaskService _taskService;
        
        private readonly bool _isNoFinishNoLock;
        private readonly WorkViewModel _work;
        /// <summary>
        /// The size of this list picks the mode. Exactly one item means single edit, and the
        /// single-edit save writes into its First() element.
        /// </summary>
        private readonly IList<IPlanActivity> _selectedActivities;
        private readonly IPlanActivity _selectedActivity;
        private readonly ShortPlanViewModel _plan;

        #endregion

        #region Публичные свойства

        public WorkPropertiesViewModel WorkPropertiesViewModel { get; set; }
        public TaskJournalViewModel TaskJournalViewModel { get; set; }
        public AttachedDocumentsViewModel AttachedDocumentsViewModel { get; set; }
         
        public bool IsSingleEditModel
        {
            // An empty list also gives false, so SaveChanges on an empty selection takes the
            // multi-edit path and changes nothing.
            get { return _selectedActivities.Count == 1; }
        }
        
        // Ссылка на вкладку "Работа", в диалоге свойств работы
        public int SelectedTabItem
        {
            get
            { 
                // This is a constant, so the dialog always opens on the first tab.
                return 0;
            }
        }

        // Если нужно, описание обновится из Scrum
        public string Description { get; set; }

        public bool IsSimpleActivity
        {
            get { return !_work.IsParent; }
        }

        public WorkViewModel Model
        {
            get { return _work; }
        }

        public bool IsEditable
        {
            get { return WorkPropertiesViewModel.IsEditable; }
        }

        public bool IsEditableForAccess
        {
            get { return WorkPropertiesViewModel.IsEditableForAccess; }
        }

        public bool IsNoParent
        {
            get { return !Model.IsParent; }
        }

        public bool ShowTaskTabs
        { 
            // Leaf tasks always show the task tabs; parent tasks show them only once outer task
            // info has been loaded.
            get { return !Model.IsParent || ShowTaskInfo; }
        }

        public bool IsEditableApproveNoMatter
        {
            get { return !Model.IsReadOnlyApproveNoMatter; }
        }

        public bool IsSaveEnable
        {
            // Saving stays possible when either the approval-independent fields or the task
            // journal can still be edited.
            get { return IsEditableApproveNoMatter || !Model.IsTaskJournalReadOnly; }
        }

        /// <summary>True, если редактирование журнала задачи / статуса / % выполнения / прогресса недоступно</summary>
        public bool IsTaskJournalReadOnly
        { 
            get { return Model.IsTaskJournalReadOnly; }
        }

        /// <summary>True, если чат существует</summary>
        public bool ShowTabChat
        {
            get { return Chat != null; }
        }

        /// <summary>true, если задача получена из Scrum</summary>
        public bool ShowTaskInfo
        {
            // Both conditions are needed. UpdateTskInfo sets TaskInfo only when an outer id
            // exists, but TaskInfo may also arrive already set on the work.
            get { return _work.TaskInfo != null && _work.GetOuterTaskId().HasValue; }
        }

        public bool IsStartedTask
        {
            // This relies on the enum's ordering: any state declared after DontHand counts as
            // started.
            get { return ShowTaskInfo && _work.TaskInfo.State > Data.Models.TaskStatus.DontHand; }
        }

        public BaseChatViewModel Chat
        {
            get { return _work.Chat; }
        }

        public ObservableCollection<UserRight> UserRights { get; set; }

        /// <summary>
        /// Own rights are added first, so the resource comparer keeps them over attached copies
        /// from parents or the plan. Inherited rights are gathered only in single-edit mode.
        /// </summary>
        private void InitializeUserRights()
        {
            InitOwnUserRights();
            if (!IsSingleEditModel)
                return;
            InitParentTasksUserRight();
            InitPlanUserRights();
            UserRights.DistinctUserRights();
        }

       

        private void InitOwnUserRights()
        {
            // The collection is always created, even in multi-edit mode, so later code can read
            // Count. Own rights are cloned so that edits in the dialog reach the work only on
            // save.
            UserRights = new ObservableCollection<UserRight>();
            if (!IsSingleEditModel)
                return;
            foreach (var userRight in _work.UserRights)
            {
                UserRights.Add((UserRight)userRight.Clone());
            }
        }

        private void InitPlanUserRights()
        {
            // Plan rights are added as attached clones. Contains with the resource comparer skips
            // any resource that is already present, so own and parent rights take precedence over
            // plan rights.
            var planRights = _plan.Model.UserRights.Select(planRight => planRight.GetClonedAttachedRight());
            var comparer = new UserRightResourceComparer();
            foreach (var planRight in planRights)
            {
                if (!UserRights.Contains(planRight, comparer))
                {
                    UserRights.Add(planRight);
                }
            }
        }

        private void InitParentTasksUserRight()
        {
            // The upward walk stops before project-level activities; their rights are not
            // inherited this way.
            if (_work.ParentTask == null || _work.ParentTask.IsProjectActivity)
                return;
            AddParentTaskUserRights(_work.ParentTask);
        }

        /// <summary>
        /// Walks up the ancestor chain recursively, nearest parent first, so a closer ancestor's
        /// right wins for the same resource. Example: task → A → B, where B is a project activity:
        /// only A's rights are added, and B stops the walk.
        /// </summary>
        private void AddParentTaskUserRights(WorkViewModel parentTask)
        {
            if (parentTask.UserRights != null)
            {
                var parentRights = parentTask.UserRights
                    .Select(parentRight => parentRight.GetClonedAttachedRight());
                var comparer = new UserRightResourceComparer();
                foreach (var parentRight in parentRights)
                {
                    if (!UserRights.Contains(parentRight, comparer))
                    {
                        UserRights.Add(parentRight);
                    }
                }
            }
            // The same project-activity check as in InitParentTasksUserRight ends the recursion.
            if (parentTask.ParentTask != null && !parentTask.ParentTask.IsProjectActivity)
            {
                AddParentTaskUserRights(parentTask.ParentTask);
            }
        }

        #endregion

        #region Конструктор, фабрика и асинхронная часть
        
        /// <summary>
        /// With more than one selected activity, the multi-edit properties model is built, and it
        /// does not receive the work or the plan.
        /// </summary>
        private WorkEditViewModel(
            WorkViewModel work,
            IList<Resource> filteredResourses, 
            SimplePlanActivity activity, 
            IList<IPlanActivity> selectedActivities, 
            ShortPlanViewModel plan,
            System.IServiceProvider services,
            IPlanActivity selectedActivity)
        {
            _services = services;
            _plan = plan;
            _work = work;
            _selectedActivities = selectedActivities;
            _selectedActivity = selectedActivity;

            // Дочерние модели
            WorkPropertiesViewModel = _selectedActivities.Count > 1
                ? new WorkPropertiesViewModel(activity, filteredResourses, _selectedActivities)
                : new WorkPropertiesViewModel(work, activity, plan, filteredResourses, _selectedActivity);

            // The handler checks for a null journal, because the journal is created later in
            // CreateAsync and only for single outer tasks.
            WorkPropertiesViewModel.PlannedEffortChanedEvent += OnTaskPlnannedEffortChaned;
            // This must follow the field assignments above, since rights gathering reads _work,
            // _plan and _selectedActivities.
            InitializeUserRights();
            // Вложения
            AttachedDocumentsViewModel = new AttachedDocumentsViewModel(work,
                services.GetService<IAttachDocumentService>(),
                services.GetService<IObjectNavigationService>());

            // This is the initial description; UpdateTskInfo may replace it with the outer task's
            // text.
            Description = work.Description;
            // This is assigned last, but it is first used in UpdateTskInfo, which runs only after
            // the constructor returns.
            _taskService = services.GetService<ITaskService>();
        }

        /// <summary>
        /// Order matters: task info is loaded before the journal, because the journal view model is
        /// given _work.TaskInfo.
        /// </summary>
        public async static Task<WorkEditViewModel> CreateAsync(
            WorkViewModel work, 
            IList<Resource> filteredResourses,
            SimplePlanActivity activity, 
            IList<IPlanActivity> selectedActivities, 
            ShortPlanViewModel plan, 
            System.IServiceProvider services,
            IPlanActivity selectedActivity)
        {
            WorkEditViewModel newInstance = new WorkEditViewModel(work, filteredResourses, activity, selectedActivities, plan, services, selectedActivity);
            await newInstance.UpdateTskInfo();
            await newInstance.InitializeTaskJournalViewModelAsync();
            if (newInstance._work?.TaskInfo != null)
            {
                // The chat on the loaded TaskInfo is cleared after both loads finish.
                newInstance._work.TaskInfo.Chat = null; //чат just in time(from Info)
            }
            return newInstance;
        }

        private async Task UpdateTskInfo()
        {
            // Если задача - SCRUM-задача, подгружаем ScrumTask
            var outerTaskId = _work.GetOuterTaskId();
            if (outerTaskId.HasValue)
            {
                // This replaces any TaskInfo already held by the work with the freshly fetched
                // one.
                _work.TaskInfo = await _taskService.GetTaskInfoAsync(outerTaskId.Value);
                // When the outer text differs, it becomes the description both in the dialog and
                // on the model right away, before any save.
                if (Model?.TaskInfo != null && Model.TaskInfo.Text != Description)
                {
                    // Разработка ведется с использованием системы SCRUM SOFTWARE 
                    // и повествовательное описание задачи из SCRUM будет приоритетным над WBS-описанием
                    Description = Model.TaskInfo.Text;
                    Model.Description = Description;
                }
            }
        }

        private async Task InitializeTaskJournalViewModelAsync()
        {
            var isOuterTask = _work.GetOuterTaskId().HasValue;
            // TaskJournalViewModel stays null for non-outer tasks and for multi-edit, which the
            // save path and OnTaskPlnannedEffortChaned both check.
            if (!isOuterTask || !IsSingleEditModel)
                return;

            var recordsModel = await WorkViewModel.GetTaskJournalModelAsync(_work, _services.GetService<ITaskJournalDataSource>());
            // A null journal model leaves the journal tabs without a view model, just as for
            // non-outer tasks.
            if (recordsModel == null)
                return;

            TaskJournalViewModel = new TaskJournalViewModel(recordsModel, ResourceCache.CurrentUserInfo, _work.TaskInfo)
            {
                AutocalcRealEffortAndProgress = _plan.AutocalcRealEffortAndProgress
            };
            // Journal totals flow back into the properties model through these handlers, each
            // filtered by report type.
            TaskJournalViewModel.TotalEffortChanedEvent += OnTaskJournalEffortChanged;
            TaskJournalViewModel.ComplitePercentChangedEvent += OnTaskJournalComplitePercentChanged;

            TaskJournalViewModel.InitRecordsCreatorNames();
            // The finish record is settled before the derived values are synced, so it is already
            // in the list.
            CreateFinishTaskLastRecord();

            // These push the initial values once, since the events fire only on later changes.
            UpdateTaskJournalPlannedEffort();
            UpdateWorkRealEffort();
            UpdateWorkComplitePercent();
        }

        private void CreateFinishTaskLastRecord()
        {
            //Есть дата завершения у задачи, но нет записи в журнале с текстом "Задача была завершена"?
            if (Model.RealEndTime != null && TaskJournalViewModel.TaskJournalRecords.Any(x => x.IsFinishRecord) == false)
            {
                //найдем запись с описанием и датой окончания. если такая запись есть.
                //это однозначно означает, что это финишная запись
                foreach (var record in TaskJournalViewModel.TaskJournalRecords)
                {
                    // A match needs an exact date, the finish text and the current user as
                    // creator. The first match is marked as the finish record and the method
                    // returns without adding a new one.
                    if (record.RecordDate == Model.RealEndTime && record.Description == Resources.TaskWasFinished && 
                        record.CreatorId == ResourceCache.CurrentUserInfo.PrimaryResourceId)
                    {
                    record.CreatorName = Model.ResourceName;
                    record.IsFinishRecord = true;
                        return;
                    }
                }
                // Otherwise a finish record dated RealEndTime is built and appended to the
                // journal's list, and CreatorName is set after the Add.
                var finishRecord = new TaskJournalRecordViewModel {RecordDate = Model.RealEndTime.Value,
                    Description = Resources.TaskWasFinished, IsFinishRecord = true};
                TaskJournalViewModel.TaskJournalRecords.Add(finishRecord);
                finishRecord.CreatorName = Model.ResourceName;
            }
        }
        #endregion

        #region Управление вычисляемыми полями журнала задачи

        private void UpdateTaskJournalPlannedEffort()
        {
            // The planned effort is passed to the journal as a plain number of hours via
            // TotalHours.
            TaskJournalViewModel.TaskPlannedEffortHours = WorkPropertiesViewModel.Effort.TotalHours;
        }

        private void UpdateWorkComplitePercent()
        {
            // Percent flows from the journal only in PercentReport plans; UpdateWorkRealEffort
            // covers RealHoursReport, so each plan syncs one of the two.
            if (WorkPropertiesViewModel.Plan.TaskReportType == TaskReportType.PercentReport)
            {
                WorkPropertiesViewModel.ComplitePercent = TaskJournalViewModel.TaskComplitePercent;
            }
        }

        private void OnTaskJournalEffortChanged()
        {
            UpdateWorkRealEffort();
        }

        private void UpdateWorkRealEffort()
        {
            // Real effort is copied only when the plan reports real hours.
            if (WorkPropertiesViewModel.Plan.TaskReportType == TaskReportType.RealHoursReport)
            {
                WorkPropertiesViewModel.RealEffort = TaskJournalViewModel.TaskRealEffort;
            }
        }

        private void OnTaskJournalComplitePercentChanged()
        {
            UpdateWorkComplitePercent();
        }

        private void OnTaskPlnannedEffortChaned()
        {
            // The planned effort can change before or without a journal, for example for non-outer
            // tasks.
            if (TaskJournalViewModel != null)
            {
                UpdateTaskJournalPlannedEffort();
            }
        }

        #endregion

        #region Сохранение
        private void SaveSingleTaskChanges()
        {
            // SaveChanges calls this only when the list holds exactly one item, so First() has an
            // element.
            IPlanActivity selectedActivity = _selectedActivities.First();
            //Возможно непокрытые исключительные ситуации.
            //Проверки не для бизнес-логики.
            if (WorkPropertiesViewModel == null)
                throw new Exception("Error: WorkPropertiesViewModel == null");
            if (WorkPropertiesViewModel.Activity == null)
                throw new Exception("Error: WorkPropertiesViewModel.Activity == null");
            if (selectedActivity.Assignments == null)
                throw new Exception("Error: selectedActivity.Assignments == null");
            if (_work == null)
                throw new Exception("Error: _work == null");
            if (_work.ParentPlan == null)
                throw new Exception("Error: _work.ParentPlan == null");

            // Обновляем назначения.
            selectedActivity.Assignments.Clear();
            // Assignments are rebuilt as new objects from the edited activity, and entries without
            // a resource are dropped.
            foreach (ResourceAssignment resourceAssignment in WorkPropertiesViewModel.Activity.Assignments)
            {
                if (resourceAssignment?.Resource != null)
                    selectedActivity.Assignments.Add(new ResourceAssignment(resourceAssignment.Resource, resourceAssignment.AllocationUnits));
            }

            // Обновление и сохранение свойств в _work
            WorkPropertiesViewModel.SavePropertiesChanges();

            // Attached rights inherited from parents or the plan are filtered out, as are rights
            // with no Access, so only own explicit rights are stored on the work.
            if (UserRights != null)
                _work.UserRights = UserRights
                    .Where(r => !r.IsAttachedRight && r.Access != null)
                    .ToList();
            else
                throw new Exception("Error: UserRights == null");

            // Сохранение документов
            AttachedDocumentsViewModel.SaveAttachedDocument(_work);

            _work.Description = Description;

            // Итоги выполнения
            if (_work.GetOuterTaskId().HasValue && TaskJournalViewModel != null)
            {
                _work.TaskJournal = TaskJournalViewModel.GetTaskJournalForSave();
                if (_work.IsParent == false)
                {
                    // This applies only to leaf works. A report type other than the two handled
                    // throws ArgumentOutOfRangeException, and parent works keep their own totals.
                    switch (_work.ParentPlan.TaskReportType)
                    {
                        case TaskReportType.PercentReport:
                            _work.ComplitePercent = TaskJournalViewModel.TaskComplitePercent;
                            break;
                        case TaskReportType.RealHoursReport:
                            _work.RealEffort = TaskJournalViewModel.TaskRealEffort;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            // Проставим требуемое время старта при изменении-корректировке начала/конца
            if (WorkPropertiesViewModel.IsStartTimeBlockedForCorrection || WorkPropertiesViewModel.IsEndTimeBlockedForCorrection)
            {
                // If either bound is blocked for correction, the preferred start is pinned to the
                // current start time.
                _work.PreferredStartTime = _work.StartTime;
            }

            // This runs after the rights were replaced above, so the access level reflects the
            // saved list.
            _work.UpdateRealAccessLevel();
        }

        private void SaveMultiTaskChanges()
        {
            // In multi-edit mode UserRights starts empty, so rights are applied only if the dialog
            // added at least one with Access.
            bool isEnableResourceACI = UserRights.Count > 0 && UserRights.Any(userRights => userRights.Access != null);

            foreach (IPlanActivity selectedActivity in _selectedActivities)
            {
                // Only selected activities whose data source is a WorkViewModel are updated;
                // others are skipped.
                WorkViewModel work = ((DataBoundPlanActivity)selectedActivity).DataSource as WorkViewModel;
                if (work != null)
                {
                    // Задача в режиме множественного редактирования не может быть родительской
                    if (WorkPropertiesViewModel.SelectedActivitiesInitiator?.ResourceId != ResourceId.Empty)
                        work.Iniciator = WorkPropertiesViewModel.SelectedActivitiesInitiator;
                    // As with the initiator above, a selection whose ResourceId equals
                    // ResourceId.Empty leaves each work's value unchanged.
                    if (WorkPropertiesViewModel.SelectedActivitiesResource?.ResourceId != ResourceId.Empty)
                        work.ConstraintedResource = WorkPropertiesViewModel.SelectedActivitiesResource;

                    if (isEnableResourceACI)
                    {
                        // Unlike the single-edit path, attached rights are not filtered out here;
                        // only rights with no Access are dropped.
                        work.UserRights = UserRights.Where(r => r.Access != null).ToList();
                        work.UpdateRealAccessLevel();
                    }

                    // Документы
                    AttachedDocumentsViewModel.SaveAttachedDocument(work);
                }
            }
        }

        /// <summary>
        /// Производится обновление данных которые не измеяться в гриде при обновлении
        /// </summary>
        public void SaveChanges()
        {
            // Single edit writes every property back; multi-edit applies only the shared fields to
            // each selected work.
            if (IsSingleEditModel)
                SaveSingleTaskChanges();
            else
                SaveMultiTaskChanges();
        }

        public void Dispose()
        {
            // Only the attachments child model is disposed here.
            AttachedDocumentsViewModel.Dispose();
        }
        #endregion
    }
}
