/*
 * Wraps one Work model as a bindable task row for a plan grid and Gantt chart. Its setters write
 * through to the model, push undo operations and raise notifications, while its getters derive
 * read-only states, earned-value figures and permissions. Tasks form a tree through ParentTask and
 * ChildTasks, and the Update…Recursively methods walk upward from a changed task so that each
 * ancestor re-sums costs, efforts, real dates and percent from its children.
 * SetBoundActivity(IPlanActivity) copies the values into a plan activity and then wires two sets
 * of handlers, one carrying activity changes into the setters and one carrying OnPropertyChanged
 * notifications back to the activity; the activity's IgnoreSelfUpdates and IgnoreBdUpdates flags
 * stop each direction from echoing the other. Access checks look first at the task's own user
 * rights, then fall back through initiator, linked planning work, parent task and parent plan.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Model;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.View.ExtendedProperties;
using Elvedex.SYRELIN.Application.View.GanttExtensionTools;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.UserRights;
using Elvedex.SYRELIN.Common.Exceptions;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.Data.Settings;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.GanttControl.Tools;
using Elvedex.SYRELIN.UndoRedoManager;
using LocalizedResources = Ru.SYRELIN.Localization.Properties.Resources;
using Task = System.Threading.Tasks.Task;
using TaskStatus = Elvedex.SYRELIN.Data.Models.TaskStatus;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// The many interfaces let the same object serve the Gantt binding, access checks and progress
    /// and cost reporting. The wrapped Work is fixed in the constructor (Model has no setter), so
    /// every property here reads and writes that one instance.
    /// </summary>
    public class WorkViewModel : BaseViewModel, IDisposable, IActivityBoundObject, INamed, ICloneable, IAccessControlled,
        ITask, IDataHolder, IPlanActivityBoundObject, IActivityAttributesChanged, IPlanResource, ISyrelinProjectActivity,
        ITaskProgress, ITaskCompletion, ITaskPercentProgress, ITaskResourceProgress, IProjectCostProgress
    {
        #region Fields

        /// <summary>
        /// Assigned only by SetBoundActivity(IActivity) and set back to null by Dispose; nothing
        /// else in the class uses it.
        /// </summary>
        private IActivity _activity;
        /// <summary>
        /// Set by SetBoundActivity(IPlanActivity). The PlanActivity property casts it to
        /// DataBoundPlanActivity, so an activity of any other type reads back as null there, and
        /// the sync handlers that dereference PlanActivity need that type.
        /// </summary>
        private IPlanActivity _planActivity;
        /// <summary>
        /// Cached parent. The ParentTask getter fills it lazily from ParentPlan.WorkDictionary, and
        /// SetParentTask replaces it directly.
        /// </summary>
        private WorkViewModel _parentWork;
        /// <summary>
        /// Marks an instance already handled by UpdateAll while _checkVisitedMode is on; each
        /// Update… method returns at once for a visited instance in that mode.
        /// </summary>
        private bool _isVisited;
        /// <summary>
        /// Static, so a single flag is shared by every instance: UpdateAllRecursively turns it on
        /// for its pass, and during that time the visited checks apply to all tasks, not just one
        /// tree.
        /// </summary>
        private static bool _checkVisitedMode;
        private bool _propertiesCachingMode;
        /// <summary>
        /// Wrappers for the model's children, built on the first read of ChildTasks and then reused
        /// until SetChildTasks replaces them.
        /// </summary>
        private List<WorkViewModel> _childTasks;
        /// <summary>
        /// Returned by ChildTasks for every task whose model has no child list, so one shared
        /// instance stands for all of them; adding to it would make the item show up under every
        /// childless task.
        /// </summary>
        private static readonly List<WorkViewModel> EmptyWorkViewModelList = new List<WorkViewModel>();
        private DateTime _endTime;
        /// <summary>
        /// NaN means "not yet summed". The values are filled only while
        /// InternalPropertiesCachingMode is on and reset to NaN when it is switched off.
        /// </summary>
        private double _plannedValueCached = Double.NaN,
                       _earnedValueCached = Double.NaN,
                       _realExpenditureCached = Double.NaN;
        /// <summary>
        /// Holds the full formatted suffix built by the SubplanNameAddition setter, not the raw
        /// plan name passed in.
        /// </summary>
        private string _subplanNameAddition;
        /// <summary>
        /// When true, the StartTime getter returns Model.PreferredStartTime instead of
        /// Model.StartTime. The PreferredStartTime setter sets it and the StartTime setter clears
        /// it.
        /// </summary>
        private bool _isPreferredStartTimeChanged;
        /// <summary>
        /// Reads the current user's FutureEffortsPermission on every access; SelectableDateEnd uses
        /// it to decide how far into the future real dates may go.
        /// </summary>
        private bool _canReportToFuture => ResourceCache.CurrentUserInfo.GetPermission<FutureEffortsPermission>().CanReportToFuture;
        /// <summary>
        /// Key into Baselines. It stays Guid.Empty until a baseline plan is selected, and
        /// SelectedBaseline is null while no baseline is stored under the key.
        /// </summary>
        private Guid _selectedBasePlanId;
        private ShortPlanViewModel _parentPlan;
        private ObservableCollection<CustomFieldViewModel> _customFields;
        private Dictionary<string, CustomFieldViewModel> _customFieldsDictionary;
        /// <summary>
        /// This and the next field snapshot the initiator and executor ids at construction;
        /// IsInitiatorDirty and IsResourceDirty compare the current model values against them.
        /// </summary>
        private readonly ResourceId _initialInitiatorResourceId;
        private readonly ResourceId _initialExecutorResourceId;
        /// <summary>
        /// Non-null while a chat setup started by ChatInitializing is running, so a second call
        /// does not start another one. The async method sets it back to null when it finishes.
        /// </summary>
        private Task _chatInitializingTask;
        private bool _initializingChat;
        private WorkViewModel _linkedPlannigWork;

        /// <summary>
        /// The names re-raised by UpdateBoundedAttributes. Those that also appear in the
        /// OnPropertyChanged switch push their current values to the bound plan activity; the rest
        /// only reach ordinary PropertyChanged listeners.
        /// </summary>
        private readonly string[] _boundedAttributsNames =
        {
            "TaskID", "IndentLevel", "TaskName", "SortOrder", "StartTime", "PreferredStartTime", "Effort", "Duration",
            "EndTime", "PredecessorIndices", "ComplitePercent", "Description", "Resources", "IsReadOnly",
            "IsStartTimeBlockedForCorrection", "IsEndTimeBlockedForCorrection"
        };

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a fresh Work with no parent plan. The ParentPlan setter does not run, so the
        /// model's calendar plan schedule is left as the Work created it.
        /// </summary>
        public WorkViewModel()
            : this(new Work())
        {
        }

        public WorkViewModel(Work work)
        {
            // Model has to be assigned before InitCustomFields, which reads Model.CustomFields to
            // build the field view models.
            Model = work;
            InitCustomFields();

            // These snapshots become the baseline for IsInitiatorDirty and IsResourceDirty, so
            // later edits compare against the values the task was loaded with.
            _initialInitiatorResourceId = work.InitiatorId;
            _initialExecutorResourceId = work.GetResourceId();
        }

        public WorkViewModel(Work work, ShortPlanViewModel plan)
            : this(work)
        {
            // Assigning through the ParentPlan setter, rather than the field, also sets the
            // model's calendar, resolves the linked planning work and subscribes the plan's
            // PropertyChanged handler.
            ParentPlan = plan;
        }

        public WorkViewModel(Guid id)
            : this(new Work { GuidId = id })
        {
        }

        public WorkViewModel(Guid id, ShortPlanViewModel plan)
            : this(id)
        {
            ParentPlan = plan;
        }

        /// <summary>
        /// Only stores the activity. Unlike the IPlanActivity overload, it copies no values and
        /// subscribes no events.
        /// </summary>
        public void SetBoundActivity(IActivity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Summary tasks take their numbers from their children, so only leaf tasks get editable
        /// double values.
        /// </summary>
        public bool CanEditDoubleValue
        {
            get { return !IsParent; }
        }

        /// <summary>
        /// Rebuilds CustomFields and CustomFieldsDictionary from the model's list. The handler is
        /// detached from the old collection first, so that collection can no longer write into
        /// Model. It is attached to the new one only after filling; otherwise each Add in the loop
        /// would reach CustomFieldsOnCollectionChanged before the dictionary entry exists and would
        /// add the field's model to Model.CustomFields a second time. If the model lists two fields
        /// with the same GuidId, only the first gets a view model.
        /// </summary>
        private void InitCustomFields()
        {
            if (CustomFields != null)
            {
                CustomFields.CollectionChanged -= CustomFieldsOnCollectionChanged;
            }
            CustomFields = new ObservableCollection<CustomFieldViewModel>();
            CustomFieldsDictionary = new Dictionary<string, CustomFieldViewModel>();
            foreach (var customFieldModel in Model.CustomFields)
            {
                var newField = CustomFieldsHelper.CreateCustomFieldViewModel(customFieldModel);
                newField.OnValueChanged = UpdateParentCustomFields;
                if (!CustomFields.Any(x => x.GuidId == newField.GuidId))
                {
                    CustomFields.Add(newField);
                    CustomFieldsDictionary[newField.GuidId.ToString()] = newField;
                }
            }
            // The remove-then-add pair leaves exactly one subscription on the collection, even
            // when the method runs again on a clone.
            CustomFields.CollectionChanged -= CustomFieldsOnCollectionChanged;
            CustomFields.CollectionChanged += CustomFieldsOnCollectionChanged;
        }

        /// <summary>
        /// Mirrors edits of the UI collection into Model.CustomFields and the dictionary. Add
        /// copies only fields not already in the dictionary, and only String and Double fields; a
        /// field of any other type stays in the collection but never reaches the model. Remove
        /// drops the field by GuidId and by model reference. Reset clears both. Replace and Move
        /// actions change nothing.
        /// </summary>
        private void CustomFieldsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        var newField = item as CustomFieldViewModel;
                        if (newField != null)
                        {
                            if (!CustomFieldsDictionary.ContainsKey(newField.GuidId.ToString()))
                            {
                                newField.OnValueChanged = UpdateParentCustomFields;
                                switch (newField.FieldType)
                                {
                                    case CustomFieldType.String:
                                        // The casts assume the field's Model and view-model types
                                        // match its FieldType; a mismatch throws
                                        // InvalidCastException partway through the Add batch.
                                        Model.CustomFields.Add((StringCustomField)newField.Model);
                                        CustomFieldsDictionary[newField.GuidId.ToString()] = (StringCustomFieldViewModel)newField;
                                        break;
                                    case CustomFieldType.Double:
                                        Model.CustomFields.Add((DoubleCustomField)newField.Model);
                                        CustomFieldsDictionary[newField.GuidId.ToString()] = (DoubleCustomFieldViewModel)newField;
                                        break;
                                }
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        var oldField = item as CustomFieldViewModel;
                        if (oldField != null)
                        {
                            CustomFieldsDictionary.Remove(oldField.GuidId.ToString());
                            Model.CustomFields.Remove(oldField.Model);
                        }
                    }
                    break;
                // A Reset event carries no old items, so the model list and the dictionary are
                // emptied wholesale rather than item by item.
                case NotifyCollectionChangedAction.Reset:
                    Model.CustomFields.Clear();
                    CustomFieldsDictionary.Clear();
                    break;
            }
        }

        /// <summary>
        /// Assigned as each field's OnValueChanged callback, so editing a child's field re-sums the
        /// matching double fields on the parent and every ancestor above it.
        /// </summary>
        private void UpdateParentCustomFields(CustomFieldViewModel customField)
        {
            ParentTask?.UpdateCustomFields();
        }

        /// <summary>
        /// Only tasks with children recompute. Each double field becomes the sum of the same-GuidId
        /// field across the direct children; a child lacking the field, or holding it as a
        /// non-double field, adds 0. For example, children with 2.5 and 4 give the parent 6.5. The
        /// call then climbs to ParentTask in every case, so a leaf only triggers its ancestors.
        /// </summary>
        public void UpdateCustomFields()
        {
            if (ChildTasks != null && ChildTasks.Any())
            {
                foreach (var customField in CustomFields)
                {
                    DoubleCustomFieldViewModel customFieldDouble = customField as DoubleCustomFieldViewModel;
                    if (customFieldDouble != null)
                    {
                        var correspondingFileds = ChildTasks.Select(task => task.CustomFields.FirstOrDefault(field => field.GuidId.Equals(customField.GuidId)));
                        var sumFileds = correspondingFileds.Sum(childField => (childField as DoubleCustomFieldViewModel)?.DoubleValue ?? 0);
                        try
                        {
                            // The computed total is written with undo pushes suppressed, so only
                            // the child's edit is undoable. The finally block turns pushing back
                            // on even if SetValueSilent throws.
                            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                            customFieldDouble.SetValueSilent(sumFileds);
                        }
                        finally
                        {
                            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                        }
                    }
                }
            }

            ParentTask?.UpdateCustomFields();
        }

        #endregion

        #region Events

        /// <summary>
        /// The arguments are the task, true for an added resource or false for a removed one, the
        /// resource id, and the usage value taken from ResourcesUsageList.
        /// </summary>
        public event Action<WorkViewModel, bool, ResourceId, decimal> ResourcesChanged;
        /// <summary>
        /// Carries the start and duration from before the change, so listeners can compare them
        /// with the current StartTime and Duration.
        /// </summary>
        public event Action<DateTime, TimeSpan> TimeChanged;

        #endregion

        #region Properties
        /// <summary>
        /// The Activity that is bound to the Gantt World.
        /// </summary>
        [IgnoreChildBind]
        public IActivity Activity
        {
            get { return _activity; }
        }

        /// <summary>
        /// The SYRELIN plan activity
        /// </summary>
        [IgnoreChildBind]
        public DataBoundPlanActivity PlanActivity
        {
            get { return _planActivity as DataBoundPlanActivity; }
        }

        [IgnoreChildBind]
        public Work Model { get; }

        /// <summary>
        /// A non-empty SubPlanId makes the task a subplan root, as IsSubPlanRoot reads it.
        /// </summary>
        public string SubPlanId
        {
            get { return Model.SubPlanId; }
            set { Model.SubPlanId = value; }
        }

        [IgnoreChildBind]
        public bool IsSubPlanRoot => !string.IsNullOrEmpty(SubPlanId);

        /// <summary>
        /// Zero for ordinary tasks and top-level subplan roots. IsSubplanChild and
        /// IsEditableAsSubplanRoot both depend on it being greater than zero or equal to zero.
        /// </summary>
        [IgnoreChildBind]
        public int SubplanNestingLevel { get; set; }

        [IgnoreChildBind]
        public bool IsSubplanChild => SubplanNestingLevel > 0;

        /// <summary>
        /// An unchanged value returns before any undo entry is recorded. Otherwise the old value is
        /// pushed first, so undo calls this setter again with it.
        /// </summary>
        public bool IsExpanded
        {
            get { return Model.IsExpanded; }
            set
            {
                if (Model.IsExpanded == value) return;

                UndoRedoManager.UndoRedoManager.Instance().Push(
                    new UndoRedoOperation<bool>(x => IsExpanded = x), IsExpanded);

                Model.IsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public BaseChatViewModel Chat { get; set; }

        public bool InitializingChat
        {
            get
            {
                return _initializingChat;
            }
            set
            {
                _initializingChat = value;
                OnPropertyChanged(nameof(InitializingChat));
            }
        }

        /// <summary>
        /// Sets up chat for this task (if already exist, the data is updated)
        /// </summary>
        public void ChatInitializing()
        {
            // Fire-and-forget start. The stored task stops a second start until
            // ChatInitializingAsync clears the field in its finally block.
            if (_chatInitializingTask != null) return;
            _chatInitializingTask = ChatInitializingAsync();
        }

        /// <summary>
        /// Also guarded by InitializingChat, so a direct await made while a setup is running
        /// returns at once without waiting for it. ParentPlan must be set, since its Model is
        /// passed to the chat.
        /// </summary>
        public async Task ChatInitializingAsync()
        {
            if (InitializingChat) return;
            try
            {
                InitializingChat = true;
                // When the task has a linked planning work, the chat is opened against that work's
                // model and its UpdateHasNewChatMessage callback rather than this task's.
                var work = HasLinkedPlannigWork ? LinkedPlannigWork : this;
                if (Chat == null)
                {
                    // The first call creates the chat through the IChatService obtained from
                    // NavigationManager's services; later calls re-initialise the existing chat
                    // with the current plan and work models.
                    Chat = await NetworkChatViewModel.CreateAsync(NavigationManager.Instance.Services.GetService<IChatService>(), ParentPlan.Model, work.Model,
                        work.UpdateHasNewChatMessage);
                }
                else
                {
                    await Chat.Init(ParentPlan.Model, work.Model);
                }
            }
            finally
            {
                // Clearing both the flag and the task in finally lets a failed setup be retried by
                // the next call.
                InitializingChat = false;
                _chatInitializingTask = null;
            }
        }
        #region Bound properties

        /// <summary>
        /// &amp;&amp; binds tighter than ||: the task is editable when it is not read-only, or when
        /// it is a subplan root at nesting level 0, even if read-only.
        /// </summary>
        [IgnoreChildBind]
        public bool IsEditableAsSubplanRoot
        {
            get { return !IsReadOnly || IsSubPlanRoot && SubplanNestingLevel == 0; }
        }
        /// <summary>
        /// A plain pass-through; the SortOrder setter also writes Model.TaskId, so TaskID follows
        /// the sort position after reordering.
        /// </summary>
        [BoundProperty("TaskID", Column = "TaskID", Title_RU = "TaskID", Title = "TaskID", ShowInColumnChooser = false)]
        public int TaskID
        {
            get { return Model.TaskId; }
            set { Model.TaskId = value; }
        }

        /// <summary>
        /// There is no equality check: assigning the current value still records an undo step and
        /// raises the notification.
        /// </summary>
        [BoundProperty("Priority", Column = "Priority", Title_RU = "Priority", Title = "Priority")]
        public int Priority
        {
            get { return Model.Priority; }
            set
            {
                UndoRedoManager.UndoRedoManager.Instance().Push(
                    new UndoRedoOperation<int>(x => Priority = x), Priority);

                Model.Priority = value;
                OnPropertyChanged(nameof(Priority));
            }
        }

        /// <summary>
        /// When SubplanNameAddition is non-empty, the getter returns it instead of the model name,
        /// so the formatted addition is the whole displayed name, not a suffix.
        /// </summary>
        [XmlSerializationIgnore]
        [BoundProperty("TaskName", Column = "Title", Title_RU = "TaskName", Title = "TaskName", ToolTip = "TaskName", OnlyForGantt = true)]
        public string TaskName
        {
            get { return string.IsNullOrEmpty(SubplanNameAddition) ? Model.TaskName : SubplanNameAddition; }
            set
            {
                // Linked planning works change their names without undo entries.
                if (!IsLinkedPlannigWork)
                {
                    UndoRedoManager.UndoRedoManager.Instance().Push<string>(
                        x => TaskName = x, TaskName);
                }
                Model.TaskName = value;

                // The counterpart's name is built from this task's displayed TaskName through the
                // PlanningTask format, and the counterpart's own setter runs in turn.
                if (HasLinkedPlannigWork)
                {
                    LinkedPlannigWork.TaskName = String.Format(LocalizedResources.PlanningTask, TaskName);
                }
                OnPropertyChanged(nameof(TaskName));
            }
        }

        [IgnoreChildBind]
        public bool IsReadOnlyName
        {
            get { return IsReadOnly || IsPlanningSummaryTask || IsLinkedPlannigWork; }
        }

        /// <summary>
        /// Dereferences ParentPlan, so it is only usable once the task belongs to a plan.
        /// </summary>
        public string FullName
        {
            get { return TaskName + " [" + ParentPlan.PlanName + "]"; }
        }

        [IgnoreChildBind]
        public TaskJournal TaskJournal { get; set; }

        /// <summary>
        /// The getter turns null into an empty string. The setter wraps any value, even null or
        /// empty, into a non-empty " (header: 'value')" text using a localized header, so once
        /// assigned, TaskName shows the addition. It raises TaskName rather than its own name
        /// because TaskName is the displayed property.
        /// </summary>
        [IgnoreChildBind]
        public string SubplanNameAddition
        {
            get
            {
                if (!string.IsNullOrEmpty(_subplanNameAddition))
                {
                    return _subplanNameAddition;
                }
                return String.Empty;
            }
            set
            {
                _subplanNameAddition = " (" + ResourceHelper.PlanToProject(
                    LocalizedResources.PlanHeader,
                    LocalizedResources.PlanHeaderNetwork) + ": '" + value + "')";
                OnPropertyChanged(nameof(TaskName));
            }
        }



        #region Properties bound to GridView columns

        /// <summary>
        /// Only HasAttachedDocuments is notified; listeners of AttachedDocuments itself are not
        /// told of the change.
        /// </summary>
        public List<AttachedDocument> AttachedDocuments
        {
            get { return Model.AttachedDocuments; }
            set
            {
                Model.AttachedDocuments = value;
                OnPropertyChanged(nameof(HasAttachedDocuments));
            }
        }

        /// <summary>
        /// Replacing the rights list can change the user's effective level, so RealAccessLevel is
        /// re-announced.
        /// </summary>
        public List<UserRight> UserRights
        {
            get { return Model.UserRights; }
            set
            {
                Model.UserRights = value;
                UpdateRealAccessLevel();
            }
        }

        public BaselineCollection Baselines
        {
            get { return Model.Baselines; }
        }

        /// <summary>
        /// Null when no baseline is stored under the selected id, including the default empty id
        /// unless a baseline exists for it.
        /// </summary>
        public SyrelinTimePeriod SelectedBaseline
        {
            get
            {
                if (!Baselines.ContainsKey(SelectedBasePlanId)) return null;
                return Baselines[SelectedBasePlanId];
            }
        }

        /// <summary>
        /// A real change refreshes the baseline properties and the Gantt activity's planned start
        /// and end attributes through UpdateBaselineProperties.
        /// </summary>
        public Guid SelectedBasePlanId
        {
            get { return _selectedBasePlanId; }
            set
            {
                if (Equals(_selectedBasePlanId, value)) return;
                _selectedBasePlanId = value;
                UpdateBaselineProperties();
            }
        }

        public bool IsEnabledBaseline
        {
            get { return SelectedBaseline != null; }
        }

        /// <summary>
        /// Falls back to default(DateTime), which is DateTime.MinValue, when no baseline is
        /// selected; BaseEndTime does the same.
        /// </summary>
        public DateTime BaseStartTime
        {
            get { return IsEnabledBaseline ? SelectedBaseline.BeginDate : new DateTime(); }
        }

        public DateTime BaseEndTime
        {
            get { return IsEnabledBaseline ? SelectedBaseline.EndDate : new DateTime(); }
        }

        /// <summary>
        /// After the level is written, the double custom fields are re-summed here and up through
        /// the ancestors.
        /// </summary>
        [BoundProperty("IndentLevel", Column = "IndentLevel", Title_RU = "IndentLevel", Title = "IndentLevel", ShowInColumnChooser = false, OnlyForDb = true)]
        public int IndentLevel
        {
            get { return Model.IndentLevel; }
            set
            {
                Model.IndentLevel = value;
                UpdateCustomFields();
            }
        }

        [IgnoreChildBind]
        public bool StartTimeCorrected { get; set; }

        /// <summary>
        /// Read path: after a PreferredStartTime assignment, the getter reports the preferred start
        /// until StartTime is set again.
        /// </summary>
        [BoundProperty("StartTime", Column = "Start", Title_RU = "StartTime", Title = "StartTime",
            Align = "center", HeaderAlign = "center", ActivityProperty = ActivityProperty.Start)]
        public DateTime StartTime
        {
            get
            {
                return _isPreferredStartTimeChanged ? Model.PreferredStartTime : Model.StartTime;
            }
            set
            {
                // The check is against Model.StartTime, not the getter, so a value equal to the
                // model start is ignored even while the getter is reporting the preferred start.
                if (Model.StartTime == value) return;
                _isPreferredStartTimeChanged = false;

                // The old start and duration are captured before the write so that TimeChanged can
                // report them.
                var oldTime = Model.StartTime;
                var oldDuration = Duration;

                Model.StartTime = value;

                OnPropertyChanged(nameof(StartTime));
                OnPropertyChanged(nameof(ComplitePercent));

                TimeChanged?.Invoke(oldTime, oldDuration);

                // The end is recalculated silently, so EndTime listeners are not notified from
                // here; only PlannedValue is raised after it.
                UpdateEndTime(false);
                OnPropertyChanged(nameof(PlannedValue));
            }
        }

        /// <summary>
        /// Effort is a double number of hours; RequiredEffort exposes the same value as a TimeSpan.
        /// </summary>
        [BoundProperty("Effort", Column = "Bcws", Title_RU = "Effort", Title = "Effort",
            ReadOnlyFunc = "IsEffortReadOnly", MinimumWidth = "95", Align = "center", HeaderAlign = "center", IsNumeric = true, OnlyForDb = true)]
        public double Effort
        {
            get
            {
                // Negative stored values read as 0. Values at or above
                // TimeSpan.MaxValue.TotalHours read as one hour less, which keeps
                // TimeSpan.FromHours in RequiredEffort within range.
                if (Model.Effort < 0) return 0;
                return Model.Effort < TimeSpan.MaxValue.TotalHours ? Model.Effort : TimeSpan.MaxValue.TotalHours - 1;
            }
            set
            {
                // Differences below 0.0001 hours, about a third of a second, are treated as no
                // change.
                if (Math.Abs(Model.Effort - value) < 0.0001) return;
                Model.Effort = value;
                // Cost is rate times Effort, so it is recomputed here and rolled up through every
                // ancestor before any other update.
                UpdateCostRecursively(true);
                // Without a plan, only the cost changes: no report-type handling runs and no
                // Effort notification is raised.
                if (ParentPlan == null) return;
                // The plan's report type decides which derived value follows the new effort: real
                // effort in real-hours mode, percent in percent mode.
                switch (ParentPlan.TaskReportType)
                {
                    case TaskReportType.RealHoursReport:
                        UpdateRealEffortRecursively();
                        break;
                    case TaskReportType.PercentReport:
                        UpdateComplitePercentRecursively();
                        break;
                    // Any other report type throws, but only after Model.Effort and the costs have
                    // already been updated.
                    default:
                        throw new ArgumentException($"{LocalizedResources.ArgumentExceptionUnknownType} {ParentPlan.TaskReportType}");
                }

                // Without automatic summary tasks, UpdateEffortRecursively notifies this task and
                // may make its parent re-sum its children; with it, only this task's Effort and
                // IsEffortOverloaded are announced.
                if (!ParentPlan.IsAutoCalculateSummaryTask)
                {
                    UpdateEffortRecursively();
                }
                else
                {
                    OnPropertyChanged(nameof(Effort));
                    OnPropertyChanged(nameof(IsEffortOverloaded));
                }
            }
        }

        /// <summary>
        /// TimeSpan view of Effort; for example 7.5 hours reads as 07:30:00. The setter compares
        /// the new hours with Effort exactly and stores through the Effort setter, so cost and
        /// report updates follow.
        /// </summary>
        [BoundProperty("RequiredEffort", Column = "Rows", Title_RU = "RequiredEffort", Title = "RequiredEffort", Align = "center", HeaderAlign = "center", IsNumeric = true, ActivityProperty = ActivityProperty.RemainingEffort)]
        [System.Xml.Serialization.XmlIgnore]
        public TimeSpan RequiredEffort
        {
            get
            {
                return TimeSpan.FromHours(Effort);
            }
            set
            {
                var newValue = value.TotalHours;
                if (Effort == newValue) return;

                // Undo is recorded for leaf tasks and for tasks whose plan does not auto-calculate
                // summaries. A summary task with no plan records nothing, because the
                // null-conditional comparison with false is then false.
                if (!IsParent || ParentPlan?.IsAutoCalculateSummaryTask == false)
                {
                    UndoRedoManager.UndoRedoManager.Instance().Push<TimeSpan>(
                    x => RequiredEffort = x, RequiredEffort);
                }

                Effort = newValue;
                OnPropertyChanged(nameof(RequiredEffort));
                OnPropertyChanged(nameof(ComplitePercent));
            }
        }

        /// <summary>
        /// Each pinned flag also announces its derived read-only property (IsStartTimeReadOnly
        /// here, IsEndTimeReadOnly below), since those read the flag.
        /// </summary>
        [BoundProperty("IsStartTimeBlockedForCorrection", Column = "IsStartTimeBlockedForCorrection", Title_RU = "IsStartTimeBlockedForCorrection", Title = "IsStartTimeBlockedForCorrection", ShowInColumnChooser = false, OnlyForDb = true)]
        public bool IsStartTimeBlockedForCorrection
        {
            get { return Model.IsStartTimeBlockedForCorrection; }
            set
            {
                if (Model.IsStartTimeBlockedForCorrection == value) return;
                Model.IsStartTimeBlockedForCorrection = value;
                OnPropertyChanged(nameof(IsStartTimeBlockedForCorrection));
                OnPropertyChanged(nameof(IsStartTimeReadOnly));
            }
        }

        [IgnoreChildBind]
        public bool IsStartTimeReadOnly
        {
            get { return IsReadOnly || IsStartTimeBlockedForCorrection; }
        }

        [BoundProperty("IsEndTimeBlockedForCorrection", Column = "IsEndTimeBlockedForCorrection", Title_RU = "IsEndTimeBlockedForCorrection", Title = "IsEndTimeBlockedForCorrection", ShowInColumnChooser = false, OnlyForDb = true)]
        public bool IsEndTimeBlockedForCorrection
        {
            get { return Model.IsEndTimeBlockedForCorrection; }
            set
            {
                if (Model.IsEndTimeBlockedForCorrection == value) return;
                Model.IsEndTimeBlockedForCorrection = value;
                OnPropertyChanged(nameof(IsEndTimeBlockedForCorrection));
                OnPropertyChanged(nameof(IsEndTimeReadOnly));
            }
        }

        [IgnoreChildBind]
        public bool IsEndTimeReadOnly
        {
            get { return IsReadOnly || IsEndTimeBlockedForCorrection; }
        }

        /// <summary>
        /// Holds the TaskIDs of this task's predecessors; GetAllSuccessors finds successors by
        /// searching other tasks' lists for this TaskID.
        /// </summary>
        [BoundProperty("Predecessors", Column = "Predecessors", Title_RU = "Predecessors", Title = "Predecessors", Align = "center", HeaderAlign = "center")]
        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<int> Predecessors
        {
            get { return Model.Predecessors; }
            set { Model.Predecessors = value; }
        }

        /// <summary>
        /// Returns the cached parent. Otherwise it looks up Model.ParentTaskId in the plan's
        /// WorkDictionary and caches what it finds.
        /// </summary>
        [IgnoreChildBind]
        public WorkViewModel ParentTask
        {
            get
            {
                if (_parentWork != null) return _parentWork;

                // The lookup needs the plan's TaskItems to be non-null even though it searches
                // WorkDictionary; a failed lookup leaves the cache null, so later reads search
                // again.
                if (ParentPlan?.TaskItems == null || Model.ParentTaskId == null) return null;

                ParentPlan.WorkDictionary.TryGetValue(Model.ParentTaskId, out _parentWork);

                return _parentWork;
            }
            set
            {
                // SetParentTask returns true only when the parent actually changes; the parent's
                // roll-ups and time-change event then run here.
                if (SetParentTask(value))
                {
                    // The roll-up starts at the new parent and climbs from there; this task itself
                    // is not refreshed.
                    ParentTask?.UpdateAllRecursively();
                    // TimeChanged is raised with the parent's current start and duration, not
                    // values from before the change.
                    _parentWork?.TimeChanged?.Invoke(_parentWork.StartTime, _parentWork.Duration);
                }
            }
        }

        /// <summary>
        /// Устанавливает родительскую задачу, без обновлений
        /// </summary>
        /// <param name="value">Новая родительская задача</param>
        public bool SetParentTask(WorkViewModel value)
        {
            // Compares by reference and returns false for the same parent, so callers can skip
            // refreshing.
            if (_parentWork == value) return false;
            _parentWork = value;
            // Only this task's side of the link changes, in the view model and in its model; the
            // parent's ChildTasks list is left as it is.
            Model.ParentTask = _parentWork?.Model;
            return true;
        }

        /// <summary>
        /// Обновляет связанные с родителем поля
        /// </summary>
        /// <remarks> Вызывать после SetParentTask </remarks>
        public void UpdateAfterSettingParent()
        {
            // Unlike the ParentTask setter, this pass starts at this task itself and then climbs,
            // so both the child and its new ancestors are recomputed.
            UpdateAllRecursively();
            _parentWork?.TimeChanged?.Invoke(_parentWork.StartTime, _parentWork.Duration);
        }

        /// <summary>
        /// The lazily built wrappers get this task's ParentPlan but no explicit parent; their
        /// ParentTask getter resolves the parent later through the plan's WorkDictionary.
        /// </summary>
        [IgnoreChildBind]
        public List<WorkViewModel> ChildTasks
        {
            get
            {
                if (_childTasks != null) return _childTasks;

                // A model with no child list yields the shared empty list, and nothing is cached,
                // so a later model change is still picked up on the next read.
                if (Model.ChildTasks == null) return EmptyWorkViewModelList;

                _childTasks = Model.ChildTasks.Select(work => new WorkViewModel(work, ParentPlan)).ToList();
                return _childTasks;
            }
            // Replaces the children, then runs the roll-up on this task and its ancestors.
            set
            {
                SetChildTasks(value);
                UpdateAllRecursively();
            }
        }
        /// <summary>
        /// Устанавливает дочерние задачи, без обновлений
        /// </summary>
        /// <param name="value">Новые дочерние задачи</param>
        public void SetChildTasks(IEnumerable<WorkViewModel> value)
        {
            // Copies the sequence into a new list and rebuilds the model's child list from it. The
            // children's own ParentTask links are not touched, and a null argument throws from
            // ToList.
            _childTasks = value.ToList();
            Model.ChildTasks = _childTasks.Select(task => task.Model).ToList();
        }

        public bool IsStage
        {
            get { return Model.IsStage; }
            set
            {
                Model.IsStage = value;
                OnPropertyChanged(nameof(IsStage));
            }
        }

        /// <summary>
        /// Switching the mode off resets all three cached sums to NaN so that the next reads
        /// compute live values; switching it on starts from whatever the last switch-off left,
        /// which is NaN.
        /// </summary>
        private bool InternalPropertiesCachingMode
        {
            get { return _propertiesCachingMode; }
            set
            {
                _propertiesCachingMode = value;
                if (!_propertiesCachingMode)
                {
                    _plannedValueCached = Double.NaN;
                    _earnedValueCached = Double.NaN;
                    _realExpenditureCached = Double.NaN;
                }
            }
        }


        /// <summary>
        /// Summary tasks recursively sum their children's budgets. A leaf's budget is its computed
        /// Cost plus its ManualCost; for example, 800 + 200 = 1000.
        /// </summary>
        [XmlSerializationIgnore]
        [BoundProperty("Budget", Column = "BAC", Title_RU = "Budget", Title = "Budget",
            ReadOnlyPropertyName = "IsFinancialPropertyReadOnly", Align = "center", HeaderAlign = "center",IsNumeric = true, ActivityProperty = ActivityProperty.PlannedCost)]
        public double Budget
        {
            get { return IsParent ? ChildTasks.Sum(t => t.Budget) : Cost + ManualCost; }
        }

        /// <summary>
        /// Planned value is the part of the budget scheduled to be done by the end of yesterday.
        /// Summary tasks sum their children, once per notification burst while caching is on.
        /// </summary>
        [BoundProperty("PlannedValue", Column = "PV", Title_RU = "PlannedValue", Title = "PlannedValue",
            MinimumWidth = "198", Align = "center", HeaderAlign = "center", IsNumeric = true)]
        public double PlannedValue
        {
            get
            {
                if (IsParent)
                {
                    if (InternalPropertiesCachingMode)
                    {
                        if (Double.IsNaN(_plannedValueCached))
                        {
                            _plannedValueCached = ChildTasks.Sum(p => p.PlannedValue);
                        }
                        return _plannedValueCached;
                    }
                    return ChildTasks.Sum(p => p.PlannedValue);
                }
                // Today minus one millisecond is the last instant of yesterday, so a task starting
                // today or later has planned value 0.
                if (StartTime >= DateTime.Today.AddMilliseconds(-1)) return 0;
                // A task whose recalculated end is before today is fully planned, so PlannedValue
                // returns the whole Budget; GetRecalculatedEndTime also refreshes the cached end
                // silently.
                if (GetRecalculatedEndTime() < DateTime.Today.AddMilliseconds(-1)) return Budget;
                // A leaf with no executor resource reports 0 for a partly elapsed task.
                if (Resource == null) return 0;

                // Working hours from start to the end of yesterday are measured with the task's
                // calendar and taken as a share of Effort. For example, budget 1000, effort 40 h
                // and 16 worked hours give 1000 × 16 / 40 = 400.
                var workTime = Calendare.Schedule.GetEffort(StartTime, DateTime.Today.AddMilliseconds(-1), null).TotalHours;
                return Budget * (workTime / Effort);
            }
        }

        /// <summary>
        /// There is no change check. On a summary task, the roll-up immediately overwrites the
        /// assigned value with the sum of its children.
        /// </summary>
        [BoundProperty("RealManualCost", Column = "ACWPT", Title_RU = "RealManualCost", Title = "RealManualCost")]
        public double RealManualCost
        {
            get { return Model.RealManualCost; }
            set
            {
                Model.RealManualCost = value;
                UpdateRealManualCostRecursively();
                RaiseNotificationsFinancialContour();
            }
        }

        /// <summary>
        /// Actual cost: summary tasks sum their children, with the same notification-burst caching
        /// as PlannedValue, and a leaf adds RealCost and RealManualCost.
        /// </summary>
        [BoundProperty("RealExpenditure", Column = "ACWP", Title_RU = "RealExpenditure", Title = "RealExpenditure",
            ReadOnlyPropertyName = "IsFinancialPropertyReadOnly", MinimumWidth = "83",
            Align = "center", HeaderAlign = "center", IsNumeric = true)]
        public double RealExpenditure
        {
            get
            {
                if (IsParent)
                {
                    if (InternalPropertiesCachingMode)
                    {
                        if (Double.IsNaN(_realExpenditureCached))
                        {
                            _realExpenditureCached = ChildTasks.Sum(childTask => childTask.RealExpenditure);
                        }
                        return _realExpenditureCached;
                    }
                    return ChildTasks.Sum(childTask => childTask.RealExpenditure);
                }
                return RealCost + RealManualCost;
            }
        }


        #endregion

        /// <summary>
        /// The setter is private; Cost is normally written by UpdateCost through SetCost.
        /// </summary>
        [BoundProperty("Cost", Column = "CostPlanned", Title_RU = "Cost", Title = "Cost", IsNumeric = true,
            ReadOnlyPropertyName = "IsFinancialPropertyReadOnly", MinimumWidth = "100", Align = "center", HeaderAlign = "center",ActivityProperty = ActivityProperty.PlannedCost)]
        public double Cost
        {
            get { return Model.Cost; }
            private set { SetCost(value, true); }
        }

        /// <summary>
        /// Passing false lets batch recalculations, such as SetResource(…, false), store the cost
        /// without firing UI, Gantt attribute or financial notifications.
        /// </summary>
        private void SetCost(double value, bool raiseNotifications)
        {
            Model.Cost = value;
            if (raiseNotifications)
            {
                OnPropertyChanged(nameof(Cost));
                UpdateCostProperties();
                RaiseNotificationsFinancialContour();
            }
        }

        /// <summary>
        /// The private setter raises nothing; UpdateRealCost announces RealCost and RealExpenditure
        /// after writing it.
        /// </summary>
        [BoundProperty("RealCost", Column = "CostReal", Title_RU = "RealCost", Title = "RealCost",
            IsNumeric = true, MinimumWidth = "90", Align = "center", HeaderAlign = "center")]
        public double RealCost
        {
            get { return Model.RealCost; }
            private set { Model.RealCost = value; }
        }

        /// <summary>
        /// As with RealManualCost, a value set on a summary task is replaced at once by its
        /// children's sum when UpdateManualCostRecursively reaches UpdateManualCost.
        /// </summary>
        [BoundProperty("ManualCost", Column = "PlannedExpenses", Title_RU = "ManualCost", Title = "ManualCost",
            ReadOnlyFunc = "IsFinancialPropertyReadOnly", MinimumWidth = "110", Align = "center", HeaderAlign = "center", IsNumeric = true,ActivityProperty = ActivityProperty.PlannedCost)]
        public double ManualCost
        {
            get { return Model.ManualCost; }
            set
            {
                Model.ManualCost = value;
                UpdateManualCostRecursively();
                RaiseNotificationsFinancialContour();
            }
        }

        /// <summary>
        /// Announces every earned-value figure in one burst. Caching is on during the burst, so a
        /// summary task sums its children's PV, EV and actual cost once while CV, CPI, SV and SPI
        /// read them repeatedly.
        /// </summary>
        private void RaiseNotificationsFinancialContour()
        {
            InternalPropertiesCachingMode = true;
            OnPropertyChanged(nameof(PlannedValue));
            OnPropertyChanged(nameof(ManualCost));
            OnPropertyChanged(nameof(Budget));
            OnPropertyChanged(nameof(EarnedValue));
            OnPropertyChanged(nameof(CostVariance));
            OnPropertyChanged(nameof(CostPerformanceIndex));
            OnPropertyChanged(nameof(ScheduleVariance));
            OnPropertyChanged(nameof(SchedulePerformanceIndex));
            // Turning caching off clears the cached sums, so reads after the burst see live values
            // again.
            InternalPropertiesCachingMode = false;
        }

        /// <summary>
        /// Earned value is the budgeted cost of the work done so far: summary tasks sum their
        /// children, and leaves use their own percent.
        /// </summary>
        [BoundProperty("EarnedValue", Column = "EV", Title_RU = "EarnedValue", Title = "EarnedValue",
            IsNumeric = true, MinimumWidth = "200", Align = "center", HeaderAlign = "center")]
        public double EarnedValue
        {
            get
            {
                if (IsParent)
                {
                    if (InternalPropertiesCachingMode)
                    {
                        if (Double.IsNaN(_earnedValueCached))
                        {
                            _earnedValueCached = ChildTasks.Sum(w => w.EarnedValue);
                        }
                        return _earnedValueCached;
                    }
                    return ChildTasks.Sum(w => w.EarnedValue);
                }
                // For example, budget 1000 at 25 percent complete earns 1000 × 25 / 100 = 250.
                return Budget * (ComplitePercent / 100);
            }
        }

        /// <summary>
        /// Positive means under budget; for example, EV 250 against actual cost 300 gives -50.
        /// </summary>
        [BoundProperty("CostVariance", Column = "CV", Title_RU = "CostVariance", Title = "CostVariance", IsReadOnly = true, IsNumeric = true)]
        public double CostVariance
        {
            get { return EarnedValue - RealExpenditure; }
        }

        /// <summary>
        /// Returns 0 instead of dividing by zero when nothing has been spent; otherwise EV 250 /
        /// actual cost 200 = 1.25.
        /// </summary>
        [BoundProperty("CostPerformanceIndex", Column = "CPI", Title_RU = "CostPerformanceIndex", Title = "CostPerformanceIndex", IsReadOnly = true, IsNumeric = true)]
        public double CostPerformanceIndex
        {
            get { return RealExpenditure == 0 ? 0 : EarnedValue / RealExpenditure; }
        }

        /// <summary>
        /// Positive means ahead of plan; for example, EV 250 against PV 400 gives -150.
        /// </summary>
        [BoundProperty("ScheduleVariance", Column = "SV", Title_RU = "ScheduleVariance", Title = "ScheduleVariance", IsReadOnly = true, IsNumeric = true)]
        public double ScheduleVariance
        {
            get { return EarnedValue - PlannedValue; }
        }

        /// <summary>
        /// Returns 0 when nothing is planned yet; otherwise EV 250 / PV 400 = 0.625.
        /// </summary>
        [BoundProperty("SchedulePerformanceIndex", Column = "SPI", Title_RU = "SchedulePerformanceIndex", Title = "SchedulePerformanceIndex", IsReadOnly = true, IsNumeric = true)]
        public double SchedulePerformanceIndex
        {
            get { return PlannedValue == 0 ? 0 : EarnedValue / PlannedValue; }
        }

        /// <summary>
        /// The string form of the dependencies. The undo step is recorded first; pushing is then
        /// switched off while OnPredecessorChanged sends the value to the bound activity, so
        /// setters reached through that path add no undo entries of their own.
        /// </summary>
        [BoundProperty("PredecessorIndices", Column = "PredecessorIndices", Title_RU = "PredecessorIndices", Title = "PredecessorIndices", ShowInColumnChooser = false, OnlyForDb = true)]
        public string PredecessorIndices
        {
            get { return Model.PredecessorIndices; }
            set
            {
                UndoRedoManager.UndoRedoManager.Instance().Push(
                    new UndoRedoOperation<string>(x =>
                        PredecessorIndices = x), PredecessorIndices);

                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;

                Model.PredecessorIndices = value;
                OnPredecessorChanged();

                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        /// <summary>
        /// Stores a requested start without changing Model.StartTime; the flag it sets makes the
        /// StartTime getter report this value, and the StartTime notification carries it to the
        /// activity.
        /// </summary>
        [BoundProperty("PreferredStartTime", Column = "PreferredStartTime", Title_RU = "PreferredStartTime", Title = "PreferredStartTime", ShowInColumnChooser = false, OnlyForDb = true)]
        public DateTime PreferredStartTime
        {
            get
            {
                return Model.PreferredStartTime;
            }
            set
            {
                if (Model.PreferredStartTime == value) return;

                // Only leaf tasks record undo, and undoing restores both the preferred and the
                // actual start.
                if (!IsParent)
                {
                    UndoRedoManager.UndoRedoManager.Instance().Push(
                        new UndoRedoOperation<DateTime>(x =>
                        {
                            PreferredStartTime = x;
                            StartTime = x;
                        }), PreferredStartTime);
                }

                Model.PreferredStartTime = value;
                _isPreferredStartTimeChanged = true;
                OnPropertyChanged(nameof(PreferredStartTime));
                OnPropertyChanged(nameof(StartTime));
            }
        }

        /// <summary>
        /// Writing the sort order also writes the model's TaskId, so task ids follow the row
        /// position; no TaskID notification is raised.
        /// </summary>
        [BoundProperty("SortOrder", Column = "Id", Title_RU = "SortOrder", Title = "SortOrder", ShowInColumnChooser = false, OnlyForDb = true)]
        public int SortOrder
        {
            get { return Model.SortOrder; }
            set
            {
                Model.SortOrder = value;
                Model.TaskId = value;
                OnPropertyChanged(nameof(SortOrder));

                // The parent is then taken from the Gantt activity tree: a data-bound parent
                // activity's source becomes ParentTask, which runs the roll-up when it differs,
                // and a missing parent detaches the task.
                var parentDataBaund = (PlanActivity?.Parent as DataBoundPlanActivity);
                ParentTask = parentDataBaund?.GetDataSource();
            }
        }

        /// <summary>
        /// Always records undo, with no equality check.
        /// </summary>
        [BoundProperty("Description", Column = "TaskDescription", Title_RU = "TaskDescription", Title = "TaskDescription", ShowInColumnChooser = false, OnlyForDb = true, OnlyForGantt = true)]
        public string Description
        {
            get { return Model.Description; }
            set
            {
                UndoRedoManager.UndoRedoManager.Instance().Push(new UndoRedoOperation<string>(x => Description = x),
                    Description);

                Model.Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Leaf percent is the user's or the Gantt's progress; summary percent is always derived
        /// from the children.
        /// </summary>
        [BoundProperty("ComplitePercent", Column = "ComplitePercent", Title_RU = "ComplitePercent",
            Title = "ComplitePercent", Align = "center", HeaderAlign = "center",
            ReadOnlyFunc = "IsComplitePercentReadOnly", MinimumWidth = "85", IsNumeric = true , ActivityProperty = ActivityProperty.PercentComplete)]
        public double ComplitePercent
        {
            get { return Model.ComplitePercent; }
            set
            {
                // Differences below 0.0001 percentage points are ignored.
                if (Math.Abs(ComplitePercent - value) < 0.0001) return;

                // For a summary task the assigned value is discarded and the percent is recomputed
                // from the children.
                if (IsParent)
                {
                    SetComplitePercentAsParentTask();
                }
                else
                {
                    // The undo entry stores the percent and the real start together, so undoing
                    // also removes a real start stamped by SetRealStartTimeFromComplitePercent.
                    // Pushing is off while the restore runs, so the undo itself is not recorded.
                    UndoRedoManager.UndoRedoManager.Instance().Push(
                    new UndoRedoOperation<Tuple<double, DateTime?>>(x =>
                        {
                            try
                            {
                                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;

                                ComplitePercent = x.Item1;
                                RealStartTime = x.Item2;
                            }
                            finally
                            {
                                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                            }
                        }), Tuple.Create(ComplitePercent, RealStartTime));

                    // Manual percent reporting only stores and announces the value; no derived
                    // values are touched.
                    if (!ParentPlan.AutocalcRealEffortAndProgress && ParentPlan.TaskReportType == TaskReportType.PercentReport)
                    {
                        Model.ComplitePercent = value;
                        OnPropertyChanged(nameof(ComplitePercent));
                    }
                    else
                    {
                        // Going below 100 reopens the task by clearing its real end. The
                        // RealEndTime setter itself assigns 100 to ComplitePercent before this
                        // setter stores the new value, which is a no-op while the stored percent
                        // is still 100.
                        if (RealEndTime != null && value < 100)
                        {
                            RealEndTime = null;
                        }
                        Model.ComplitePercent = value;
                        // With automatic calculation, real effort follows the percent: Effort ×
                        // percent / 100.
                        if (ParentPlan.AutocalcRealEffortAndProgress) SetRealEffortFromComplitePercent();
                        // The first progress on an unstarted task stamps today as its real start.
                        SetRealStartTimeFromComplitePercent();
                        // Without automatic summary tasks the percent climbs to the ancestors;
                        // with it, only this task announces the change.
                        if (!ParentPlan.IsAutoCalculateSummaryTask)
                        {
                            UpdateComplitePercentRecursively();
                        }
                        else
                        {
                            OnPropertyChanged(nameof(ComplitePercent));
                        }
                    }
                }
                // This runs for summary and leaf tasks alike, since real cost and the earned-value
                // figures depend on percent and on real effort.
                UpdateRealCostRecursively();
                UpdateWorkPercentProperties();
                OnPropertyChanged(nameof(EarnedValue));
                OnPropertyChanged(nameof(ScheduleVariance));
                OnPropertyChanged(nameof(SchedulePerformanceIndex));
                OnPropertyChanged(nameof(CostVariance));
                OnPropertyChanged(nameof(CostPerformanceIndex));
            }
        }

        /// <summary>
        /// Dereferences ParentPlan in its last term, so a task with no plan throws here unless an
        /// earlier term is already true.
        /// </summary>
        [IgnoreChildBind]
        public bool IsComplitePercentReadOnly => IsParent || TaskWasGiven || TaskWasGivenToPlanning || IsReadOnlyApproveNoMatter || !ParentPlan.IsStarted;
        public bool IsProjectActivity { get; set; }
        /// <summary>
        /// The effective lock combines the model flag, write rights, plan approval, handed-out
        /// states and project activities.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (Model.IsReadOnly || !CanModifiedBy(CurrentUserId) ||
                    ParentPlan?.IsApproved == true || IsGivenOtherUserTask || IsGivenFinishTask || IsProjectActivity)
                    return true;
                return false;
            }
            // Writes only the model flag; the getter can still return true for its other reasons.
            // The IsReadOnly notification is also sent to the bound activity.
            set
            {
                Model.IsReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
                OnPropertyChanged(nameof(IsStartTimeReadOnly));
                OnPropertyChanged(nameof(IsEndTimeReadOnly));
                OnPropertyChanged(nameof(IsReadOnlyCannotBeDecomposed));
            }
        }

        /// <summary>
        /// Unplanned work never accepts completion edits, unlike IsComplitePercentReadOnly.
        /// </summary>
        [IgnoreChildBind]
        public bool IsCompletionReadOnly => IsReadOnlyApproveNoMatter || TaskWasGiven || TaskWasGivenToPlanning || IsUnplannedWork;

        public bool IsReadOnlyFromSubplan { get; set; }

        /// <summary>
        /// A decomposable task is read-only for decomposition only once its plan is approved; a
        /// task that cannot be decomposed is always read-only.
        /// </summary>
        public bool IsReadOnlyCannotBeDecomposed
        {
            get { return CanBeDecomposed ? ParentPlan?.IsApproved == true : true; }
        }

        /// <summary>
        /// Finance fields additionally need the current user's edit-finances permission.
        /// </summary>
        public bool IsFinanceReadOnly
        {
            get { return IsReadOnlyCannotBeDecomposed || !ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanEditFinances; }
        }

        public bool CanReadFinance
        {
            get { return ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanReadFinances; }
        }

        /// <summary>
        /// The checks run in order and the first match decides. The journal is always locked at or
        /// below Hand status and when Break. The initiator can edit it even after finish. A
        /// finished task is otherwise locked, and its executor can edit it before that.
        /// </summary>
        public bool IsTaskJournalReadOnly
        {

            get
            {
                // The status comparison relies on the TaskStatus enum order; the finished check
                // below reads TaskInfo.State instead of Model.Status.
                if (Model.Status <= TaskStatus.Hand || Model.Status == TaskStatus.Break)
                {
                    return true;
                }
                if (Model.Iniciator != null && ResourceCache.IsCurrentUser(Model.Iniciator))
                {
                    return false;
                }
                if (TaskInfo.State == TaskStatus.Finish)
                {
                    return true;
                }
                if (Model.Resource != null && Model.Resource.IsEmployee && ResourceCache.IsCurrentUser(Model.Resource))
                {
                    return false;
                }
                // For a non-employee executor, the executor's chief takes the executor's place. A
                // missing chief is passed as the empty id.
                if (Model.Resource != null && !Model.Resource.IsEmployee && ResourceCache.IsCurrentUser(Model.Resource.ChiefId ?? ResourceId.Empty))
                {
                    return false;
                }

                // Anyone else falls back to the model lock and write rights.
                return Model.IsReadOnly || !CanModifiedBy(CurrentUserId);
                
            }
        }

        /// <summary>
        /// A handed-out task is locked for everyone except its initiator.
        /// </summary>
        private bool IsGivenOtherUserTask => TaskWasGiven && Iniciator != null && !ResourceCache.IsCurrentUser(Iniciator);
        
        public bool IsGivenFinishTask => RealEndTime != null && TaskWasGiven;
        
        /// <summary>
        /// Returns false whenever the current user is not yet loaded. Unlike IsReadOnly, it ignores
        /// plan approval and project activities.
        /// </summary>
        public bool IsReadOnlyApproveNoMatter
        {
            get
            {
                return ResourceCache.CurrentUserLoaded && 
                (Model.IsReadOnly || !CanModifiedBy(CurrentUserId) ||
                IsGivenOtherUserTask || IsGivenFinishTask);
            }
        }

        /// <summary>
        /// For a handed-out task, only the initiator, the employee executor or the chief of a
        /// non-employee executor may act; a handed-out task with no executor is not locked by this
        /// rule.
        /// </summary>
        private bool IsGivenOrExecuteOtherUserTask
        {
            get
            {
                if (TaskWasGiven)
                {
                    if (Iniciator != null && ResourceCache.IsCurrentUser(Iniciator)) return false;
                    if (Resource == null) return false;
                    return Model.Resource.IsEmployee
                        ? !ResourceCache.IsCurrentUser(Model.Resource)
                        : !ResourceCache.IsCurrentUser(Model.Resource.ChiefId ?? ResourceId.Empty);
                }
                return false;
            }
        }

        /// <summary>
        /// The executor's variant: unlike IsReadOnlyApproveNoMatter, the task's executor is not
        /// locked out of a handed-out task.
        /// </summary>
        public bool IsReadOnlyApproveNoMatterForExecutor => Model.IsReadOnly
                                              || !CanModifiedBy(CurrentUserId)
                                              || IsGivenOrExecuteOtherUserTask || IsGivenFinishTask;

        public bool IsReadOnlyApproveWithoutStatusAndWork => !CanModifiedBy(CurrentUserId) || IsGivenOrExecuteOtherUserTask;

        public bool IsIniciatorReadOnly => IsReadOnly || TaskWasGiven || TaskWasGivenToPlanning;

        public bool CanBeModified
        {
            get
            {
                return CanModifiedBy(CurrentUserId);
            }
        }

        /// <summary>
        /// A task already handed out (OuterTaskId set) cannot be decomposed, whatever the user's
        /// rights.
        /// </summary>
        public bool CanBeDecomposed
        {
            get
            {
                return !Model.IsReadOnly && !OuterTaskId.HasValue && CanDecomposedBy(CurrentUserId);
            }
        }

        /// <summary>
        /// This is the common gate for real-progress fields: the plan must be started, the task
        /// unlocked and not unplanned, and a summary task qualifies only when the plan does not
        /// auto-calculate summaries.
        /// </summary>
        public bool CanBaseEditRealProperties
        {
            get
            {
                return this.ParentPlan?.IsStarted == true && !IsReadOnlyApproveNoMatter &&
                    (!this.IsParent || !this.ParentPlan.IsAutoCalculateSummaryTask) && !IsUnplannedWork;
            }
        }
        /// <summary>
        /// Handed-out tasks never accept real times. Tasks given to planning accept them only when
        /// a linked planning work id is recorded.
        /// </summary>
        public bool CanEditTimes
        {
            get
            {
                return CanBaseEditRealProperties && !TaskWasGiven &&
                    (!TaskWasGivenToPlanning || Model.LinkedPlannigWorkGuid != Guid.Empty);
            }
        }

        /// <summary>
        /// Decides whether the percent is typed or derived. For ordinary tasks it is editable when
        /// nothing is auto-calculated or when reporting in real hours. For handed-out tasks, and
        /// planning tasks without a link, it is editable unless auto-calculated percent reporting
        /// or real-hours reporting applies.
        /// </summary>
        public bool CanEditPercent
        {
            get
            {
                if (!CanBaseEditRealProperties)
                {
                    return false;
                }

                if (TaskWasGiven || (TaskWasGivenToPlanning && Model.LinkedPlannigWorkGuid == Guid.Empty))
                {
                    if (ParentPlan.TaskReportType == TaskReportType.PercentReport && ParentPlan.AutocalcRealEffortAndProgress)
                    {
                        return false;
                    }
                    else
                    {
                        return ParentPlan.TaskReportType != TaskReportType.RealHoursReport;
                    }
                }
                else
                {
                    return !ParentPlan.AutocalcRealEffortAndProgress || ParentPlan.TaskReportType == TaskReportType.RealHoursReport;
                }
            }
        }

        /// <summary>
        /// Handed-out tasks, and planning tasks without a link, never take typed real effort.
        /// Others take it when nothing is auto-calculated or when reporting in percent.
        /// </summary>
        public bool CanEditRealEffort
        {
            get
            {
                if (!CanBaseEditRealProperties)
                {
                    return false;
                }

                if (TaskWasGiven || (TaskWasGivenToPlanning && Model.LinkedPlannigWorkGuid == Guid.Empty))
                {
                    return false;
                }
                else
                {
                    return !ParentPlan.AutocalcRealEffortAndProgress || ParentPlan.TaskReportType == TaskReportType.PercentReport;
                }
            }
        }

        /// <summary>
        /// ResourceId.Empty until the user is loaded, so right checks made before that run against
        /// the empty id.
        /// </summary>
        public ResourceId CurrentUserId => ResourceCache.CurrentUserLoaded ? ResourceCache.CurrentUserId : ResourceId.Empty;

        /// <summary>
        /// The assignment text. Its parsed usage list drives the executor Resource and the
        /// ResourcesChanged events.
        /// </summary>
        [BoundProperty("Resources", Column = "Resources", Title_RU = "Resource", Title = "Resource",
            ReadOnlyPropertyName = "IsResourceReadOnly", MinimumWidth = "250", ActivityProperty = ActivityProperty.Resources)]
        public string Resources
        {
            get
            {
                return Model.Resources;
            }
            set
            {
                // The old usage is parsed before the write so that added and removed resources can
                // be told apart afterwards.
                var oldRes = Model.Resources.ResourcesUsageList();
                if (Model.Resources != value)
                {
                    UndoRedoManager.UndoRedoManager.Instance().Push<string>(
                        x => Resources = x, Resources);

                    Model.Resources = value;
                    // The executor becomes the first resource in the new usage list, assigned
                    // through Resource, which recalculates end time and costs.
                    Resource = ResourceCache.GetResourceById(value.ResourcesUsageList().Keys.FirstOrDefault());
                }
                OnPropertyChanged(nameof(Resources));
                // The notification runs even when the text is unchanged; events are then computed
                // only if anyone listens.
                if (ResourcesChanged == null) return;

                var newRes = value.ResourcesUsageList();

                // A longer list reports only the added ids, and a shorter list only the removed
                // ones. For example, {A} to {A, B} raises a single add for B.
                if (newRes.Count > oldRes.Count)
                {
                    foreach (var res in newRes.Where(res => !oldRes.ContainsKey(res.Key)))
                    {
                        ResourcesChanged?.Invoke(this, true, res.Key, res.Value);
                    }
                }
                else if (newRes.Count < oldRes.Count)
                {
                    foreach (var res in oldRes.Where(res => !newRes.ContainsKey(res.Key)))
                    {
                        ResourcesChanged?.Invoke(this, false, res.Key, res.Value);
                    }
                }
                else if (newRes.Count > 0)
                {
                    // With equal non-zero counts, every old entry is reported removed and then
                    // every new one added, which covers swapped resources and changed usage; this
                    // also happens when the same text is assigned again.
                    foreach (var res in oldRes)
                    {
                        ResourcesChanged?.Invoke(this, false, res.Key, res.Value);
                    }
                    foreach (var res in newRes)
                    {
                        ResourcesChanged?.Invoke(this, true, res.Key, res.Value);
                    }
                }
                OnPropertyChanged(nameof(PlannedValue));
            }
        }

        /// <summary>
        /// Always records undo, and also announces IniciatorName, which the grid column shows.
        /// </summary>
        [IgnoreChildBind]
        public Resource Iniciator
        {
            get { return Model.Iniciator; }
            set
            {
                UndoRedoManager.UndoRedoManager.Instance().Push(
                    new UndoRedoOperation<Resource>(x => Iniciator = x), Iniciator);

                Model.Iniciator = value;
                OnPropertyChanged(nameof(Iniciator));
                OnPropertyChanged(nameof(IniciatorName));
            }
        }

        public bool IsInitiatorDirty => _initialInitiatorResourceId != Model.InitiatorId;

        /// <summary>
        /// The getter shows the initiator's name; the setter only stores Model.Author, so assigning
        /// it does not change what this getter returns.
        /// </summary>
        [BoundProperty("Author", Column = "Author", Title_RU = "Author", Title = "Author",
            ReadOnlyFunc = "IsInitiatorReadOnly", MinimumWidth = "210")]
        public string Author
        {
            get
            {
                return Iniciator != null ? Iniciator.Name : string.Empty;
            }
            set
            {
                Model.Author = value;
            }
        }

        [BoundProperty("AuthorId", Column = "AuthorId", Title_RU = "AuthorId", Title = "AuthorId", Align = "center", HeaderAlign = "center", OnlyForDb = true)]
        public ResourceId AuthorId
        {
            get { return Model.AuthorId; }
            set { Model.AuthorId = value; }
        }

        [BoundProperty("PlanAuthorId", Column = "PlanAuthorId", Title_RU = "PlanAuthorId", Title = "PlanAuthorId", Align = "center", HeaderAlign = "center", OnlyForDb = true)]
        public ResourceId PlanAuthorId
        {
            get { return Model.PlanAuthorId; }
            set { Model.PlanAuthorId = value; }
        }

        /// <summary>
        /// Setting the plan also picks the model's calendar schedule: the plan's calendar, or
        /// GlobalSettings.DefaultPlanShedule when there is no plan or the plan has no calendar.
        /// </summary>
        [IgnoreChildBind]
        public ShortPlanViewModel ParentPlan
        {
            get { return _parentPlan; }
            set
            {
                _parentPlan = value;

                Model.Calendare.PlanShedule = ParentPlan?.Calendar ?? GlobalSettings.DefaultPlanShedule;
                if (ParentPlan == null) { return; }

                // A stored link guid is resolved to the matching task in the plan's TaskItems; the
                // LinkedPlannigWork setter then writes the back-link on that task.
                if (Model.LinkedPlannigWorkGuid != Guid.Empty && ParentPlan?.TaskItems != null)
                {
                    LinkedPlannigWork = ParentPlan.TaskItems.FirstOrDefault(t => t.GuidId == Model.LinkedPlannigWorkGuid);
                }
                // Removing before adding keeps a single subscription of the plan's handler when
                // the same plan is assigned again.
                PropertyChanged -= ParentPlan.PropertyChangedHandler;
                PropertyChanged += ParentPlan.PropertyChangedHandler;
            }
        }

        /// <summary>
        /// Prefers the live chat's flag and falls back to the model's stored value while no chat
        /// exists.
        /// </summary>
        [IgnoreChildBind]
        public bool HasNewChatMessage
        {
            get
            {
                return Chat?.HasNewChatMessage ?? Model.HasNewChatMessage;
            }
            set
            {
                Model.HasNewChatMessage = value;
                OnPropertyChanged(nameof(HasNewChatMessage));
            }
        }

        /// <summary>
        /// Copies the chat's current flag into the model and re-announces it; this is the callback
        /// given to the chat at creation.
        /// </summary>
        public void UpdateHasNewChatMessage()
        {
            HasNewChatMessage = HasNewChatMessage;
        }

        /// <summary>
        /// Plan approval feeds IsReadOnly, so the notification is repeated down the whole subtree.
        /// </summary>
        public void OnParentPlanStateChanged()
        {
            OnPropertyChanged(nameof(IsReadOnly));

            if (!IsParent) return;
            foreach (var child in ChildTasks)
            {
                child.OnParentPlanStateChanged();
            }
        }

        /// <summary>
        /// Setting the handed-out id refreshes TaskWasGiven, the initiator lock and Status.
        /// </summary>
        [BoundProperty("OuterTaskId", Column = "OuterTaskId", Title_RU = "OuterTaskId", Title = "OuterTaskId", OnlyForDb = true, ShowInColumnChooser = false)]
        public Id? OuterTaskId
        {
            get { return Model.OuterTaskId; }
            set
            {
                Model.OuterTaskId = value;
                OnPropertyChanged(nameof(TaskWasGiven));
                OnPropertyChanged(nameof(IsIniciatorReadOnly));
                OnPropertyChanged(nameof(Status));
            }
        }

        [BoundProperty("OuterTaskToPlanningId", Column = "OuterTaskToPlanningId", Title_RU = "OuterTaskToPlanningId", Title = "OuterTaskToPlanningId", OnlyForDb = true, ShowInColumnChooser = false)]
        public Id? OuterTaskToPlanningId
        {
            get { return Model.OuterTaskToPlanningId; }
            set
            {
                Model.OuterTaskToPlanningId = value;
                OnPropertyChanged(nameof(TaskWasGivenToPlanning));
                OnPropertyChanged(nameof(IsIniciatorReadOnly));
                OnPropertyChanged(nameof(Status));
            }
        }

        [IgnoreChildBind]
        public bool TaskWasGiven => Model.TaskWasGiven;

        /// <summary>
        /// Never true for a handed-out task. Otherwise the model's own flag counts first, then the
        /// linked planning work's flag, and false when there is none.
        /// </summary>
        [IgnoreChildBind]
        public bool TaskWasGivenToPlanning => Model.TaskWasGiven ? false : (Model.TaskWasGivenToPlanning ? true : (LinkedPlannigWork?.TaskWasGivenToPlanning ?? false));

        /// <summary>
        /// New task info can change real dates and status, so this task and its planning
        /// counterparts in both directions refresh their status properties.
        /// </summary>
        [BoundProperty("TaskInfo", Column = "TaskInfo", Title_RU = "TaskInfo", Title = "TaskInfo", ShowInColumnChooser = false, OnlyForDb = true)]
        public TaskInfo TaskInfo
        {
            get { return Model.TaskInfo; }
            set
            {
                Model.TaskInfo = value;

                OnPropertyChanged(nameof(RealStartTime));
                OnPropertyChanged(nameof(RealEndTime));
                UpdateTaskStatus();
                LinkedPlannigWork?.UpdateTaskStatus();
                ParentLinkedPlannigWork?.UpdateTaskStatus();
            }
        }

        public void UpdateTaskStatus()
        {
            OnPropertyChanged(nameof(TaskWasGiven));
            OnPropertyChanged(nameof(TaskWasGivenToPlanning));
            OnPropertyChanged(nameof(Status));
            OnPropertyChanged(nameof(PlanningStatus));
        }

        [IgnoreChildBind]
        public bool IsBreakedTask => Model.IsBreakedTask;

        [IgnoreChildBind]
        public bool IsParent => Model.IsParent;
        [IgnoreChildBind]
        public bool IsChildTask => ParentTask != null;

        /// <summary>
        /// For summary tasks, the recursive sum of all leaf efforts below; for leaves, their own
        /// Effort.
        /// </summary>
        [BoundProperty("CumulativeEffort", Column = "CumulativeEffort", Title_RU = "CumulativeEffort",
            Title = "CumulativeEffort", Align = "center", HeaderAlign = "center")]
        [XmlSerializationIgnore]
        public TimeSpan CumulativeEffort
        {
            get
            {
                var fullEffort = IsParent ? ChildTasks.Sum(c => c.CumulativeEffort.TotalHours) : Effort;
                try
                {
                    return TimeSpan.FromHours(fullEffort);
                }
                catch (Exception)
                {
                    // TimeSpan.FromHours throws OverflowException past TimeSpan's range, so an
                    // oversized sum reads as TimeSpan.MaxValue.
                    return TimeSpan.MaxValue;
                }
            }
            // Writes through Effort only when the hours differ; on a summary task this changes the
            // task's own Effort, not its children's.
            set
            {
                var fullEffort = value.TotalHours;
                if (!Effort.Equals(fullEffort))
                {
                    Effort = fullEffort;
                }
            }
        }

        /// <summary>
        /// The latest real date the user may enter: the current time, or no limit with the
        /// report-to-future permission.
        /// </summary>
        [XmlSerializationIgnore]
        public DateTime SelectableDateEnd
        {
            get { return _canReportToFuture ? DateTime.MaxValue : DateTime.Now; }
        }

        /// <summary>
        /// The actual start date. A change rolls up as the earliest real start among the siblings
        /// for each ancestor.
        /// </summary>
        [BoundProperty("RealStartTime", Column = "RealStart", Title_RU = "RealStart", Title = "Начало по факту",
            ReadOnlyPropertyName = "IsRealStartReadOnly", ShowInColumnChooser = false, OnlyForDb = true, ActivityProperty = ActivityProperty.RealStart)]
        public DateTime? RealStartTime
        {
            get
            {
                return Model.RealStartTime;
            }
            set
            {
                // Unchanged values and dates past SelectableDateEnd are ignored; comparing with
                // null is false, so clearing is always allowed.
                if (Model.RealStartTime == value || SelectableDateEnd < value) return;
                UndoRedoManager.UndoRedoManager.Instance().Push(
                    new UndoRedoOperation<DateTime?>(x => RealStartTime = x), RealStartTime);

                Model.RealStartTime = value;
                UpdateRealStartTimeRecursively();

                // A start after the real end pulls the end up to the start and rolls that up too;
                // with no real end the comparison is false.
                if (Model.RealStartTime > Model.RealEndTime)
                {
                    Model.RealEndTime = Model.RealStartTime;
                    UpdatetRealEndTimeRecursively();
                }
                if (RealEndTime != null && RealStartTime != null)
                {
                    OnPropertyChanged(nameof(ComplitePercent));
                }
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(IsStarted));
                OnPropertyChanged(nameof(IsCompleted));
            }
        }

        /// <summary>
        /// Assigning any value, even null, forces 100 percent for ordinary tasks before the end is
        /// stored; handed-out and planning tasks get 100 only after the store.
        /// </summary>
        [BoundProperty("RealEndTime", Column = "RealEnd", Title_RU = "RealEndTime", Title = "Окончание по факту",
            ReadOnlyPropertyName = "IsRealEndReadOnly", ShowInColumnChooser = false, OnlyForDb = true)]
        public DateTime? RealEndTime
        {
            get
            {
                return Model.RealEndTime;
            }
            set
            {
                if (Model.RealEndTime == value || SelectableDateEnd < value) return;
                UndoRedoManager.UndoRedoManager.Instance().Push(
                    new UndoRedoOperation<DateTime?>(x => RealEndTime = x), RealEndTime);

                // Ordinary tasks set the percent while the old end is still stored, so
                // ComplitePercent sees the state before the change.
                if (!TaskWasGiven && !TaskWasGivenToPlanning)
                {
                    ComplitePercent = 100;
                }

                Model.RealEndTime = value;
                UpdatetRealEndTimeRecursively();

                // A real end before the real start pulls the start back to the end.
                if (Model.RealStartTime > Model.RealEndTime)
                {
                    Model.RealStartTime = Model.RealEndTime;
                    UpdateRealStartTimeRecursively();
                }

                if (TaskWasGiven || TaskWasGivenToPlanning)
                {
                    ComplitePercent = 100;
                }
                OnPropertyChanged(nameof(RealEndTime));
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(IsGivenFinishTask));
                OnPropertyChanged(nameof(ComplitePercent));
                OnPropertyChanged(nameof(IsStarted));
                OnPropertyChanged(nameof(IsCompleted));
                OnPropertyChanged(nameof(IsReadOnly));
                OnPropertyChanged(nameof(IsReadOnlyApproveNoMatter));
                OnPropertyChanged(nameof(CanBeDecomposed));
                OnPropertyChanged(nameof(IsReadOnlyCannotBeDecomposed));
                OnPropertyChanged(nameof(IsFinanceReadOnly));
                OnPropertyChanged(nameof(IsStartTimeReadOnly));
                OnPropertyChanged(nameof(IsEndTimeReadOnly));
            }
        }

        /// <summary>
        /// A real end without a real start leaves the task neither started nor completed.
        /// </summary>
        [IgnoreChildBind]
        public bool IsStarted => RealStartTime != null && RealEndTime == null;

        [IgnoreChildBind]
        public bool IsCompleted => RealStartTime != null && RealEndTime != null;

        [BoundProperty("PreviousStartTime", Column = "PreviousStartTime", Title_RU = "PreviousStartTime", Title = "PreviousStartTime", ShowInColumnChooser = false, OnlyForDb = true)]
        public DateTime? PreviousStartTime
        {
            get { return Model.PreviousStartTime; }
            set
            {
                Model.PreviousStartTime = value;
                OnPropertyChanged(nameof(PreviousStartTime));
            }
        }

        [BoundProperty("PreviousEndTime", Column = "PreviousEndTime", Title_RU = "PreviousEndTime", Title = "PreviousEndTime", ShowInColumnChooser = false, OnlyForDb = true)]
        public DateTime? PreviousEndTime
        {
            get { return Model.PreviousEndTime; }
            set
            {
                Model.PreviousEndTime = value;
                OnPropertyChanged(nameof(PreviousEndTime));
            }
        }

        [IgnoreChildBind]
        public bool HasAttachedDocuments => AttachedDocuments != null && AttachedDocuments.Any();

        [IgnoreChildBind]
        public bool HasPreviousPosition => PreviousStartTime != null && PreviousEndTime != null;

        /// <summary>
        /// True when reported hours exceed planned ones; for example, 10 reported against 8
        /// planned.
        /// </summary>
        [IgnoreChildBind]
        public bool IsEffortOverloaded => Effort < (RealEffort?.TotalHours ?? 0);

        [BoundProperty("IsUnplannedWork", Column = "IsUnplannedWork", Title_RU = "IsUnplannedWork", Title = "IsUnplannedWork", OnlyForDb = true)]
        public bool IsUnplannedWork
        {
            get { return Model.IsUnplannedWork; }
            set { Model.IsUnplannedWork = value; }
        }

        /// <summary>
        ///  ЗАДАЧА из планирования: ссылка на соответствующую задачу в текущем плане (пусто, если в плане нет соответствующей).
        ///  ЗАДАЧА в плане: ссылка на задачу-потомка из планирования с ProjMS (если есть, иначе null).
        /// </summary>
        [IgnoreChildBind]
        public WorkViewModel LinkedPlannigWork
        {
            get
            {
                return _linkedPlannigWork;
            }
            // Mirrors both the object and its guid into the model and writes the back-link on the
            // counterpart.
            set
            {
                _linkedPlannigWork = value;
                Model.LinkedPlannigWork = _linkedPlannigWork?.Model;
                Model.LinkedPlannigWorkGuid = _linkedPlannigWork?.GuidId ?? Guid.Empty;
                if (value != null)
                {
                    value.ParentLinkedPlannigWork = this;
                }
            }
        }

        [IgnoreChildBind]
        public WorkViewModel ParentLinkedPlannigWork { get; set; }

        [IgnoreChildBind]
        public bool HasLinkedPlannigWork => LinkedPlannigWork != null;

        /// <returns>True, если задача связана с какой-либо другой</returns>
        [IgnoreChildBind]
        public bool IsLinkedPlannigWork => !HasLinkedPlannigWork && OuterTaskToPlanningId != null;

        [BoundProperty("PlanningSummaryTask", Column = "PlanningSummaryTask", Title_RU = "PlanningSummaryTask", Title = "PlanningSummaryTask", OnlyForDb = true)]
        public bool IsPlanningSummaryTask
        {
            get { return Model.IsPlanningSummaryTask; }
            set
            {
                Model.IsPlanningSummaryTask = value;
                OnPropertyChanged(nameof(IsPlanningSummaryTask));
            }
        }

        /// <summary>
        /// Reported hours. Both branches store the value and roll it up; only automatic calculation
        /// also derives the percent from it. ParentPlan must be set.
        /// </summary>
        [BoundProperty("RealEffort", Column = "RealEffort", Title_RU = "RealEffort", Title = "VolumeOfReportedWork",
                ReadOnlyPropertyName = "IsRealEffortReadOnly", MinimumWidth = "90", Align = "center", HeaderAlign = "center", IsNumeric = true,
                ActivityProperty = ActivityProperty.ActualWork)]
        public TimeSpan? RealEffort
        {
            get { return Model.RealEffort; }
            set
            {
                UndoRedoManager.UndoRedoManager.Instance().Push(
                    new UndoRedoOperation<TimeSpan?>(x => RealEffort = x), RealEffort);
                
                if (!ParentPlan.AutocalcRealEffortAndProgress && ParentPlan.TaskReportType == TaskReportType.RealHoursReport)
                {
                    Model.RealEffort = value;
                    if (IsChildTask)
                    {
                        ParentTask.UpdateRealEffortRecursively();
                    }
                }
                else
                {
                    Model.RealEffort = value;
                    if (IsChildTask)
                    {
                        ParentTask.UpdateRealEffortRecursively();
                    }
                    // The percent becomes RealEffort / Effort × 100, for example 6 h of 8 h gives
                    // 75.
                    if (ParentPlan.AutocalcRealEffortAndProgress) SetComplitePercentFromRealEffort();
                }
                UpdateRealCostRecursively();
                OnPropertyChanged(nameof(RealEffort));
                OnPropertyChanged(nameof(IsEffortOverloaded));
                OnPropertyChanged(nameof(EarnedValue));
            }
        }

        [IgnoreChildBind]
        public TaskStatus Status => Model.Status;

        /// <summary>
        /// With no outer planning id of its own, the task shows the status of its linked planning
        /// work, or 0 with none.
        /// </summary>
        [BoundProperty("PlanningStatus", Column = "PlanningStatus", Title_RU = "PlanningStatus", Title = "PlanningStatus", OnlyForDb = true)]
        public Elvedex.SYRELIN.Data.Models.Task.PlanningTaskStatus PlanningStatus
        {
            get
            {
                return !OuterTaskToPlanningId.HasValue ? LinkedPlannigWork?.PlanningStatus ?? 0 : Model.PlanningStatus;
            }
        }

        /// <summary>
        /// Re-wraps the plan's project id value as an Id; it is null when there is no plan or the
        /// project has no id.
        /// </summary>
        [BoundProperty("ParentProjectId", Column = "ParentProjectId", Title_RU = "ParentProjectId", Title = "ParentProjectId", OnlyForDb = true, IsReadOnly = true, ShowInColumnChooser = false)]
        public Id? ParentProjectId => (ParentPlan?.Project.Id != null) ? new Id(ParentPlan.Project.Id.Value.Value) : (Id?) null;

        /// <summary>
        /// The setter raises TimeChanged with the old values first, then recalculates the end with
        /// notifications, then announces Duration.
        /// </summary>
        [BoundProperty("Duration", Column = "Duration", Title_RU = "Duration", Title = "Duration",
            ReadOnlyFunc = "IsDurationReadOnly", MinimumWidth = "95", Align = "center", HeaderAlign = "center", ActivityProperty = ActivityProperty.Duration,
            OnlyForGantt = true)]
        public TimeSpan Duration
        {
            get { return Model.Duration; }
            set
            {
                if (Duration == value) return;

                var oldTime = Model.StartTime;
                var oldDuration = Duration;

                Model.Duration = value;
                TimeChanged?.Invoke(oldTime, oldDuration);

                UpdateEndTime();
                OnPropertyChanged(nameof(Duration));
            }
        }

        [BoundProperty("ShowCompletedWork", Column = "ShowCompletedWork", Title_RU = "ShowCompletedWork", Title = "ShowCompletedWork", IsNumeric = false, OnlyForDb = true)]
        public bool ShowCompletedWork => ParentPlan?.ShowCompletedWork ?? false;

        /// <summary>
        /// The progress-line date: StartTime when completed-work display is off, otherwise today
        /// clamped between start and end.
        /// </summary>
        [BoundProperty("CompletedWorkDate", Column = "Completed", Title_RU = "CompletedWorkDate", Title = "CompletedWorkDate",
            ReadOnlyPropertyName = "IsCompletionReadOnly", IsReadOnly = true, Align = "center", HeaderAlign = "center")]
        public DateTime CompletedWorkDate
        {
            get
            {
                if (!ShowCompletedWork) return StartTime;

                var dateTimeNow = DateTime.Today;
                var workEnd = EndTime;

                // For example, a task from Monday to Friday shows Wednesday on a Wednesday, and
                // Friday on the following Monday. The lower bound uses Model.StartTime, not the
                // StartTime getter.
                if (dateTimeNow >= workEnd)
                    return workEnd;
                if (dateTimeNow <= Model.StartTime)
                    return Model.StartTime;
                return dateTimeNow;
            }
        }

        /// <summary>
        /// The end is computed on demand and cached in _endTime.
        /// </summary>
        [BoundProperty("EndTime", Column = "Finish", Title_RU = "EndTime", Title = "EndTime",
            ReadOnlyFunc = "IsEndReadOnly", MinimumWidth = "95", HeaderAlign = "center", Align = "center", ActivityProperty = ActivityProperty.FinishImposed)]
        public DateTime EndTime
        {
            get
            {
                // MinValue means not computed. A task without a start keeps MinValue, because
                // UpdateEndTime returns early, so each read tries again.
                if (_endTime == DateTime.MinValue)
                {
                    UpdateEndTime();
                }
                return _endTime;
            }
        }

        [BoundProperty("FixState", Column = "FixState", Title_RU = "FixState", Title = "FixState", ShowInColumnChooser = false, OnlyForDb = true)]
        public WorkFixState FixState
        {
            get
            {
                return Model.FixState;
            }
            set
            {
                Model.FixState = value;
            }
        }

        [BoundProperty("GuidId", Column = "GuidId", Title_RU = "GuidId", Title = "GuidId", ShowInColumnChooser = false, OnlyForDb = true)]
        public Guid GuidId
        {
            get { return Model.GuidId; }
            set { Model.GuidId = value; }
        }

        [BoundProperty("Calendare", Column = "Calendare", Title_RU = "Calendare", Title = "Calendare", ShowInColumnChooser = false, OnlyForDb = true)]
        public WorkShedule Calendare
        {
            get { return Model.Calendare; }
            set { Model.Calendare = value; }
        }
        /// <summary>
        /// The setter takes the full notifying path of SetResource.
        /// </summary>
        [IgnoreChildBind]
        public Resource Resource
        {
            get { return Model.Resource; }
            set { SetResource(value, true); }
        }

        /// <summary>
        /// Without a resource, the comparison is against ResourceId.EmptyResource.
        /// </summary>
        public bool IsResourceDirty
            => _initialExecutorResourceId != ( Model.Resource?.ResourceId ?? ResourceId.EmptyResource );

        /// <summary>
        /// The notifying path recalculates end, cost and real cost with events and refreshes the
        /// Gantt label and the financial figures; the silent path recomputes the same values
        /// without raising anything.
        /// </summary>
        public void SetResource(Resource resource, bool raiseNotifications)
        {
            Model.Resource = resource;
            if (raiseNotifications)
            {
                OnPropertyChanged(nameof(Resource));
                OnPropertyChanged(nameof(ResourceName));
                UpdateResourceProperties();
                UpdateEndTime();
                UpdateCostRecursively(true);
                UpdateRealCostRecursively();
                RaiseNotificationsFinancialContour();
            }
            else
            {
                UpdateEndTime(false);
                UpdateCostRecursively(false);
                UpdateRealCostRecursively(false);
            }
        }

        [IgnoreChildBind]
        public string ResourceName
        {
            get { return Model.Resource != null ? Model.Resource.Name : string.Empty; }
        }

        /// <summary>
        /// The executor with schedule validation. A new resource, or its removal, is accepted only
        /// if the task's start and end still fit its calendar and the task's time constraints.
        /// </summary>
        [BoundProperty("ConstraintedResource", Column = "Resource", Title_RU = "Resource", Title = "Resource",
            ReadOnlyPropertyName = "IsResourceReadOnly", MinimumWidth = "123", Align = "center", HeaderAlign = "center",PublicName = "Executor")]
        public Resource ConstraintedResource
        {
            get
            {
                return Resource;
            }
            set
            {
                // An equal value, including null to null, returns before the rejection flag is
                // reset.
                if (Equals(Resource, value)) return;
                ResourceWasRejected = false;
                // A group resource on a handed-out task may be refused by
                // CheckAssignResourceIfTaskWasGiven, which shows its own warning.
                if (value != null && !CheckAssignResourceIfTaskWasGiven(value)) return;

                // Builds the candidate's schedule from the plan schedule and the candidate; a null
                // candidate gives the schedule without a resource.
                var testResourceSchedule = new WorkShedule { PlanShedule = Model.Calendare.PlanShedule, Resource = value }.Schedule;
                if (!IsParent)
                {
                    // The current start is first moved to the next working time of the current
                    // calendar, then must also be working time for the candidate.
                    var time = Model.Calendare.Schedule.ConvertToNextWorkingTime(StartTime);
                    if (!testResourceSchedule.IsWorkingTime(time))
                    {
                        ResourceWasRejected = true;
                        // When clearing, Resource cannot be null here, because a null value equal
                        // to a null Resource returned at the top.
                        MessageBox.Show(value != null ? String.Format(LocalizedResources.CannotAssignResourceByStartTime, value.Name) : String.Format(LocalizedResources.CannotUnassignResourceByStartTime, Resource.Name),
                            LocalizedResources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                // The allocation of the first existing assignment is reused, with 100 percent when
                // there is none.
                var percent = 100.0;
                if (PlanActivity.Assignments.Count > 0)
                {
                    percent = PlanActivity.Assignments[0].AllocationUnits;
                }
                ////next it checking assignment resources on created temp activity to avoid changing ui activity
                var tmpActivity = new SimplePlanActivity(PlanActivity.Model)
                {
                    Id = this.PlanActivity.Id,
                    Parent = this.PlanActivity.Parent,
                    PreferredStart = this.PreferredStartTime,
                    Start = this.StartTime,
                    Effort = this.RequiredEffort,
                    IsStartTimeBlockedForCorrection = this.IsStartTimeBlockedForCorrection,
                    IsEndTimeBlockedForCorrection = this.IsEndTimeBlockedForCorrection
                };
                if (value != null)
                {
                    var gr = new SimpleGanttResource
                    {
                        ResourceID = value.ResourceId.Serialize(),
                        ResourceName = value.Name,
                        Schedule = testResourceSchedule
                    };
                    tmpActivity.Assignments.Add(new ResourceAssignment(gr, percent));
                }
                if (!IsParent)
                {
                    // The throwaway activity recalculates duration and limits with the candidate
                    // assigned, and the resulting end on the candidate's schedule must stay inside
                    // MinEnd..MaxEnd.
                    tmpActivity.RecalcTimeConstraints(false);
                    var realEndTime = testResourceSchedule.GetEnd(StartTime, tmpActivity.Duration);

                    // With the end pinned, both limits are the current EndTime, so the candidate
                    // must give exactly the same end.
                    var tmpMinEnd = IsEndTimeBlockedForCorrection ? this.EndTime : tmpActivity.MinEnd;
                    var tmpMaxEnd = IsEndTimeBlockedForCorrection ? this.EndTime : tmpActivity.MaxEnd;
                    if (realEndTime < tmpMinEnd || realEndTime > tmpMaxEnd)
                    {
                        ResourceWasRejected = true;
                        MessageBox.Show((value != null)
                        ? String.Format(LocalizedResources.CannotAssignResourceByEffort, value.Name)
                        : String.Format(LocalizedResources.CannotUnassignResourceByEffort, Resource.Name),
                            LocalizedResources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
                // Only after every check passes are the real activity's assignments replaced with
                // copies of the temporary ones.
                PlanActivity.Assignments.Clear();

                foreach (var assignment in tmpActivity.Assignments)
                {
                    PlanActivity.Assignments.Add(new ResourceAssignment(assignment.Resource, assignment.AllocationUnits));
                }
                if (value == null)
                {
                    // Clearing the executor returns the fix state to the default, fixed usage percent.
                    Model.FixState = WorkFixState.FixUsagePercent;
                }
                OnPropertyChanged(nameof(ConstraintedResource));
            }
        }

        /// <summary>
        /// Reset at each attempt and set when a check rejects the candidate, so callers can see
        /// whether the last assignment was refused.
        /// </summary>
        public bool ResourceWasRejected { get; private set; }

        [BoundProperty("IniciatorName", Column = "Iniciator", Title_RU = "Iniciator", Title = "Iniciator",
            ReadOnlyFunc = "IsInitiatorReadOnly", MinimumWidth = "124", Align = "center", HeaderAlign = "center")]
        public string IniciatorName
        {
            get { return Model.Iniciator != null ? Model.Iniciator.Name : string.Empty; }
        }

        [IgnoreChildBind]
        public ObservableCollection<CustomFieldViewModel> CustomFields
        {
            get { return _customFields; }
            private set
            {
                _customFields = value;
                OnPropertyChanged(nameof(CustomFields));
            }
        }

        public Dictionary<string, CustomFieldViewModel> CustomFieldsDictionary
        {
            get { return _customFieldsDictionary; }
            set
            {
                _customFieldsDictionary = value;
                OnPropertyChanged(nameof(CustomFieldsDictionary));
            }
        }

        /// <summary>
        /// MinValue hides the real start on the chart when progress display is off or the task has
        /// no plan.
        /// </summary>
        [BoundProperty("RealStart", Column = "RealStart", Title_RU = "RealStart", Title = "RealStart", Align = "center", HeaderAlign = "center", ActivityProperty = ActivityProperty.RealStart)]
        public DateTime RealStart
        {
            get { return ParentPlan?.ShowProgress == true ? RealStartTime ?? DateTime.MinValue : DateTime.MinValue; }
        }

        /// <summary>
        /// Shown also when there is no plan, since only an explicit false hides it. An unfinished
        /// task ends at the current time; a finished one gets its real end adjusted against the
        /// planned EndTime.
        /// </summary>
        [BoundProperty("RealEnd", Column = "RealEnd", Title_RU = "RealEnd", Title = "RealEnd", Align = "center", HeaderAlign = "center", ActivityProperty = ActivityProperty.RealFinish)]
        public DateTime RealEnd
        {
            get
            {
                return ParentPlan?.ShowProgress != false
                    ? (RealEndTime != null ? EndTime.GetAdjustedEndTime(RealEndTime.Value) : DateTime.Now)
                    : DateTime.MinValue;
            }
        }



        /// <summary>
        /// Uses the displayed name, including any subplan addition.
        /// </summary>
        string INamed.Name
        {
            get { return TaskName; }
        }

        #endregion

        #endregion


        #region Methods

        /// <summary>
        /// The task itself is not included. For A with children B (which has child C) and D,
        /// enumerating A gives B, C, D.
        /// </summary>
        public IEnumerable<WorkViewModel> GetHierarchyAsPlainList()
        {
            // Yields each child followed by its own descendants, at every depth.
            if (ChildTasks == null) yield break;
            foreach (var item in ChildTasks.SelectMany(x => new[] { x }.Concat(x.GetHierarchyAsPlainList())))
            {
                yield return item;
            }
        }

        /// <summary>
        /// Re-announces the baseline properties and asks the Gantt activity to redraw its planned
        /// start and end.
        /// </summary>
        public void UpdateBaselineProperties()
        {
            OnPropertyChanged(nameof(SelectedBaseline));
            OnPropertyChanged(nameof(IsEnabledBaseline));
            OnPropertyChanged(nameof(BaseStartTime));
            OnPropertyChanged(nameof(BaseEndTime));
            PlanActivity?.OnAttributeChanged("StartPlanned");
            PlanActivity?.OnAttributeChanged("EndPlanned");
        }

        /// <summary>
        /// These helpers only forward attribute names to the bound activity and do nothing when it
        /// is unbound.
        /// </summary>
        public void UpdateShowProgressProperties()
        {
            PlanActivity?.OnAttributeChanged("RealStart");
            PlanActivity?.OnAttributeChanged("RealEnd");
        }

        public void UpdateWorkPercentProperties()
        {
            PlanActivity?.OnAttributeChanged("ComplitePercent");
        }

        public void UpdateResourceProperties()
        {
            PlanActivity?.OnAttributeChanged("ResourceName");
        }

        public void UpdateCostProperties()
        {
            PlanActivity?.OnAttributeChanged("PlannedCost");
            PlanActivity?.OnAttributeChanged("Budget");
        }

        public void UpdateCompletionWorkDateProperties()
        {
            PlanActivity?.OnAttributeChanged("Start");
            PlanActivity?.OnAttributeChanged("End");
            PlanActivity?.OnAttributeChanged("CompletedWorkDate");
        }

        /// <summary>
        /// Writes only the model: there is no undo, notification or end recalculation, and an
        /// earlier preferred start can still be what the getter reports.
        /// </summary>
        public void SetStartTime(DateTime time)
        {
            Model.StartTime = time;
        }

        /// <summary>
        /// Gets the task's journal. Without an outer id, or when the fetch returns nothing, the
        /// result is null.
        /// </summary>
        public static async Task<TaskJournal> GetTaskJournalModelAsync(WorkViewModel work, ITaskJournalDataSource taskJournalDataSource)
        {
            try
            {
                var taskId = work.GetOuterTaskId();
                if (taskId == null || taskId == Id.Empty)
                {
                    return null;
                }

                TaskJournal model;
                // Lookup order: the journal already on the view model (returned as the same
                // instance), then a clone of the one cached on TaskInfo, then a fetch cancelled
                // when navigation closes.
                if (work.TaskJournal == null)
                {
                    if (work.TaskInfo.TaskJournal == null)
                    {
                        model = await taskJournalDataSource.GetTaskJournalAsync(taskId.Value, NavigationManager.GetOnCloseCancellationToken());
                        if (model == null) return null;
                        // The fetched journal is returned and a clone is cached on TaskInfo, so
                        // the caller's edits do not touch the cache.
                        work.TaskInfo.TaskJournal = model.Clone() as TaskJournal;
                    }
                    else
                    {
                        model = work.TaskInfo.TaskJournal.Clone() as TaskJournal;
                    }
                }
                else
                {
                    model = work.TaskJournal;
                }
                return model;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Real effort comes from the real dates, with undo pushing off for the whole method,
        /// including the early return.
        /// </summary>
        public void SetRealEffortFromRealTimes()
        {
            try
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;

                // Summary tasks and handed-out or planning tasks keep their reported effort.
                if (IsParent || TaskWasGiven || TaskWasGivenToPlanning) return;

                // Both dates give the calendar working time between them. An end alone is measured
                // from the planned start, and no dates give zero; a start alone leaves the value
                // unchanged. Each assignment goes through the RealEffort setter, so roll-up and
                // percent derivation follow.
                if (RealStartTime != null && RealEndTime != null)
                {
                    RealEffort = Calendare.GetWorkEffortByTimes(RealStartTime.Value, RealEndTime.Value);
                }
                else if (RealStartTime == null && RealEndTime != null)
                {
                    RealEffort = Calendare.GetWorkEffortByTimes(StartTime, RealEndTime.Value);
                }
                else if (RealStartTime == null && RealEndTime == null)
                {
                    RealEffort = TimeSpan.Zero;
                }
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        /// <summary>
        /// Parses the comma-separated entries into TaskDependency, removes every entry for that
        /// predecessor and rejoins the rest through the setter, which records one undo step. For
        /// example, entries for predecessors 3 and 5 minus 3 leave only 5's. An empty string
        /// changes nothing.
        /// </summary>
        public void RemovePredecessor(int predecessorId)
        {
            if (!string.IsNullOrEmpty(PredecessorIndices))
            {
                var dParsed = PredecessorIndices.Split(",").Select(p => new TaskDependency(p)).ToList();
                dParsed.RemoveAll(d => d.PredecessorIndex == predecessorId);
                PredecessorIndices = string.Join(",", dParsed.Select(d => d.ToString()));

                // A set preferred start becomes the actual start again once the dependency is
                // gone.
                if (PreferredStartTime != DateTime.MinValue)
                {
                    StartTime = PreferredStartTime;
                }
            }
        }

        public override string ToString()
        {
            return
                $"DisplayName: {TaskName}; IL: {IndentLevel}; SO: {SortOrder}; SD: {StartTime}; EFT: {RequiredEffort}; RES: {PredecessorIndices}; ID: {TaskID}";
        }

        /// <summary>
        /// Both handler sets are detached while _planActivity is still set, because the
        /// activity-side unsubscribe does nothing once the field is null.
        /// </summary>
        public void Dispose()
        {
            DisposeBoundLink();

            // The executor's calendar cache is cleared before the references are dropped.
            Resource?.Calendar?.ClearCache();
            _parentPlan = null;
            _activity = null;
            _planActivity = null;
        }

        /// <summary>
        /// The handed-out task id wins over the planning id.
        /// </summary>
        public Id? GetOuterTaskId()
        {
            return OuterTaskId ?? OuterTaskToPlanningId;
        }

        public bool HasOuterTaskId => (OuterTaskId ?? OuterTaskToPlanningId) != null;

        #endregion

        #region Internal functions

        #region Rights
        /// <summary>
        /// Write access means exactly ReadWrite as the effective level.
        /// </summary>
        public bool CanModifiedBy(ResourceId userId)
        {
            return HasAccessLevelFor(userId, AccessLevel.ReadWrite);
        }

        /// <summary>
        /// Decomposing is allowed with ReadDecompose or ReadWrite, and never for unplanned work.
        /// </summary>
        public bool CanDecomposedBy(ResourceId userId)
        {
            return !IsUnplannedWork && HasAccessLevelFor(userId, AccessLevel.ReadDecompose, AccessLevel.ReadWrite);
        }

        /// <summary>
        /// An explicit right on the task decides alone: access is granted when its effective level
        /// is one of those asked for.
        /// </summary>
        private bool HasAccessLevelFor(ResourceId userId, params AccessLevel[] accessLevels)
        {
            // A zero id stands for the current user.
            if (userId.Value == 0) userId = CurrentUserId;

            var userRight = UserRightsExtension.GetUserRightForResource(this.UserRights, userId);
            // Without an explicit right, the fallbacks apply in order: project activities are
            // denied, the initiator is granted, and the linked planning work's executor is granted
            // only when ReadDecompose is asked for. Otherwise the parent task decides with the
            // same levels, then the plan.
            if (userRight == null || userRight.Access == null)
            {
                if (IsProjectActivity)
                {
                    return false;
                }

                if (Iniciator?.ResourceId == userId)
                {
                    return true;
                }

                if (LinkedPlannigWork?.TaskInfo?.ResourceId == userId)
                {
                    return accessLevels.Contains(AccessLevel.ReadDecompose);
                }
                if (ParentTask != null && !ParentTask.IsProjectActivity)
                {
                    return ParentTask.HasAccessLevelFor(userId, accessLevels);
                }
                // The plan fallback always uses the plan's write check, whatever levels were asked
                // for, and a task with no plan is denied.
                return ParentPlan != null && ParentPlan.CanModifiedBy(userId);

            }

            // For example, a user whose right resolves to ReadDecompose passes CanDecomposedBy but
            // fails CanModifiedBy.
            var realAccess = userRight.GetRealAccess();
            return accessLevels.Any(accessLevel => accessLevel == realAccess);
        }

        /// <summary>
        /// The effective level shown for the current user.
        /// </summary>
        public AccessLevel RealAccessLevel
        {
            get
            {
                var userRight = UserRightsExtension.GetUserRightForResource(this.UserRights, CurrentUserId);
                if (userRight != null && userRight.Access != null)
                {
                    // An explicit write or decompose right is lowered to what CanBeModified and
                    // CanBeDecomposed allow, which also weigh the model lock and handed-out state.
                    if (userRight.GetRealAccess() == AccessLevel.ReadWrite || userRight.GetRealAccess() == AccessLevel.ReadDecompose)
                    {
                        if (!CanBeModified)
                        {
                            if (!CanBeDecomposed)
                            {
                                return AccessLevel.Read;
                            }
                            return AccessLevel.ReadDecompose;
                        }
                        return AccessLevel.ReadWrite;
                    }
                    return userRight.GetRealAccess();

                }
                // This fallback compares the linked planning work's Resource, while
                // HasAccessLevelFor compares its TaskInfo resource id.
                if (HasLinkedPlannigWork && LinkedPlannigWork.Resource.ResourceId == CurrentUserId)
                {
                    return AccessLevel.ReadDecompose;
                }
                if (Iniciator?.ResourceId == CurrentUserId)
                {
                    return AccessLevel.ReadWrite;
                }
                if (ParentTask != null && !ParentTask.IsProjectActivity)
                {
                    return ParentTask.RealAccessLevel;
                }
                // Without a plan, the level defaults to ReadWrite.
                return ParentPlan?.RealAccessLevel ?? AccessLevel.ReadWrite;
            }
        }

        public void UpdateRealAccessLevel()
        {
            OnPropertyChanged(nameof(RealAccessLevel));
        }

        #endregion //Rights

        #region Update

        /// <summary>
        /// Recomputes the percent here, then on each ancestor up to the root.
        /// </summary>
        public void UpdateComplitePercentRecursively()
        {
            UpdateComplitePercent();

            if (IsChildTask)
            {
                ParentTask.UpdateComplitePercentRecursively();
            }
        }

        /// <summary>
        /// Announces this task's effort. A parent that is not itself one of the plan's TaskItems
        /// then re-sums its children's efforts.
        /// </summary>
        public void UpdateEffortRecursively()
        {
            UpdateEffort();
            if (!(ParentTask is null) && ParentPlan.TaskItems.Contains(ParentTask) == false)
            {
                ParentTask.SetEffortAsRootTask();
            }
        }

        /// <summary>
        /// Only announces; the stored value is not recomputed.
        /// </summary>
        public void UpdateEffort()
        {
            if (_checkVisitedMode && _isVisited) return;
            OnPropertyChanged(nameof(Effort));
        }

        /// <summary>
        /// Sums the efforts of the model children whose ParentTask is this model and writes
        /// Model.Effort directly, bypassing the Effort setter, so no cost update, report handling
        /// or undo follows.
        /// </summary>
        private void SetEffortAsRootTask()
        {
            Model.Effort = Model.ChildTasks.Where(x => x.ParentTask == Model).Select(y => y.Effort).Sum();
            OnPropertyChanged(nameof(Effort));
            OnPropertyChanged(nameof(RequiredEffort));
        }

        /// <summary>
        /// Summary tasks take the weighted child percent. A leaf with zero effort becomes 100 only
        /// once it has a real end. Auto-calculated percent reporting derives RealEffort / Effort ×
        /// 100, with 0 when nothing is reported. Other modes leave the value unchanged.
        /// </summary>
        public void UpdateComplitePercent()
        {
            if (_checkVisitedMode && _isVisited) return;

            if (IsParent)
            {
                SetComplitePercentAsParentTask();
            }
            else
            {
                if (Model.Effort == 0)
                {
                    if (RealEndTime != null)
                    {
                        Model.ComplitePercent = 100;
                        OnPropertyChanged(nameof(RealEndTime));
                        OnPropertyChanged(nameof(ComplitePercent));
                    }
                }
                else if (ParentPlan.TaskReportType == TaskReportType.PercentReport && ParentPlan.AutocalcRealEffortAndProgress)
                {
                    // For example, 6 h reported of 8 h planned gives 75.
                    Model.ComplitePercent = RealEffort?.TotalHours / Effort * 100 ?? 0;
                    OnPropertyChanged(nameof(RealEndTime));
                    OnPropertyChanged(nameof(ComplitePercent));
                }
            }
            // The earned-value figures are re-announced in every case, because the percent feeds
            // EarnedValue.
            OnPropertyChanged(nameof(EarnedValue));
            OnPropertyChanged(nameof(ScheduleVariance));
            OnPropertyChanged(nameof(SchedulePerformanceIndex));
            OnPropertyChanged(nameof(CostVariance));
            OnPropertyChanged(nameof(CostPerformanceIndex));
        }

        /// <summary>
        /// A summary task's real start is the earliest real start among its children, or null when
        /// none has started; for example, child starts on day 3, none and day 1 give day 1. A leaf
        /// only re-announces its own value.
        /// </summary>
        private void UpdateRealStartTime()
        {
            if (_checkVisitedMode && _isVisited) return;

            if (IsParent)
            {
                var childRealStarts = ChildTasks.Where(t => t.RealStartTime != null).ToList();
                Model.RealStartTime = childRealStarts.Any() ? childRealStarts.Min(t => t.RealStartTime) : null;
            }
            OnPropertyChanged(nameof(RealStartTime));
        }

        public void UpdateRealStartTimeRecursively()
        {
            if (_checkVisitedMode && _isVisited) return;

            UpdateRealStartTime();

            if (IsChildTask)
            {
                ParentTask.UpdateRealStartTimeRecursively();
            }
        }

        /// <summary>
        /// A summary task gets the latest child real end only when every child has finished. A task
        /// with no children gets null, since All is true and Max is null for an empty sequence.
        /// </summary>
        private void UpdateRealEndTime()
        {
            if (_checkVisitedMode && _isVisited) return;

            if (IsParent)
            {
                Model.RealEndTime = ChildTasks.All(t => t.RealEndTime != null) ? ChildTasks.Max(t => t.RealEndTime) : null;
            }

            OnPropertyChanged(nameof(RealEndTime));
        }

        public void UpdatetRealEndTimeRecursively()
        {
            if (_checkVisitedMode && _isVisited) return;

            UpdateRealEndTime();

            if (IsChildTask)
            {
                ParentTask.UpdatetRealEndTimeRecursively();
            }
        }

        /// <summary>
        /// The percent is weighted by each child's cumulative effort. For example, 50 percent of 10
        /// h and 100 percent of 30 h give 3500 / 40 = 87.5. Zero total effort gives 0, and the
        /// result is capped at 100.
        /// </summary>
        private static double CalculateSummaryTaskCompletePercent(WorkViewModel task)
        {
            var complitePercentSum = 0.0;
            var divider = 0.0;

            foreach (var childTask in task.ChildTasks)
            {
                complitePercentSum += childTask.ComplitePercent * childTask.CumulativeEffort.TotalHours;
                divider += childTask.CumulativeEffort.TotalHours;
            }

            var percent = divider > 0 ? complitePercentSum / divider : 0;
            return percent <= 100 ? percent : 100d;
        }

        /// <summary>
        /// A summary task with zero own effort gets 0 without looking at its children.
        /// </summary>
        private void SetComplitePercentAsParentTask()
        {
            var oldProgress = Math.Abs(Effort) < 0.0001 ? 0 : CalculateSummaryTaskCompletePercent(this);

            //Prevent update on small float change
            if (Math.Abs(Model.ComplitePercent - oldProgress) > 0.001)
            {
                Model.ComplitePercent = oldProgress;
                OnPropertyChanged(nameof(ComplitePercent));
            }
            // A top-level task also refreshes the plan's percent, even when its own value did not
            // change.
            if (IndentLevel == 0 && ParentPlan != null)
            {
                ParentPlan.UpdateComplitePercent();
            }
        }

        /// <summary>
        /// The result is cached in _endTime, and with raiseNotifications set, EndTime,
        /// CompletedWorkDate and PlannedValue are announced.
        /// </summary>
        public void UpdateEndTime(bool raiseNotifications = true)
        {
            // No start means no end can be computed, so the cache stays as it is.
            if (StartTime == DateTime.MinValue) return;

            DateTime endTime;
            // An unpinned summary task ends at its latest child's end, each child computing its
            // own lazily; Max throws on an empty child list.
            if (IsParent && !IsEndTimeBlockedForCorrection)
            {
                endTime = ChildTasks.Select(c => c.EndTime).Max();
            }
            else
            {
                // Leaves and pinned summary tasks add the duration, rounded to whole seconds, to
                // the start on the task's calendar; zero duration ends at the start.
                endTime = Duration == TimeSpan.Zero
                   ? StartTime
                   : Calendare.Schedule.GetEnd(StartTime, Duration.RoundToSeconds());
            }

            // An unchanged end raises nothing.
            if (_endTime == endTime) return;
            _endTime = endTime;

            // A computed MinValue is stored but never announced.
            if (_endTime == DateTime.MinValue) return;

            if (raiseNotifications)
            {
                OnPropertyChanged(nameof(EndTime));
                OnPropertyChanged(nameof(CompletedWorkDate));
                OnPropertyChanged(nameof(PlannedValue));
            }
        }

        /// <summary>
        /// Returns a freshly computed end without raising notifications.
        /// </summary>
        public DateTime GetRecalculatedEndTime()
        {
            UpdateEndTime(false);
            return _endTime;
        }

        public void OnPredecessorChanged()
        {
            OnPropertyChanged(nameof(PredecessorIndices));
        }

        /// <summary>
        /// A summary task gets the sum of its children's reported hours; null children count as
        /// none, and the result is zero rather than null.
        /// </summary>
        public void UpdateRealEffort()
        {
            if (_checkVisitedMode && _isVisited) return;

            if (IsParent)
            {
                var childRealEfforts = ChildTasks.Where(t => t.RealEffort != null);
                Model.RealEffort = TimeSpan.FromHours(childRealEfforts.Sum(t => t.RealEffort.Value.TotalHours));
            }
            else
            {
                // An unfinished leaf in auto-calculated real-hours mode reports planned × percent,
                // for example 40 h × 25 percent = 10 h. Any other leaf keeps its value.
                if (!IsUnplannedWork && ParentPlan?.TaskReportType == TaskReportType.RealHoursReport)
                {
                    if (RealEndTime == null && ParentPlan.AutocalcRealEffortAndProgress)
                    {
                        Model.RealEffort = TimeSpan.FromHours(Effort * ComplitePercent / 100);
                    }
                }
            }
            OnPropertyChanged(nameof(RealEffort));
        }

        /// <summary>
        /// Always overwrites the reported hours from the percent, then rolls up to the ancestors.
        /// </summary>
        private void SetRealEffortFromComplitePercent()
        {
            Model.RealEffort = TimeSpan.FromHours(Effort * ComplitePercent / 100);
            if (IsChildTask)
            {
                ParentTask.UpdateRealEffortRecursively();
            }
            OnPropertyChanged(nameof(RealEffort));
        }

        /// <summary>
        /// Written straight to the model, so no undo and no percent roll-up happen. Zero or missing
        /// effort gives 0, and the result is not capped, so 10 h of 8 h reads 125.
        /// </summary>
        private void SetComplitePercentFromRealEffort()
        {
            if (RealEffort == null || Math.Abs(Effort) < 0.0001)
            {
                Model.ComplitePercent = 0;
            }
            else
            {
                Model.ComplitePercent = RealEffort.Value.TotalHours / Effort * 100;
            }
            OnPropertyChanged(nameof(ComplitePercent));
        }

        /// <summary>
        /// Undo pushing is off, so this stamp becomes part of the caller's percent undo entry,
        /// which already captured the old real start.
        /// </summary>
        private void SetRealStartTimeFromComplitePercent()
        {
            UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
            try
            {
                // Only the first positive progress on a task without a real start stamps one, and
                // it stamps today's date at midnight.
                if (!(ComplitePercent > 0) || RealStartTime != null) return;
                RealStartTime = DateTime.Today;
                OnPropertyChanged(nameof(RealStartTime));
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        public void UpdateRealEffortRecursively()
        {
            UpdateRealEffort();

            if (IsChildTask)
            {
                ParentTask.UpdateRealEffortRecursively();
            }
        }

        /// <summary>
        /// Recomputes the planned cost.
        /// </summary>
        public void UpdateCost(bool raiseNotifications = true, bool fromParentRecursive = false)
        {
            if (_checkVisitedMode && _isVisited) return;

            if (IsParent)
            {
                // Coming up from a child, the children are already current, so only the sum is
                // taken; otherwise every child, and through them the whole subtree, is first
                // recomputed silently.
                if (!fromParentRecursive)
                {
                    foreach (var childTask in ChildTasks)
                    {
                        childTask.UpdateCost(false, false);
                    }
                }
                SetCost(ChildTasks.Sum(childTask => childTask.Cost), raiseNotifications);
            }
            else if (Resource != null)
            {
                // A leaf's cost is rate × Effort, for example 50 × 8 h = 400.
                SetCost(GetWageRateByResource(Resource) * Effort, raiseNotifications);
            }
            else if (!string.IsNullOrEmpty(Resources))
            {
                // Without Resource, the executor is resolved from the assignment text against the
                // whole resource tree; an unresolved one costs 0.
                var oldRes = Model.GetResource(ResourceCache.AllResourcesTree.ResourcesTreeToList());
                SetCost(oldRes == null ? 0 : GetWageRateByResource(oldRes) * Effort, raiseNotifications);
            }
            else
            {
                SetCost(0, raiseNotifications);
            }
        }

        /// <summary>
        /// A custom wage rate set for the resource in the plan's calendar wins over the resource's
        /// own rate. ParentPlan must be set.
        /// </summary>
        private double GetWageRateByResource(Resource resource)
        {
            var resourcePlanShedule = ParentPlan.Calendar.GetResoursePlanSchedule(resource);
            return resourcePlanShedule != null && resourcePlanShedule.IsCustomWageRate ? resourcePlanShedule.WageRate : resource.WageRate;
        }

        /// <summary>
        /// Same walk as UpdateCost, using reported hours; the notifications are raised for summary
        /// and leaf tasks alike.
        /// </summary>
        public void UpdateRealCost(bool raiseNotifications = true, bool fromParentRecursive = false)
        {
            if (_checkVisitedMode && _isVisited) return;

            if (IsParent)
            {
                if (!fromParentRecursive)
                {
                    foreach (var childTask in ChildTasks)
                    {
                        childTask.UpdateRealCost(false, false);
                    }
                }
                RealCost = ChildTasks.Sum(childTask => childTask.RealCost);
            }
            else if (Resource != null)
            {
                // A leaf with no reported hours keeps its previous real cost.
                if (RealEffort.HasValue)
                {
                    RealCost = GetWageRateByResource(Resource) * RealEffort.Value.TotalHours;
                }
            }
            else if (!string.IsNullOrEmpty(Resources))
            {
                var oldRes = Model.GetResource(ResourceCache.AllResourcesTree.ResourcesTreeToList());
                if (RealEffort.HasValue)
                {
                    RealCost = oldRes == null ? 0 : GetWageRateByResource(oldRes) * RealEffort.Value.TotalHours;
                }
            }
            else
            {
                RealCost = 0;
            }

            if (raiseNotifications)
            {
                OnPropertyChanged(nameof(RealExpenditure));
                OnPropertyChanged(nameof(RealCost));
            }
        }

        /// <summary>
        /// A summary task's manual cost is overwritten with its children's sum, while a leaf only
        /// re-announces; RealManualCost below works the same way.
        /// </summary>
        public void UpdateManualCost()
        {
            if (_checkVisitedMode && _isVisited) return;

            if (IsParent)
            {
                Model.ManualCost = ChildTasks.Sum(childTask => childTask.ManualCost);
            }
            OnPropertyChanged(nameof(Budget));
            OnPropertyChanged(nameof(ManualCost));
        }

        public void UpdateRealManualCost()
        {
            if (_checkVisitedMode && _isVisited) return;

            if (IsParent)
            {
                Model.RealManualCost = ChildTasks.Sum(childTask => childTask.RealManualCost);
            }
            OnPropertyChanged(nameof(RealExpenditure));
            OnPropertyChanged(nameof(RealManualCost));
        }

        /// <summary>
        /// Switches on the static visited mode, so every task reached in this pass is updated once.
        /// Because the parent call is nested, the innermost call switches the mode off before the
        /// outer ones return.
        /// </summary>
        public void UpdateAllRecursively()
        {
            _checkVisitedMode = true;
            UpdateAll();
            _checkVisitedMode = false;
        }

        /// <summary>
        /// Refreshes every rolled-up value of this task in a fixed order.
        /// </summary>
        private void UpdateAll()
        {
            if (_checkVisitedMode && _isVisited) return;

            OnPropertyChanged(nameof(IsParent));
            UpdateEffort();
            UpdateCost();
            UpdateRealCost();
            UpdateManualCost();
            UpdateRealManualCost();
            UpdateRealStartTime();
            UpdateRealEndTime();
            UpdateComplitePercent();
            UpdateRealEffort();

            // The visited mark is set before climbing, so a task reached again in the same pass is
            // skipped.
            if (_checkVisitedMode)
            {
                _isVisited = true;
            }

            // Climbing last means each parent sums children that are already up to date.
            if (IsChildTask)
            {
                ParentTask.UpdateAllRecursively();
            }
        }

        /// <summary>
        /// The first call recomputes this task, including its subtree if it is a summary; the
        /// ancestors are then called with fromParentRecursive, so they only re-sum. For example, a
        /// leaf's effort change updates the leaf, its parent and its grandparent.
        /// </summary>
        public void UpdateCostRecursively(bool raiseNotifications, bool fromParentRecursive = false)
        {
            UpdateCost(raiseNotifications, fromParentRecursive);

            if (IsChildTask)
            {
                ParentTask.UpdateCostRecursively(raiseNotifications, true);
            }
        }

        public void UpdateRealCostRecursively(bool raiseNotifications = true, bool fromParentRecursive = false)
        {
            UpdateRealCost(raiseNotifications, fromParentRecursive);

            if (IsChildTask)
            {
                ParentTask.UpdateRealCostRecursively(raiseNotifications, true);
            }
        }

        public void UpdateManualCostRecursively()
        {
            UpdateManualCost();

            if (IsChildTask)
            {
                ParentTask.UpdateManualCostRecursively();
            }
        }

        public void UpdateRealManualCostRecursively()
        {
            UpdateRealManualCost();

            if (IsChildTask)
            {
                ParentTask.UpdateRealManualCostRecursively();
            }
        }

        #endregion

        #region Documents

        /// <summary>
        /// Sends the attachment differences between the task and its outer task's TaskInfo through
        /// the service, one awaited call at a time. A task with no outer id does nothing.
        /// </summary>
        public async Task UpdateDataSourceAttachmentsAsync(IAttachDocumentService attachDocumentService)
        {
            if (AttachedDocuments == null) return;

            var taskId = OuterTaskId ?? OuterTaskToPlanningId ?? Id.Empty;
            if (taskId == Id.Empty) return;

            // Documents on the task but not on TaskInfo are added, matched with
            // AttachedDocument.Comparer.
            var newDocs = AttachedDocuments.Except(TaskInfo.AttachedDocuments ?? new List<AttachedDocument>(), AttachedDocument.Comparer).ToList();
            foreach (var doc in newDocs)
            {
                await attachDocumentService.AddAttachedDocumentAsync(taskId, doc.Id);
            }

            // Documents on TaskInfo but not on the task are deleted, except the one whose id
            // equals the project id. TaskInfo's own list is not updated here.
            var oldDocs = new List<AttachedDocument>();
            if (TaskInfo.AttachedDocuments != null)
            {
                oldDocs.AddRange(
                    TaskInfo.AttachedDocuments.Where(doc => doc.Id != ParentProjectId)
                    .Except(AttachedDocuments, AttachedDocument.Comparer));
                foreach (var doc in oldDocs)
                {
                    await attachDocumentService.DeleteAttachedDocumentAsync(taskId, doc.Id);
                }
            }

            OnPropertyChanged(nameof(HasAttachedDocuments));
        }

        /// <summary>
        /// Merges the task's and the TaskInfo's documents by id, leaving out the project-id
        /// document.
        /// </summary>
        public void CombineWorkAndTaskAttachments()
        {
            var workDocs = AttachedDocuments;
            var taskDocs = TaskInfo.AttachedDocuments;
            var dictionary = new Dictionary<Id, AttachedDocument>();
            if (taskDocs != null)
            {
                // TaskInfo's documents go in first, so on a duplicate id its instance is kept.
                foreach (var doc in taskDocs.Where(doc => doc.Id != ParentProjectId).Where(doc => !dictionary.ContainsKey(doc.Id)))
                    dictionary.Add(doc.Id, doc);
            }

            if (workDocs != null)
            {
                foreach (var doc in workDocs.Where(doc => doc.Id != ParentProjectId).Where(doc => !dictionary.ContainsKey(doc.Id)))
                    dictionary.Add(doc.Id, doc);
            }

            // An empty merge stores null, so HasAttachedDocuments reads false. The order follows
            // dictionary enumeration.
            AttachedDocuments = dictionary.Count > 0 ? dictionary.Values.ToList() : null;
        }

        #endregion

        #region AssignVerification

        /// <summary>
        /// Returns false, with a warning, when a group cannot be the executor of a handed-out task.
        /// </summary>
        public bool CheckAssignResourceIfTaskWasGiven(Resource resource)
        {
            string message;
            // Summary tasks, non-group resources and tasks not handed out pass. The resource must
            // be non-null, since IsGroup is read first.
            if (IsParent || resource.IsGroup == false || (!OuterTaskId.HasValue && !OuterTaskToPlanningId.HasValue)) return true;

            switch (resource.ResourceRole)
            {
                case ResourceRole.Department:
                    // A department is accepted only when it has a chief; companies and positions
                    // are refused, and any other role passes.
                    if (resource.ChiefId != null) return true;
                    message = String.Format(LocalizedResources.CannotAssignDepartmentWithoutChiefAsExecutor, resource.Name);
                    break;
                case ResourceRole.GroupCompany:
                    message = String.Format(LocalizedResources.CannotAssignCompanyAsExecutor, resource.Name);
                    break;
                case ResourceRole.Position:
                    message = String.Format(LocalizedResources.CannotAssignPostAsExecutor, resource.Name);
                    break;
                default:
                    return true;
            }

            ResourceWasRejected = true;
            MessageBox.Show(message, LocalizedResources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);

            return false;
        }

        #endregion

        #region Linked tasks updation

        /// <summary>
        /// The successors that would be pushed if this task started at movingDate, following
        /// chains: each successor is tested again from its own new end. A task reached along
        /// several paths can appear more than once.
        /// </summary>
        public IEnumerable<WorkViewModel> GetCriticalMovingWorks(DateTime movingDate)
        {
            return GetAllSuccessors().SelectMany(successor => GetCriticalMovingSuccessors(successor, movingDate));
        }

        /// <summary>
        /// Like GetCriticalMovingWorks, but each chain stops at its first blocked successor and
        /// only those blocked tasks are returned.
        /// </summary>
        public IEnumerable<WorkViewModel> GetCriticalMovingBlockedWorks(DateTime movingDate)
        {
            return GetAllSuccessors().SelectMany(successor => GetCriticalMovingBlockedSuccessors(successor, movingDate));
        }

        /// <summary>
        /// ParentPlan must be set, since the plan's TaskItems are searched.
        /// </summary>
        private IEnumerable<WorkViewModel> GetAllSuccessors()
        {
            // Successors are tasks that list this TaskID among their Predecessors.
            var successors = ParentPlan.TaskItems.Where(work => work.Predecessors.Contains(TaskID)).ToList();

            var allSuccessors = new List<WorkViewModel>(successors);
            // add child works of the successor summary tasks
            allSuccessors.AddRange(successors.Where(work => work.IsParent).SelectMany(work => work.ChildTasks));

            // Successors of ancestors also follow this task, climbing until a project-activity
            // parent.
            if (IsChildTask && !ParentTask.IsProjectActivity)
            {
                allSuccessors.AddRange(ParentTask.GetAllSuccessors());
            }

            return allSuccessors;
        }

        /// <summary>
        /// A successor is affected only when the new end falls after its current start; it is then
        /// moved to start at that end.
        /// </summary>
        private IEnumerable<WorkViewModel> GetCriticalMovingSuccessors(WorkViewModel successor, DateTime movingDate)
        {
            var result = new List<WorkViewModel>();
            var earlyEndTime = GetNewEndTimeAfterMoving(movingDate);
            if (earlyEndTime <= successor.StartTime) return result;

            result.Add(successor);
            result.AddRange(successor.GetCriticalMovingWorks(earlyEndTime));
            return result;
        }

        private IEnumerable<WorkViewModel> GetCriticalMovingBlockedSuccessors(WorkViewModel successor, DateTime movingDate)
        {
            var result = new List<WorkViewModel>();
            var earlyEndTime = GetNewEndTimeAfterMoving(movingDate);
            if (earlyEndTime <= successor.StartTime) return result;

            // A blocked successor is reported and its chain ends there; otherwise the search
            // continues from it.
            if (successor.IsBlockedForMoving(earlyEndTime))
            {
                result.Add(successor);
            }
            else
            {
                result.AddRange(successor.GetCriticalMovingBlockedWorks(earlyEndTime));
            }
            return result;
        }

        /// <summary>
        /// The same duration is placed from movingDate on this task's calendar, and the end is
        /// moved to the next working time.
        /// </summary>
        private DateTime GetNewEndTimeAfterMoving(DateTime movingDate)
        {
            var endTime = Calendare.Schedule.GetEnd(movingDate, Duration);
            return Calendare.Schedule.ConvertToNextWorkingTime(endTime);
        }

        /// <summary>
        /// Pinned times and any real date block moving.
        /// </summary>
        private bool IsBlockedForMoving(DateTime movingDate)
        {
            if (IsStartTimeBlockedForCorrection || IsEndTimeBlockedForCorrection ||
                    RealStartTime != null || RealEndTime != null)
            {
                return true;
            }
            // A summary task is blocked only when some descendant is pinned and its activity's
            // latest allowed start lies before movingDate.
            return IsParent && AnyChildWorksBlocked() && PlanActivity.CalcMaxStart(false) < movingDate;
        }

        /// <summary>
        /// A depth-first search for pinned start or end times; real dates are not considered at
        /// this level.
        /// </summary>
        private bool AnyChildWorksBlocked()
        {
            foreach (var childTask in ChildTasks)
            {
                if (childTask.IsStartTimeBlockedForCorrection || childTask.IsEndTimeBlockedForCorrection)
                {
                    return true;
                }
                if (childTask.IsParent && childTask.AnyChildWorksBlocked())
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// The copy keeps this task's GuidId.
        /// </summary>
        public WorkViewModel CopyWork()
        {
            var copy = (WorkViewModel)Clone();
            copy.GuidId = GuidId;
            return copy;
        }

        /// <summary>
        /// Copies through the setters, so each value records undo and triggers its recalculations.
        /// Pins come before the times, the preferred start before the actual one, and the real
        /// start before the real end so that clipping works. ComplitePercent comes after
        /// RealEndTime, replacing the 100 its setter forces. Lists are shared by reference, while
        /// the journal is cloned.
        /// </summary>
        public void CopyPropertyFromWork(WorkViewModel sourceWork)
        {
            TaskName = sourceWork.TaskName;
            IsStartTimeBlockedForCorrection = sourceWork.IsStartTimeBlockedForCorrection;
            IsEndTimeBlockedForCorrection = sourceWork.IsEndTimeBlockedForCorrection;
            Duration = sourceWork.Duration;
            PreferredStartTime = sourceWork.StartTime;
            StartTime = sourceWork.StartTime;
            Resources = sourceWork.Resources;
            Iniciator = sourceWork.Iniciator;
            RealStartTime = sourceWork.RealStartTime;
            RealEffort = sourceWork.RealEffort;
            RealEndTime = sourceWork.RealEndTime;
            RequiredEffort = sourceWork.RequiredEffort;
            UserRights = sourceWork.UserRights;
            AttachedDocuments = sourceWork.AttachedDocuments;
            Description = sourceWork.Description;
            ComplitePercent = sourceWork.ComplitePercent;
            FixState = sourceWork.FixState;
            TaskJournal = sourceWork.TaskJournal?.Clone() as TaskJournal;
        }

        /// <summary>
        /// Wraps a clone of the model in the same plan, with the current user as author.
        /// </summary>
        public object Clone()
        {
            var taskModel = Model.Clone() as Work;
            var clone = new WorkViewModel(taskModel, ParentPlan) { AuthorId = CurrentUserId };
            // The author's matching right, picked by MaxRights among rights held by the same
            // employee, is raised to ReadWrite; without one, a new ReadWrite right for the current
            // user is added.
            var currentUserRight = clone.UserRights.Where(ur => ResourceCache.IsSameEmployee(ur.UserId, clone.AuthorId)).MaxRights();
            clone.TaskJournal = TaskJournal?.Clone() as TaskJournal;
            if (currentUserRight != null)
                currentUserRight.Access = AccessLevel.ReadWrite;
            else
                clone.UserRights.Add(new UserRight(ResourceCache.CurrentUser, AccessLevel.ReadWrite, AccessLevel.Read, AccessLevel.ReadWrite));

            if (clone.Model.CustomFields.Any())
            {
                clone.InitCustomFields();
            }

            return clone;
        }

        #endregion

        #region CellValueChanged Events
        /// <summary>
        /// Each event is raised from OnPropertyChanged with the property's current value, and
        /// SubscribeBoundEvents attaches the handlers that push it into the plan activity. A
        /// multicast Func returns its last handler's result, and the callers ignore it.
        /// </summary>
        public event Func<int, bool> OnIdChanged;

        public event Func<int, bool> OnIndentLevelChanged;

        public event Func<string, bool> OnTitleChanged;

        public event Func<int, bool> OnSortOrderChanged;

        public event Func<DateTime, bool> OnStartChanged;

        public event Func<DateTime, bool> OnPreferredStartChanged;

        public event Func<TimeSpan, bool> OnDurationChanged;

        public event Func<TimeSpan, bool> OnEffortChanged;

        public event Func<DateTime, bool> OnEndChanged;

        public event Func<string, bool> OnPredecessorsChanged;

        public event Func<double, bool> OnProgressChanged;

        public event Func<WorkTimeSchedule, bool> OnSheduleChanged;

        public event Func<string, bool> OnDescriptionChanged;

        public event Func<string, bool> OnAssignedChanged;

        public event Func<string, bool> OnWbsChanged;

        public event Func<bool, bool> OnIsReadOnlyChanged;

        public event Func<bool, bool> OnIsExpandedChanged;

        public event Func<bool, bool> OnIsStartTimeBlockedForCorrectionChanged;

        public event Func<bool, bool> OnIsEndTimeBlockedForCorrectionChanged;
        #endregion

        #region Bound events method
        /// <summary>
        /// Routes through the OnPropertyChanged override, so bound names also reach the activity.
        /// </summary>
        public void OnAttributeChanged(string name)
        {
            OnPropertyChanged(name);
        }

        /// <summary>
        /// Values are copied into the activity before either handler set is attached, so the
        /// initial copy does not echo back through the activity's change events.
        /// </summary>
        public void SetBoundActivity(IPlanActivity activity)
        {
            _planActivity = activity;
            InitParams();
            SubscribePlanActivityEvents();
            SubscribeBoundEvents();
        }

        /// <summary>
        /// Обновление привязанных свойств
        /// </summary>
        public void UpdateBoundedAttributes()
        {
            // The names matching the OnPropertyChanged switch push the current values to the
            // activity again.
            foreach (var name in _boundedAttributsNames)
            {
                OnAttributeChanged(name);
            }
        }

        public void DisposeBoundLink()
        {
            UnsubscribeBoundEvents();
            UnsubscribePlanActivityEvents();
        }

        /// <summary>
        /// Restore values from gantt plan.
        /// </summary>
        private void InitParams()
        {
            // Writes this task's values into the bound activity. PlanActivity must be a
            // DataBoundPlanActivity.
            PlanActivity.IsProjectActivity = IsProjectActivity;

            var assigns = new List<ResourceAssignment>();
            // Assignments are parsed from the Resources text against the Gantt resources and
            // appended to any the activity already holds.
            ConverterUtils.ConvertResourceTextToAssignments(PlanActivity, Resources, BasePlanGantt.GanttResources, assigns);
            foreach (var assignment in assigns)
            {
                PlanActivity.Assignments.Add(assignment);
            }

            // A failing Start assignment is logged with the plan's name and SaveId, and
            // initialisation continues.
            try
            {
                PlanActivity.Start = StartTime;
            }
            catch (Exception exc)
            {
                FileLogger.Log(exc.Message + " в плане \"" + ParentPlan.Name + "\" с SaveId=\"" + ParentPlan.SaveId + "\" \n " + exc.StackTrace, ParentPlan.Name);
            }
            // The activity's preferred start is taken from StartTime, not from PreferredStartTime.
            PlanActivity.PreferredStart = StartTime;
            PlanActivity.IsStartTimeBlockedForCorrection = IsStartTimeBlockedForCorrection;
            PlanActivity.Id = TaskID;
            PlanActivity.Title = TaskName;
            PlanActivity.SetSortOrderHardly(SortOrder);
            PlanActivity.IsEndTimeBlockedForCorrection = IsEndTimeBlockedForCorrection;

            PlanActivity.ChildActivities.StartTime = StartTime;
            PlanActivity.ChildActivities.PreferredStartTime = StartTime;

            // The precomputed end and effort are applied with IgnoreSelfUpdates set, and the flag
            // is cleared straight after.
            PlanActivity.IgnoreSelfUpdates = true;
            PlanActivity.SetPreCalculatedEndTime(EndTime, TimeSpan.FromHours(Effort));
            PlanActivity.IgnoreSelfUpdates = false;

            PlanActivity.PredecessorIndexString = PredecessorIndices;
            PlanActivity.Progress = ComplitePercent;

            PlanActivity.Description = Description;
            PlanActivity.IsReadOnly = IsReadOnly;
            PlanActivity.IsExpanded = IsExpanded;
        }

        /// <summary>
        /// Detaching first avoids duplicate handlers when the same activity is bound again.
        /// </summary>
        private void SubscribePlanActivityEvents()
        {
            UnsubscribePlanActivityEvents();
            _planActivity.OnIdChanged += OnActivityIdChanged;
            _planActivity.OnIndentLevelChanged += OnActivityIndentLevelChanged;
            _planActivity.OnTitleChanged += OnActivityTitleChanged;
            _planActivity.OnSortOrderChanged += OnActivitySortOrderChanged;
            _planActivity.OnStartChanged += OnActivityStartChanged;
            _planActivity.OnPreferredStartChanged += OnActivityPreferedStartChanged;
            _planActivity.OnDurationChanged += OnActivityDurationChanged;
            _planActivity.OnEffortChanged += OnActivityEffortChanged;
            _planActivity.OnEndChanged += OnActivityEndChanged;
            _planActivity.OnPredecessorsChanged += OnActivityPredecessorsChanged;
            _planActivity.OnProgressChanged += OnActivityProgressChanged;
            _planActivity.OnDescriptionChanged += OnActivityDescriptionChanged;
            _planActivity.OnAssignedChanged += OnActivityAssignedChanged;
            _planActivity.OnIsReadOnlyChanged += OnActivityIsReadOnlyChanged;
            _planActivity.OnIsExpandedChanged += OnActivityIsExpandedChanged;
            _planActivity.OnIsStartTimeBlockedForCorrectionChanged += OnActivityIsStartTimeBlockedForCorrectionChanged;
            _planActivity.OnIsEndTimeBlockedForCorrectionChanged += OnActivityIsEndTimeBlockedForCorrectionChanged;
        }

        private void SubscribeBoundEvents()
        {
            UnsubscribeBoundEvents();
            OnIdChanged += _onIdChanged;
            OnIndentLevelChanged += _onIndentLevelChanged;
            OnTitleChanged += _onTitleChanged;
            OnSortOrderChanged += _onSortOrderChanged;
            OnStartChanged += _onStartTimeChanged;
            OnPreferredStartChanged += _onPreferredStartTimeChanged;
            OnDurationChanged += _onDurationChanged;
            OnEffortChanged += _onEffortChanged;
            OnEndChanged += _onEndTimeChanged;
            OnPredecessorsChanged += _onPredecessorsChanged;
            OnProgressChanged += _onProgressChanged;
            OnDescriptionChanged += _onDescriptionChanged;
            OnAssignedChanged += _onAssignedChanged;
            OnIsReadOnlyChanged += _onActivityIsReadOnlyChanged;
            OnIsExpandedChanged += _onActivityIsExpandedChanged;
            OnIsStartTimeBlockedForCorrectionChanged += _onIsStartTimeBlockedForCorrectionChanged;
            OnIsEndTimeBlockedForCorrectionChanged += _onIsEndTimeBlockedForCorrectionChanged;
        }

        private void UnsubscribeBoundEvents()
        {
            OnIdChanged -= _onIdChanged;
            OnIndentLevelChanged -= _onIndentLevelChanged;
            OnTitleChanged -= _onTitleChanged;
            OnSortOrderChanged -= _onSortOrderChanged;
            OnStartChanged -= _onStartTimeChanged;
            OnPreferredStartChanged -= _onPreferredStartTimeChanged;
            OnDurationChanged -= _onDurationChanged;
            OnEffortChanged -= _onEffortChanged;
            OnEndChanged -= _onEndTimeChanged;
            OnPredecessorsChanged -= _onPredecessorsChanged;
            OnProgressChanged -= _onProgressChanged;
            OnDescriptionChanged -= _onDescriptionChanged;
            OnAssignedChanged -= _onAssignedChanged;
            OnIsReadOnlyChanged -= _onActivityIsReadOnlyChanged;
            OnIsExpandedChanged -= _onActivityIsExpandedChanged;
            OnIsStartTimeBlockedForCorrectionChanged -= _onIsStartTimeBlockedForCorrectionChanged;
            OnIsEndTimeBlockedForCorrectionChanged -= _onIsEndTimeBlockedForCorrectionChanged;
        }

        /// <summary>
        /// Does nothing while no activity is bound.
        /// </summary>
        private void UnsubscribePlanActivityEvents()
        {
            if (_planActivity == null) return;
            _planActivity.OnIdChanged -= OnActivityIdChanged;
            _planActivity.OnIndentLevelChanged -= OnActivityIndentLevelChanged;
            _planActivity.OnTitleChanged -= OnActivityTitleChanged;
            _planActivity.OnSortOrderChanged -= OnActivitySortOrderChanged;
            _planActivity.OnStartChanged -= OnActivityStartChanged;
            _planActivity.OnPreferredStartChanged -= OnActivityPreferedStartChanged;
            _planActivity.OnDurationChanged -= OnActivityDurationChanged;
            _planActivity.OnEffortChanged -= OnActivityEffortChanged;
            _planActivity.OnEndChanged -= OnActivityEndChanged;
            _planActivity.OnPredecessorsChanged -= OnActivityPredecessorsChanged;
            _planActivity.OnProgressChanged -= OnActivityProgressChanged;
            _planActivity.OnDescriptionChanged -= OnActivityDescriptionChanged;
            _planActivity.OnAssignedChanged -= OnActivityAssignedChanged;
            _planActivity.OnIsReadOnlyChanged -= OnActivityIsReadOnlyChanged;
            _planActivity.OnIsExpandedChanged -= OnActivityIsExpandedChanged;
            _planActivity.OnIsStartTimeBlockedForCorrectionChanged -= OnActivityIsStartTimeBlockedForCorrectionChanged;
            _planActivity.OnIsEndTimeBlockedForCorrectionChanged -= OnActivityIsEndTimeBlockedForCorrectionChanged;
        }

        #region OnActivityChanged
        /// <summary>
        /// Gantt-to-model handlers. Each returns early while IgnoreSelfUpdates shows the change
        /// came from this object, and sets IgnoreBdUpdates so that the setter's notification does
        /// not write back to the activity. It returns true only when the task's value actually
        /// changed.
        /// </summary>
        private bool OnActivityIdChanged(int id)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (TaskID == id) return false;
                TaskID = id;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityIndentLevelChanged(int indentLevel)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (IndentLevel == indentLevel) return false;
                IndentLevel = indentLevel;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityTitleChanged(string title)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (TaskName == title) return false;
                TaskName = title;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivitySortOrderChanged(int sortOrder)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (SortOrder == sortOrder) return false;
                SortOrder = sortOrder;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityStartChanged(DateTime startTime)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                // The comparison is against Model.StartTime, matching the StartTime setter's own
                // check.
                if (Model.StartTime == startTime) return false;
                StartTime = startTime;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityPreferedStartChanged(DateTime preferedStartTime)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (PreferredStartTime == preferedStartTime) return false;
                PreferredStartTime = preferedStartTime;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityDurationChanged(TimeSpan duration)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (Duration == duration) return false;
                Duration = duration;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityEffortChanged(TimeSpan effort)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (RequiredEffort == effort) return false;
                RequiredEffort = effort;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        /// <summary>
        /// The activity's end is not stored; the task recomputes its own end from its start and
        /// duration, or from its children.
        /// </summary>
        private bool OnActivityEndChanged(DateTime endTime)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (EndTime == endTime) return false;
                UpdateEndTime(true);
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityPredecessorsChanged(string predecessors)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (PredecessorIndices == predecessors) return false;
                PredecessorIndices = predecessors;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        /// <summary>
        /// Changes below 0.0001 percentage points are ignored, the same tolerance as the setter.
        /// </summary>
        private bool OnActivityProgressChanged(double progress)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (Math.Abs(ComplitePercent - progress) < 0.0001) return false;
                ComplitePercent = progress;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityDescriptionChanged(string description)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (Description == description) return false;
                Description = description;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityAssignedChanged(string assigned)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (Resources == assigned) return false;
                Resources = assigned;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityIsReadOnlyChanged(bool isReadOnly)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (IsReadOnly == isReadOnly) return false;
                IsReadOnly = isReadOnly;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityIsExpandedChanged(bool isExpanded)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (IsExpanded == isExpanded) return false;
                IsExpanded = isExpanded;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityIsStartTimeBlockedForCorrectionChanged(bool isStartTimeChanged)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (IsStartTimeBlockedForCorrection == isStartTimeChanged) return false;
                IsStartTimeBlockedForCorrection = isStartTimeChanged;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }

        private bool OnActivityIsEndTimeBlockedForCorrectionChanged(bool isEndTimeChanged)
        {
            if (PlanActivity.IgnoreSelfUpdates) return false;
            try
            {
                PlanActivity.IgnoreBdUpdates = true;
                if (IsEndTimeBlockedForCorrection == isEndTimeChanged) return false;
                IsEndTimeBlockedForCorrection = isEndTimeChanged;
                return true;
            }
            finally
            {
                PlanActivity.IgnoreBdUpdates = false;
            }
        }
        #endregion

        #region OnBoundPropertyChanged
        /// <summary>
        /// Model-to-Gantt handlers. Each returns early while IgnoreBdUpdates shows the change came
        /// from the activity, and sets IgnoreSelfUpdates so that the activity's change event does
        /// not reach the task again. A different value is written, returning true; an equal one
        /// only triggers a redraw of that attribute.
        /// </summary>
        private bool _onIdChanged(int id)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;
                if (PlanActivity.Id != id)
                {
                    PlanActivity.Id = id;
                    return true;
                }
                PlanActivity.OnAttributeChanged("Id");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        /// <summary>
        /// The indent level is never written to the activity; only a redraw is requested.
        /// </summary>
        private bool _onIndentLevelChanged(int indentLevel)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;
                PlanActivity.OnAttributeChanged("IndentLevel");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onTitleChanged(string title)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;
                if (PlanActivity.Title != title)
                {
                    PlanActivity.Title = title;
                    return true;
                }
                PlanActivity.OnAttributeChanged("Title");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        /// <summary>
        /// Writes nothing and requests no redraw; it always returns false.
        /// </summary>
        private bool _onSortOrderChanged(int sortOrder)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onStartTimeChanged(DateTime startTime)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.Start != startTime)
                {
                    PlanActivity.Start = startTime;
                    return true;
                }
                PlanActivity.OnAttributeChanged("Start");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onPreferredStartTimeChanged(DateTime preferredStartTime)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.PreferredStart != preferredStartTime)
                {
                    PlanActivity.PreferredStart = preferredStartTime;
                    return true;
                }
                PlanActivity.OnAttributeChanged("PreferredStart");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onDurationChanged(TimeSpan duration)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.Duration != duration)
                {
                    PlanActivity.Duration = duration;
                    return true;
                }
                PlanActivity.OnAttributeChanged("Duration");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onEffortChanged(TimeSpan effort)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.Effort != effort)
                {
                    PlanActivity.Effort = effort;
                    return true;
                }
                PlanActivity.OnAttributeChanged("Effort");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onEndTimeChanged(DateTime endTime)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.End != endTime)
                {
                    PlanActivity.End = endTime;
                    return true;
                }
                PlanActivity.OnAttributeChanged("End");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onPredecessorsChanged(string predecessors)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.PredecessorIndexString != predecessors)
                {
                    PlanActivity.PredecessorIndexString = predecessors;
                    return true;
                }
                PlanActivity.OnAttributeChanged("PredecessorIndexString");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onProgressChanged(double progress)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (Math.Abs(PlanActivity.Progress - progress) > 0.0001)
                {
                    PlanActivity.Progress = progress;
                    return true;
                }
                PlanActivity.OnAttributeChanged("Progress");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onDescriptionChanged(string description)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.Description != description)
                {
                    PlanActivity.Description = description;
                    return true;
                }
                PlanActivity.OnAttributeChanged("Description");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onAssignedChanged(string assigned)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                // Without an assignment collection, nothing is written or redrawn.
                if (PlanActivity.Assignments == null) return false;

                if (PlanActivity.Assignments.AsText != assigned)
                {
                    PlanActivity.Assignments.AsText = assigned;
                    return true;
                }
                PlanActivity.OnAttributeChanged("Assignments");
                return false;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        /// <summary>
        /// This handler and the last three below return true even when the value was already equal.
        /// </summary>
        private bool _onActivityIsReadOnlyChanged(bool isReadOnly)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.IsReadOnly != isReadOnly)
                {
                    PlanActivity.IsReadOnly = isReadOnly;
                    return true;
                }
                PlanActivity.OnAttributeChanged("IsReadOnly");
                return true;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onActivityIsExpandedChanged(bool isExpanded)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.IsExpanded != isExpanded)
                {
                    PlanActivity.IsExpanded = isExpanded;
                    return true;
                }
                PlanActivity.OnAttributeChanged("IsExpanded");
                return true;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onIsStartTimeBlockedForCorrectionChanged(bool isStartTimeBlocked)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.IsStartTimeBlockedForCorrection != isStartTimeBlocked)
                {
                    PlanActivity.IsStartTimeBlockedForCorrection = isStartTimeBlocked;
                    return true;
                }
                PlanActivity.OnAttributeChanged("IsStartTimeBlockedForCorrection");
                return true;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }

        private bool _onIsEndTimeBlockedForCorrectionChanged(bool isEndTimeBlocked)
        {
            if (PlanActivity.IgnoreBdUpdates) return false;
            try
            {
                PlanActivity.IgnoreSelfUpdates = true;

                if (PlanActivity.IsEndTimeBlockedForCorrection != isEndTimeBlocked)
                {
                    PlanActivity.IsEndTimeBlockedForCorrection = isEndTimeBlocked;
                    return true;
                }
                PlanActivity.OnAttributeChanged("IsEndTimeBlockedForCorrection");
                return true;
            }
            finally
            {
                PlanActivity.IgnoreSelfUpdates = false;
            }
        }
        #endregion

        /// <summary>
        /// Bound names invoke their events before the base notification, so the activity is updated
        /// before ordinary PropertyChanged listeners, including the plan's handler.
        /// </summary>
        protected override void OnPropertyChanged(string name)
        {
            switch (name)
            {
                case nameof(TaskID):
                    OnIdChanged?.Invoke(TaskID);
                    break;
                case nameof(IndentLevel):
                    OnIndentLevelChanged?.Invoke(IndentLevel);
                    break;
                case nameof(TaskName):
                    OnTitleChanged?.Invoke(TaskName);
                    break;
                case nameof(SortOrder):
                    OnSortOrderChanged?.Invoke(SortOrder);
                    break;
                case nameof(StartTime):
                    OnStartChanged?.Invoke(StartTime);
                    break;
                case nameof(PreferredStartTime):
                    OnPreferredStartChanged?.Invoke(PreferredStartTime);
                    break;
                case nameof(Duration):
                    OnDurationChanged?.Invoke(Duration);
                    break;
                // The Effort name is forwarded as the TimeSpan RequiredEffort, the form the
                // activity takes; the RequiredEffort name itself is not forwarded.
                case nameof(Effort):
                    OnEffortChanged?.Invoke(RequiredEffort);
                    break;
                case nameof(EndTime):
                    OnEndChanged?.Invoke(EndTime);
                    break;
                case nameof(PredecessorIndices):
                    OnPredecessorsChanged?.Invoke(PredecessorIndices);
                    break;
                case nameof(ComplitePercent):
                    OnProgressChanged?.Invoke(ComplitePercent);
                    break;
                case nameof(Description):
                    OnDescriptionChanged?.Invoke(Description);
                    break;
                case nameof(Resources):
                    OnAssignedChanged?.Invoke(Resources);
                    break;
                case nameof(IsReadOnly):
                    OnIsReadOnlyChanged?.Invoke(IsReadOnly);
                    break;
                case nameof(IsExpanded):
                    OnIsExpandedChanged?.Invoke(IsExpanded);
                    break;
                case nameof(IsStartTimeBlockedForCorrection):
                    OnIsStartTimeBlockedForCorrectionChanged?.Invoke(IsStartTimeBlockedForCorrection);
                    break;
                case nameof(IsEndTimeBlockedForCorrection):
                    OnIsEndTimeBlockedForCorrectionChanged?.Invoke(IsEndTimeBlockedForCorrection);
                    break;
            }
            // Every name, bound or not, reaches the base notification.
            base.OnPropertyChanged(name);
        }

        #endregion

        #region BindedData
        /// <summary>
        /// The read-only flags named by the BoundProperty attributes' ReadOnlyFunc and
        /// ReadOnlyPropertyName, such as IsEffortReadOnly for the Effort column.
        /// </summary>
        [IgnoreChildBind]
        public bool IsTitleReadOnly => IsReadOnlyName;

        [IgnoreChildBind]
        public bool IsPriorityReadOnly => IsReadOnly;

        [IgnoreChildBind]
        public bool IsEffortReadOnly => IsParent || IsReadOnly;

        [IgnoreChildBind]
        public bool IsStartReadOnly => IsParent || IsStartTimeReadOnly;

        [IgnoreChildBind]
        public bool IsEndReadOnly => IsParent || IsEndTimeReadOnly;

        [IgnoreChildBind]
        public bool IsDurationReadOnly => IsParent || IsReadOnly;

        [IgnoreChildBind]
        public bool IsInitiatorReadOnly => IsIniciatorReadOnly;

        [IgnoreChildBind]
        public bool IsResourceReadOnly => IsReadOnly;

        /// <summary>
        /// Percent editing needs every progress gate to pass at once.
        /// </summary>
        [IgnoreChildBind]
        public bool IsPercentReadOnly => IsComplitePercentReadOnly || IsReadOnly || !CanEditPercent || !CanBaseEditRealProperties;

        [IgnoreChildBind]
        public bool IsPredecessorsReadOnly => IsReadOnly;

        [IgnoreChildBind]
        public bool IsRealStartReadOnly => !CanEditTimes;

        [IgnoreChildBind]
        public bool IsRealEndReadOnly => !CanEditTimes;

        [IgnoreChildBind]
        public bool IsRealEffortReadOnly => !CanEditRealEffort;

        /// <summary>
        /// Summary tasks are always read-only here, because their financial values are sums of
        /// their children.
        /// </summary>
        [IgnoreChildBind]
        public bool IsFinancialPropertyReadOnly => IsReadOnly ||
                                                    !ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanEditFinances || IsParent;
        #endregion
    }
}
