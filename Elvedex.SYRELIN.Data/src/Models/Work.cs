/*
 * Models one task of a plan schedule: its identity, place in the task tree, planned and actual
 * dates, effort, cost, resources, predecessors and links to outer issued tasks, with XML attribute
 * and JSON mappings for storage. Many values come in pairs: a typed property marked XmlIgnore and
 * a string or tick-count twin that the XML serializer reads and writes, such as RealStartTime with
 * RealStartTimeString or Duration with DurationTicks. Several values are worked out on read rather
 * than stored: a parent's EndTime and Status come from its ChildTasks, Status and PlanningStatus
 * from TaskInfo and the real dates, and a leaf's EndTime from its schedule. ImportFromTaskInfo
 * copies state back from the attached TaskInfo once the work has been issued, and Clone makes a
 * detached copy with a fresh identity. WorkDictionary and WorkDictionaryRecord hold named work
 * templates with a default effort and an optional author and executor.
 */
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.Data.Models.Task;
using Elvedex.SYRELIN.Data.Settings;
using Elvedex.Common.Annotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Newtonsoft.Json;
namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// The debugger shows name, id, duration in hours, effort, sort order and indent level;
    /// ICloneable is met by Clone below, which returns object.
    /// </summary>
    [Serializable, DebuggerDisplay("Name={TaskName};ID={TaskId};Dur={Duration.TotalHours};Eff={Effort};SO={SortOrder};IL={IndentLevel}")]
    public class Work : ICloneable, ISyrelinSerializable
	{
        /// <summary>
        /// Only UserRights, Baselines, CustomFields, SubPlanId and RealEffort are set up here, so a
        /// freshly built work can be cloned and its custom fields enumerated; AttachedDocuments,
        /// ChildTasks and PredecessorIndices stay null until assigned.
        /// </summary>
        public Work()
        {
            RealEffort = TimeSpan.FromTicks(0);
            UserRights = new List<UserRight>();
            Baselines = new BaselineCollection();
            CustomFields = new List<BaseCustomField>();
            SubPlanId = string.Empty;
        }

        #region Свойства

        [XmlAttribute("guidid")]
        public Guid GuidId
        {
            get
            {
                // An empty id is replaced by a new Guid on the first read, so a work built in code
                // gets an identity on first use and keeps it; assigning Guid.Empty later makes the
                // next read generate another one.
                if (_guidId == Guid.Empty)
                {
                    _guidId = Guid.NewGuid();
                }

                return _guidId;
            }
            set { _guidId = value; }
        }

        [XmlAttribute("tid")]
        public int TaskId { get; set; }

        [XmlAttribute("spid")]
        public string SubPlanId { get; set; }

        [XmlIgnore]
        public bool IsReadOnly { get; set; }
        
        [XmlAttribute("name")]
        public string TaskName { get; set; }

        [XmlAttribute("istbfc")]
        public bool IsStartTimeBlockedForCorrection { get; set; }

        [XmlAttribute("ietbfc")]
        public bool IsEndTimeBlockedForCorrection { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public WorkShedule Calendare
        {
            // The schedule is created on first access and bound to the Resource current at that
            // moment; later Resource assignments reach it through the Resource setter.
            get => _calendare ?? (_calendare = new WorkShedule { Resource = Resource });
            set => _calendare = value;
        }

        [XmlIgnore]
        public string PlanName { get; set; }

        [XmlIgnore]
        public string ProjectName { get; set; }

        [XmlAttribute("fixstate")]
        public WorkFixState FixState { get; set; }

        [XmlAttribute("isexp")]
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Holds the numeric ids parsed from PredecessorIndices; the collection itself is not
        /// written to XML, so it is rebuilt whenever PredecessorIndices receives a new string.
        /// </summary>
        private ObservableCollection<int> _predecessors = new ObservableCollection<int>();
        [XmlIgnore]
        public ObservableCollection<int> Predecessors
        {
            get { return _predecessors; }
            set { _predecessors = value; }
        }

        [XmlElement("attachdoc")]
        public List<AttachedDocument> AttachedDocuments { get; set; }

        [XmlAttribute("predind")]
        public string PredecessorGuids { get; set; }

        private string _predecessorIndices;
        [XmlIgnore]
        public string PredecessorIndices
        {
            get { return _predecessorIndices; }
            set
            {
                // Assigning the same string again leaves Predecessors untouched, so ids added
                // straight to the collection survive a repeated assignment.
                if (_predecessorIndices == value)
                {
                    return;
                }

                Predecessors.Clear();

                if (!string.IsNullOrEmpty(value))
                {
                    // Each comma-separated entry keeps only its leading digits, and entries with
                    // none fail TryParse and are dropped: "3,5a,x" gives [3, 5], while "3, 5"
                    // gives only [3] because the space stops the digit match.
                    var wbsArr = value.Split(',').Select(x => Regex.Match(x, @"^\d*").Value).ToList();

                    foreach (var wbs in wbsArr)
                    {
                        int id;
                        if (int.TryParse(wbs, out id))
                        {
                            Predecessors.Add(id);
                        }
                    }
                }

                _predecessorIndices = value;
            }
        }

        /// <summary>
        /// A null list and an empty list both mean the work is a leaf.
        /// </summary>
        [XmlIgnore]
        public bool IsParent => ChildTasks != null && ChildTasks.Count != 0;

        private Work _parentTask;
        [XmlIgnore]
        [JsonIgnore]
        public Work ParentTask
        {
            get { return _parentTask; }
            set { _parentTask = value; }
        }

        private string _parentTaskId = String.Empty;
        [XmlIgnore]
        public string ParentTaskId
        {
            get
            {
                // The getter is built from the ParentTask reference, not from the stored string;
                // the setter only records the string (readable through SavedParentTaskId) and
                // unlinks ParentTask on an empty string, so the two sides differ until ParentTask
                // is linked.
                return ParentTask?.GuidId.ToString() ?? string.Empty;
            }
            set
            {
                _parentTaskId = value;
                if (value == string.Empty)
                    ParentTask = null;
            }
        }

        [XmlAttribute("parentid")]
        public string SerializedParentTaskId
        {
            // Top-level works (IndentLevel 0) write an empty parentid even when a parent is
            // linked; on load the value goes through the ParentTaskId setter and lands in the
            // saved string.
            get => IndentLevel > 0 ? ParentTaskId : string.Empty;
            set => ParentTaskId = value;
        } 

        /// <summary>
        /// Gives the raw stored parent id, for example the value read from XML before any
        /// ParentTask object has been linked.
        /// </summary>
        [XmlIgnore]
        public string SavedParentTaskId
        {
            get { return _parentTaskId; }
            set { _parentTaskId = value; }
        }

        [XmlIgnore]
        public bool IsChildTask => ParentTask != null;

        /// <summary>
        /// A work counts as broken when either its issued status or its planning status is Break.
        /// </summary>
        [XmlIgnore]
        public bool IsBreakedTask => Status == TaskStatus.Break || PlanningStatus == PlanningTaskStatus.Break;

        private WorkShedule _calendare;

        [XmlIgnore]
        [JsonIgnore]
        public List<Work> ChildTasks { get; set; }

        [XmlIgnore]
        public DateTime EndTime
        {
            get
            {
                // A parent not blocked for correction ends at the latest end among its children,
                // found recursively; IsParent guarantees at least one child, so Max has input.
                if (IsParent && !IsEndTimeBlockedForCorrection)
                    return ChildTasks.Select(c => c.EndTime).Max();

                // A leaf, or a blocked parent, ends where its schedule places StartTime plus
                // Duration; without a plan schedule of its own the global default plan schedule is
                // used.
                if (Calendare.PlanShedule != null)
                    return Calendare.Schedule.GetEnd(StartTime, Duration, null);
                else
                    return GlobalSettings.DefaultPlanShedule.Schedule.GetEnd(StartTime, Duration, null);
            }
        }

        [XmlIgnore]
        public TimeSpan Duration
        {
            // The span is kept as ticks in DurationTicks, which is what the "durticks" attribute
            // stores.
            get { return TimeSpan.FromTicks(DurationTicks); }
            set { DurationTicks = value.Ticks; }
        }

        [XmlAttribute("Status")]
        public TaskStatus Status
        {
            get
            {
                // Without TaskInfo the status is None, whatever the dates say.
                if (TaskInfo == null)
                    return TaskStatus.None;
                // A parent whose children are all finished is Finish; any other parent falls
                // through to its own dates like a leaf.
                if (IsParent)
                {
                    if (ChildTasks.All(x => x.Status == TaskStatus.Finish))
                    {
                        return TaskStatus.Finish;
                    }
                }
                // For an issued work the checks below never match, so its status is
                // TaskInfo.State; an unissued work with a real start and end is Finish, with only
                // a real start is Start, and with neither falls back to TaskInfo.State.
                var startTime = TaskWasGiven ? TaskInfo.StartTime : RealStartTime;
                var finishTime = TaskWasGiven ? TaskInfo.EndTime : RealEndTime;
                if (finishTime != null && startTime != null &&
                    !TaskWasGiven)//Если задача была выдана, мы никогда её не закроем
                {
                    return TaskStatus.Finish;
                }
                if (startTime != null && !TaskWasGiven)
                {
                    return TaskStatus.Start;
                }
               return TaskInfo.State;
            }
        }

        public PlanningTaskStatus PlanningStatus
        {
            // Follows the same rules as Status, keyed on TaskWasGivenToPlanning and falling back
            // to TaskInfo.PlanningStatus.
            get
            {
                if (TaskInfo == null)
                    return PlanningTaskStatus.None;
                if (IsParent)
                {
                    if (ChildTasks.All(x => x.PlanningStatus == PlanningTaskStatus.Finish))
                    {
                        return PlanningTaskStatus.Finish;
                    }
                }
                var startTime = TaskWasGivenToPlanning ? TaskInfo.StartTime : RealStartTime;
                var finishTime = TaskWasGivenToPlanning ? TaskInfo.EndTime : RealEndTime;
                if (finishTime != null && startTime != null &&
                    !TaskWasGivenToPlanning)//Если задача была выдана, мы никогда её не закроем
                {
                    return PlanningTaskStatus.Finish;
                }
                if (startTime != null && !TaskWasGivenToPlanning)
                {
                    return PlanningTaskStatus.Start;
                }
                return TaskInfo.PlanningStatus;
            }
        }

        [XmlAttribute("level")]
        public int IndentLevel { get; set; }

        [XmlAttribute("st")]
        public DateTime StartTime { get; set; }


        #region Effort


        /// <summary>
        /// Planned effort in hours; RequiredEffort presents it as a TimeSpan, so Effort 7.5 reads
        /// as 7 h 30 min.
        /// </summary>
        [XmlAttribute("effort")]
        public double Effort { get; set; }

        [XmlIgnore]
        public double Cost { get; set; }

        [XmlIgnore]
        public double RealCost { get; set; }

        /// <summary>
        /// Of the cost values only ManualCost (as "cost") and RealManualCost are stored; Cost and
        /// RealCost are not serialized.
        /// </summary>
        [XmlAttribute("cost")]
        public double ManualCost { get; set; }

        [XmlAttribute("RealManualCost")]
        public double RealManualCost { get; set; }

        [XmlIgnore]
        public TimeSpan RequiredEffort
        {
            get { return TimeSpan.FromHours(Effort); }
            set { Effort = value.TotalHours; }
        }

        #endregion

        [XmlAttribute("pst")]
        public DateTime PreferredStartTime { get; set; }

        [XmlAttribute("order")]
        public int SortOrder { get; set; }

        [XmlAttribute("priority")]
        public int Priority { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("isstage")]
        public bool IsStage { get; set; }

        private double _complitePercent;
        [XmlAttribute("percent")]
        public double ComplitePercent
        {
            get
            {
                // Once RealEndTime is set the work reads as 100 percent complete, whatever value
                // was stored before.
                return RealEndTime != null ? 100 : _complitePercent;
            }
            set
            {
                // While RealEndTime is set every write is ignored; otherwise values at or above
                // 100 are stored as 100 (130 becomes 100) and lower values are stored as given.
                if (RealEndTime != null)
                {
                    return;
                }
                var val = value;
                if (val >= 100.0)
                {
                    val = 100.0;
                }
                else if (RealEndTime != null)
                {
                    //При регистрации процента выполнения без заполнения фактической даты окончания, то задача будет считаться не законченной!
                    RealEndTime = null;
                }
                _complitePercent = val;
            }
        }

        private Resource _resource;
        [XmlIgnore]
        [JsonIgnore]

        public Resource Resource
        {
            get { return _resource; }
            set
            {
                // The schedule is rebound as well; reading Calendare here creates it if it did not
                // exist yet.
                _resource = value;
                Calendare.Resource = value;
            }
        }

        /// <summary>
        /// Assignment string parsed by ResourceExtensions.ResourcesUsageList; its first entry is
        /// the executor used by ImportFromTaskInfo, GetResource and GetResourceId.
        /// </summary>
        [XmlAttribute("res")]
        public string Resources { get; set; }

        [XmlAttribute("inicid")]
        public string IniciatorIdString
        {
            // InitiatorId is stored through its string form as "inicid" and parsed back with
            // ResourceId.Deserialize.
            get { return _initiatorId.Serialize(); }
            set { _initiatorId = ResourceId.Deserialize(value); }
        }

        [XmlIgnore]
        public ResourceId InitiatorId
        {
            get { return _initiatorId; }
            set { _initiatorId = value; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public Resource Iniciator
        {
            get { return _iniciator; }
            set
            {
                _iniciator = value;
                // Setting the initiator object keeps InitiatorId in step, with null mapping to
                // EmptyResource; setting InitiatorId directly leaves Iniciator as it was.
                _initiatorId = (value != null) ? value.ResourceId : ResourceId.EmptyResource;
            }
        }

        [XmlAttribute("author")]
        public string Author { get; set; }

        [XmlIgnore]
        public ResourceId AuthorId { get; set; }

        [XmlAttribute("aid")]
        public string AuthorIdString
        {
            // AuthorId is stored through its string form as "aid".
            get { return AuthorId.Serialize(); }
           set { AuthorId = ResourceId.Deserialize(value); }
        }


        [XmlIgnore]
        public ResourceId PlanAuthorId { get; set; }

        /// <summary>
        /// Id of the outer task this work was issued as; a non-null value is what makes
        /// TaskWasGiven true.
        /// </summary>
        [XmlIgnore]
        public Id? OuterTaskId { get; set; }

        /// <summary>
        /// Id of the outer task created when the work was given to planning; a non-null value makes
        /// TaskWasGivenToPlanning true.
        /// </summary>
        [XmlIgnore]
        public Id? OuterTaskToPlanningId { get; set; }

        [XmlAttribute("otid")]
        public string OuterTaskIdForXml
        {
            get => SerializeOuterTaskId(OuterTaskId);
            set => OuterTaskId = DeserializeOuterTaskId(value);
        }

        [XmlAttribute("ottpid")]
        public string OuterTaskToPlanningIdForXml
        {
            get => SerializeOuterTaskId(OuterTaskToPlanningId);
            set => OuterTaskToPlanningId = DeserializeOuterTaskId(value);
        }


        /// <summary>
        /// A null id serializes as a null string, so no attribute is written and loading gives null
        /// again.
        /// </summary>
        public static string SerializeOuterTaskId(Id? outerTaskId) => outerTaskId?.Serialize();

        public static Id? DeserializeOuterTaskId(string serialized)
        {
            if (string.IsNullOrEmpty(serialized))
                return null;

            // Старый формат, после запуска нормально загрузить не получится.
            if (serialized == "-1")
                return null;

            // Any text that is not a Guid also loads as null, which leaves the work counted as not
            // issued.
            if (!Guid.TryParse(serialized, out var guid))
                return null;

            return new Id(guid);
        }

        private TaskInfo _taskInfo;
        [XmlIgnore]
        [JsonIgnore]
        public TaskInfo TaskInfo { get { return _taskInfo; } set { _taskInfo = value; } }

        /// <summary>
        /// Actual start, stored as "rst" through RealStartTimeString and the Helper date
        /// conversions.
        /// </summary>
        [XmlIgnore]
        public DateTime? RealStartTime { get; set; }

        /// <summary>
        /// Start recorded the first time the work was imported from TaskInfo; ImportFromTaskInfo
        /// fills it only while it is null, so re-imports keep the first value.
        /// </summary>
        [XmlIgnore]
        public DateTime? FirstGivenTaskRealStartTime { get; set; }

        [XmlAttribute("rfst")]
        public string FirstGivenTaskRealStartTimeString
        {
            get { return Helper.GetDateTime(FirstGivenTaskRealStartTime); }
            set { FirstGivenTaskRealStartTime = Helper.SetDateTime(value); }
        }


        [XmlAttribute("rst")]
        public string RealStartTimeString
        {
            get { return Helper.GetDateTime(RealStartTime); }
            set { RealStartTime = Helper.SetDateTime(value); }
        }

        [XmlIgnore]
        public DateTime? RealEndTime { get; set; }

        [XmlAttribute("red")]
        public string RealEndTimeString
        {
            get { return Helper.GetDateTime(RealEndTime); }
            set { RealEndTime = Helper.SetDateTime(value);  }
        }

        [XmlIgnore]
        public DateTime? PreviousStartTime { get; set; }

        [XmlAttribute("prevst")]
        public string PreviousStartTimeString
        {
            get { return Helper.GetDateTime(PreviousStartTime); }
            set { PreviousStartTime = Helper.SetDateTime(value);}
        }


        [XmlIgnore]
        public DateTime? PreviousEndTime { get; set; }

        [XmlAttribute("preved")]
        public string PreviousEndTimeString
        {
            get { return Helper.GetDateTime(PreviousEndTime); }
            set { PreviousEndTime = Helper.SetDateTime(value); }
        }

        [XmlIgnore]
        public TimeSpan? RealEffort
        {
            // The getter never returns null: a null assignment is stored as 0 ticks and reads back
            // as TimeSpan.Zero.
            get { return TimeSpan.FromTicks(RealEffortsTicks); }
            set { RealEffortsTicks = value == null ? 0 : value.Value.Ticks; }
        }

        /// <summary>
        /// Массив рабочих часов, соответствующих дням с <see cref="StartTime"/> по <see cref="EndTime"/>
        /// </summary>
        public Int32[] WorkTimes
        {
            get
            {
                // One slot per day, counted from StartTime including its time of day: Mon 09:00 to
                // Wed 18:00 is 2 whole days plus 1, which gives 3 slots; an EndTime under a day
                // before StartTime truncates to 0 days, which gives one slot that stays 0 because
                // the loop does not run.
                DateTime end = EndTime;
                DateTime start = StartTime;
                int diff = (end - start).Days + 1;
                if (diff < 0)
                    return new int[0];
                var arr = new Int32[diff];
                int i = 0;
                var scheduleProvider = Calendare.Schedule.WorkTimeScheduleProvider;
                for (DateTime date = start; date <= end; date = date.AddDays(1.0), i++)

                {
                    // A day with working time gets its whole hours, truncated (7.5 h becomes 7);
                    // days without working time stay 0.
                    if (scheduleProvider(date).Duration > TimeSpan.Zero)
                        arr[i] = (int)scheduleProvider(date).Duration.TotalHours;
                }
                return arr;
            }
        }

        /// <summary>
        /// Получить массив рабочих часов, соответствующих фактическому отработанному времени.
        /// По дефолту отчет формируется за период с <see cref="RealStartTime"/> по сегодня, если <see cref="RealEndTime"/> не задан
        /// </summary>
        public Int32[] RealWorkTimes
        {
            get
            {
                DateTime end, start;
                // With no actual start the result is empty; with no actual end the range runs to
                // midnight today, so a start at 10:00 today gives a single slot of 0.
                if (RealStartTime == null)
                    return new int[0];
                else
                {
                    start = RealStartTime.Value;
                    end = RealEndTime ?? DateTime.Today;
                }
                // Slots are counted the same way as in WorkTimes, from RealStartTime including its
                // time of day.
                int diff = (end - start).Days + 1;
                if (diff < 0)
                    return new int[0];
                var arr = new Int32[diff];
                int i = 0;
                var scheduleProvider = Calendare.Schedule.WorkTimeScheduleProvider;
                for (DateTime date = start; date <= end; date = date.AddDays(1.0), i++)

                {
                    if (scheduleProvider(date).Duration > TimeSpan.Zero)
                    {
                        arr[i] = (int)scheduleProvider(date).Duration.TotalHours;
                    }
                }
                return arr;
            }
        }

        /// <summary>
        /// Tick count behind RealEffort, stored as "effticks".
        /// </summary>
        [XmlAttribute("effticks")]
        public long RealEffortsTicks { get; set; }

        [XmlAttribute("durticks")]
        public long DurationTicks { get; set; }

        [XmlAttribute("twg")]
        public bool TaskWasGiven
        {
            // Worked out from OuterTaskId alone; there is no stored flag behind it.
            get { return OuterTaskId != null; }
        }

        private List<UserRight> _userRights;
        [XmlElement("ur")]
        public List<UserRight> UserRights
        {
            get { return _userRights; }
            set { _userRights = value; }
        }

        /// <summary>
        /// Выдана ли работа в планирование
        /// </summary>
        [XmlIgnore]
        public bool TaskWasGivenToPlanning
        {
            get { return OuterTaskToPlanningId != null; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public BaselineCollection Baselines { get; set; }

        [XmlElement("bl")]
        public Baseline[] SerializeBaselines
        {
            get
            {
                // Each baseline becomes a record holding its key and its begin and end dates; an
                // empty collection returns null, so no "bl" element is written.
                var result = Baselines.Keys.Select(key => new Baseline(key, Baselines[key].BeginDate, Baselines[key].EndDate)).ToArray();
                return result.Length > 0 ? result : null;
            }
            set
            {
                // Loaded baselines are added to the existing collection rather than replacing it.
                if (value == null) return;
                foreach (var baseLine in value)
                {
                    Baselines.Add(baseLine.Guid, new SyrelinTimePeriod(baseLine.StartDate, baseLine.EndDate));
                }
            }
        }

        private List<BaseCustomField> _customFields;
        [XmlElement("cf")]
        public List<BaseCustomField> CustomFields
        {
            get { return _customFields; }
            set { _customFields = value; }
        }

        [XmlIgnore]
        public bool HasNewChatMessage { get; set; }

        [XmlAttribute("IsUnplannedWork")]
        public bool IsUnplannedWork { get; set; }

        /// <summary>
        /// Only the Guid of the linked planning work is stored; the LinkedPlannigWork object is not
        /// serialized and is set separately.
        /// </summary>
        [XmlAttribute("LinkedPlannigWorkGuid")]
        public Guid LinkedPlannigWorkGuid { get; set; }

        [XmlIgnore]
        public Work LinkedPlannigWork { get; set; }
       
        /// <summary>
        /// Сводная задача которая отвечает за то что мы экспортировали Архивные задачи.. Она существует только в экспортируемом файле
        /// </summary>
        [XmlAttribute("IsPlanningSummaryTask")]
        public bool IsPlanningSummaryTask { get; set; }
        #endregion

        #region Методы
        /// <summary>
        /// Pulls the issued task's state into the work; it returns at once unless the work was
        /// issued or given to planning, and after that point TaskInfo must be set because it is
        /// read without a null check.
        /// </summary>
        public void ImportFromTaskInfo(Plan plan = null)
        {
            // A non-null report type implies a plan was passed, which the switch below relies on
            // when it reads plan settings.
            TaskReportType? reportType = plan?.TaskReportType;
            if (!TaskWasGiven && !TaskWasGivenToPlanning)
            {
                return;
            }

            if (FirstGivenTaskRealStartTime == null)
            {
                FirstGivenTaskRealStartTime = TaskInfo.StartTime;
            }
            Description = TaskInfo.Text;
            // The actual start comes from the first recorded start, not the current
            // TaskInfo.StartTime, so later imports keep the original start.
            RealStartTime = FirstGivenTaskRealStartTime;
            // The end is set before the percent updates below, so a finished TaskInfo makes
            // ComplitePercent read 100 and makes it ignore later writes.
            RealEndTime = TaskInfo.EndTime;

            if (TaskInfo.Iniciator != null)
            {
                // The initiator is replaced only when its resource id differs, so an equal
                // initiator keeps its object.
                if (Iniciator?.ResourceId != TaskInfo.Iniciator.ResourceId)
                {
                    Iniciator = TaskInfo.Iniciator;
                    InitiatorId = TaskInfo.Iniciator.ResourceId;
                }
            }
      
            // The current main assignee and its usage; with no assignment the id is Empty and the
            // usage defaults to 100.
            var infoRes = ResourceExtensions.ResourcesUsageList(Resources);
        
            var resourceId = ResourceId.Empty;
            var usage = new decimal(100);
            if (infoRes.Count > 0)
            {
                resourceId = infoRes.First().Key;
                usage = infoRes.First().Value;
            }
      
            // When TaskInfo names another executor the assignment string is rebuilt for that
            // resource with the earlier usage, so an assignee at 50 is replaced by the new one at
            // 50.
            if (TaskInfo.Resource != null && resourceId != TaskInfo.Resource.ResourceId)
            {
                Resources = ResourceExtensions.GetAssigmentsString(TaskInfo.Resource.ResourceId, usage);
                Resource = TaskInfo.Resource;
            }

            // A new list is made, so later changes to TaskInfo's list do not change the work's
            // list; the documents themselves are shared.
            AttachedDocuments = TaskInfo.AttachedDocuments == null ? null : new List<AttachedDocument>(TaskInfo.AttachedDocuments);

            // Percent-report plans take the actual duration only when the plan does not
            // autocalculate it and always take the percent; real-hours plans take only the
            // duration; other report types change neither; without a plan both are taken.
            if (reportType != null)
                switch (reportType.Value)
                {
                    case TaskReportType.PercentReport:
                        if (!plan.AutocalcRealEffortAndProgress)
                        {
                            RealEffort = TaskInfo.ActualDuration;
                        }
                        ComplitePercent = RealEndTime != null ? 100 : TaskInfo.ComplitePercent;
                        break;
                    case TaskReportType.RealHoursReport:
                        RealEffort = TaskInfo.ActualDuration;
                        break;
                }
            else
            {
                RealEffort = TaskInfo.ActualDuration;
                ComplitePercent = RealEndTime != null ? 100 : TaskInfo.ComplitePercent;
            }
        }

        /// <summary>
        /// Ресурс работы из данного списка: the first resource of the assignment string, or null
        /// when the work has none or it is not in the list.
        /// </summary>
        public Resource GetResource(IEnumerable<Resource> resources)
        {
            var usage = ResourceExtensions.ResourcesUsageList(Resources);
            if (usage.Count == 0)
                return null;
            var resourceId = usage.Keys.First();
            return resources.FirstOrDefault(resource => resource.ResourceId == resourceId);
        }

        /// <summary>
        /// Id исполнителя: the first resource of the assignment string, EmptyResource when there
        /// is none.
        /// </summary>
        public ResourceId GetResourceId()
        {
            var usage = ResourceExtensions.ResourcesUsageList(Resources);
            return usage.Count == 0 ? ResourceId.EmptyResource : usage.Keys.First();
        }

        /// <summary>
        /// Percent is the spent hours over the planned Effort, capped at 100: 6 h against an 8 h
        /// effort gives 75, null gives 0, and positive hours against zero Effort divide to infinity
        /// and are capped at 100.
        /// </summary>
        public void SetComplitePercentFromEffort(TimeSpan? effort)
        {
            ComplitePercent = effort != null ? Math.Min(effort.Value.TotalHours * 100.0 / Effort, 100.0) : 0;
        }

        public object Clone()
        {
            // MemberwiseClone copies every field, so reference members are shared until they are
            // replaced below; clearing the outer ids and giving a new Guid makes the copy an
            // unissued work with its own identity.
            var res = MemberwiseClone() as Work;
            res.OuterTaskId = null;
            res.OuterTaskToPlanningId = null;
            res.GuidId = Guid.NewGuid();

            // The raw parent id is kept aside because setting ParentTaskId to an empty string
            // below also overwrites the stored string.
            var tempPId = res.SavedParentTaskId;
            //вследсвие цикличной ссылки parent-child, объект не X раз клонируются а X^X раз
            //использование же x.ParentTaskId ломает добавление новых задач в конец иерархической структуры
            //Т.к. ParentTaskId ссылается на предыдущий объект
            res.ParentTask = null;
            res.ParentTaskId = "";
            // The copy ends up with no ParentTask link but with the original's saved parent id
            // string.
            res.SavedParentTaskId = tempPId;

            // A fresh collection keeps predecessor edits on the copy away from the original; the
            // empty index string then leaves the copy without predecessors.
            res.Predecessors = new ObservableCollection<int>();
            res.PredecessorIndices = string.Empty;
            // The copy gets a schedule of its own, so a resource given to it leaves the original's
            // schedule alone.
            res.Calendare = new WorkShedule { PlanShedule = Calendare.PlanShedule, Resource = Resource };
            // The attachment list is copied, with its documents shared; when the original has none
            // the copy keeps null.
            if (AttachedDocuments != null)
            {
                res.AttachedDocuments = new List<AttachedDocument>(AttachedDocuments);
            }

            // Each user right is cloned on its own, so rights edited on the copy do not change the
            // original's.
            res.UserRights = new List<UserRight>();
            foreach (var userRight in UserRights)
            {
                res.UserRights.Add(userRight.Clone() as UserRight);
            }

            // Children are cloned recursively, each reset in the same way; the child copies get no
            // ParentTask link to the new copy here, only their saved parent id strings.
            res.ChildTasks = new List<Work>();
            if (ChildTasks != null)
            {
                foreach (var childTask in ChildTasks)
                {
                    res.ChildTasks.Add(childTask.Clone() as Work);
                }
            }
            if (CustomFields.Any())
            {
                res.CustomFields = CustomFields.Select(c => c.Clone()).ToList();
            }
            // The copy's preferred and previous start move to its start time, and it is no longer
            // marked unplanned or linked to a planning work.
            res.PreferredStartTime = res.StartTime;
            res.PreviousStartTime = res.StartTime;
            res.PreviousEndTime = res.PreviousEndTime;
            res.IsUnplannedWork = false;
            res.LinkedPlannigWorkGuid = Guid.Empty;
            return res;
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Backing fields for the initiator pair, kept in step by the Iniciator setter.
        /// </summary>
        private ResourceId _initiatorId;
        private Resource _iniciator;
        #endregion

	    /// <summary>
	    /// Stays empty until GuidId is first read or assigned.
	    /// </summary>
	    private Guid _guidId;
    }


    /// <summary>
    /// A serializable list of work templates with no members of its own.
    /// </summary>
    [Serializable]
	public class WorkDictionary : List<WorkDictionaryRecord>
	{
		public WorkDictionary()
		{
		}
	}

	public class WorkDictionaryRecord
	{
	    /// <summary>
	    /// New templates start with the localized new-work name and 8 hours of effort.
	    /// </summary>
	    public WorkDictionaryRecord()
	    {
	        Name = Ru.SYRELIN.Localization.Properties.Resources.NewWork;
	        Effort = 8;
	    }

	    public string Name { get; set; }
		public double Effort { get; set; }

        [XmlIgnore]
        [CanBeNull]
	    private Resource _author;

	    [XmlIgnore]
	    [CanBeNull]
	    private Resource _executor;

        /// <summary>
        /// Setting the author also sets AuthorId, null when there is no author; setting AuthorId
        /// alone does not fill Author, so after loading only the ids are present.
        /// </summary>
        [XmlIgnore]
        [CanBeNull]
	    public Resource Author
	    {
	        get { return _author; }
	        set
	        {
	            _author = value;
	            AuthorId = _author?.ResourceId;
	        }
	    }

	    /// <summary>
	    /// Same pairing as Author: setting the executor sets ExecutorId, or clears it for null.
	    /// </summary>
	    [XmlIgnore]
	    [CanBeNull]
	    public Resource Executor
	    {
	        get { return _executor; }
	        set
	        {
	            _executor = value;
	            ExecutorId = _executor?.ResourceId;
	        }
	    }

        public List<UserRight> UserRights { get; set; }

        [XmlIgnore]
        [CanBeNull]
        public ResourceId? ExecutorId { get; set; }

        [XmlIgnore]
        [CanBeNull]
        public ResourceId? AuthorId { get; set; }

        /// <summary>
        /// The ids are stored as elements named AuthorId and ExecutorId through their string forms
        /// and read back with DeserializeOpt into nullable ids.
        /// </summary>
        [CanBeNull]
        [XmlElement(ElementName = nameof(AuthorId))]
	    public string AuthorIdString
        {
            get { return ResourceIdEx.Serialize(AuthorId); }
            set { AuthorId = ResourceIdEx.DeserializeOpt(value); }
        }

        [CanBeNull]
        [XmlElement(ElementName = nameof(ExecutorId))]
        public string ExecutorIdString
        {
            get { return ResourceIdEx.Serialize(ExecutorId); }
            set { ExecutorId = ResourceIdEx.DeserializeOpt(value); }
        }

    }
}
