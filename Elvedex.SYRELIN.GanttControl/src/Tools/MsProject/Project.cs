/*
 * Wraps a loaded project XML document as task, resource and assignment collections whose edits are
 * written back into the same XDocument. The constructor reads the tasks, resources, assignments
 * and calendars in that order, then subscribes the collection-changed handlers. After that, Add
 * and Remove on Tasks, ResourceList and the assignment list insert or detach the matching XML
 * elements. ValidateAssignmentEntries and UpdateAssignmentWorks keep each task's assignments in
 * step with its resource text, effort and progress. When a task has no resources, they substitute
 * a placeholder assignment. SaveTo validates the top task's dates before writing the document out.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Model;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Telerik.Windows.Core;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    public class Project
    {
        /// <summary>
        /// Every element name is built from this namespace, so a lookup with a bare name finds
        /// nothing in a document that uses it.
        /// </summary>
        public static XNamespace ProjectXMLNamespace = "http://schemas.microsoft.com/project";
        private readonly ProjectTaskList _list;
        private readonly AssignmentsList _assgnList;
        private readonly ResourceList _resList;
        private readonly XDocument _document;
        /// <summary>
        /// These cached elements are looked up once in the constructor and receive the XML elements
        /// that the collection-changed handlers insert.
        /// </summary>
        private XElement _tasksElem;
        private XElement _assgnsElem;
        private XElement _projectElem;
        /// <summary>
        /// This stays null when the document has no Resources element, until ResourcesElem creates
        /// one.
        /// </summary>
        private XElement _resourcesElem;
        private string _taskElemName = "Task";
        private string _resElemName = "Resource";
        /// <summary>
        /// Holds the highest task ID read while loading, excluding the top task; it starts at 0, so
        /// a document with no ordinary tasks hands out 1 first.
        /// </summary>
        private int _usedtaskid;

        /// <summary>
        /// Maps task properties to the child element names of a Task element and is handed to every
        /// task wrapper.
        /// </summary>
        protected XElementSubElementNames Names { get; }

        public bool ReadWBSIDsAsManual { get; set; }
        public DateTime? BaseStartTime { get; set; }
        public DateTime? BaseEndTime { get; set; }

        /// <summary>
        /// The Resources element is created and appended under Project on first use, so resources
        /// can be added to a document that had none.
        /// </summary>
        private XElement ResourcesElem
        {
            get
            {
                if (_resourcesElem != null)
                {
                    return _resourcesElem;
                }

                _resourcesElem = new XElement(ProjectXMLNamespace + "Resources");
                _projectElem.Add(_resourcesElem);
                return _resourcesElem;
            }
        }

        public TopProjectTask TopProjectTask { get; }
        public XDocument Document => _document;
        private readonly ProjectCalendarCollection _calendarCollection = new ProjectCalendarCollection();

        public Project(XDocument doc)
        {
            Names = new XElementSubElementNames
            {
                IDField = "UID",
                TaskNameField = "Name",
                IndentLevelField = "OutlineLevel",
                StartDateField = "Start",
                EndDateField = "Finish",
                EffortField = "Work",
                DurationField = "Duration",
                PredecessorIndicesField = "PredecessorLink",
                AssignedResourcesField = "AssignedResources",
                PreferredStartTimeField = "ConstraintDate",
                ProgressPercentField = "PercentComplete",
                TypeField = "Type",
                WBSField = "WBS"
            };

            ReadWBSIDsAsManual = true;
            _document = doc;
            // Elements are looked up by namespace; a missing Tasks, Assignments or Resources
            // element leaves the matching field null.
            _projectElem = doc.Element(ProjectXMLNamespace + "Project");
            _tasksElem = _projectElem.Element(ProjectXMLNamespace + "Tasks");
            _assgnsElem = _projectElem.Element(ProjectXMLNamespace + "Assignments");
            _resourcesElem = _projectElem.Element(ProjectXMLNamespace + "Resources");

            var tasks = _tasksElem?.Descendants(ProjectXMLNamespace + "Task");
            _list = new ProjectTaskList(this);
            _assgnList = new AssignmentsList();
            _resList = new ResourceList();

            var taskColl = _list;
            int gotTopTask = 0;
            foreach (var te in tasks)
            {
                // The first Task element in document order becomes TopProjectTask and is kept out
                // of Tasks. For example, with Task elements of UID 0, 1 and 2, UID 0 is the top
                // task and Tasks holds 1 and 2.
                if (gotTopTask == 0)
                {
                    TopProjectTask = new TopProjectTask(te, Names, ProjectXMLNamespace, doc, this);
                    gotTopTask++;
                    continue;
                }

                var gt = ConstructTask(te, Names, ProjectXMLNamespace, doc);
                taskColl.Add(gt);

                // The running maximum lets CreateTask assign IDs that don't clash with loaded
                // tasks. For example, loaded IDs 3, 7 and 5 leave 7.
                if (gt.ID > _usedtaskid)
                {
                    _usedtaskid = gt.ID;
                }
            }

            // BaseStartTime and BaseEndTime come from the project-level StartDate and FinishDate
            // elements; DateTime.Parse throws when the text is not a date.
            BaseStartTime = DateTime.Parse(_projectElem.Element(ProjectXMLNamespace + "StartDate")?.Value);
            BaseEndTime   = DateTime.Parse(_projectElem.Element(ProjectXMLNamespace + "FinishDate")?.Value);

            // Resources are collected from every Resource element under the document, before
            // assignments, so assignment resource IDs can be checked against ResourceList.
            var resources = doc.Descendants(ProjectXMLNamespace + _resElemName);
            foreach (var re in resources)
            {
                var gr = new ProjectResource(re, ProjectXMLNamespace, _document);
                _resList.Add(gr);
            }

            var assgns = doc.Descendants(ProjectXMLNamespace + "Assignment");
            foreach (var ae in assgns)
            {
                var pa = new ProjectAssignment(this, ae, ProjectXMLNamespace, _document);
                var taskID = pa.TaskUID;
                // Assignments pointing at a missing task or a negative or unknown resource are
                // skipped, so they are not attached to a task; only placeholders are tracked in the list.
                if (taskID == -1 || !Tasks.ContainsTask(taskID))
                {
                    continue;
                }

                // An assignment survives here only if its task is known; the resource check below
                // decides whether it is also attached to the task.
                var pt = Tasks.GetTaskByID(taskID);
                var resID = pa.ResourceUID;
                if (resID < 0 || ResourceList.GetResourceByID(resID) == null)
                {
                    if (resID == DummyResID)
                    {
                        _assgnList.Add(pa);
                    }
                    continue;
                }

                // Only assignments whose resource exists in ResourceList are appended to the
                // task's resource text and kept in the list.
                pt.AssignedResources += pa;
                _assgnList.Add(pa);
            }


            // Tasks are flagged as initialised only after every task and assignment has been read.
            foreach (var pt in Tasks)
            {
                pt.IsInit = true;
            }

            // The handlers are subscribed only after loading. Otherwise every Add above would
            // insert an element again into XML that already holds it.
            Tasks.CollectionChanged += Tasks_CollectionChanged;
            _assgnList.CollectionChanged += _assgnList_CollectionChanged;
            ResourceList.CollectionChanged += ResourceList_CollectionChanged;

            //WorkingDays
            var cals = _projectElem.Element(ProjectXMLNamespace + "Calendars").Descendants(ProjectXMLNamespace + "Calendar");

            foreach (var cal in cals)
            {
                _calendarCollection.Add(new ProjectCalendar(cal));
            }

            // This clears any dirty state that the loading steps left on the top task, so a
            // freshly loaded project starts clean.
            if (TopProjectTask != null)
            {
                TopProjectTask.IsDirty = false;
            }
        }

        /// <summary>
        /// The ID is read from the element on every access; the explicit int conversion throws when
        /// CalendarUID is missing.
        /// </summary>
        int BaseCalendarID => (int) _projectElem.Element(ProjectXMLNamespace + "CalendarUID");

        /// <summary>
        /// The calendar is looked up on each access; ProjectTask.UpdateFinish falls back to plain
        /// date addition when this is null.
        /// </summary>
        public ProjectCalendar BaseCalendar => _calendarCollection.GetCalendarById(BaseCalendarID);

        /// <summary>
        /// This mirrors list changes into the Assignments element. A new item at the end of the
        /// list is appended. Otherwise it is inserted before the XML Assignment element at the same
        /// index; for example, an insert at list index 1 goes before the second existing Assignment
        /// element. Only Add and Remove touch the XML.
        /// </summary>
        private void _assgnList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ProjectAssignment pa in e.NewItems)
                    {
                        var index = _assgnList.IndexOf(pa);
                        if (index == _assgnList.Count - 1 || _assgnList.Count == 0)
                        {
                            _assgnsElem.Add(pa.XElement);
                        }
                        else
                        {
                            _assgnsElem.Descendants(ProjectXMLNamespace + "Assignment")
                                .ElementAt(index).AddBeforeSelf(pa.XElement);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ProjectAssignment pa in e.OldItems)
                    {
                        pa.XElement.Remove();
                    }

                    break;
            }
        }

        private void Tasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ProjectTask pt in e.NewItems)
                    {
                        // The Tasks list omits the top task, but the XML does not, so the XML
                        // position is index + 1. For example, an insert at list index 0 goes
                        // before the second Task element, the first ordinary one.
                        var index = Tasks.IndexOf(pt);
                        if (index == Tasks.Count - 1 || Tasks.Count == 0)
                        {
                            _tasksElem.Add(pt.XElement);
                        }
                        else
                        {
                            _tasksElem.Descendants(ProjectXMLNamespace + "Task")
                                .ElementAt(index + 1).AddBeforeSelf(pt.XElement);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ProjectTask pt in e.OldItems)
                    {
                        pt.XElement.Remove();
                    }

                    break;
            }
        }

        /// <summary>
        /// This follows the same scheme as the assignment handler, through ResourcesElem so that a
        /// missing Resources element is created first.
        /// </summary>
        private void ResourceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (ProjectResource gr in e.NewItems)
                    {
                        var index = ResourceList.IndexOf(gr);
                        if (index == ResourceList.Count - 1 || ResourceList.Count == 0)
                        {
                            ResourcesElem.Add(gr.XElement);
                        }
                        else
                        {
                            ResourcesElem.Descendants(ProjectXMLNamespace + "Resource")
                                .ElementAt(index).AddBeforeSelf(gr.XElement);
                        }
                    }

                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (ProjectResource gr in e.OldItems)
                    {
                        gr.XElement.Remove();
                    }

                    break;
            }
        }

        /// <summary>
        /// The counter is pre-incremented: after loading a maximum of 7, successive calls return 8,
        /// 9 and so on.
        /// </summary>
        int GetNextUsableID()
        {
            return ++_usedtaskid;
        }

        public ProjectTaskList Tasks => _list;
        public ResourceList ResourceList => _resList;
        IPlanGanttModel Model { get; set; }

        public void InitFrom(IPlanGanttModel ganttModel)
        {
            Model = ganttModel;
            // Clear raises a Reset action, which ResourceList_CollectionChanged ignores, so each
            // resource's element is detached from the XML by hand first.
            foreach (ProjectResource oldResource in ResourceList)
            {
                oldResource.XElement.Remove();
            }
            ResourceList.Clear();

            foreach (IGanttResource ganttResource in ganttModel.GanttResources)
            {
                // Each model resource becomes a new element; adding it to ResourceList makes the
                // handler insert that element into the XML.
                ProjectResource resource = CreateResource();
                resource.ID = GetResourceID(ganttResource.ResourceID);
                resource.ResourceName = ganttResource.ResourceName;
                ResourceList.Add(resource);
            }
        }

        /// <summary>
        /// A numeric ID string is used as is; anything else gets Count + 1. For example, "12" gives
        /// 12, and "abc" with three resources already in the list gives 4.
        /// </summary>
        private int GetResourceID(string idString)
        {
            if (int.TryParse(idString, out int result))
            {
                return result;
            }
            return ResourceList.Count + 1;
        }

        /// <summary>
        /// The task is built detached from the XML and left out of Tasks; adding it to Tasks is
        /// what inserts its element. Setting StartDate and Effort makes the task recompute EndDate.
        /// Setting PreferredStartTime also writes the constraint type that makes it readable again.
        /// </summary>
        public ProjectTask CreateTask()
        {
            if (_tasksElem == null)
            {
                throw new Exception("Project instance is not initialized with a proper XDocument.");
            }

            var elem = new XElement(ProjectXMLNamespace + _taskElemName);
            var task = ConstructTask(elem, Names, ProjectXMLNamespace, _document);
            task.TaskName = "New Task";
            task.StartDate = TopProjectTask.StartDate;
            task.Effort = TimeSpan.FromDays(1);
            task.ID = GetNextUsableID();
            task.PreferredStartTime = TopProjectTask.StartDate;
            task.SetDateDescendantValue("CreateDate", new DateTime(DateTime.Now.Ticks, DateTimeKind.Utc));
            task.SetDescendantValue("IsNull", "0");
            task.IsInit = true;

            return task;
        }

        /// <summary>
        /// Loading and CreateTask both go through this factory, so an override changes the type of
        /// every task the project holds.
        /// </summary>
        protected virtual ProjectTask ConstructTask(XElement taskElem, XElementSubElementNames names, XNamespace projectXMLNamespace, XDocument doc)
        {
            return new ProjectTask(taskElem, Names, ProjectXMLNamespace, doc, this);
        }

        /// <summary>
        /// The resource is returned detached; it reaches the XML only when added to ResourceList. A
        /// null _tasksElem marks a document without a Tasks element.
        /// </summary>
        public ProjectResource CreateResource()
        {
            if (_tasksElem == null)
            {
                throw new Exception("Project instance is not initialized with a proper XDocument.");
            }

            var elem = new XElement(ProjectXMLNamespace + _resElemName);
            return new ProjectResource(elem, ProjectXMLNamespace, _document);
        }

        /// <summary>
        /// The assignment is returned detached and gets its element inserted only when added to the
        /// assignment list.
        /// </summary>
        public ProjectAssignment CreateAssignment()
        {
            if (_tasksElem == null)
            {
                throw new Exception("Project instance is not initialized with a proper XDocument.");
            }

            var elem = new XElement(ProjectXMLNamespace + "Assignment");

            return new ProjectAssignment(this, elem, ProjectXMLNamespace, _document);
        }

        /// <summary>
        /// Dates are validated on the top task before the document is written.
        /// </summary>
        public void SaveTo(Stream stream)
        {
            TopProjectTask.ValidateDates();
            _document.Save(stream);
        }

        public static Project FromStream(Stream stream)
        {
            // XDocument.Load throws on malformed XML.
            var doc = XDocument.Load(stream);

            if (doc == null)
            {
                throw new Exception("The stream passed into FromStream does not contain an Xml Document.");
            }

            return new Project(doc);
        }

        /// <summary>
        /// This resource UID marks placeholder assignments. Loading keeps assignments carrying it,
        /// InsertDummyAssignment writes it, and RemoveDummyAssignment finds placeholders by it.
        /// </summary>
        private static int DummyResID = -65535;

        /// <summary>
        /// This reconciles the task's stored assignments with those parsed from its
        /// AssignedResources text, matching by resource ID. Unmatched stored ones are removed,
        /// matched ones take the parsed allocation units, and leftover parsed ones are added, and
        /// adding and removing through _assgnList updates the XML. For example, stored resources 1
        /// and 2 against text naming 2 and 3 remove 1, update 2 and add 3. The works are
        /// redistributed afterwards.
        /// </summary>
        internal void ValidateAssignmentEntries(ProjectTask pt)
        {
            var curAssigns = _assgnList.GetAssignmentByTaskID(pt.ID);
            var assgnsFromText = Utils.ConvertResourceTextToAssignments(pt, this);
            foreach (var curAss in curAssigns)
            {
                var ass = assgnsFromText.GetAssignmentByResourceID(curAss.ResourceUID);

                if (ass.Length == 0)
                {
                    _assgnList.Remove(curAss);
                }
                else
                {
                    var ass2 = ass[0];
                    curAss.AllocationUnits = ass2.AllocationUnits;
                    // The matched parsed entry is dropped so the loop below adds only the
                    // resources that are new.
                    assgnsFromText.Remove(ass2);
                }
            }
            foreach (var ass in assgnsFromText)
            {
                _assgnList.Add(ass);
            }

            UpdateAssignmentWorks(pt);
        }

        /// <summary>
        /// Any placeholder is removed first. A task with empty resource text then gets a fresh
        /// placeholder carrying all its work; otherwise total and remaining work are split across
        /// the assignments.
        /// </summary>
        internal void UpdateAssignmentWorks(ProjectTask pt)
        {
            var curAssigns = _assgnList.GetAssignmentByTaskID(pt.ID);
            RemoveDummyAssignment(curAssigns);
            if (string.IsNullOrEmpty(pt.AssignedResources))
            {
                InsertDummyAssignment(pt);
                return;
            }
                

            UpdateAssignmentTotalWorks(pt, curAssigns);
            UpdateAssignmentRemainingWorks(pt, curAssigns);
        }

        /// <summary>
        /// The placeholder books the whole effort at 100 allocation units. For example, 10h effort
        /// at 40% progress gives remaining work of 6h and actual work of 4h. Stop is then start +
        /// 4h, or the end of 4h of working time when the model has a work-time schedule.
        /// </summary>
        internal void InsertDummyAssignment(ProjectTask pt)
        {
            ProjectAssignment pa = CreateAssignment();
            pa.ResourceUID = DummyResID;
            pa.TaskUID = pt.ID;
            pa.AllocationUnits = 100;
            pa.Work = pt.Effort;
            pa.ActualWork = pt.Effort - pt.RemainingWork;
            pa.RemainingWork = pt.RemainingWork;
            pa.Start = pt.StartDate;
            if (Model == null || Model.WorkTimeSchedule == null)
            {
                pa.Stop = pt.StartDate + pa.ActualWork;
            }
            else
            {
                pa.Stop = Model.WorkTimeSchedule.GetEnd(pa.Start, pa.ActualWork);
            }
            
            pa.Finish = pt.EndDate;

            _assgnList.Add(pa);
        }

        /// <summary>
        /// Only the first placeholder found is removed.
        /// </summary>
        private void RemoveDummyAssignment(ProjectAssignment[] curAssigns)
        {
            foreach (var ass in curAssigns)
            {
                if (ass.ResourceUID == DummyResID)
                {
                    _assgnList.Remove(ass);
                    break;
                }
            }
        }

        /// <summary>
        /// This splits pt.Effort across the assignments in proportion to their current Work. If any
        /// assignment has zero work, the sum resets to zero and every share becomes equal. The last
        /// assignment takes the remainder, so the total matches despite tick truncation. For
        /// example, 10h over works of 2h and 3h gives 4h and 6h, and 10h over works of 0h and 3h
        /// gives 5h and 5h.
        /// </summary>
        internal void UpdateAssignmentTotalWorks(ProjectTask pt, ProjectAssignment[] curAssigns)
        {
            var taskTotalWorChange = pt.Effort;


            var curSumWorkChange = new TimeSpan(0);
            foreach (var ass in curAssigns)
            {
                if (ass.Work == new TimeSpan(0))
                {
                    curSumWorkChange = new TimeSpan(0);
                    break;
                }
                curSumWorkChange += ass.Work;
            }
            

            // Nothing changes when the assignments already add up to the task effort, including
            // the empty-array case with zero effort.
            if (curSumWorkChange == taskTotalWorChange) return;

            int i = 0;
            var sum = new TimeSpan(0);
            foreach (var ass in curAssigns)
            {
                i++;
                double ratio = 1.0 / curAssigns.Length;
                if (curSumWorkChange > new TimeSpan(0))
                {
                    ratio = (double) ass.Work.Ticks / curSumWorkChange.Ticks;
                }
                if (i == curAssigns.Length)
                {
                    ass.Work = taskTotalWorChange - sum;
                }
                else
                {
                    ass.Work = TimeSpan.FromTicks((long)(taskTotalWorChange.Ticks * ratio));
                }

                sum += ass.Work;
            }
        }

        /// <summary>
        /// This uses the same proportional split for pt.RemainingWork, based on each assignment's
        /// current RemainingWork. ActualWork, Stop and Finish are then recomputed from the new
        /// share. For example, 6h remaining over shares of 1h and 2h gives 2h and 4h.
        /// </summary>
        internal void UpdateAssignmentRemainingWorks(ProjectTask pt, ProjectAssignment[] curAssigns)
        {
            var taskRemWorkChange = pt.RemainingWork;

            var curSumWorkChange = new TimeSpan(0);
            foreach (var ass in curAssigns)
            {
                // Preset so that on the early return every assignment reports its completed work as
                // actual, with the stop that work gives.
                ass.ActualWork = ass.Work - ass.RemainingWork;
                ass.Start = pt.StartDate;
                ass.Stop = (Model == null || Model.WorkTimeSchedule == null) ? pt.StartDate + ass.ActualWork : Model.WorkTimeSchedule.GetEnd(ass.Start, ass.ActualWork);

                if (ass.RemainingWork == new TimeSpan(0))
                {
                    curSumWorkChange = new TimeSpan(0);
                    break;
                }
                curSumWorkChange += ass.RemainingWork;
            }

            if (curSumWorkChange == taskRemWorkChange) return;

            int i = 0;
            var sum = new TimeSpan(0);
            foreach (var ass in curAssigns)
            {
                i++;
                double ratio = 1.0 / curAssigns.Length;
                if (curSumWorkChange > new TimeSpan(0))
                {
                    ratio = (double) ass.RemainingWork.Ticks / curSumWorkChange.Ticks;
                }
                if (i == curAssigns.Length)
                {
                    ass.RemainingWork = taskRemWorkChange - sum;
                }
                else
                {
                    ass.RemainingWork = TimeSpan.FromTicks((long) (taskRemWorkChange.Ticks * ratio));
                }

                // Actual work is whatever part of the assignment's total work is not remaining, so
                // Stop marks where that completed work ends.
                ass.ActualWork = ass.Work - ass.RemainingWork;

                ass.Start = pt.StartDate;
                if(Model == null || Model.WorkTimeSchedule == null)
                {
                    ass.Stop = pt.StartDate + ass.ActualWork;
                }
                else
                {
                    ass.Stop = Model.WorkTimeSchedule.GetEnd(ass.Start, ass.ActualWork);
                }
                    
                ass.Resume = DateTime.MinValue;
                ass.Finish = pt.EndDate;

                sum += ass.RemainingWork;
            }
        }

        /// <summary>
        /// This maps a 1-based sort order to a 0-based list index, for example 1 to 0; subclasses
        /// may override it.
        /// </summary>
        protected internal virtual int SortOrderToListIndex(int i)
        {
            return i - 1;
        }
    }
}
