/*
 * Wraps the elements of a Microsoft Project XML document as task, resource, assignment and
 * calendar objects for the Gantt model, reading and writing values straight through the underlying
 * XElement children. The list types keep lookup dictionaries in step with their contents by
 * overriding OnCollectionChanged. ProjectTaskList listens to its tasks: date and effort changes
 * mark the TopProjectTask dirty so its span is recomputed on the next read, and effort or resource
 * changes are passed back to the Project once a task's IsInit is set. ProjectCalendar turns
 * WeekDay elements into a CalendarWithExceptions and then a cached WorkTimeSchedule, which
 * ProjectTask.UpdateFinish uses to derive end dates from start plus effort.
 */
namespace MelleRa.ProjectModel
{
    using MelleRa.GanttControls.HierarchicalModel;
    using MelleRa.Windows.Controls;
    using MelleRa.Windows.Controls.Gantt;
    using MelleRa.Windows.Controls.Gantt.Model;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Task backed by a Task element: start or effort changes recompute EndDate, predecessors are
    /// read from and written back to link child elements, and the assigned-resources text is held
    /// only in memory.
    /// </summary>
    public class ProjectTask : XElementTask
    {
        private Project _project;
        /// <summary>
        /// Cached predecessor text. Null means it has not yet been built from the XML; only the
        /// PredecessorIndices setter replaces it afterwards, so later XML edits made by other means
        /// are not reflected.
        /// </summary>
        private string _predIndices;
        /// <summary>
        /// Kept in this field only; the setter below does not write it into the element.
        /// </summary>
        private string _assignedResources = string.Empty;

        public ProjectTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc, Project project)
            : base(element, names, ns, doc)
        {
            this._project = project;
            // Stays false until set from elsewhere in the assembly, so ProjectTaskList skips
            // assignment upkeep for a task that is still being built.
            this.IsInit = false;
            this.Type = ProjectTaskType.FixedUnits; //all tasks are fixed unit according to the
            //MSProject specs, added this here otherwise deserialized task is of Fixed duration type.
        }

        public Project Project
        {
            get { return this._project; }
        }

        /// <summary>
        /// Gate read by ProjectTaskList before it calls UpdateAssignmentWorks or
        /// ValidateAssignmentEntries for this task.
        /// </summary>
        internal bool IsInit { get; set; }

        public override DateTime StartDate
        {
            get
            {
                return base.StartDate;
            }
            set
            {
                // Only a real change triggers UpdateFinish, so assigning the same start again does
                // not overwrite an EndDate that was set by other means.
                if (value != base.StartDate)
                {
                    base.StartDate = value;
                    UpdateFinish();
                }
            }
        }

        public override TimeSpan Effort
        {
            get
            {
                return base.Effort;
            }
            set
            {
                // Same rule as StartDate: EndDate is derived again only when the effort really
                // changes.
                if (value != base.Effort)
                {
                    base.Effort = value;
                    UpdateFinish();
                }
            }
        }

        /// <summary>
        /// With no base calendar the end is plain clock time, so a 9:00 start with 8 hours of
        /// effort ends at 17:00, running through nights and weekends. With a calendar, the
        /// schedule's GetEnd places the effort inside working time.
        /// </summary>
        public void UpdateFinish()
        {
            if (Project.BaseCalendar == null)
            {
                this.EndDate = this.StartDate + Effort;
            }
            else
            {
                this.EndDate = this.Project.BaseCalendar.Schedule.GetEnd(this.StartDate, this.Effort, null);
            }
        }

        /// <summary>
        /// The getter always reports 0, so setting 0 does nothing and any other value raises
        /// SortOrderChanged. The order is not stored on the task; ProjectTaskList reacts by moving
        /// the task to the matching list position.
        /// </summary>
        public override int SortOrder
        {
            get
            {
                return 0;
            }
            set
            {
                if (this.SortOrder != value)
                    OnSortOrderChanged(value);
            }
        }

        public override string AssignedResources
        {
            get
            {
                return this._assignedResources;
            }
            // If the source holds no effort, Effort is first filled from Duration, which through
            // the Effort setter recomputes EndDate. The change notification then lets
            // ProjectTaskList run ValidateAssignmentEntries once IsInit is set.
            set
            {
                if (this.AssignedResources != value)
                {
                    if (this.GetEffortInSource() == TimeSpan.Zero)
                    {
                        this.Effort = this.Duration;
                    }

                    this._assignedResources = value;
                    OnPropertyChanged("AssignedResources");
                }
            }
        }

