/*
 * Wraps a project XML document in an object model whose lists and the XML are kept in step. The
 * constructor reads the Project element. The first Task element becomes the top task, and the
 * remaining ones become ProjectTask objects in Tasks. Resources, assignments and calendars are
 * then loaded. Only after loading are handlers attached, and they copy every later Add or Remove
 * on the task, resource and assignment lists into the matching XML container. SaveTo then writes
 * the same document. Assignment work is split among a task's assignments in proportion to their
 * current work, and a task without resources gets one placeholder assignment instead.
 */
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace MelleRa.ProjectModel
{
    public class Project
    {
        /// <summary>
        /// Every element lookup and every new element is qualified with this namespace, so elements
        /// in any other namespace are not found.
        /// </summary>
        public static XNamespace ProjectXMLNamespace = "http://schemas.microsoft.com/project";
        /// <summary>
        /// Maps model fields to XML child element names, for example the ID to "UID"; the same
        /// mapping is handed to each task that is constructed.
        /// </summary>
        private XElementSubElementNames names;
        protected XElementSubElementNames Names
        {
            get { return names; }
        }
        /// <summary>
        /// Set to true by the constructor; this class only stores the flag.
        /// </summary>
        public bool ReadWBSIDsAsManual { get; set; }

        public DateTime? BaseStartTime { get; set; }
        public DateTime? BaseEndTime { get; set; }
        /// <summary>
        /// Local element names used when creating tasks and resources, and when finding or
        /// inserting Resource elements.
        /// </summary>
        string taskElemName = "Task";
        string resElemName = "Resource";
        private ProjectTaskList _list;

        private AssignmentsList _assgnList;
        private ResourceList _resList;
        private ProjectCalendarCollection _calendarCollection = new ProjectCalendarCollection();

        private XDocument doc;
        private XElement tasksElem;
        private XElement assgnsElem;
        private XElement projectElem;
        private XElement _resourcesElem;
        /// <summary>
        /// Highest task UID seen while loading. GetNextUsableID pre-increments it, so if the
        /// largest loaded UID is 12, the first CreateTask gets 13. The top task's UID is not
        /// counted.
        /// </summary>
        private int usedtaskid;
        /// <summary>
        /// Resource UID that marks a task's placeholder assignment. It is negative, so it cannot
        /// match a loaded resource, because those need resID &gt;= 0 to be attached.
        /// </summary>
        private static int DummyResID = -65535;

        /// <summary>
        /// The first Task element in document order; it is kept out of the Tasks list.
        /// </summary>
        private TopProjectTask topProjectTask;

        private XElement ResourcesElem
        {
            // Creates and appends a Resources element only on first use when the document has
            // none, so a resource being added always has a parent.
            get
            {
                if (_resourcesElem == null)
                {
                    _resourcesElem = new XElement(ProjectXMLNamespace + "Resources");
                    projectElem.Add(_resourcesElem);
                }
                return _resourcesElem;
            }
        }

        public TopProjectTask TopProjectTask { get { return topProjectTask; } }
        public XDocument Document { get { return doc; } }

        public Project(XDocument doc)
        {
            names = new XElementSubElementNames
            {
                IDField = "UID",
                TaskNameField = "Name",
                IndentLevelField = "OutlineLevel",
                StartDateField = "Start",
                EndDateField = "Finish",
                EffortField = "Work",
                DurationField = "Duration",
                PredecessorIndicesField = "PredecessorLink",
                PreferredStartTimeField = "ConstraintDate",
                ProgressPercentField = "PercentComplete",
                TypeField = "Type",
                WBSField = "WBS",
            };
            ReadWBSIDsAsManual = true;
            this.doc = doc;
            // Any of these may be null if the element is absent. tasksElem is dereferenced right
            // below, so a Tasks element is required.
            projectElem = doc.Element(ProjectXMLNamespace + "Project");
            tasksElem = projectElem.Element(ProjectXMLNamespace + "Tasks");
            assgnsElem = projectElem.Element(ProjectXMLNamespace + "Assignments");
            _resourcesElem = projectElem.Element(ProjectXMLNamespace + "Resources");
            // Descendants yields elements in document order, which is why the first one can be
            // treated as the top task.
            var ie = tasksElem.Descendants(ProjectXMLNamespace + "Task");
            _list = new ProjectTaskList(this);
            _assgnList = new AssignmentsList();
            _resList = new ResourceList();
            var list = _list;
            int i = 0;
            foreach (var taskElem in ie)
            {
                if (i == 0)
                {
                    topProjectTask = new TopProjectTask(taskElem, names, ProjectXMLNamespace, doc, this);
                    i++;
                }
                else
                {
                    ProjectTask t = ConstructTask(taskElem, names, ProjectXMLNamespace, doc);
                    list.Add(t);
                    // Keeps the running maximum so new tasks get IDs above every loaded one.
                    if (t.ID > usedtaskid)
                    {
                        usedtaskid = t.ID;
                    }
                }
            }
            BaseStartTime = DateTime.Parse(projectElem.Element(ProjectXMLNamespace + "StartDate")?.Value);
            BaseEndTime = DateTime.Parse(projectElem.Element(ProjectXMLNamespace + "FinishDate")?.Value);
            ResourceList resList = this._resList;
            // Searches the whole document, not only the Resources element, for Resource elements.
            foreach (var resElem in doc.Descendants(ProjectXMLNamespace + resElemName))
            {
                ProjectResource res = new ProjectResource(resElem, ProjectXMLNamespace, this.doc);
                resList.Add(res);
            }


            foreach (var assgnElem in doc.Descendants(ProjectXMLNamespace + "Assignment"))
            {
                ProjectAssignment assgn = new ProjectAssignment(this, assgnElem, ProjectXMLNamespace, this.doc);
                int taskID = assgn.TaskUID;
                // An assignment is kept only if both its task and its resource were loaded, or if
                // it is a task's placeholder. A skipped one is not in the assignment list, but its
                // element stays in the document.
                if (taskID != -1 && Tasks.GetTaskByID(taskID) != null)
                {
                    ProjectTask task = Tasks.GetTaskByID(taskID);
                    int resID = assgn.ResourceUID;

                    // A real assignment also gets attached to its task through AssignedResources;
                    // a placeholder only goes into the assignment list.
                    if (resID >= 0 && this.ResourceList.GetResourceByID(resID) != null)
                    {
                        task.AssignedResources += assgn;
                        _assgnList.Add(assgn);
                    }
                    else if (resID == DummyResID)
                    {
                        _assgnList.Add(assgn);
                    }
                }

            }

            // Marks every loaded task as initialized only after its assignments have been
            // attached.
            foreach (ProjectTask t in Tasks)
            {
                t.IsInit = true;
            }
            // Subscribed after loading, because the load-time Adds would otherwise append elements
            // that are already in the document a second time.
            Tasks.CollectionChanged += Tasks_CollectionChanged;
            _assgnList.CollectionChanged += _assgnList_CollectionChanged;
            this.ResourceList.CollectionChanged += ResourceList_CollectionChanged;

            // The Calendars element is dereferenced directly, so a document without one throws
            // here.
            foreach (var calendarElem in projectElem.Element(ProjectXMLNamespace + "Calendars").Descendants(ProjectXMLNamespace+ "Calendar"))
            {
                _calendarCollection.Add (new ProjectCalendar(calendarElem));
            }



            // Clears the dirty flag so that a freshly loaded project starts out unchanged.
            if (this.TopProjectTask != null)
            {
                this.TopProjectTask.IsDirty = false;
            } 
        }

        /// <summary>
        /// The explicit int conversion of XElement throws if CalendarUID is missing or not an
        /// integer.
        /// </summary>
        private int BaseCalendarID { get { return (int)projectElem.Element(ProjectXMLNamespace + "CalendarUID"); } }

        public ProjectCalendar BaseCalendar { get{return _calendarCollection.GetCalendarById(BaseCalendarID); }
    }

        /// <summary>
        /// Mirrors the assignment list into the Assignments element. An item at the end of the list
        /// is appended. Otherwise it goes before the Assignment element at the same index, so XML
        /// order follows list order. For example, inserting x at index 1 of [a,b,c] places x's
        /// element before b's.
        /// </summary>
        void _assgnList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectAssignment t in e.NewItems)
                {
                    var ind = _assgnList.IndexOf(t);
                    if (ind == _assgnList.Count - 1 || _assgnList.Count == 0)
                    {
                        this.assgnsElem.Add(t.XElement);
                    }
                    else
                    {
                        assgnsElem.Descendants(ProjectXMLNamespace + "Assignment").ElementAt(ind).AddBeforeSelf(t.XElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectAssignment oldItem in e.OldItems)
                {
                    // Detaching the element is enough to drop it from the saved document.
                    oldItem.XElement.Remove();
                }
            }
        }

        /// <summary>
        /// Same mirroring for tasks. The element index is one higher than the list index because
        /// the top task's element comes first but is not in the list, so inserting at list index 0
        /// goes before element 1.
        /// </summary>
        void Tasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectTask t in e.NewItems)
                {
                    var ind = Tasks.IndexOf(t);
                    if (ind == Tasks.Count - 1 || Tasks.Count == 0)
                    {
                        this.tasksElem.Add(t.XElement);
                    }
                    else
                    {
                        //+1 to account for the top project
                        tasksElem.Descendants(ProjectXMLNamespace + "Task").ElementAt(ind + 1).AddBeforeSelf(t.XElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectTask oldItem in e.OldItems)
                {
                    oldItem.XElement.Remove();
                }
            }

        }

        /// <summary>
        /// Same mirroring for resources. It goes through ResourcesElem, so the Resources container
        /// is created if the document had none.
        /// </summary>
        void ResourceList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectResource r in e.NewItems)
                {
                    var ind = this.ResourceList.IndexOf(r);

                    if (ind == this.ResourceList.Count - 1 || this.ResourceList.Count == 0)
                    {
                        this.ResourcesElem.Add(r.XElement);
                    }
                    else
                    {
                        var insertPt = ResourcesElem.Descendants(ProjectXMLNamespace + resElemName).ElementAt(ind);
                        insertPt.AddBeforeSelf(r.XElement);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectResource oldItem in e.OldItems)
                {
                    oldItem.XElement.Remove();
                }
            }
        }

        /// <summary>
        /// Pre-increment, so each call returns a new, higher ID.
        /// </summary>
        private int GetNextUsableID()
        {
            return ++usedtaskid;
        }

        /// <summary>
        /// The tasks contained in the project.
        /// </summary>        
        public ProjectTaskList Tasks
        {
            get { return _list; }
        }

        public ResourceList ResourceList
        {
            get { return _resList; }
        }

        /// <summary>
        /// The Gantt model that was initially passed to Project via InitFrom,
        /// if any.
        /// </summary>
        IGanttModel Model { get; set; }

        /// <summary>
        /// Replaces every resource with those of the Gantt model. The list handler acts only on Add
        /// and Remove, so each element is detached from the XML before the list is cleared. The
        /// model is kept for its work time schedule, which later assignment updates use.
        /// </summary>
        public void InitFrom(IGanttModel ganttModel)
        {
            Model = ganttModel;
            foreach (ProjectResource oldRes in this.ResourceList)
            {
                oldRes.XElement.Remove();
            }
            this.ResourceList.Clear();
            foreach (var ganttres in ganttModel.GanttResources)
            {
                var res = CreateResource();
                res.ID = GetResourceID(ganttres.ResourceID);
                res.ResourceName = ganttres.ResourceName;
                this.ResourceList.Add(res);
            }
        }

        /// <summary>
        /// A numeric ID string is used as is. Any other string gets Count + 1 at the time of the
        /// call; with two resources already added, that is 3.
        /// </summary>
        private int GetResourceID(string idString)
        {
            int id;
            if (int.TryParse(idString, out id))
            {
                return id;
            }
            return this.ResourceList.Count + 1;
        }

        /// <summary>
        /// Creates an empty task constructed from an available empty Xml element.
        /// </summary>
        /// <returns>A task constructed from an available empty Xml element.</returns>
        public ProjectTask CreateTask()
        {
            if (tasksElem == null)
            {
                throw new Exception("Project instance is not initialized with a proper XDocument.");
            }
            var newXTask = new XElement(ProjectXMLNamespace + taskElemName);
            var returnTask = ConstructTask(newXTask, names, ProjectXMLNamespace, doc);
            returnTask.TaskName = "New Task";
            returnTask.StartDate = this.TopProjectTask.StartDate;
            returnTask.Effort = TimeSpan.FromDays(1);
            returnTask.ID = GetNextUsableID();
            returnTask.PreferredStartTime = this.TopProjectTask.StartDate;
            returnTask.SetDateDescendantValue("CreateDate", new DateTime(DateTime.Now.Ticks, DateTimeKind.Utc));
            returnTask.SetDescendantValue ("IsNull", "0");
            returnTask.IsInit = true;
            return returnTask;
        }

        /// <summary>
        /// Virtual hook for subclasses to supply a ProjectTask subtype. The base version uses the
        /// instance's names and namespace fields.
        /// </summary>
        protected virtual ProjectTask ConstructTask(XElement taskElem, XElementSubElementNames names, XNamespace projectXMLNamespace, XDocument doc)
        {
            return new ProjectTask(taskElem, this.names, ProjectXMLNamespace, doc, this);
        }

        /// <summary>
        /// Creates an empty resource constructed from an available empty Xml element.
        /// </summary>
        /// <returns>A resource constructed from an available empty Xml element.</returns>
        public ProjectResource CreateResource()
        {
            if (tasksElem == null)
            {
                throw new Exception("Project instance is not initialized with a proper XDocument.");
            }
            var newXRes = new XElement(ProjectXMLNamespace + resElemName);
            var returnRes = new ProjectResource(newXRes, ProjectXMLNamespace, doc);
            return returnRes;
        }

        /// <summary>
        /// Creates an empty resource assignment constructed from an available empty Xml element.
        /// </summary>
        /// <returns>A resource assignment constructed from an available empty Xml element.</returns>
        public ProjectAssignment CreateAssignment()
        {
            if (tasksElem == null)
            {
                throw new Exception("Project instance is not initialized with a proper XDocument.");
            }
            var newXAssgn = new XElement(ProjectXMLNamespace + "Assignment");
            var returnAssgn = new ProjectAssignment(this, newXAssgn, ProjectXMLNamespace, doc);
            return returnAssgn;
        }
        /// <summary>
        /// Saves a projec to a project format (.xml) file.
        /// </summary>
        /// <param name="stream">The output file stream stream used to save the project file. Note that it must be (readable and) writeable.</param>
        public void SaveTo(Stream stream)
        {
            //top task isn't included in the task list, so it needs to be updated explicitly.
            this.TopProjectTask.ValidateDates();
            doc.Save(stream);
        }

        /// <summary>
        /// Loads a project from a (project format) stream.
        /// </summary>
        /// <param name="stream">the input file stream to load the project from. It must be readable.</param>
        /// <returns>A Project instance containing the data loaded from the stream.</returns>
        public static Project FromStream(Stream stream)
        {            
            XDocument doc = XDocument.Load(stream);
            if (doc == null)
            {
                throw new Exception("The stream passed into FromStream does not contain an Xml Document.");
            }

            return new Project(doc);
        }

        /// <summary>
        /// Reconciles the task's stored assignments with those parsed from its resource text. A
        /// stored assignment whose resource is still listed keeps its element but takes the new
        /// allocation units; one no longer listed is removed. Parsed entries that were matched are
        /// dropped, and the rest are added. For example, stored {R1,R2} and text {R2,R3} remove R1,
        /// update R2 and add R3. Work is then redistributed.
        /// </summary>
        internal void ValidateAssignmentEntries(ProjectTask pt)
        {
            //check if the pt's assignment's ResourceUID's in pt.assignedResources is same, else update that length and re-set metric!
            ProjectAssignment[] assignments = _assgnList.GetAssignmentByTaskID(pt.ID);
            var assignmentList = Utils.ConvertResourceTextToAssignments(pt,this);
            foreach (ProjectAssignment assg in assignments)
            {
                ProjectAssignment[] newAssignment = assignmentList.GetAssignmentByResourceID(assg.ResourceUID);
                if (newAssignment.Length == 0)
                {
                    _assgnList.Remove(assg);
                }
                else
                {
                    ProjectAssignment newAssg = newAssignment[0];
                    assg.AllocationUnits = newAssg.AllocationUnits;
                    assignmentList.Remove(newAssg);
                }
            }

            foreach (ProjectAssignment assg in assignmentList)
            {
                _assgnList.Add(assg);
            }
            UpdateAssignmentWorks(pt);

        }

        /// <summary>
        /// The placeholder is removed first, so a task keeps at most one, and a new one is inserted
        /// only when the task has no resources.
        /// </summary>
        internal void UpdateAssignmentWorks (ProjectTask pt)
        {
            ProjectAssignment[] assignments = _assgnList.GetAssignmentByTaskID(pt.ID);

            RemoveDummyAssignment(assignments);

            if (string.IsNullOrEmpty(pt.AssignedResources))
            {
                InsertDummyAssignment(pt);
                return;
            }

            UpdateAssignmentTotalWorks(pt, assignments);            

            UpdateAssignmentRemainingWorks(pt, assignments);

        }

        /// <summary>
        /// The placeholder takes the whole task at 100 units. With effort 8h and remaining 2h,
        /// actual work is 6h. Without a work schedule, Stop is Start + 6h of clock time; with one,
        /// the schedule computes the end of 6h of work.
        /// </summary>
        internal void InsertDummyAssignment (ProjectTask pt)
        {
            var dummyAssgn = CreateAssignment();
            dummyAssgn.ResourceUID = DummyResID;
            dummyAssgn.TaskUID = pt.ID;
            dummyAssgn.AllocationUnits = 100;
            dummyAssgn.Work = pt.Effort;
            dummyAssgn.ActualWork = pt.Effort - pt.RemainingWork;
            dummyAssgn.RemainingWork = pt.RemainingWork;
            dummyAssgn.Start = pt.StartDate;

            if (Model == null || Model.WorkTimeSchedule == null)
            {
                dummyAssgn.Stop = pt.StartDate + dummyAssgn.ActualWork;
            }
            else
            {
                dummyAssgn.Stop = Model.WorkTimeSchedule.GetEnd(dummyAssgn.Start, dummyAssgn.ActualWork);
            }
            dummyAssgn.Finish = pt.EndDate;
            _assgnList.Add(dummyAssgn);
        }

        /// <summary>
        /// Removes only the first placeholder it finds.
        /// </summary>
        void RemoveDummyAssignment(ProjectAssignment [] curAssigns)
        {
            //Look through old Project to see if there are any dummy assignments there, and remove this.
            foreach (ProjectAssignment assg in curAssigns)
            {
                if (assg.ResourceUID == DummyResID)
                {
                    _assgnList.Remove(assg);
                    break;
                }
            }
        }

        /// <summary>
        /// Spreads the task's effort over its assignments in proportion to their current work. If
        /// any assignment has zero work, the total is forced to zero and the split becomes equal.
        /// The last assignment gets effort minus the sum so far, so the shares add up exactly
        /// despite truncation. For example, effort 10h with works 2h and 3h gives 4h and 6h; with
        /// three assignments and 10 ticks, the split is 3, 3 and 4.
        /// </summary>
        internal void UpdateAssignmentTotalWorks (ProjectTask pt, ProjectAssignment [] curAssigns)
        {
            var effort = pt.Effort;
            var totalWork = TimeSpan.Zero;
            foreach (ProjectAssignment assg in curAssigns)
            {
                if (assg.Work == TimeSpan.Zero)
                {
                    totalWork = TimeSpan.Zero;
                    break;
                }
                totalWork += assg.Work;
            }

            // Nothing changes when the parts already sum to the effort.
            if (totalWork == effort) return;
            
            int i = 0;
            TimeSpan cumulative = TimeSpan.Zero;
            foreach (ProjectAssignment assg in curAssigns)
            {
                i++;
                double resourceDist = 1.0 / curAssigns.Length;
                if (totalWork > TimeSpan.Zero)
                {
                    resourceDist = (double)assg.Work.Ticks / (double)totalWork.Ticks;
                }
                if (i == curAssigns.Length)
                {
                    assg.Work = effort - cumulative;
                }
                else
                {
                    assg.Work = TimeSpan.FromTicks((long)(effort.Ticks * resourceDist));
                }
                cumulative += assg.Work;
            }
        }

        /// <summary>
        /// Same proportional split for remaining work, and each assignment's actual work, start and
        /// stop are refreshed along the way. The first loop stops at the first assignment with zero
        /// remaining work and forces an equal split. For example, remaining 6h over remaining works
        /// of 1h and 2h gives 2h and 4h; if each has 4h of work, actual work becomes 2h and 0h.
        /// </summary>
        internal void UpdateAssignmentRemainingWorks(ProjectTask pt, ProjectAssignment [] curAssigns)
        {
            var remainingWork = pt.RemainingWork;
            var effort = pt.Effort;
            var totalWork = TimeSpan.Zero;
            foreach (ProjectAssignment assg in curAssigns)
            {
                assg.ActualWork = assg.Work - assg.RemainingWork;
                assg.Start = pt.StartDate;
                assg.Stop = (Model == null || Model.WorkTimeSchedule == null) ? pt.StartDate + assg.ActualWork : Model.WorkTimeSchedule.GetEnd(assg.Start, assg.ActualWork);
                if (assg.RemainingWork == TimeSpan.Zero)
                {
                    totalWork = TimeSpan.Zero;
                    break;
                }
                totalWork += assg.RemainingWork;
            }
            if (totalWork == remainingWork) return;

            int i = 0;
            TimeSpan cumulative = TimeSpan.Zero;
            foreach (ProjectAssignment assg in curAssigns)
            {
                i++;
                double resourceDist = 1.0 / curAssigns.Length;
                if (totalWork > TimeSpan.Zero)
                {
                    resourceDist = (double)assg.RemainingWork.Ticks / (double)totalWork.Ticks;
                }
                if (i == curAssigns.Length)
                {
                    assg.RemainingWork = remainingWork - cumulative;
                }
                else
                {
                    assg.RemainingWork = TimeSpan.FromTicks((long)(remainingWork.Ticks * resourceDist));
                }

                assg.ActualWork = assg.Work - assg.RemainingWork;
                assg.Start = pt.StartDate;
                if (Model == null || Model.WorkTimeSchedule == null)
                {
                    assg.Stop = pt.StartDate + assg.ActualWork;
                }
                else
                {
                    assg.Stop = Model.WorkTimeSchedule.GetEnd(assg.Start, assg.ActualWork);
                }

                // Resume is cleared and Finish is set to the task's end for every assignment that
                // is redistributed.
                assg.Resume = DateTime.MinValue;
                assg.Finish = pt.EndDate;

                cumulative += assg.RemainingWork;
            }
        }

        /// <summary>
        /// Converts a 1-based sort order to a 0-based list index, so 1 maps to 0; subclasses may
        /// change the mapping.
        /// </summary>
        protected internal virtual int SortOrderToListIndex (int i)
        {
            return i-1;
        }
    }
}
