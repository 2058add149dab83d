using MelleRa.GanttControls.HierarchicalModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;



namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A base model which holds together all aspects required by the Gantt to
    /// correctly function with tasks and their relationships.
    /// </summary>
    public abstract class BaseGanttModel : IGanttModel, IEnumerable, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Property that displays indication of any of the properties on activities to have recorded latest change.
        /// </summary>
        public bool RecordLatestPropertyChanges { get; set; }

        /// <summary>
        /// Delegate that is used to validate whether a new dependency can be added between two activities.
        /// </summary>
        /// <param name="from">Activity the dependency starts from.</param>
        /// <param name="to">Activity the dependency leads to.</param>
        /// <param name="addType">Scenario in which the dependency is being added.</param>
        /// <returns>True, if the dependency can be added.</returns>
        public delegate bool NewDependencyValidatorDelegate(IActivity from, IActivity to, NewDependencyAddScenarioType addType);

        /// <summary>
        /// Delegate that return the default level of capacity for the resource.
        /// </summary>
        /// <param name="resource"></param> resource to check the capacity for.
        /// <returns></returns>
        public delegate double ResourceCapacityProviderDelegate(IGanttResource resource);


        #region Initialization

        private ActivitiesCollection _actitivites;
        private DependenciesCollection _dependencies;
        private GanttResourcesCollection _resources;
        private Dictionary<int, IActivity> _dictActivityById;

        public static int IdCounter = 1;

        public abstract IActivity CreateNewActivity(object optionalArg);

        public abstract IActivity CreateNewActivity(object optionalArg, bool addToBoundList);

        protected BaseGanttModel(WorkTimeSchedule schedule, ShouldEnforceDependencyConstraintsHandler handler, ProvideDefaultWBSIDHandler wbsIDHandler)
        {
            ValidateDependencySetting = true;
            EnforceDependencyConstraints = true;
            AutoCalculateSummaryTaskTimes = true;
            CanShiftInProgressTasks = true;
            AdjustDurationOnAssignment = true;
            // Lag units default to one hour each, so "10d" means 10 hours until this is changed.
            LagStringUnitsInHours = 1;
            RecordLatestPropertyChanges = false;

            _dictActivityById = new Dictionary<int, IActivity>();
            _actitivites = CreateActivitiesCollection();

            _dependencies = new DependenciesCollection();
            _resources = new GanttResourcesCollection();

            // The same handler serves the top-level collection and nested child collections. For
            // top-level items the sender is not an IActivity, so no parent-link cleanup happens.
            _actitivites.ChildCollectionChanged += new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _actitivites.CollectionChanged += new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _dependencies.CollectionChanged += _dependencies_CollectionChanged;
            WorkTimeSchedule = schedule;

            if (handler != null)
            {
                ShouldEnforceDependencyConstraintsOnActivity += handler;
            }
            if (wbsIDHandler != null)
            {
                ProvideDefaultWBSID += wbsIDHandler;
            }
            IsDisposed = false;
        }

        /// <summary>
        /// IsDisposed is set first, so code reacting to the activity disposals can see the model is
        /// shutting down. The collections are nulled afterwards, so most members throw once
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            foreach (IActivity a in AllActivities)
            {
                a.Dispose();
            }
            _dictActivityById = null;
            _actitivites.ChildCollectionChanged -= new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _actitivites.CollectionChanged -= new NotifyCollectionChangedEventHandler(actitivites_ChildCollectionChanged);
            _actitivites = null;
            _dependencies = null;
            _resources = null;

        }

        /// <summary>
        /// Each dependency's target is told about link changes here. OldItems is handled before
        /// NewItems, so a replace removes the old predecessor before adding the new one.
        /// </summary>
        private void _dependencies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IActivityDependency item in e.OldItems)
                {
                    item.ToActivity.OnRemovedPredecessorDependency(item);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IActivityDependency item in e.NewItems)
                {
                    item.ToActivity.OnAddedPredecessorDependency(item);
                }
            }
        }

        /// <summary>
        /// Property that gets set when the gantt-model control is disposed.
        /// </summary>
        public bool IsDisposed { get; set; }

        /// <summary>
        /// Property that determines if by assigning a resource to an activity,
        /// the duration of the activity needs to be automatically adjusted.
        /// </summary>
        public bool AdjustDurationOnAssignment { get; set; }

        /// <summary>
        /// Property that determines if start and end times of any summary tasks
        /// in the project need to be automatically recalculated when child tasks of
        /// the summary tasks are changed.
        /// </summary>
        public bool AutoCalculateSummaryTaskTimes { get; set; }

        /// <summary>
        /// Property that determines if tasks can be shifted in time when the progress % is
        /// greater than 0% and less than 100%. (i.e. in-progress.)
        /// </summary>
        public bool CanShiftInProgressTasks { get; set; }

        /// <summary>
        /// Property that determines if any dependency constraint is applied
        /// if it is exists between tasks, on manipulating the tasks in the chart.
        /// </summary>
        public bool EnforceDependencyConstraints { get; set; }

        /// <summary>
        /// Property that determines if any dependency checks are applied when <see cref="CanAddNewDependency(IActivity, IActivity)"/> is called.
        /// </summary>
        public bool ValidateDependencySetting { get; set; }

        /// <summary>
        /// Property to denote how many hours a single lag-time unit denotes on this model.
        /// </summary>
        /// <remarks>
        /// When a user specifies lag on the tasks in their application, they can also enter
        /// the lag in a string format. E.g. "1.5y 10d -31h 20min" etc. The UnitsInDays property
        /// defines how a single lag-time unit is counted. For instance, for converting a string
        /// lag value of "10d" into a real <see cref="TimeSpan"/> type, this property
        /// needs to be set accordingly. Setting this to <b>8</b> for instance would translate
        /// to 80 hours (10 times 8 hours).
        /// </remarks>
        public double LagStringUnitsInHours { get; set; }

        #endregion

        #region Basic Methods and Properies

        /// <summary>
        /// Maximum ID value in the list of activities.
        /// </summary>
        private int topID = -1;

        /// <summary>
        /// Gets activity from the model by ID.
        /// </summary>
        /// <param name="id">ID of the activity.</param>
        /// <returns>IActivity object if found in the model, null otherwise.</returns>
        public IActivity this[int id]
        {
            get
            {
                // This returns null for an unknown ID, so callers must check before using the
                // result.
                if (!_dictActivityById.ContainsKey(id))
                {
                    return null;
                }
                else
                {
                    return _dictActivityById[id];
                }
            }
        }

        /// <summary>
        /// Return an array of all activities present in the model.
        /// </summary>
        public IActivity[] AllActivities
        {
            get
            {
                // The array is a snapshot of the ID lookup, so it includes nested activities.
                // Changes to the model afterwards do not affect it.
                IActivity[] arr = new IActivity[ActivitiesCount];
                _dictActivityById.Values.CopyTo(arr, 0);
                return arr;
            }
        }

        /// <summary>
        /// Number of activities in the model.
        /// </summary>
        public int ActivitiesCount
        {
            get { return _dictActivityById.Count; }
        }

        /// <summary>
        /// Provides a new collection to contain the activities.
        /// </summary>
        /// <returns></returns>
        protected virtual ActivitiesCollection CreateActivitiesCollection()
        {
            return new ActivitiesCollection(null, this);
        }

        #endregion

        #region Helper Methods for Calculating additional data

        /// <summary>
        /// Gets a list of critical activities based on a tolerance.
        /// </summary>
        /// <param name="timeBuffer">Tolerance for test to be critical. Zero means strictly not having any float.</param>
        /// <returns>List of critical activities.</returns>
        public List<IActivity> GetCriticalActivities(TimeSpan timeBuffer)
        {
            // The project end is the latest EndTime of any activity. Criticality is judged against
            // it with the given tolerance.
            DateTime endDate = DateTime.MinValue;
            foreach (IActivity activity in AllActivities)
            {
                // With no activities, endDate stays DateTime.MinValue and the result is empty.
                if (activity.EndTime > endDate)
                {
                    endDate = activity.EndTime;
                }
            }
            List<IActivity> critical = new List<IActivity>();
            foreach (IActivity activity in AllActivities)
            {
                if (activity.IsCritical(endDate, timeBuffer, null))
                {
                    critical.Add(activity);
                }
            }
            return critical;
        }

        /// <summary>
        /// This is a helper routine that is used when levelling resources. This goes through the
        /// hierarchy of all tasks that are predecessors (any level deep) for the activity passed in and
        /// returns a list of all leaf activities (i.e. those without any children) that are predecessors.
        /// </summary>
        /// <remarks>
        /// Call <see cref="BaseGanttModel.LevelResources"/> to level resources.
        /// You don't need to call this method yourself, but is useful to know the scope of the operation
        /// when resources are leveled.
        /// </remarks>
        /// <param name="activity">Activity to get the predecessors hierarchy for.</param>
        /// <returns>List of leaf-nodes activities that are the predecessors of the specified parameter.</returns>
        protected List<IActivity> GetPredecessorsHierarchy(IActivity activity)
        {
            List<IActivity> list = new List<IActivity>();

            foreach (IActivityDependency dep in Dependencies.GetPredecessors(activity))
            {
                AddActivityHierarchyToList(list, dep.FromActivity);
            }
            return list;
        }

        private static void AddActivityHierarchyToList(List<IActivity> list, IActivity activity)
        {
            // Only leaf tasks are collected. A summary predecessor expands to all leaves below it,
            // each added once.
            if (activity.ChildActivities.Count == 0)
            {
                if (!list.Contains(activity))
                {
                    list.Add(activity);
                }
            }
            else
            {
                foreach (IActivity child in activity.ChildActivities)
                {
                    AddActivityHierarchyToList(list, child);
                }
            }
        }

        protected static Dictionary<IGanttResource, double> GetResourcesDictionary(IActivity activity)
        {
            Dictionary<IGanttResource, double> dict = new Dictionary<IGanttResource, double>();
            foreach (ResourceAssignment ass in activity.Assignments)
            {
                // Dictionary.Add throws if the same resource is assigned twice to one activity.
                dict.Add(ass.Resource, ass.AllocationUnits);
            }
            return dict;
        }

        /// <summary>
        /// Responsible for level of resources for all activities that have resource assignments.
        /// </summary>
        /// <param name="includeCompletingTasks">True to also level the tasks that have a progress percent complete greater than 0.</param>
        /// <param name="start">Start date to start levelling from.</param>
        public virtual void LevelResources(bool includeCompletingTasks, DateTime start)
        {
            if (AllActivities.Length == 0)
            {
                return;
            }

            // Only unlocked leaf activities with assignments are leveled. Predecessor lists are
            // flattened to leaf tasks, so a dependency on a summary task waits on all of its
            // leaves.
            var allActivities = new Dictionary<IActivity, List<IActivity>>();
            var allResources = new Dictionary<IActivity, Dictionary<IGanttResource, double>>();
            foreach (IActivity activity in AllActivities)
            {
                if (activity.ChildActivities.Count == 0 && activity.Assignments != null && activity.Assignments.Count > 0 &&
                    !activity.Properties.IsReadOnly) // only leaf activities
                {
                    allActivities.Add(activity, GetPredecessorsHierarchy(activity));
                    allResources.Add(activity, GetResourcesDictionary(activity));
                }
            }

            // For each resource, this maps an accumulated allocation level to the latest time that
            // level stays booked. Example with capacity 100: A books the resource at 100 until Mon
            // 17:00, giving {100 → Mon 17:00}. B then asks for 50, and 100 + 50 > 100, so B cannot
            // start before Mon 17:00.
            Dictionary<object, Dictionary<double, DateTime>> lastCapacity = new Dictionary<object, Dictionary<double, DateTime>>();

            // Leveling runs in rounds. In each round, every leaf activity whose leveled
            // predecessors are already done gets placed. The loop stops when all activities are
            // placed, or when a round places nothing. That happens with predecessor chains that
            // stay among the unplaced set, such as a cycle, and those activities keep their
            // current times.
            int originalCount = allActivities.Count;
            while (originalCount > 0)
            {
                List<IActivity> completedList = new List<IActivity>();
                // completedList is filled during enumeration but applied only after the loop.
                // Removing keys from allActivities while enumerating it would throw.
                foreach (IActivity activity in allActivities.Keys)
                {
                    // level one activity at a time
                    bool proceed = true;
                    foreach (IActivity predecessor in allActivities[activity])
                    {
                        // A predecessor that is not being leveled (a summary, read-only or
                        // unassigned task) never blocks. Only predecessors still waiting in this
                        // set, and not placed earlier in this same round, hold the activity back.
                        // Completed ones from earlier rounds were already removed from
                        // allActivities.
                        if (allActivities.ContainsKey(predecessor) && !completedList.Contains(predecessor))
                        {
                            proceed = false;
                            break;
                        }
                    }
                    if (proceed)
                    {
                        // calculate start time
                        DateTime newStart = start;
                        var resourceData = allResources[activity];
                        foreach (IGanttResource res in resourceData.Keys)
                        {
                            double maxCapacity = resourceData[res];
                            if (lastCapacity.ContainsKey(res))
                            {
                                double totalCapacity = GetResourceCapacity(res);
                                var resDict = lastCapacity[res];
                                foreach (double usedCapacity in resDict.Keys)
                                {
                                    // Each recorded level that, together with this activity's
                                    // units, exceeds the resource capacity forces a start no
                                    // earlier than the time that level ends. The latest such time
                                    // wins across all resources.
                                    if ((usedCapacity + maxCapacity) > totalCapacity) // exit over-booked status, requires re-planning of start
                                    {
                                        DateTime t = resDict[usedCapacity];
                                        if (t > newStart)
                                        {
                                            newStart = t;
                                        }
                                    }
                                }
                            }
                        }
                        // plot
                        if (includeCompletingTasks || activity.ProgressPercent == 0)
                        {
                            if (newStart != activity.StartTime)
                            {
                                // PreferredStartTime is set as well as StartTime, so the leveled
                                // start is also the start that ApplyPreferredStartTimeOnActivity
                                // keeps later.
                                activity.PreferredStartTime = newStart;
                                activity.StartTime = newStart;
                            }
                        }

                        // keep track of when resources are overbooked to help with planning value for 'lastStart' variable.
                        foreach (IGanttResource res in resourceData.Keys)
                        {
                            double maxCapacity = resourceData[res];
                            if (!lastCapacity.ContainsKey(res))
                            {
                                lastCapacity.Add(res, new Dictionary<double, DateTime>());
                            }
                            var resDict = lastCapacity[res];
                            Dictionary<double, DateTime> tempCap = new Dictionary<double, DateTime>();

                            // With AdjustDurationOnAssignment, each resource is counted as busy
                            // only until its own share of the effort ends. That end is taken from
                            // the activity's (possibly just changed) StartTime, not from newStart.
                            DateTime endTime = AdjustDurationOnAssignment ? GetEndTimeForAssignmentInActivity(activity, activity.Effort, activity.Assignments.GetAssignmentForResource(res), WorkTimeSchedule) : activity.EndTime;

                            // The booking's own level is recorded on its own, ending at the
                            // booking's end time.
                            tempCap.Add(maxCapacity, endTime);
                            // Every existing level still active after newStart is stacked with
                            // this booking's units. The stacked level lasts until whichever ends
                            // first. Example: {50 → Tue} plus a new 30 until Mon gives 80 → Mon.
                            foreach (double usedCapacity in resDict.Keys)
                            {
                                DateTime t = resDict[usedCapacity];
                                if (t > newStart)
                                {
                                    if (t < endTime)
                                    {
                                        // Two existing levels can add up to the same key.
                                        // Dictionary.Add would then throw, because tempCap is
                                        // keyed by the double sum.
                                        tempCap.Add(usedCapacity + maxCapacity, t);
                                    }
                                    else
                                    {
                                        tempCap.Add(usedCapacity + maxCapacity, endTime);
                                    }
                                }
                            }
                            foreach (double key in tempCap.Keys)
                            {
                                DateTime val = tempCap[key];
                                if (!resDict.ContainsKey(key))
                                {
                                    resDict.Add(key, val);
                                }
                                else
                                {
                                    // If a level already exists, only a later end time replaces
                                    // it. Each key therefore keeps the furthest time that usage
                                    // level is reached.
                                    if (val > resDict[key])
                                    {
                                        resDict[key] = val;
                                    }
                                }
                            }
                        }
                        completedList.Add(activity);
                    }

                }
                foreach (IActivity completeActivity in completedList) // remove from original list completed tasks
                {
                    allActivities.Remove(completeActivity);
                }
                // No progress in a full round means the remaining activities can never become
                // ready, so leveling stops instead of looping forever.
                if (allActivities.Count == originalCount) // unable to make any advances
                {
                    break;
                }
                else
                {
                    originalCount = allActivities.Count; // continue with new remaining activities
                }
            }
        }

        /// <summary>
        /// Get resource's maximum capacity.
        /// </summary>
        /// <param name="resource">Resource to check.</param>
        /// <returns>Maximum capacity for this resource.</returns>
        private double GetResourceCapacity(IGanttResource resource)
        {
            // Without a provider every resource has a capacity of 100 allocation units, the same
            // scale that AllocationUnits uses.
            if (ResourceCapacityProvider != null)
            {
                return ResourceCapacityProvider(resource);
            }
            else
            {
                return 100;
            }
        }

        /// <summary>
        /// Delegate that is called to determine the resource's maximum capacity.
        /// Assign this property and return the specific capacity that you wish to set,
        /// for every resource value.
        /// </summary>
        public ResourceCapacityProviderDelegate ResourceCapacityProvider { get; set; }

        /// <summary>
        /// Returns list of activities which have conflicting assignments of resources on them.
        /// Helper method to locate bookings.
        /// </summary>
        /// <returns>List of activities which have conflicting assignments of resources.</returns>
        public virtual List<IActivity> GetActivitiesWithConflictingAssignments()
        {
            List<IActivity> result = new List<IActivity>();
            if (AllActivities.Length == 0)
            {
                return result;
            }

            Dictionary<IGanttResource, List<IActivity>> allResources = new Dictionary<IGanttResource, List<IActivity>>();

            foreach (IActivity activity in AllActivities)
            {
                // An activity that uses several resources is listed once per resource, so it can
                // show up in the result more than once.
                if (activity.ChildActivities.Count == 0 && activity.Assignments != null && activity.Assignments.Count > 0) // only leaf activities
                {
                    foreach (ResourceAssignment assgn in activity.Assignments)
                    {
                        if (!allResources.ContainsKey(assgn.Resource))
                        {
                            allResources[assgn.Resource] = new List<IActivity>();
                        }
                        allResources[assgn.Resource].Add(activity);
                    }
                }
            }

            // For each resource, bookings are compared pairwise on their StartTime–EndTime
            // periods. Any pair whose intersection has a positive duration marks both activities
            // as conflicting. Periods that only touch (zero-length overlap) do not count.
            foreach (IGanttResource resource in allResources.Keys)
            {
                List<IActivity> bookings = allResources[resource];
                int counter = 0;
                while (counter < bookings.Count - 1)
                {
                    bool moved = false;
                    IActivity first = bookings[counter];
                    TimePeriod firstPeriod = new TimePeriod(first.StartTime, first.EndTime);
                    int inner = counter + 1;
                    while (inner < bookings.Count)
                    {
                        IActivity next = bookings[inner];
                        TimePeriod nextPeriod = new TimePeriod(next.StartTime, next.EndTime);
                        var interPeriod = firstPeriod.Intersect(nextPeriod);
                        if (interPeriod != null)
                        {
                            if (interPeriod.Value.Duration > TimeSpan.Zero)
                            {
                                moved = true;
                                result.Add(next);
                                // The overlapping booking is removed and inner is not advanced,
                                // because the next item has shifted into this index.
                                bookings.RemoveAt(inner);
                                continue;
                            }
                        }
                        inner++;
                    }

                    // The first booking is reported only once, even when it overlaps several
                    // others. After removal, counter stays put, so the item that moved into its
                    // place gets checked next.
                    if (moved == true)
                    {
                        result.Add(first);
                        bookings.RemoveAt(counter);
                    }
                    else
                    {
                        counter++;
                    }

                }
            }

            return result;
        }



        /// <summary>
        /// Helper method that gets the start and end times for an activity based on the start time passed in taking
        /// Non-working days and durations into consideration.
        /// In case of resource assignment, the duration is calculated as highest calculated duration among all the
        /// resources.
        /// </summary>
        /// <param name="start">Start time used to calculate end time on the non working days provided.</param>
        /// <param name="effort">Effort of the activity which determines the duration involved in getting the end time.</param>
        /// <param name="schedule">Schedule to use for calculation.</param>
        /// <param name="adjustedStart">Adjusted Start time. Will be filled with valid start time based on non-working days provided.</param>
        /// <param name="adjustedEnd">Adjusted end time. Will be filled with end time based on start time and duration considering non-working days provided.</param>
        public void ConvertToValidTimes(DateTime start, TimeSpan effort, WorkTimeSchedule schedule, ref DateTime adjustedStart, ref DateTime adjustedEnd)
        {
            adjustedStart = start;
            adjustedStart = AdjustStartTime(adjustedStart, effort, schedule != null ? schedule : WorkTimeSchedule);
            adjustedEnd = ComputeEndTime(adjustedStart, effort, schedule != null ? schedule : WorkTimeSchedule);
        }

        public DateTime ConvertToValidStartTime(DateTime startTime, TimeSpan optionalLag, TimeSpan effort)
        {
            // A lag means the time has to be worked out on the schedule, so the milestone shortcut
            // applies only without lag.
            if ((optionalLag == TimeSpan.Zero) && (ApplyMilestoneExceptionToStartTime(startTime, effort, WorkTimeSchedule)))
            {
                return startTime;
            }
            return Windows.Controls.Gantt.Utils.TimeComputingUtils.AddLagToStartTime(startTime, optionalLag, WorkTimeSchedule);
        }

        /// <summary>
        /// When duration is zero (i.e. milestones) the the start time should be one of the non-working days since
        /// the duration is zero.
        /// This method applies this exception and checks if the start time passed satisfies this exception.
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="effort"></param>
        /// <param name="schedule"></param>
        /// <returns></returns>
        internal static bool ApplyMilestoneExceptionToStartTime(DateTime startTime, TimeSpan effort, WorkTimeSchedule schedule)
        {
            // A zero-effort milestone may sit outside working time. Its start counts as valid when
            // moving it back by zero effort leaves it unchanged, and also whenever there is no
            // schedule.
            if (effort == TimeSpan.Zero)
            {
                DateTime adjustedStart = schedule == null ? startTime : schedule.GetStart(startTime, TimeSpan.Zero);
                if (adjustedStart == startTime)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Helper method to calculate the end time of the activity based on non-working days and the duration.
        /// This method does not post any values to the activity. It is simply a calculation method.
        /// </summary>
        /// <param name="start">Start time of the activity.</param>
        /// <param name="effort">Effort of the activity which determines the duration.</param>
        /// <param name="schedule">Schedule to use for calculation.</param>
        /// <returns>Calculated end time of the activity.</returns>
        public static DateTime ComputeEndTime(DateTime start, TimeSpan effort, WorkTimeSchedule schedule)
        {
            // A milestone already at a valid position ends exactly at its start, instead of being
            // pushed to the next working time.
            if ((effort == TimeSpan.Zero) && ApplyMilestoneExceptionToStartTime(start, TimeSpan.Zero, schedule))
            // when duration is zero, the end-time should be on a non-working day date itself. i.e. matching the start time
            {
                return start;
            }
            if (schedule == null)
            {
                return start + effort;
            }
            return schedule.GetEnd(start, effort);
        }

        /// <summary>
        /// Helper method to calculate the start time of the activity based on non-working days and the duration.
        /// This method does not post any values to the activity. It is simply a calculation method.
        /// </summary>
        /// <param name="end">End time of the activity.</param>
        /// <param name="effort">Effort of the activity which determines the duration.</param>
        /// <param name="schedule">Schedule to use for calculation.</param>
        /// <returns>Calculated start time of the activity.</returns>
        public static DateTime ComputeStartTime(DateTime end, TimeSpan effort, WorkTimeSchedule schedule)
        {
            if (schedule == null)
            {
                return end - effort;
            }
            return schedule.GetStart(end, effort);
        }

        /// <summary>
        /// Computes the end time for an activity taking durations of assignments into consideration.
        /// The end time calculated by this method is automatically posted as EndTime of the <b>activity</b>
        /// specified. 
        /// See the overloaded ComputeEndTime methods to just calculate without posting.
        /// </summary>
        /// <param name="activity">Activity to calculate end time for and post end time to.</param>
        /// <returns>End time calculated for the activity.</returns>
        public DateTime ComputeEndTime(IActivity activity)
        {
            return ComputeEndTime(activity, WorkTimeSchedule, AdjustDurationOnAssignment, AutoCalculateSummaryTaskTimes);
        }

        internal static DateTime ComputeEndTime(IActivity activity, WorkTimeSchedule schedule, bool adjustDurationOnAssignment, bool autoCalculateSummaryTaskTimes)
        {
            return ComputeEndTime(activity, activity.Effort, schedule,
                  adjustDurationOnAssignment, autoCalculateSummaryTaskTimes);
        }

        /// <summary>
        /// Computes the end time for an activity for a specified effort taking durations of assignments into consideration.
        /// The end time calculated by this method is automatically posted as EndTime of the <b>activity</b>
        /// specified.
        /// </summary>
        /// <param name="activity">Activity to calculate end time for and post end time to.</param>
        /// <param name="forEffort">Effort to use to calculate the end time.</param>
        /// <returns>End time calculated for the activity.</returns>
        internal static DateTime ComputeEndTime(IActivity activity, TimeSpan forEffort, WorkTimeSchedule schedule,
            bool adjustDurationOnAssignment, bool autoCalculateSummaryTaskTimes)
        {
            // Summary tasks take their end from their children, unless the end is blocked for
            // correction or auto-calculation is off. In those cases they are computed like leaf
            // tasks from their own effort.
            if ((activity.ChildActivities.Count > 0) && autoCalculateSummaryTaskTimes && (!activity.IsEndTimeBlockedForCorrection))
            {
                return activity.ChildActivities.EndTime;
            }
            if ((adjustDurationOnAssignment == false) || (activity.Assignments.Count == 0))
            {
                var start = activity.StartTime;
                DateTime end = ComputeEndTime(start, forEffort, activity.Schedule == null ? schedule : activity.Schedule);
                return end;
            }
            else
            {
                // With assignments, the activity ends when its slowest assignment ends. Each
                // assignment may follow a different resource calendar.
                DateTime end = DateTime.MinValue;
                foreach (ResourceAssignment assgn in activity.Assignments)
                {
                    DateTime tempEnd = GetEndTimeForAssignmentInActivity(activity, forEffort, assgn, activity.Schedule == null ? schedule : activity.Schedule);
                    if (tempEnd > end)
                    {
                        end = tempEnd;
                    }
                }
                return end;
            }
        }

        /// <summary>
        /// Gets the end time for an assignment in an activity.
        /// The returned end time takes considered the effort and the count of resources on the activity
        /// and fits the assignment to the same timeframe.
        /// </summary>
        /// <param name="activity">Activity to work with.</param>
        /// <param name="forEffort">Effort for the activity.</param>
        /// <param name="assgn">Resource assignment to find end time for.</param>
        /// <param name="prjSchedule">Schedule to use for work time calculation.</param>
        /// <returns>Calculated end time based on the parameters passed.</returns>
        public static DateTime GetEndTimeForAssignmentInActivity(IActivity activity, TimeSpan forEffort, ResourceAssignment assgn, WorkTimeSchedule prjSchedule)
        {
            // Zero effort ends where it starts, without consulting any schedule, as a milestone
            // would.
            if (forEffort == TimeSpan.Zero)
            {
                return activity.StartTime;
            }
            // The effort is split evenly across assignments, then stretched by the allocation.
            // Example: 16h effort with 2 assignments is 8h each. At 50% units that becomes 8h ×
            // 100 / 50 = 16h of working time on the resource's schedule.
            double dTicks = ((double)forEffort.Ticks) / ((double)activity.Assignments.Count);
            // An AllocationUnits of 0 divides to infinity here before the cast to long.
            dTicks *= 100.0 / assgn.AllocationUnits;
            // A resource's own calendar takes priority over the schedule passed in. Without
            // either, the span is plain elapsed time.
            var resSchedule = assgn.Resource.Schedule == null ? prjSchedule : assgn.Resource.Schedule;
            if (resSchedule != null)
            {
                return resSchedule.GetEnd(activity.StartTime, TimeSpan.FromTicks((long)dTicks));
            }
            return activity.StartTime + TimeSpan.FromTicks((long)dTicks);
        }

        /// <summary>
        /// Computes the effort of an activity, if the end time were to be changed.
        /// This method does not post the new effort to the activity.
        /// </summary>
        /// <param name="activity">Activity to calculate effort for.</param>
        /// <param name="suggestedEndTime">Suggested end time to calculate effort based on.</param>
        /// <returns>Effort calculated based on the suggested end time.</returns>
        public TimeSpan ComputeEffort(IActivity activity, DateTime suggestedEndTime)
        {
            var startTime = activity.StartTime;
            // Unset start sentinels give zero effort rather than a span computed from MinValue or
            // MaxValue.
            if ((startTime == DateTime.MinValue) || (startTime == DateTime.MaxValue))
            {
                return TimeSpan.Zero;
            }
            var schedule = activity.Schedule != null ? activity.Schedule : WorkTimeSchedule;

            // Summary tasks and unassigned tasks measure effort as working time between start and
            // end on the task or model schedule. Elapsed time is used when neither exists.
            if ((AdjustDurationOnAssignment == false) || (activity.Assignments.Count == 0) || (activity.ChildActivities.Count > 0))
            {
                if (schedule != null)
                {
                    return schedule.GetEffort(startTime, suggestedEndTime);
                }
                else
                {
                    return suggestedEndTime - startTime;
                }
            }
            else // work out on the basis of the assignment(s) probably since resource can have different schedules.
            {
                // Each assignment's effort in the window is its working time scaled by its units.
                // The smallest share is taken and multiplied by the assignment count. Example: 8
                // working hours with assignments at 100 and 50 gives 8h and 4h. The minimum is 4h,
                // so the effort is 4h × 2 = 8h.
                TimeSpan span = TimeSpan.MaxValue;
                foreach (ResourceAssignment assigment in activity.Assignments)
                {
                    var resSchedule = assigment.Resource.Schedule == null ? schedule : assigment.Resource.Schedule;
                    TimeSpan tempSpan = TimeSpan.MinValue;
                    if (resSchedule != null)
                    {
                        tempSpan = resSchedule.GetEffort(startTime, suggestedEndTime);
                        tempSpan = TimeSpan.FromTicks((long)(tempSpan.Ticks * (assigment.AllocationUnits / 100d)));
                    }
                    else
                    {
                        // Without any schedule, the share is the elapsed window unscaled by units,
                        // unlike the scheduled branch.
                        tempSpan = suggestedEndTime - startTime;
                    }
                    if (tempSpan < span)
                    {
                        span = tempSpan;
                    }
                }
                return TimeSpan.FromTicks(span.Ticks * activity.Assignments.Count);
            }
        }

        public TimeSpan AdjustEffort(IActivity activity, TimeSpan newEffort)
        {
            return OnBeforeEffortChanging(activity, newEffort);
        }

        /// <summary>
        /// Raises an event before effort is set on an activity.
        /// </summary>
        /// <param name="activity">Activity involved.</param>
        /// <param name="newEffort">New effort being set.</param>
        /// <returns>New effort value. Derived types can directly alter the value of this property by changing the <see cref="BeforeEffortChangingEventArgs.NewEffort"/>.</returns>
        protected virtual TimeSpan OnBeforeEffortChanging(IActivity activity, TimeSpan newEffort)
        {
            if (BeforeEffortChanging != null)
            {
                BeforeEffortChangingEventArgs args = new BeforeEffortChangingEventArgs(activity, newEffort);
                BeforeEffortChanging(this, args);
                return args.NewEffort;
            }
            else
            {
                return newEffort;
            }
        }

        /// <summary>
        /// Event raised before the effort is set on the activity.
        /// </summary>
        public EventHandler<BeforeEffortChangingEventArgs> BeforeEffortChanging;

        /// <summary>
        /// Gets maximum effort based on the effort and time span on the task.
        /// <remarks>
        /// Effort value is not set to the activity, but is simply calculated.
        /// </remarks>
        /// </summary>
        /// <param name="duration">Duration or the time-span on the task</param>
        /// <param name="activity">Activity to calculate effort for.</param>
        /// <returns>Calculated effort.</returns>
        public TimeSpan ConvertDurationToEffort(TimeSpan duration, IActivity activity)
        {
            if ((AdjustDurationOnAssignment == false) || (activity.Assignments.Count == 0))
            {
                return duration;
            }
            else
            {
                double allUnits = 0;
                foreach (ResourceAssignment assgn in activity.Assignments)
                {
                    allUnits += assgn.AllocationUnits;
                }
                // This is the inverse of ConvertEffortToDuration. Example: 8h duration with
                // assignments at 100 and 100 (200 units in total) gives 8h × 2 = 16h effort. The
                // result is rounded up to a whole tick.
                return TimeSpan.FromTicks((long)Math.Ceiling(duration.Ticks * (allUnits / 100d)));
            }
        }

        public TimeSpan ComputeDuration(IActivity activity)
        {
            return ComputeDuration(activity, activity.Effort, AdjustDurationOnAssignment);
        }

        internal static TimeSpan ComputeDuration(IActivity activity, TimeSpan forEffort, bool adjustDurationOnAssignment)
        {
            if ((adjustDurationOnAssignment == false) || (activity.Assignments == null) || (activity.Assignments.Count == 0))
            {
                // This returns the activity's stored Effort rather than forEffort when there is
                // nothing to convert.
                return activity.Effort;
            }
            else
            {
                bool hasResourceCustomSchedules = false;
                return ConvertEffortToDuration(activity, forEffort, adjustDurationOnAssignment, ref hasResourceCustomSchedules);
            }
        }

        protected TimeSpan ConvertEffortToDuration(IActivity activity, TimeSpan effort, bool adjustDurationOnAssignment)
        {
            bool hasResourceCustomSchedules = false;
            return ConvertEffortToDuration(activity, effort, adjustDurationOnAssignment,
                ref hasResourceCustomSchedules);
        }

        internal static TimeSpan ConvertEffortToDuration(IActivity activity, TimeSpan effort, bool adjustDurationOnAssignment,
            ref bool hasCustomResSchedules)
        {
            if ((adjustDurationOnAssignment == false) || (activity.Assignments == null) || (activity.Assignments.Count == 0))
            {
                return effort;
            }
            else
            {
                double allUnits = 0;
                foreach (ResourceAssignment assgn in activity.Assignments)
                {
                    allUnits += assgn.AllocationUnits;
                    // This only reports whether any assigned resource has its own calendar. It
                    // does not affect the returned duration.
                    if (assgn.Resource.Schedule != null)
                    {
                        hasCustomResSchedules = true;
                    }
                }
                // Duration is effort divided by the combined allocation. Example: 16h effort with
                // 200 units in total gives 16h / 2 = 8h. Rounding up to a whole tick keeps a tiny
                // remainder from being cut off. A total of 0 units divides by zero here.
                return TimeSpan.FromTicks((long)Math.Ceiling(effort.Ticks / (allUnits / 100d)));
            }
        }

        public void ResetAllMaxTimeCacheCalculatedMarks()
        {
            foreach (var activity in AllActivities)
            {
                activity.IsMaxStartTimeCalculated = false;
                activity.IsMaxEndTimeCalculated = false;
            }
        }

        public DateTime GetStart(DateTime endTime, TimeSpan effort)
        {
            return WorkTimeSchedule == null ? endTime - effort : WorkTimeSchedule.GetStart(endTime, effort);
        }

        public DateTime AdjustStartTime(IActivity activity, DateTime startTime)
        {
            bool customScheduleFound = false;

            // For leaf tasks with assignments, the earliest of the per-resource adjusted starts is
            // used, but only resources with their own calendar count. If none has one, the task's
            // or the model's schedule decides.
            if (AdjustDurationOnAssignment && activity.Assignments.Count > 0 && activity.ChildActivities.Count == 0)
            {
                DateTime effectiveStart = DateTime.MaxValue;
                foreach (var assignment in activity.Assignments)
                {
                    if (assignment.Resource.Schedule != null)
                    {
                        DateTime td = AdjustStartTime(startTime, activity.Effort, assignment.Resource.Schedule);
                        if (effectiveStart > td)
                        {
                            effectiveStart = td;
                        }
                        customScheduleFound = true;
                    }
                }
                if (customScheduleFound)
                {
                    startTime = effectiveStart;
                }
            }
            if (!customScheduleFound)
            {
                // Summary tasks with auto-calculation on keep the given start, because their
                // children decide their times.
                if (activity.ChildActivities.Count == 0 || AutoCalculateSummaryTaskTimes == false)
                {
                    if (activity.Schedule != null)
                    {
                        startTime = AdjustStartTime(startTime, activity.Effort, activity.Schedule);
                    }
                    else
                    {
                        startTime = AdjustStartTime(startTime, activity.Effort);
                    }
                }
            }
            // Subscribers to BeforeStartTimeChanging get the last word and may replace the
            // adjusted start.
            return OnBeforeStartTimeChanging(activity, startTime);
        }

        /// <summary>
        /// Event raised before the start time is set on the activity.
        /// </summary>
        public EventHandler<BeforeStartTimeChangingEventArgs> BeforeStartTimeChanging;

        /// <summary>
        /// Raises an event before start is set on an activity.
        /// </summary>
        /// <param name="activity">Activity involved.</param>
        /// <param name="startTime">New star tbeing set.</param>
        /// <returns>New start time value. Derived types can directly alter the value of this property by changing the <see cref="BeforeStartTimeChangingEventArgs.NewStartTime"/>.</returns>
        protected virtual DateTime OnBeforeStartTimeChanging(IActivity activity, DateTime startTime)
        {
            if (BeforeStartTimeChanging != null)
            {
                BeforeStartTimeChangingEventArgs args = new BeforeStartTimeChangingEventArgs(activity, startTime);
                BeforeStartTimeChanging(this, args);
                return args.NewStartTime;
            }
            else
            {
                return startTime;
            }
        }

        public DateTime AdjustStartTime(DateTime startTime, TimeSpan effort)
        {
            return AdjustStartTime(startTime, effort, WorkTimeSchedule);
        }

        public static DateTime AdjustStartTime(DateTime startTime, TimeSpan effort, WorkTimeSchedule schedule)
        {
            // Unset sentinels pass through unchanged, so an unset time is never shifted to a
            // working time.
            if ((startTime == DateTime.MinValue) || (startTime == DateTime.MaxValue))
            {
                return startTime;
            }
            if (ApplyMilestoneExceptionToStartTime(startTime, effort, schedule))
            {
                return startTime;
            }
            if (schedule != null)
            {
                return schedule.ConvertToNextWorkingTime(startTime);
            }
            else
            {
                return startTime;
            }
        }

        public static DateTime AdjustEndTime(DateTime endTime, WorkTimeSchedule schedule)
        {
            if ((endTime == DateTime.MinValue) || (endTime == DateTime.MaxValue))
            {
                return endTime;
            }
            if (schedule != null)
            {
                return schedule.ConvertToPreviousWorkingTime(endTime);
            }
            else
            {
                return endTime;
            }
        }

        #endregion Basic Methods and Properies

        #region Activity and Model Modifications

        void actitivites_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IActivity parent = sender as IActivity;
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset carries no old items, so the ID lookup is rebuilt from the tree.
                _dictActivityById.Clear();
                foreach (IActivity activity in _actitivites)
                {
                    RecursivelyRegisterActivities(activity);
                }
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Replace && e.OldItems != null)
            {
                foreach (IActivity activity in e.OldItems)
                {
                    RecursivelyUnRegisterActivities(activity);
                }
            }
            if (e.NewItems != null)
            {
                foreach (IActivity activity in e.NewItems)
                {
                    if (parent != null)
                    {
                        // Links between a newly added child (or its descendants) and its new
                        // parent are removed before registration. A task must not depend on its
                        // own summary.
                        RemoveAnyParentChildDependencies(parent, activity);
                        // dependencies between the new child (or its descendants) and the parent
                        // are removed after establishing a parent-child link.
                    }
                    RecursivelyRegisterActivities(activity);
                }
            }
            else if (e.OldItems != null)
            {
                foreach (IActivity activity in e.OldItems)
                {
                    RecursivelyUnRegisterActivities(activity);
                }
            }
        }

        /// <summary>
        /// Removes activity from the model given the parent on which it is a child.
        /// For tasks on the first level, specify null as the parent.
        /// </summary>
        /// <param name="parent">Parent on which the activity will be removed from.</param>
        /// <param name="activity">Activity to remove from the model.</param>
        public void RemoveActivity(IActivity parent, IActivity activity)
        {
            // Dependencies of the activity and all its descendants go first. The collection
            // handler still calls back into their target activities before the activity itself is
            // removed and disposed.
            RecursivelyClearDependencies(activity);
            if (parent != null)
            {
                parent.ChildActivities.Remove(activity);
            }
            else
            {
                Activities.Remove(activity);
            }

            OnActivityRemoved(new ActivityEventArgs(activity));
        }

        private void RecursivelyClearDependencies(IActivity activity)
        {
            var dependencies = _dependencies[activity];
            if (dependencies != null)
            {
                // The list is walked backwards, because each Remove can shrink the list being
                // indexed.
                for (int counter = dependencies.Count - 1; counter >= 0; counter--)
                {
                    Dependency dep = dependencies[counter] as Dependency;
                    Dependencies.Remove(dep);
                }
            }
            foreach (IActivity child in activity.ChildActivities)
            {
                RecursivelyClearDependencies(child);
            }
        }

        /// <summary>
        /// Gets a new unique ID based on the ID of the highest ID activity in the model.
        /// </summary>
        /// <returns>A new unique ID that can be used for a new activity added to the model.</returns>
        public int GetNewID()
        {
            // The next ID is one above the highest ID ever registered, not the count. It stays
            // unique after deletions.
            return topID + 1;
        }

        public int GetNewSortOrder()
        {
            // This is based on the current count, so after deletions it can match an existing sort
            // order until UpdateSortOrders runs.
            return ActivitiesCount + 1;
        }

        /// <summary>
        /// Revaluate all sort orders in the model.
        /// </summary>
        public void UpdateSortOrders()
        {
            UpdateSortOrderFrom(null);
        }

        /// <summary>
        /// Revaluate sort orders on the model starting with the specified activity.
        /// </summary>
        /// <param name="activity">Activity to start with and all the subsequent activities in the model.</param>
        public void UpdateSortOrderFrom(IActivity activity)
        {
            if (Activities.Count > 0)
            {
                int index = 1;
                UpdateSortOrderFrom(Activities[0], ref index);
            }
        }

        /// <summary>
        /// Revaluate sort orders on the model starting with activity having the specified sort order.
        /// All activities from the beginning till the specified sort order are unaffected.
        /// </summary>
        /// <param name="sortOrder">
        /// Sort order from whom the updates need to begin.
        /// </param>
        public void UpdateSortOrdersToBeginFrom(int sortOrder)
        {
            if (Activities.Count == 0)
            {
                return;
            }

            int index = 1;
            RenumberSortOrders(Activities, sortOrder, ref index);
        }

        private void RenumberSortOrders(IList<IActivity> activities, int sortOrder, ref int index)
        {
            foreach (IActivity item in activities)
            {
                if (index >= sortOrder)
                {
                    item.SortOrder = index;
                }
                index++;
                RenumberSortOrders(item.ChildActivities, sortOrder, ref index);
            }
        }

        /// <summary>
        /// This numbers the tree depth-first from 'activity' onwards, in place. Each task gets the
        /// next index and its children follow it directly. Starting at the first top-level task
        /// with index 1 gives 1, 2, 3… in display order.
        /// </summary>
        private void UpdateSortOrderFrom(IActivity activity, ref int index)
        {
            IList<IActivity> activities = activity.Parent != null ? activity.Parent.ChildActivities : Activities;
            for (int counter = activities.IndexOf(activity); counter < activities.Count; counter++)
            {
                activities[counter].SortOrder = index;
                index++;
                if (activities[counter].ChildActivities.Count > 0)
                {
                    UpdateSortOrderFrom(activities[counter].ChildActivities[0], ref index);
                }
            }
        }

        /// <summary>
        /// Recursively adds new activities to the model if not already present.
        /// </summary>
        /// <param name="activity">Activity to register.</param>
        private void RecursivelyRegisterActivities(IActivity activity)
        {
            // IDs must be unique across the whole tree. Registering the same instance again is
            // allowed and just refreshes the entry. A different activity with a taken ID throws
            // before anything is changed.
            IActivity existingReg = null;
            if (_dictActivityById.ContainsKey(activity.ID)) existingReg = _dictActivityById[activity.ID];
            if ((existingReg != null) && (existingReg != activity))
            {
                throw new Exception(String.Format("A new activity ({0}) with the ID ({2}) same as another activity ({1}) was added. This is not supported.", activity.ActivityName, existingReg.ActivityName, activity.ID));
            }
            _dictActivityById[activity.ID] = activity;
            // topID only grows. It still covers IDs of activities removed since, so GetNewID never
            // reuses them.
            if (topID < activity.ID)
            {
                topID = activity.ID;
            }
            foreach (IActivity child in activity.ChildActivities)
            {
                RecursivelyRegisterActivities(child);
            }
        }

        /// <summary>
        /// Recursively removes the activity from the model.
        /// </summary>
        /// <param name="activity">Activity to unregister.</param>
        private void RecursivelyUnRegisterActivities(IActivity activity)
        {
            IActivity existingReg = null;
            if (_dictActivityById.ContainsKey(activity.ID)) existingReg = _dictActivityById[activity.ID];
            // An entry is removed only if it still points to this exact instance. Unregistering a
            // stale object cannot evict a newer activity that reuses the ID.
            if ((existingReg != null) && (existingReg == activity))
            {
                _dictActivityById.Remove(activity.ID);
            }
            foreach (IActivity child in activity.ChildActivities)
            {
                RecursivelyUnRegisterActivities(child);
            }
        }

        /// <summary>
        /// Removes all dependencies between tasks in the structure that might get violated after adding the newChild to the parent.
        /// </summary>
        /// <param name="parent">Parent activity to check.</param>
        /// <param name="child">Child activity to remove the dependencies from that could be violated on adding this child
        /// to the parent's hierarchy.</param>
        private void RemoveAnyParentChildDependencies(IActivity parent, IActivity child)
        {
            var dependencies = _dependencies[child];
            if (dependencies != null)
            {
                // The list is walked backwards for the same reason: removing entries shifts the
                // ones after them.
                for (int counter = dependencies.Count - 1; counter >= 0; counter--)
                {
                    var item = dependencies[counter];
                    if (item.FromActivity == parent || item.ToActivity == parent)
                    {
                        Dependencies.Remove(item);
                    }
                }
            }
            foreach (IActivity activity in child.ChildActivities)
            {
                RemoveAnyParentChildDependencies(parent, activity);
            }
        }

        /// <summary>
        /// Determines if the <paramref name="activity"/> passed is an ancestor of the <paramref name="parent"/> specified.
        /// </summary>
        /// <param name="parent">Activity to treat as the parent to test for ancestral dependency.</param>
        /// <param name="activity">Activity to try and establish ancestral relationship to the parent.</param>
        /// <returns>True, if the child is included anywhere in the hierarchy of parent.</returns>
        public bool IsAncestor(IActivity parent, IActivity activity)
        {
            foreach (IActivity astorParent in parent.ChildActivities)
            {
                if (astorParent == activity)
                {
                    return true;
                }
                else
                {
                    if (IsAncestor(astorParent, activity))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public IActivityDependency CreateNewDependency(IActivity from, IActivity to)
        {
            return CreateNewDependency(from, to, DependencyType.FinishToStart, TimeSpan.Zero);
        }

        /// <summary>
        /// To create a new dependency.
        /// </summary>
        /// <param name="from">Task to link from.</param>
        /// <param name="to">Task to link to.</param>
        /// <param name="type">Type of the dependency.</param>
        /// <param name="lag">Any lag to specify.</param>
        /// <returns>New dependency object added to the model. If dependencies drop out of sync, will return null.</returns>
        public virtual IActivityDependency CreateNewDependency(IActivity from, IActivity to, DependencyType type, TimeSpan lag)
        {
            return CreateNewDependencyInternal(from, to, type, lag, false);
        }

        protected Dependency CreateNewDependencyInternal(IActivity from, IActivity to, DependencyType type, TimeSpan lag, bool canAddVerified)
        {
            // canAddVerified lets callers that already ran CanAddNewDependency skip repeating the
            // recursive walk.
            if (!canAddVerified && !CanAddNewDependency(from, to))
            {
                throw new Exception("Cannot add a dependency between activities " + from.ActivityName + " and " + to.ActivityName + ". They are either already directly or indirectly dependent or one of them is, directly or indirectly, a summary task of another. " +
                    "Use the Model.CanAddNewDependency method to determine if dependencies can be added between two tasks, before adding a new dependency.");
            }
            // Updates are delayed while the link is created and added. The lag and the handler
            // that tells the target about its new predecessor then take effect together.
            using (new Windows.Controls.Gantt.Utils.DelayUpdates())
            {
                Dependency dependency = new Dependency(this, from, to, type);
                dependency.Lag = lag;
                Dependencies.Add(dependency);
                return dependency;
            }
        }

        private HashSet<IActivityDependency> _dependencyCache;

        /// <summary>
        /// Used to determine if all the child tasks involved can be part of parent hierchical tree.
        /// This method reverses the dependencies if at all present, so that they can be shifted
        /// within the parent's structure.
        /// </summary>
        /// <param name="newParent">Parent activity to check the relationships for.</param>
        /// <param name="newChild">Child to establish dependencies with.</param>
        public void PrepareParenting(IActivity newParent, IActivity newChild)
        {
            // This runs before newChild goes under newParent. It drops direct links between them,
            // then any chain from newParent's successors that reaches newChild, and any chain from
            // newChild's successors that reaches newParent. This repeats for every descendant and
            // every ancestor of newParent. Otherwise the new hierarchy would hold a link between a
            // task and its own summary.
            RemoveAnyParentChildDependencies(newParent, newChild);
            // The cache stops a successor graph with shared paths from being walked and pruned
            // repeatedly. It is reset between the two directions, because a dependency seen in one
            // direction says nothing about the other.
            _dependencyCache = new HashSet<IActivityDependency>();

            foreach (IActivityDependency predec in Dependencies.GetSuccessors(newParent))
            {
                RemoveDependenciesLeadingTo(predec, newChild);
            }
            _dependencyCache.Clear();
            foreach (IActivityDependency succ in Dependencies.GetSuccessors(newChild))
            {
                RemoveDependenciesLeadingTo(succ, newParent);
            }
            _dependencyCache = null;

            foreach (IActivity child in newChild.ChildActivities)
            {
                PrepareParenting(newParent, child);
            }
            // The loop reuses newParent to climb the ancestors. Links between newChild and any
            // higher summary are also removed.
            while ((newParent = newParent.Parent) != null)
            {
                RemoveAnyParentChildDependencies(newParent, newChild);
            }
        }

        /// <summary>
        /// Removes all dependency chains that lead to a specific activity. Helper method for restructuring of the model.
        /// </summary>
        /// <param name="dep">Root dependency to start from.</param>
        /// <param name="to">Destination activity to determine all chains that lead to it from this base.</param>
        private void RemoveDependenciesLeadingTo(IActivityDependency dep, IActivity to)
        {
            if ((_dependencyCache != null) && _dependencyCache.Contains(dep))
            {
                return;
            }
            // Only the last link of a chain is removed, the one that reaches 'to'. Earlier links
            // in the chain stay.
            if (dep.ToActivity == to)
            {
                Dependencies.Remove(dep);
            }
            else
            {
                foreach (IActivityDependency succ in Dependencies.GetSuccessors(dep.ToActivity))
                {
                    RemoveDependenciesLeadingTo(succ, to);
                }
                foreach (IActivity child in dep.ToActivity.ChildActivities)
                {
                    // If the target sits inside a summary that this link reaches, the link into
                    // that summary is removed as a whole.
                    if (IsAncestor(child, to))
                    {
                        Dependencies.Remove(dep);
                        break;
                    }
                    foreach (IActivityDependency succ in Dependencies.GetSuccessors(child))
                    {
                        RemoveDependenciesLeadingTo(succ, to);
                    }
                }
            }
            // The dependency is marked as visited even when it was removed, so a second path to it
            // is not followed.
            if (_dependencyCache != null) _dependencyCache.Add(dep);
        }

        /// <summary>
        /// Determines whether a new dependency can be established between two specified activities.
        /// This method taks is of the dependency constraints must be satisfied rule.
        /// Internally it gets Propery EnforceDependencyConstraints that determines if dependency
        /// constraints need to be checked before adding a new dependency or not.
        /// </summary>
        /// <param name="from">The from activity.</param>
        /// <param name="to">The to activity.</param>
        /// <returns>
        /// True, if the activities can be linked by a dependency.
        /// </returns>
        public bool CanAddNewDependency(IActivity from, IActivity to)
        {
            return CanAddNewDependency(from, to, NewDependencyAddScenarioType.None);
        }

        /// <summary>
        /// Determines whether a new dependency can be established between two specified activities.
        /// This method taks is of the dependency constraints must be satisfied rule.
        /// Internally it gets Propery EnforceDependencyConstraints that determines if dependency
        /// constraints need to be checked before adding a new dependency or not.
        /// </summary>
        /// <param name="from">The from activity.</param>
        /// <param name="to">The to activity.</param>
        /// <param name="addType">Type of the dependency.</param>
        /// <returns>
        /// True, if the activities can be linked by a dependency.
        /// </returns>
        public bool CanAddNewDependency(IActivity from, IActivity to, NewDependencyAddScenarioType addType)
        {
            if (from == null || to == null)
            {
                return false;
            }

            // With validation off, the custom NewDependencyValidator is also skipped.
            if (!ValidateDependencySetting)
            {
                return true;
            }

            // check 1
            if ((from == to) || (Dependencies.DoesConstraintExist(from, to, true)) || (Dependencies.DoesConstraintExist(to, from, false)))
            {
                return false;
            }
            // check 2
            if (!CanAddNewDependencyRecursive(from, to, 0))
            {
                return false;
            }

            if (NewDependencyValidator != null)
            {
                return NewDependencyValidator(from, to, addType);
            }

            return true;
        }

        public bool CanAddNewDependency(IActivity from, IActivity to, NewDependencyAddScenarioType addType, DependencyType dependencyType, TimeSpan lag)
        {
            if (!CanAddNewDependency(from, to, addType))
            {
                return false;
            }

            // The target's time limits are refreshed first, because MaxStartTime and MaxEndTime
            // are compared below.
            to.RecalcTimeConstraints(false);

            var scheduleToUse = to.GetScheduleToPlotWith(WorkTimeSchedule);
            switch (dependencyType)
            {
                case DependencyType.FinishToStart:
                    // The proposed new start or end of 'to' must fit inside its current limits. A
                    // task whose times are blocked for correction cannot move, so the link is
                    // allowed only if it would not push the task later than where it is.
                    DateTime newStart = Windows.Controls.Gantt.Utils.TimeComputingUtils.AddLagToStartTime(from.EndTime, lag, scheduleToUse);
                    if (scheduleToUse != null)
                    {
                        // The lagged finish is pulled back to the previous working time. A finish
                        // landing at the end of a working day therefore does not jump to the next
                        // day before it is compared.
                        newStart = scheduleToUse.ConvertToPreviousWorkingTime(newStart);
                    }
                    if (to.IsStartTimeBlockedForCorrection || to.IsEndTimeBlockedForCorrection)
                    {
                        return newStart <= to.StartTime;
                    }
                    if (newStart > to.MaxStartTime)
                    {
                        return false;
                    }
                    var end = BaseGanttModel.ComputeEndTime(newStart, to.Duration, scheduleToUse);
                    return end <= to.MaxEndTime;
                case DependencyType.StartToStart:
                    DateTime newStart1 = Windows.Controls.Gantt.Utils.TimeComputingUtils.AddLagToStartTime(from.StartTime, lag, scheduleToUse);
                    if (to.IsStartTimeBlockedForCorrection || to.IsEndTimeBlockedForCorrection)
                    {
                        return newStart1 <= to.StartTime;
                    }
                    if (newStart1 > to.MaxStartTime)
                    {
                        return false;
                    }
                    var end1 = BaseGanttModel.ComputeEndTime(newStart1, to.Duration, scheduleToUse);
                    return end1 <= to.MaxEndTime;
                case DependencyType.FinishToFinish:
                    DateTime newEnd = Windows.Controls.Gantt.Utils.TimeComputingUtils.AddLagToStartTime(from.EndTime, lag, scheduleToUse);
                    if (scheduleToUse != null)
                    {
                        newEnd = scheduleToUse.ConvertToPreviousWorkingTime(newEnd);
                    }
                    // Parent tasks cannot be moved by the end directly, so only their current end
                    // is compared.
                    if (to.IsStartTimeBlockedForCorrection || to.IsEndTimeBlockedForCorrection || to.IsParent)
                    {
                        return newEnd <= to.EndTime;
                    }
                    if (newEnd > to.MaxEndTime)
                    {
                        return false;
                    }
                    var start = BaseGanttModel.ComputeStartTime(newEnd, to.Duration, scheduleToUse);
                    return start <= to.MaxStartTime;
                case DependencyType.StartToFinish:
                    DateTime newEnd2 = Windows.Controls.Gantt.Utils.TimeComputingUtils.AddLagToStartTime(from.StartTime, lag, scheduleToUse);
                    if (to.IsStartTimeBlockedForCorrection || to.IsEndTimeBlockedForCorrection || to.IsParent)
                    {
                        return newEnd2 <= to.EndTime;
                    }
                    if (newEnd2 > to.MaxEndTime)
                    {
                        return false;
                    }
                    var start2 = BaseGanttModel.ComputeStartTime(newEnd2, to.Duration, scheduleToUse);
                    return start2 <= to.MaxStartTime;
                default:
                    return false;
            }
        }

        public NewDependencyValidatorDelegate NewDependencyValidator { get; set; }

        private void InitDepResultsCache()
        {
            _depTestResults = new Dictionary<string, bool>();
        }

        private void ClearDepResultsCache()
        {
            _depTestResults.Clear();
            _depTestResults = null;
        }

        private void AddToDepResultsCache(IActivity from, IActivity to)
        {
            // Keys combine both IDs as "from+to", so the order of the pair matters.
            _depTestResults[from.ID + "+" + to.ID] = true;
        }

        private bool IsInDepResultsCache(IActivity from, IActivity to)
        {
            if (_depTestResults.ContainsKey(from.ID + "+" + to.ID))
            {
                return true;
            }
            return false;
        }

        private void InitDepInParentsResultsCache()
        {
            _depInParents = new Dictionary<string, bool>();
        }

        private void ClearDepInParentsResultsCache()
        {
            _depInParents.Clear();
            _depInParents = null;
        }

        private void AddToDepInParentsResultsCache(IActivity from, IActivity to)
        {
            _depInParents[from.ID + "+" + to.ID] = true;
        }

        private bool IsInDepInParentsResultsCache(IActivity from, IActivity to)
        {
            if (_depInParents.ContainsKey(from.ID + "+" + to.ID))
            {
                return true;
            }
            return false;
        }


        private Dictionary<string, bool> _depTestResults;
        private Dictionary<string, bool> _depInParents;
        /// <summary>
        /// Recursive method to determine whether <paramref name="from"/> activity can be linked with <paramref name="to"/> activity 
        /// through a dependency.
        /// </summary>
        /// <param name="from">The from activity</param>
        /// <param name="to">The to activity</param>
        /// <param name="level">The level for logging recursion.</param>
        /// <returns>True, if the activities can be linked by a dependency.</returns>
        private bool CanAddNewDependencyRecursive(IActivity from, IActivity to, int level)
        {
            // Turning validation off skips the whole recursive check, including cache setup.
            if (!ValidateDependencySetting) return true;

            // The top-level call creates the result cache and nested calls reuse it. A pair
            // already cached was shown acceptable earlier in this walk, which also stops repeated
            // visits through shared successors or children.
            if (level == 0)
            {
                InitDepResultsCache();
            }
            else
            {
                if (IsInDepResultsCache(from, to))
                {
                    return true;
                }
            }

            // A link between a task and any of its own descendants is never allowed, in either
            // direction.
            if (IsAncestor(from, to) || IsAncestor(to, from))
            {
                return false;
            }

            // The new link must also be acceptable for every task it would reach. That covers the
            // children and successors of 'to', and the children and predecessors of 'from', each
            // checked recursively against the same far end.
            foreach (IActivity child in to.ChildActivities)
            {
                if (!CanAddNewDependencyRecursive(from, child, level + 1))
                {
                    return false;
                }
            }
            foreach (IActivityDependency succ in Dependencies.GetSuccessors(to))
            {
                if (!CanAddNewDependencyRecursive(from, succ.ToActivity, level + 1))
                {
                    return false;
                }
            }
            foreach (IActivity fromChild in from.ChildActivities)
            {
                if (!CanAddNewDependencyRecursive(fromChild, to, level + 1))
                {
                    return false;
                }
            }
            foreach (IActivityDependency pred in Dependencies.GetPredecessors(from))
            {
                if (!CanAddNewDependencyRecursive(pred.FromActivity, to, level + 1))
                {
                    return false;
                }
            }
            // Only the outermost pair checks for a direct existing link. Deeper levels check just
            // the parents of 'to', so a link from 'from' to any summary above 'to' blocks the new
            // link.
            if (HasDependencyInParentsRecursive(from, to, level == 0 ? true : false, 0))
            {
                return false;
            }
            // On a failure return, the cache is left in place until the next top-level call
            // replaces it.
            AddToDepResultsCache(from, to);
            if (level == 0) ClearDepResultsCache();
            return true;
        }

        private bool HasDependencyInParentsRecursive(IActivity from, IActivity to, bool checkSelf, int level)
        {
            // This has its own cache, started at each level-0 call. A pair found to have no link
            // up the parent chain is not walked again.
            if (level == 0)
            {
                InitDepInParentsResultsCache();
            }
            else
            {
                if (IsInDepInParentsResultsCache(from, to))
                {
                    return false;
                }
            }

            // checkSelf is false only when the caller wants to skip the starting pair. Every
            // parent higher up is always checked.
            if (checkSelf)
            {
                if (Dependencies.DoesDependencyExist(from, to, true))
                {
                    return true;
                }
            }

            if (to.Parent != null)
            {
                if (HasDependencyInParentsRecursive(from, to.Parent, true, level + 1))
                {
                    return true;
                }
            }
            AddToDepInParentsResultsCache(from, to);
            return false;
        }

        #region CPM stuff

        public void ApplyPreferredStartTimeOnActivity(IActivity activity, DateTime limitTimeTo)
        {
            // Preferred starts are applied to leaf tasks only, and never earlier than limitTimeTo.
            // With auto-calculation on, summaries follow their children.
            if (activity.ChildActivities.Count > 0 && AutoCalculateSummaryTaskTimes)
            {
                foreach (IActivity child in activity.ChildActivities)
                {
                    ApplyPreferredStartTimeOnActivity(child, limitTimeTo);
                }
            }
            else
            {
                if (activity.PreferredStartTime > limitTimeTo)
                {
                    limitTimeTo = activity.PreferredStartTime;
                }
                activity.StartTime = limitTimeTo;
            }
        }

        #endregion CPM stuff

        /// <summary>
        /// Event raised on the model to query if model has dependency constraints enforced or not
        /// for the specified tasks.
        /// </summary>
        public event ShouldEnforceDependencyConstraintsHandler ShouldEnforceDependencyConstraintsOnActivity;

        /// <summary>
        /// Raises the ShouldEnforceDependencyConstraintsOnActivity event on the model.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnShouldEnforceDependencyConstraints(EnforceDependencyConstraintsEventArgs args)
        {
            if (ShouldEnforceDependencyConstraintsOnActivity != null)
            {
                ShouldEnforceDependencyConstraintsOnActivity(this, args);
            }
        }

        internal static bool ShouldEnforceDependency(IActivity activity, IGanttModel model)
        {
            // Read-only tasks, and in-progress tasks when shifting them is not allowed, never get
            // constraints enforced. For a BaseGanttModel the event subscribers decide, starting
            // from the args' default. Other models always enforce.
            if (activity.IsReadOnly) return false;

            if (!model.CanShiftInProgressTasks)
            {
                if (activity.ProgressPercent > 0)
                {
                    return false;
                }
            }

            EnforceDependencyConstraintsEventArgs args = new EnforceDependencyConstraintsEventArgs(activity);
            if (model is BaseGanttModel)
            {
                ((BaseGanttModel)model).OnShouldEnforceDependencyConstraints(args);
                return args.Enforce;
            }
            return true;
        }

        public event ProvideDefaultWBSIDHandler ProvideDefaultWBSID;


        public bool CanProvideWBSID()
        {
            return ProvideDefaultWBSID != null;
        }

        public void RaiseProvideWbsid(ProvideDefaultWBSIDEventArgs args)
        {
            if (ProvideDefaultWBSID != null)
            {
                ProvideDefaultWBSID(this, args);
            }
        }

        public event NewActivityAddedEventHandler NewActivityAdded;

        protected virtual void OnNewActivityAdded(NewActivityAddedEventArgs args)
        {
            if (NewActivityAdded !=null)
            {
                NewActivityAdded(this, args);
            }
        }


        /// <summary>
        /// Event raised when the activity is removed from the Model by the user.
        /// </summary>
        public event ActivityEventHandler ActivityRemoved;

        /// <summary>
        /// Raises the ActivityRemoved event on the model.
        /// </summary>
        /// <param name="args"></param>
        protected virtual void OnActivityRemoved(ActivityEventArgs args)
        {
            if (ActivityRemoved != null)
            {
                ActivityRemoved(this, args);
            }
            // The removed activity is disposed after the handlers run, so handlers can still read
            // it. It must not be used afterwards.
            args.Activity.Dispose();
        }

        #endregion

        #region State Management

        /// <summary>
        /// Returns the schedule being used by the model. If there is no working schedule present,
        /// returns null.
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule
        {
            get
            {
                return _schedule;
            }
            set
            {
                if (_schedule != value)
                {
                    _schedule = value;
                    OnPropertyChanged("WorkTimeSchedule");
                }
            }
        }

        private WorkTimeSchedule _schedule;

        /// <summary>
        /// Observable collection of activities.
        /// </summary>
        public ObservableCollection<IActivity> Activities
        {
            get { return _actitivites; }
        }

        /// <summary>
        /// Dictionary keeping a collection of Activity ID's and their corrosponding activity reference.
        /// </summary>
        public Dictionary<int, IActivity> ActivityById
        {
            get { return _dictActivityById; }
        }

        DependenciesCollection IGanttModel.Dependencies
        {
            get { return Dependencies; }
        }

        /// <summary>
        /// Returns the collection holding all the dependencies specified for the activities in the model.
        /// </summary>
        public DependenciesCollection Dependencies
        {
            get { return _dependencies; }
        }

        GanttResourcesCollection IGanttModel.GanttResources
        {
            get { return GanttResources; }
        }

        /// <summary>
        /// Returns all resources present in the model.
        /// </summary>
        public GanttResourcesCollection GanttResources
        {
            get { return _resources; }
        }

        /// <summary>
        /// To handle and notify with the change on properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invoke the PropertyChanged event handler.
        /// </summary>
        /// <param name="propertyName">The property name which changed.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        /// <summary>
        /// Enumerator for all activities in the model.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            // This enumerates only the top-level activities, not the nested ones. After Dispose it
            // returns null.
            if (_actitivites != null)
            {
                return _actitivites.GetEnumerator();
            }
            return null;
        }
        /// <summary>
        /// Gets the list of activities that are using a resource in the model.
        /// </summary>
        /// <param name="resource"></param> Resource to find assignments with.
        /// <returns>List of activities that use the resource specified.</returns>
        public ObservableCollection<IActivity> GetResourceActivityList(IGanttResource resource)
        {
            return ResourceAssignmentTracker.GetResourceActivityList(resource);
        }

        private ResourceAssignmentTracker ResourceAssignmentTracker
        {
            get
            {
                // The tracker is created on first use, and derived models can supply their own
                // tracker.
                if (_resourceAssignmentTracker == null)
                {
                    _resourceAssignmentTracker = CreateResourceAssignmentTracker();
                }
                return _resourceAssignmentTracker;
            }
        }

        private ResourceAssignmentTracker _resourceAssignmentTracker = null;

        protected virtual ResourceAssignmentTracker CreateResourceAssignmentTracker()
        {
            return new ResourceAssignmentTracker(this);
        }

        /// <summary>
        /// Callback used to calculate the progress of activities in a custom way.
        /// </summary>
        public CustomProgressCalculationCallback CustomProgressCalculation { get; internal set; }

        #endregion

        #region Filtering

        /// <summary>
        /// Filters the activities in the model.
        /// </summary>
        /// <param name="callback">Callback that returns true for activities that should be shown.</param>
        /// <param name="options">Options of the filter. Defaults are used when null.</param>
        public void Filter(FilterActivitesCallback callback, FilterOptions options)
        {
            if (options == null)
            {
                options = new FilterOptions();
            }
            foreach (IActivity activity in Activities)
            {
                ApplyFilterOnActivity(activity, callback, options);
            }
        }

        private bool ApplyFilterOnActivity(IActivity activity, FilterActivitesCallback callback, FilterOptions options)
        {
            // The return value is true when the activity is filtered out. A summary stays visible
            // while any child is visible. When every child is hidden, the summary is shown only if
            // the callback itself accepts it.
            if (activity.ChildActivities.Count > 0)
            {
                bool anyChildShown = false;
                foreach (IActivity child in activity.ChildActivities)
                {
                    // Children are always visited, even after one is shown, so every descendant
                    // gets its IsFilteredOut set.
                    bool childShown = !ApplyFilterOnActivity(child, callback, options);
                    anyChildShown |= childShown;
                }
                if (!options.AlwaysShowSummaryTask)
                {
                    activity.IsFilteredOut = !anyChildShown;
                    if (activity.IsFilteredOut && callback != null)
                    {
                        activity.IsFilteredOut = !callback(activity);
                    }
                }
                else
                {
                    // With AlwaysShowSummaryTask, summaries show even when every child is hidden.
                    // Their children were still filtered above.
                    activity.IsFilteredOut = false;
                }
            }
            else if (callback != null)
            {
                activity.IsFilteredOut = !callback(activity);
            }
            else
            {
                activity.IsFilteredOut = false;
            }
            return activity.IsFilteredOut;
        }

        #endregion

        #region Property Change Recording

        private bool recordingPropertyChange;
        private DispatcherTimer _recTimer;
        private Dictionary<int, bool> _changeLog = new Dictionary<int, bool>();

        /// <summary>
        /// Groups property changes made within one dispatcher pass into a single batch. The first
        /// change of a batch clears the previous batch's records and starts a zero-interval
        /// DispatcherTimer. The timer's tick ends the batch, so every change made before the
        /// dispatcher gets back to the timer counts as "latest".
        /// </summary>
        internal void OnBeforeRecordingPropChange(IActivity activity)
        {
            if (!recordingPropertyChange)
            {
                // This must run before recordingPropertyChange is set. It clears the log of the
                // previous batch, so only activities touched in the new batch keep their
                // LatestPropertyChanges.
                ClearPropertyChangesCache();
                recordingPropertyChange = true;
                _recTimer = new DispatcherTimer();
                // A zero interval makes the tick fire as soon as the dispatcher processes timers.
                // This needs a running WPF dispatcher on the calling thread, or the batch never
                // ends.
                _recTimer.Interval = TimeSpan.Zero;
                _recTimer.Tick += new EventHandler(_recTimer_Tick);
                _recTimer.Start();
            }
            // The log holds only IDs, one entry per activity. ClearPropertyChangesCache looks each
            // ID up again, so activities removed since then are skipped.
            if (!_changeLog.ContainsKey(activity.ID))
            {
                _changeLog[activity.ID] = true;
            }
        }

        /// <summary>
        /// Clears the recorded latest property changes on all activities that have recorded any.
        /// </summary>
        public void ClearPropertyChangesCache()
        {
            foreach (int id in _changeLog.Keys)
            {
                // The ID may belong to an activity that has since been unregistered. The indexer
                // returns null for it rather than throwing.
                if (this[id] != null)
                {
                    this[id].LatestPropertyChanges.Clear();
                }
            }
            _changeLog.Clear();
        }

        /// <summary>
        /// The timer is only a way to notice when the current dispatcher pass ends. Clearing the
        /// flag means the next recorded change starts a fresh batch and wipes the previous batch's
        /// LatestPropertyChanges.
        /// </summary>
        private void _recTimer_Tick(object sender, EventArgs e)
        {
            recordingPropertyChange = false;
            _recTimer.Stop();
            _recTimer = null;
        }

        #endregion

    }
}