        /// <summary>
        /// The stored value is only reported while the ConstraintType element holds 4; otherwise
        /// the getter gives today's midnight with its kind set to UTC.
        /// </summary>
        public override DateTime PreferredStartTime
        {
            get
            {
                if (GetIntDescendantValue("ConstraintType", 0) == 4)
                    return base.PreferredStartTime;

                return new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
            }
            set
            {
                // Sets ConstraintType to 4 right after the value, so the getter reports what was
                // just set.
                base.PreferredStartTime = value;
                SetIntDescendantValue("ConstraintType", 4);
            }
        }

        public override int IndentLevel
        {
            get
            {
                return base.IndentLevel - 1;//remove 1 of the top level project task indent level.
            }
            set
            {
                // Inverse of the getter: setting 1 stores 2 and reading gives 1 again.
                base.IndentLevel = value + 1;
            }
        }

        /// <summary>
        /// Effort minus the completed share. With 10 hours of effort at 30 percent, 3 hours are
        /// done and 7 remain; the cast to long drops any fraction of a tick.
        /// </summary>
        public TimeSpan RemainingWork
        {
            get
            {
                return this.Effort - TimeSpan.FromTicks((long)(Effort.Ticks * (this.ProgressPercent / 100.0)));
            }
        }

        /// <summary>
        /// Raised only by the SortOrder setter; ProjectTaskList subscribes when the task is added
        /// and unsubscribes on removal.
        /// </summary>
        public event SortOrderChangedEventHandler SortOrderChanged;

        private void OnSortOrderChanged(int newOrder)
        {
            if (this.SortOrderChanged != null)
                this.SortOrderChanged(this, new SortOrderChangedEventArgs(newOrder));
        }

        public override string PredecessorIndices
        {
            get
            {
                // Built lazily from the XML on first read and then cached.
                if (this._predIndices == null)
                    this._predIndices = PreparePredIndicesString();

                return this._predIndices;
            }
            set
            {
                if (this._predIndices != value)
                {
                    this._predIndices = value;
                    // Rewrites the link elements to match the new text; a null or empty string
                    // removes every link.
                    UpdatePredIndicesString(value);
                }
            }
        }

        public override string WBS
        {
            get
            {
                // A leading '*' is added on read when the project treats WBS codes as manual, and
                // the setter strips it again, so the marker never reaches the XML. Writing "*1.2"
                // stores "1.2".
                if (Project.ReadWBSIDsAsManual)
                    return "*" + base.WBS;

                return base.WBS;
            }
            set
            {
                string val = value.TrimStart('*');
                base.WBS = val;
            }
        }

        /// <summary>
        /// Builds text such as "3,5SS+ 2" from two links: UID 3 finish-to-start with no lag, and
        /// UID 5 start-to-start with a lag that converts to 2 hours. Finish-to-start gets no
        /// suffix, lag is written in hours with invariant culture, and entries are joined with
        /// commas.
        /// </summary>
        private string PreparePredIndicesString()
        {
            var els = XElement.Elements(Namespace + SubElemNames.PredecessorIndicesField);

            var pred = string.Empty;

            foreach (var elem in els)
            {
                // First() throws InvalidOperationException when a link has no PredecessorUID
                // child.
                pred += (string)elem.Elements(Namespace + "PredecessorUID").First();

                var depType = DependencyType.FinishToStart;

                // Only the first Type element counts; a link without one stays finish-to-start.
                foreach (var type in elem.Elements(Namespace + "Type"))
                {
                    depType = Utils.ToDepType((string)type);
                    break;
                };

                switch (depType)
                {
                    case DependencyType.FinishToFinish:
                        pred += "FF";
                        break;
                    case DependencyType.StartToFinish:
                        pred += "SF";
                        break;
                    case DependencyType.StartToStart:
                        pred += "SS";
                        break;
                    default:
                        break;
                }

                var lag = 0.0;

                // Only the first LinkLag is read; a missing or zero lag adds no offset text.
                foreach (var elm in elem.Elements(Namespace + "LinkLag"))
                {
                    lag = Utils.TenthOfAMinuteToHours((string)elm);
                    break;
                }

                if (lag > 0)
                    pred += string.Format(System.Globalization.CultureInfo.InvariantCulture, "+ {0}", lag);
                else if (lag < 0)
                    pred += string.Format(System.Globalization.CultureInfo.InvariantCulture, "- {0}", -lag);

                pred += ",";
            }

            // Drops the trailing comma; with no links the result is an empty string.
            return pred.Trim(',');
        }

        private void UpdatePredIndicesString(string predString)
        {
            int[] indices;
            DependencyType[] depTypes;
            TimeSpan[] offsets;
            string format;

            // Materialized with ToList so removing elements does not disturb the enumeration of
            // the live sequence.
            var els = XElement.Elements(Namespace + "PredecessorLink").ToList();

            foreach (var el in els)
            {
                el.Remove();
            }

            if (String.IsNullOrEmpty(predString))
                return;

            // Splits the text into parallel arrays of indices, dependency types and offsets, one
            // entry per predecessor.
            DataBoundGanttModel.ProcessPredecessorString(predString, 1.0, out indices, out depTypes, out offsets, out format);

            for (var i = 0; i < indices.Length; i++)
            {
                var idx = indices[i];

                // When a task is registered under the parsed number, that task's ID is written;
                // otherwise the number is written as parsed.
                if (_project.Tasks.ContainsTask(idx))
                    idx = _project.Tasks.GetTaskByID(indices[i]).ID;

                var el = new XElement(Namespace + "PredecessorLink",
                    new XElement(Namespace + "PredecessorUID", idx),
                    new XElement(Namespace + "Type", Utils.ToString(depTypes[i])),
                    new XElement(Namespace + "LinkLag", Utils.ToLagString(offsets[i])));

                XElement.Add(el);
            }
        }

        public override string ToString()
        {
            return string.Format("TaskName: {0}, ID: {1}, Start: {2}, End: {3}", this.TaskName, this.ID, this.StartDate, this.EndDate);
        }
    }

    /// <summary>
    /// Resource backed by an element whose UID and Name children hold the values.
    /// </summary>
    public class ProjectResource : XElementWrapper
    {
        public ProjectResource(XElement element, XNamespace ns, XDocument doc)
            : base(element, ns, doc)
        {

        }

        public int ID
        {
            get { return GetIntDescendantValue("UID", -1); }
            set
            {
                // Writes even when the value matches if the UID element is missing. Without this,
                // setting -1 (the getter's default) would never create the element.
                if (this.ID != value || XElement.Element(Namespace + "UID") == null)
                {
                    XElement.SetElementValue(Namespace + "UID", value);
                    OnPropertyChanged("ID");
                }
            }
        }

        public string ResourceName
        {
            get { return GetDescendantValue("Name"); }
            set
            {
                if (this.ResourceName != value || XElement.Element(Namespace + "Name") == null)
                {
                    XElement.SetElementValue(Namespace + "Name", value);
                    OnPropertyChanged("Name");
                }
            }
        }

        public override string ToString()
        {
            return string.Format("Name: {0}, ID: {1}", this.ResourceName, this.ID);
        }
    }

    /// <summary>
    /// Keeps ID and name dictionaries in step with the collection. Keys are taken when an item is
    /// added, so changing a resource's ID or name afterwards leaves the old key in place. With
    /// duplicate keys the later item wins the lookup.
    /// </summary>
    public class ResourceList : ObservableCollection<ProjectResource>
    {
        public ProjectResource GetResourceByID(int id)
        {
            if (resourcesByID.ContainsKey(id))
                return resourcesByID[id];
            return null;
        }

        public ProjectResource GetResourceByName(string name)
        {
            if (resourcesByName.ContainsKey(name))
                return resourcesByName[name];
            return null;
        }

        #region Overrides

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Move is not handled because it does not change which items are in the list.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectResource item in e.NewItems)
                {
                    resourcesByID[item.ID] = item;
                    resourcesByName[item.ResourceName] = item;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectResource item in e.OldItems)
                {
                    resourcesByID.Remove(item.ID);
                    resourcesByName.Remove(item.ResourceName);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                foreach (ProjectResource item in e.OldItems)
                {
                    resourcesByID.Remove(item.ID);
                    resourcesByName.Remove(item.ResourceName);
                }
                foreach (ProjectResource item in e.NewItems)
                {
                    resourcesByID[item.ID] = item;
                    resourcesByName[item.ResourceName] = item;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // Reset, for example from Clear, rebuilds both maps from whatever the list still
                // holds.
                resourcesByID.Clear();
                resourcesByName.Clear();
                foreach (ProjectResource item in this)
                {
                    resourcesByID[item.ID] = item;
                    resourcesByName[item.ResourceName] = item;
                }
            }

            base.OnCollectionChanged(e);
        }

        #endregion

        #region Fields

        Dictionary<int, ProjectResource> resourcesByID = new Dictionary<int, ProjectResource>();
        Dictionary<string, ProjectResource> resourcesByName = new Dictionary<string, ProjectResource>();

        #endregion
    }

    /// <summary>
    /// Assignment linking a task UID to a resource UID. Each property reads and writes a child
    /// element and writes even an equal value when that element is missing.
    /// </summary>
    public class ProjectAssignment : XElementWrapper
    {
        public ProjectAssignment(Project project, XElement element, XNamespace ns, XDocument doc)
            : base(element, ns, doc)
        {
            this.Project = project;
        }

        #region Properties

        public Project Project { get; private set; }

        public int TaskUID
        {
            get { return GetIntDescendantValue("TaskUID", -1); }
            set
            {
                if (TaskUID != value || XElement.Element(Namespace + "TaskUID") == null)
                {
                    XElement.SetElementValue(Namespace + "TaskUID", value);
                    OnPropertyChanged("TaskUID");
                }
            }
        }

        public int ResourceUID
        {
            get { return GetIntDescendantValue("ResourceUID", -1); }
            set
            {
                if (ResourceUID != value || XElement.Element(Namespace + "ResourceUID") == null)
                {
                    XElement.SetElementValue(Namespace + "ResourceUID", value);
                    OnPropertyChanged("ResourceUID");
                }
            }
        }

        public int AllocationUnits
        {
            // Units holds a fraction and this returns whole percent, rounded down: 0.5 gives 50,
            // and a missing Units gives 100. Converting to decimal first keeps 0.29 as 29; the
            // double product 28.999999999999996 would floor to 28.
            get { return (int)Math.Floor((decimal)GetDoubleDescendantValue("Units", 1.0) * 100); }
            set
            {
                // Percent back to a fraction: 75 is stored as 0.75.
                var v = value / 100.0;

                if (AllocationUnits != value || XElement.Element(Namespace + "Units") == null)
                {
                    XElement.SetElementValue(Namespace + "Units", v);
                    OnPropertyChanged("AllocationUnits");
                }
            }
        }

        public TimeSpan RemainingWork
        {
            get { return GetTimeSpanDescendantValue("RemainingWork"); }
            set
            {
                if (RemainingWork != value || XElement.Element(Namespace + "RemainingWork") == null)
                {
                    // The text form of the TimeSpan comes from Utils.ToString, the same helper
                    // used for link lag and dependency type text elsewhere.
                    var v = Utils.ToString(value);

                    XElement.SetElementValue(Namespace + "RemainingWork", v);
                    OnPropertyChanged("RemainingWork");
                }
            }
        }

        public TimeSpan ActualWork
        {
            get { return GetTimeSpanDescendantValue("ActualWork"); }
            set
            {
                if (ActualWork != value || XElement.Element(Namespace + "ActualWork") == null)
                {
                    var v = Utils.ToString(value);

                    XElement.SetElementValue(Namespace + "ActualWork", v);
                    OnPropertyChanged("ActualWork");
                }
            }
        }

        public TimeSpan Work
        {
            get { return GetTimeSpanDescendantValue("Work"); }
            set
            {
                if (Work != value || XElement.Element(Namespace + "Work") == null)
                {
                    var v = Utils.ToString(value);

                    XElement.SetElementValue(Namespace + "Work", v);
                    OnPropertyChanged("Work");
                }
            }
        }

        public DateTime Start
        {
            get { return GetDateDescendantValue("Start"); }
            set
            {
                if (Start != value || XElement.Element(Namespace + "Start") == null)
                {
                    // Unspecified mode writes the date without a time-zone suffix.
                    var v = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);

                    XElement.SetElementValue(Namespace + "Start", v);
                    OnPropertyChanged("Start");
                }
            }
        }

        public DateTime Stop
        {
            get { return GetDateDescendantValue("Stop"); }
            set
            {
                if (Stop != value || XElement.Element(Namespace + "Stop") == null)
                {
                    var v = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);

                    XElement.SetElementValue(Namespace + "Stop", v);
                    OnPropertyChanged("Stop");
                }
            }
        }

        public DateTime Finish
        {
            get { return GetDateDescendantValue("Finish"); }
            set
            {
                if (Finish != value || XElement.Element(Namespace + "Finish") == null)
                {
                    var v = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);

                    XElement.SetElementValue(Namespace + "Finish", v);
                    OnPropertyChanged("Finish");
                }
            }
        }

        public DateTime Resume
        {
            // Defaults to DateTime.MinValue when there is no Resume element.
            get { return GetDateDescendantValue("Resume", DateTime.MinValue); }
            set
            {
                if (Resume != value || XElement.Element(Namespace + "Resume") == null)
                {
                    // MinValue is written as an empty string, which keeps the element but with no
                    // text rather than writing a date.
                    var v = value == DateTime.MinValue ? string.Empty : XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);

                    XElement.SetElementValue(Namespace + "Resume", v);
                    OnPropertyChanged("Resume");
                }
            }
        }

        #endregion

        /// <summary>
        /// Produces "Name" at 100 percent units and "Name [50.00%]" at 50 with an en-US culture,
        /// because "P" formatting follows the current culture. TrimEnd removes the space left by
        /// the empty units text. A ResourceUID not found in the project's ResourceList makes
        /// GetResourceByID return null and this throws.
        /// </summary>
        public static implicit operator string(ProjectAssignment assgn)
        {
            return (string.Empty + string.Format("{0} {1}", assgn.Project.ResourceList.GetResourceByID(assgn.ResourceUID).ResourceName, AllocationUnitText(assgn))).TrimEnd();
        }

        /// <summary>
        /// Lets callers fold assignments into one text: starting from an empty string, adding two
        /// assignments gives "A,B [50.00%]". A null or empty source gets no leading comma.
        /// </summary>
        public static string operator +(string source, ProjectAssignment assgn)
        {
            var str = source;

            if (!string.IsNullOrEmpty(str))
                str += ",";

            str += (string)assgn;

            return str;
        }

        private static string AllocationUnitText(ProjectAssignment assgn)
        {
            if (assgn.AllocationUnits == 100)
                return string.Empty;

            return string.Format("[{0}]", (assgn.AllocationUnits / 100.0).ToString("P"));
        }

        public override string ToString()
        {
            return string.Format("TaskID: {0}, ResourceUID: {1}", this.TaskUID, this.ResourceUID);
        }
    }

    /// <summary>
    /// Indexes assignments by task UID and by resource UID. Only Add and Remove update the maps,
    /// and keys are taken when an item is added.
    /// </summary>
    public class AssignmentsList : ObservableCollection<ProjectAssignment>
    {
        public ProjectAssignment[] GetAssignmentByTaskID(int id)
        {
            // An unknown ID gives an empty array rather than null; found lists are copied with
            // ToArray, so callers cannot change the internal lists.
            if (!assignmentsByTaskID.ContainsKey(id))
                return new ProjectAssignment[0] { };

            return assignmentsByTaskID[id].ToArray();
        }

        public ProjectAssignment[] GetAssignmentByResourceID(int id)
        {
            if (!assignmentsByResID.ContainsKey(id))
                return new ProjectAssignment[0] { };

            return assignmentsByResID[id].ToArray();
        }

        #region Overrides

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectAssignment item in e.NewItems)
                {
                    if (!assignmentsByTaskID.ContainsKey(item.TaskUID))
                        assignmentsByTaskID[item.TaskUID] = new List<ProjectAssignment>();

                    if (!assignmentsByResID.ContainsKey(item.ResourceUID))
                        assignmentsByResID[item.ResourceUID] = new List<ProjectAssignment>();

                    assignmentsByTaskID[item.TaskUID].Add(item);
                    assignmentsByResID[item.ResourceUID].Add(item);
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectAssignment item in e.OldItems)
                {
                    assignmentsByTaskID[item.TaskUID].Remove(item);
                    assignmentsByResID[item.ResourceUID].Remove(item);
                }
            }

            base.OnCollectionChanged(e);
        }

        #endregion

        #region Fields

        Dictionary<int, List<ProjectAssignment>> assignmentsByTaskID = new Dictionary<int, List<ProjectAssignment>>();
        Dictionary<int, List<ProjectAssignment>> assignmentsByResID = new Dictionary<int, List<ProjectAssignment>>();

        #endregion
    }

    /// <summary>
    /// Carries the requested order from ProjectTask.SortOrder to ProjectTaskList.
    /// </summary>
    public class SortOrderChangedEventArgs : EventArgs
    {
        public SortOrderChangedEventArgs(int newOrder)
        {
            NewSortOrder = newOrder;
        }

        public int NewSortOrder { get; private set; }
    }

    /// <summary>
    /// Task list that indexes tasks by ID and reacts to task events: it marks the project's top
    /// task dirty and forwards changes to the Project.
    /// </summary>
    public class ProjectTaskList : ObservableCollection<ProjectTask>
    {
        Dictionary<int, ProjectTask> tasksByID = new Dictionary<int, ProjectTask>();
        Project _project;

        internal ProjectTaskList(Project project)
        {
            this._project = project;
        }

        public ProjectTask GetTaskByID(int id)
        {
            // Throws KeyNotFoundException for an unknown ID; call ContainsTask first, as
            // UpdatePredIndicesString does.
            return tasksByID[id];
        }

        public bool ContainsTask(int id)
        {
            return tasksByID.ContainsKey(id);
        }

        #region Overrides

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectTask item in e.NewItems)
                {
                    // Subscriptions are made here and removed on Remove, so the list's handlers
                    // follow each task only while it is a member.
                    item.SortOrderChanged += item_SortOrderChanged;
                    item.PropertyChanged += item_PropertyChanged;
                    tasksByID[item.ID] = item;
                    // Any added task can widen the project span, so the top task recomputes its
                    // dates on the next read. The project's TopProjectTask must already exist when
                    // tasks are added.
                    _project.TopProjectTask.IsDirty = true;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectTask item in e.OldItems)
                {
                    item.SortOrderChanged -= item_SortOrderChanged;
                    item.PropertyChanged -= item_PropertyChanged;
                    tasksByID.Remove(item.ID);
                }
            }

            base.OnCollectionChanged(e);
        }

        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three properties can move the span; other changes leave the cached dates
            // alone.
            if (e.PropertyName == "StartDate" || e.PropertyName == "EndDate" || e.PropertyName == "Effort")
                _project.TopProjectTask.IsDirty = true;

            if (e.PropertyName == "Effort")
            {
                var task = sender as ProjectTask;

                // Skipped until the task's IsInit is set, so assignment works are not changed
                // while the task is still being set up.
                if (task.IsInit)
                    _project.UpdateAssignmentWorks(task);
            }

            if (e.PropertyName == "AssignedResources")
            {
                var task = sender as ProjectTask;

                if (task.IsInit)
                    _project.ValidateAssignmentEntries(task);
            }
        }

        /// <summary>
        /// Maps the requested order to a list index through the project, then removes the task and
        /// inserts it again. The insert index counts positions after the removal. With 5 tasks,
        /// moving index 1 to 4 leaves 4 items, so Count &lt;= 4 and the task is appended at the
        /// end.
        /// </summary>
        void item_SortOrderChanged(object sender, SortOrderChangedEventArgs args)
        {
            var cur = base.IndexOf(sender as ProjectTask);
            var updated = _project.SortOrderToListIndex(args.NewSortOrder);

            if (cur != updated)
            {
                base.RemoveAt(cur);

                if (base.Count <= updated)
                    base.Add(sender as ProjectTask);
                else
                    base.Insert(updated, sender as ProjectTask);
            }
        }

        #endregion
    }

    /// <summary>
    /// Summary task for the whole project. While IsDirty is set, reading StartDate or EndDate first
    /// widens the stored span to cover every task in the project.
    /// </summary>
    public class TopProjectTask : ProjectTask
    {
        public TopProjectTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc, Project project)
            : base(element, names, ns, doc, project)
        {
        }

        public bool IsDirty { get; set; }

        public override DateTime StartDate
        {
            get
            {
                if (IsDirty)
                    ValidateDates();

                return base.StartDate;
            }
            set
            {
                base.StartDate = value;
            }
        }

        public override DateTime EndDate
        {
            get
            {
                if (IsDirty)
                    ValidateDates();

                return base.EndDate;
            }
            set
            {
                base.EndDate = value;
            }
        }

        /// <summary>
        /// Blocks re-entry while ValidateDates runs, since task date getters and the base setters
        /// it calls can lead back here.
        /// </summary>
        private bool _validating;

        public void ValidateDates()
        {
            if (_validating)
                return;

            try
            {
                this._validating = true;
                if (this.IsDirty)
                {
                    // Seeded with the stored dates, so the span can only grow. Stored day 3 to day
                    // 10 with tasks spanning day 1 to 5 and day 4 to 12 gives day 1 to day 12.
                    var minDate = base.StartDate;
                    var maxDate = base.EndDate;

                    foreach (var t in Project.Tasks)
                    {
                        if (t.StartDate < minDate)
                            minDate = t.StartDate;

                        if (t.EndDate > maxDate)
                            maxDate = t.EndDate;
                    }

                    // Start is set before End because the start setter runs UpdateFinish and
                    // changes EndDate; setting the end afterwards replaces that result with the
                    // latest task end.
                    base.StartDate = minDate;
                    base.EndDate = maxDate;

                    this.IsDirty = false;
                }
            }
            finally
            {
                _validating = false;
            }
        }
    }

    /// <summary>
    /// Calendar collection with an ID index kept up to date on Add and Remove.
    /// </summary>
    public class ProjectCalendarCollection : ObservableCollection<ProjectCalendar>
    {
        Dictionary<int, ProjectCalendar> _dictCalendarsById = new Dictionary<int, ProjectCalendar>();

        public ProjectCalendar GetCalendarById(int id)
        {
            // An unknown ID gives null instead of throwing.
            if (!this._dictCalendarsById.ContainsKey(id))
                return null;

            return this._dictCalendarsById[id];
        }

        #region Overrides

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectCalendar item in e.NewItems)
                {
                    this._dictCalendarsById[item.ID] = item;
                }
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectCalendar item in e.OldItems)
                {
                    this._dictCalendarsById.Remove(item.ID);
                }
            }

            base.OnCollectionChanged(e);
        }

        #endregion
    }

    /// <summary>
    /// Reads a Calendar element. Only a base calendar (IsBaseCalendar true or absent) gets a
    /// CalendarWithExceptions; the work schedule is built from it on first use.
    /// </summary>
    public class ProjectCalendar
    {
        XElement _calendarElem;
        CalendarWithExceptions _calWithExceptions;
        WorkTimeSchedule _schedule;

        internal ProjectCalendar(XElement calendar)
        {
            this._calendarElem = calendar;
            this.ID = GetUID(this._calendarElem);

            if (IsBaseCalendar)
            {
                // A base calendar needs a WeekDays child; without one, Descendants is called on
                // null and throws.
                var weekDayElements = this._calendarElem.Element(Project.ProjectXMLNamespace + "WeekDays").Descendants(Project.ProjectXMLNamespace + "WeekDay");
                var workingWeekDays = new List<WeekDay>();
                var nonWorkingExceptions = new ExceptionList();
                var workingExceptions = new ExceptionList();

                foreach (var weekDayEl in weekDayElements)
                {
                    var day = GetWeekDay(weekDayEl);
                    if (day > 0) //0 means it is special day, otherwise is associated with Monday=1, Sunday=7
                    {
                        var weekDay = new ProjectWeekDay(weekDayEl);
                        // Regular days are added whether they work or not; ProjectWeekDay records
                        // DayWorking itself.
                        workingWeekDays.Add(weekDay);
                    }
                    else
                    {
                        //special day exceptions.
                        var isWorkingDay = ProjectWeekDay.IsDayWorking(weekDayEl);
                        var daysRange = GetDaysRangeInWeekDay(weekDayEl);//works on only one elem/day range in exception day.

                        var times = new List<WorkDayWorkingTime>();

                        foreach (var day2 in daysRange)
                        {
                            //set the same working period/time for all repeating exceptions.
                            times = new List<WorkDayWorkingTime>();
                            // WorkingTime elements are found with Descendants, so passing the
                            // WeekDay element itself finds those under its WorkingTimes child.
                            ProjectWeekDay.ParseWorkingTimes(weekDayEl, times);

                            // The exception is named by its date as a short date string in the
                            // current culture.
                            var exp = new ExceptionDay(day2.Date.ToShortDateString(), day2, times);

                            if (isWorkingDay)
                                workingExceptions.Add(exp);
                            else
                                nonWorkingExceptions.Add(exp);
                        }
                    }
                }

                var name = "Calendar ID: " + this.ID.ToString();
                var cal = new MelleRa.GanttControls.HierarchicalModel.Calendar(ID, workingWeekDays, name);
                var weekDayExceptions = new List<WeekDay>();

                // One Undefined entry for each of the seven weekdays.
                for (int i = 0; i < 7; i++)
                {
                    weekDayExceptions.Add(WeekDay.Undefined);
                }
                this._calWithExceptions = new CalendarWithExceptions(cal, weekDayExceptions, workingExceptions, nonWorkingExceptions);
            }
        }

        public int ID { get; private set; }

        public WorkTimeSchedule Schedule
        {
            get
            {
                // Created on first access and reused afterwards.
                if (this._schedule == null)
                    this._schedule = CalendarWithExceptions.CreateWorkTimeSchedule(this._calWithExceptions);

                return this._schedule;
            }
        }

        int GetUID(XElement calElem)
        {
            var elm = calElem.Element(Project.ProjectXMLNamespace + "UID");

            if (elm == null)
                return -1;

            // The explicit int conversion throws FormatException if the UID text is not an
            // integer.
            return (int)elm;
        }

        int GetWeekDay(XElement weekDayElem)
        {
            var elm = weekDayElem.Element(Project.ProjectXMLNamespace + "DayType");

            // A missing DayType is treated as 0, the special-day case.
            if (elm == null)
                return 0;

            return (int)elm;
        }

        List<DateTime> GetDaysRangeInWeekDay(XElement weekDayElem)
        {
            var daysRenge = new List<DateTime>();

            var timePeriod = weekDayElem.Element(Project.ProjectXMLNamespace + "TimePeriod");

            // Without a TimePeriod the list stays empty, so that exception adds no exception days.
            if (timePeriod == null)
                return daysRenge;

            // A missing FromDate or ToDate makes the explicit DateTime conversion throw
            // ArgumentNullException.
            var fromDate = (DateTime)timePeriod.Element(Project.ProjectXMLNamespace + "FromDate");
            var toDate = (DateTime)timePeriod.Element(Project.ProjectXMLNamespace + "ToDate");

            var day = fromDate;

            // The do-while always adds FromDate, even when ToDate is not later. From day 1 to day
            // 3 gives day 1, day 2 and day 3, because the loop stops when the date passes ToDate's date.
            do
            {
                daysRenge.Add(day);

                // Each added date keeps FromDate's time of day; only the loop test compares dates
                // alone.
                day = day + TimeSpan.FromDays(1);
            }
            while (day.Date <= toDate.Date);

            return daysRenge;
        }

        public bool IsBaseCalendar
        {
            get
            {
                var elm = this._calendarElem.Element(Project.ProjectXMLNamespace + "IsBaseCalendar");

                // A calendar without this element counts as a base calendar.
                if (elm == null)
                    return true;

                return (bool)elm;
            }
        }

        public int BaseCalendarID
        {
            get
            {
                var elm = this._calendarElem.Element(Project.ProjectXMLNamespace + "BaseCalendarUID");

                // -1 when the calendar names no base calendar.
                if (elm == null)
                    return -1;

                return (int)elm;
            }
        }
    }

    /// <summary>
    /// Weekday from a WeekDay element: working status from DayWorking and time ranges from the
    /// WorkingTimes child.
    /// </summary>
    public class ProjectWeekDay : WeekDay
    {
        XElement _weekDay;

        internal ProjectWeekDay(XElement weekDay)
        {
            this._weekDay = weekDay;

            IsWorkingDay = IsDayWorking(this._weekDay);
            // A missing WorkingTimes child leaves WorkingTimes empty, because ParseWorkingTimes
            // ignores null.
            ParseWorkingTimes(this._weekDay.Element(Project.ProjectXMLNamespace + "WorkingTimes"), WorkingTimes);
        }

        public static bool IsDayWorking(XElement weekDayElem)
        {
            var elm = weekDayElem.Element(Project.ProjectXMLNamespace + "DayWorking");

            // A missing DayWorking element counts as a working day.
            if (elm == null)
                return true;

            return (bool)elm;
        }

        /// <summary>
        /// Appends one range per WorkingTime to the given list, which callers pass in fresh for
        /// each day. A range such as 08:00 to 12:00 is kept as parsed.
        /// </summary>
        public static void ParseWorkingTimes( XElement elem, List<WorkDayWorkingTime> workingTimes)
        {
            if (elem != null)
            {
                foreach (var dayWorkingTime in elem.Descendants(Project.ProjectXMLNamespace + "WorkingTime"))
                {
                    var time = new ProjectWorkDayWorkingTime(dayWorkingTime);
                    if ((time.From == TimeSpan.Zero) && (time.From == time.To))
                    {
                        //MSproject format says, this means an full 24 hours of working day
                        workingTimes.Add(new WorkDayWorkingTime(new TimeSpan(0, 0, 0), new TimeSpan(24, 0, 0)));
                    }
                    else
                    {
                        workingTimes.Add(time);
                    }
                }
            }
        }
    }

    public class ProjectWorkDayWorkingTime : WorkDayWorkingTime
    {
        /// <summary>
        /// From and To are the FromTime and ToTime texts turned into times of day by
        /// Utils.ToTimeOfDay.
        /// </summary>
        internal ProjectWorkDayWorkingTime(XElement workTime)
        {
            var from = workTime.Element(Project.ProjectXMLNamespace + "FromTime");
            From = Utils.ToTimeOfDay((string)from);

            var to = workTime.Element(Project.ProjectXMLNamespace + "ToTime");
            To = Utils.ToTimeOfDay((string)to);
        }
    }
}
