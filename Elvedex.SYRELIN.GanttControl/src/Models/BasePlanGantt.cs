/*
 * Holds a Gantt plan as a tree of activities, with a flat index of every activity and a set of
 * dependencies, and turns effort into start and end times through a work-time schedule. When
 * AdjustDurationOnAssignment is on, the effort is split across the resource assignments and scaled
 * by their allocation units. The collection-change handlers keep the flat list and the highest Id
 * in step with the tree. Dependency changes notify the successor activity. New links are checked
 * against the hierarchy and against existing chains before they are created. The same state also
 * drives resource levelling, conflict detection, filtering, visible-range growth and batching of
 * property changes; a subclass supplies CreateNewActivity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using MelleRa.GanttControls.HierarchicalModel;
using NewDependencyAddScenarioType = MelleRa.Windows.Controls.Gantt.NewDependencyAddScenarioType;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using Elvedex.SYRELIN.GanttControl.Behaviors;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;

namespace Elvedex.SYRELIN.GanttControl.Models
{
    using Elvedex.SYRELIN.GanttControl.Models.Addings;

    public abstract class BasePlanGantt : IPlanGanttModel
    {
        /// <summary>
        /// Called by CanAddNewDependency only after every built-in check has passed, and its answer
        /// is returned as the final result.
        /// </summary>
        public delegate bool NewDependencyValidatorDelegate(IPlanActivity from, IPlanActivity to, NewDependencyAddScenarioType addType);

        /// <summary>
        /// The result is compared with summed AllocationUnits during levelling, so it must use the
        /// same percent scale; 100 is used when no provider is set.
        /// </summary>
        public delegate double ResourceCapacityProviderDelegate(IGanttResource resource);

        /// <summary>
        /// Root of the activity tree; its top-level and nested change events both feed one handler
        /// that keeps _allActivities in step.
        /// </summary>
        private ActivitiesCollection _actitivites;
        private DependenciesCollection _dependencies;
        /// <summary>
        /// Non-null only while PrepareParenting walks successor chains, so
        /// RemoveDependenciesLeadingTo can skip dependencies already visited; outside that walk the
        /// helper records nothing.
        /// </summary>
        private HashSet<IPlanActivityDependency> _dependencyCache = null;
        public static int IdCounter = 1;

        /// <summary>
        /// Static, so all models share this collection: each model fills it as it is built, and a
        /// disposed model leaves it to the next.
        /// </summary>
        private static GanttResourcesCollection _resources = new GanttResourcesCollection();

        /// <summary>
        /// When true, an activity with assignments takes its duration from effort divided among its
        /// assignments and scaled by their units; when false, effort is used as the plain duration.
        /// </summary>
        public bool AdjustDurationOnAssignment { get; set; } = true;

        /// <summary>
        /// Passed to the predecessor-string parser as the multiplier that turns lag numbers in such
        /// strings into hours.
        /// </summary>
        public double LagStringUnitsInHours { get; set; } = 1.0;

        /// <summary>
        /// These are delegate fields rather than events, and handlers write their result back
        /// through the args. OnBeforeStartTimeChanging and OnBeforeEffortChanging return whatever
        /// value is left in the args.
        /// </summary>
        public EventHandler<BeforeStartTimeChangingEventArgs> BeforeStartTimeChanging;
        public EventHandler<BeforeEffortChangingEventArgs> BeforeEffortChanging;

        /// <summary>
        /// Flat list of activities at every depth, filled and emptied only by the recursive
        /// register helpers; the indexer, ActivitiesCount and every whole-plan loop read it.
        /// </summary>
        private List<IPlanActivity> _allActivities = new List<IPlanActivity>();

        /// <summary>
        /// String-keyed sets of "fromId+toId" pairs already examined during a single dependency
        /// validation; each is created at recursion level 0.
        /// </summary>
        private Dictionary<string, bool> _depTestResults;
        private Dictionary<string, bool> _depInParents;

        private WorkTimeSchedule _schedule;

        private List<IPlanActivity> _criticalPathActivities = new List<IPlanActivity>();

        /// <summary>
        /// Filter stores each activity's IsExpanded here before forcing every activity open, then
        /// reads it back to restore the state.
        /// </summary>
        private readonly Dictionary<IPlanActivity, bool> _expandedDictionary = new Dictionary<IPlanActivity, bool>();

        /// <summary>
        /// Highest Id seen by RecursivelyRegisterActivities; it starts at -1 so an empty model
        /// hands out 0 from GetNewId.
        /// </summary>
        private int _topId = -1;
        private ResourceAssignmentTracker _resourceAssignmentTracker;

        /// <summary>
        /// Flags are set first, then the schedule, because the range generator is built from
        /// WorkTimeSchedule. The collections are subscribed last, so any activity added afterwards
        /// is registered in the flat list.
        /// </summary>
        protected BasePlanGantt(WorkTimeSchedule schedule)
        {
            ValidateDependencySetting = true;
            EnforceDependencyConstraints = true;
            AutoCalculateSummaryTaskTimes = true;
            CanShiftInProgressTasks = true;
            AdjustDurationOnAssignment = true;
            LagStringUnitsInHours = 1.0;
            RecordLatestPropertyChanges = false;

            // The setter raises PropertyChanged, but nothing can be subscribed yet inside the
            // constructor.
            WorkTimeSchedule = schedule;

            // The generator receives the schedule once; assigning WorkTimeSchedule later does not
            // replace it.
            RangeGenerator = new SyrelinRangeGenerator(WorkTimeSchedule);
            _actitivites = CreateActivitiesCollection();
            _dependencies = new DependenciesCollection();

            // Both events go to one handler; for nested changes the sender is the parent activity,
            // which the handler uses to drop parent-child links.
            _actitivites.ChildCollectionChanged += _actitivites_ChildCollectionChanged;
            _actitivites.CollectionChanged += _actitivites_ChildCollectionChanged;

            _dependencies.CollectionChanged += _dependencies_CollectionChanged;

            IsDisposed = false;
        }

        public abstract IPlanActivity CreateNewActivity(IPlanActivityBoundObject optionalArg);

        public abstract IPlanActivity CreateNewActivity(IPlanActivityBoundObject optionalArg, bool addToBoundList);

        /// <summary>
        /// Used as a set of Ids of activities changed in the current recording burst; the values
        /// are always true.
        /// </summary>
        private readonly Dictionary<int, bool> _changeLog = new Dictionary<int, bool>();
        private bool _recordingPropertyChange;
        private DispatcherTimer _recTimer;
        public bool RecordLatestPropertyChanges { get; set; }

        /// <summary>
        /// Every activity is cast to IDisposable and disposed before the lists are dropped. After
        /// this call AllActivities returns null and the indexer yields null.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            foreach (var item in AllActivities)
                ((IDisposable) item).Dispose();
            _allActivities = null;

            _actitivites.ChildCollectionChanged -= _actitivites_ChildCollectionChanged;
            _actitivites.CollectionChanged -= _actitivites_ChildCollectionChanged;
            _actitivites = null;
            _dependencies = null;
        }

        /// <summary>
        /// Each removed dependency is reported to its ToActivity before the added ones are
        /// reported. A Reset carries neither list, so no activity is told about a Reset.
        /// </summary>
        private void _dependencies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (IPlanActivityDependency item in e.OldItems)
                    item.ToActivity.OnRemovedPredecessorDependency(item);
            if (e.NewItems != null)
                foreach (IPlanActivityDependency item in e.NewItems)
                    item.ToActivity.OnAddedPredecessorDependency(item);
        }

        public bool IsDisposed { get; set; }

        public bool AutoCalculateSummaryTaskTimes { get; set; }

        public bool CanShiftInProgressTasks { get; set; }

        public IPlanActivity ProjectActivity { get; protected set; }

        public bool EnforceDependencyConstraints { get; set; }

        public bool ValidateDependencySetting { get; set; }
        /// <summary>
        /// Returns one above the highest registered Id without reserving it, so repeated calls give
        /// the same number until an activity with that Id is registered. For example, with Ids 1, 2
        /// and 5 registered, the result is 6.
        /// </summary>
        public int GetNewId()
        {
            return _topId + 1;
        }

        /// <summary>
        /// Linear search of the flat list by Id. It returns the first match, or null when there is
        /// no match or after Dispose.
        /// </summary>
        public IPlanActivity this[int id] => _allActivities?.FirstOrDefault(x => x.Id == id);

        public List<IPlanActivity> AllActivities => _allActivities;

        public List<IPlanActivity> CriticalPathActivities
        {
            get { return _criticalPathActivities; }
            // Replacing the list raises PropertyChanged so bound views redraw the highlighted
            // path.
            set
            {
                _criticalPathActivities = value;
                OnPropertyChanged("CriticalPathActivities");
            }
        }

        public int ActivitiesCount => _allActivities.Count;

        /// <summary>
        /// Override to supply a derived collection; the root collection has no parent activity and
        /// is bound to this model.
        /// </summary>
        protected virtual ActivitiesCollection CreateActivitiesCollection()
        {
            return new ActivitiesCollection(null, this);
        }

        /// <summary>
        /// The project end is the latest End of any activity, and each activity judges itself
        /// critical against that end and the buffer. With no activities the result is an empty
        /// list.
        /// </summary>
        private List<IPlanActivity> GetCriticalActivities(TimeSpan timeBuffer = new TimeSpan())
        {
            var projectEnd = DateTime.MinValue;
            foreach (var item in AllActivities)
                if (item.End > projectEnd)
                    projectEnd = item.End;
            var critical = new List<IPlanActivity>();
            foreach (var item in AllActivities)
                if (item.IsCritical(projectEnd, timeBuffer, null))
                    critical.Add(item);
            return critical;
        }

        public void ShowCriticalActivities(bool show)
        {
            // Hiding assigns an empty list rather than null, so bindings always receive a
            // collection.
            CriticalPathActivities = show ? GetCriticalActivities(new TimeSpan()) : new List<IPlanActivity>();
        }

        /// <summary>
        /// Collects the leaf activities under each direct predecessor, expanding summary
        /// predecessors into their leaves. Predecessors of predecessors are not followed.
        /// </summary>
        protected List<IPlanActivity> GetPredecessorsHierarchy(IPlanActivity activity)
        {
            List<IPlanActivity> l = new List<IPlanActivity>();
            foreach (var dep in Dependencies.GetPredecessors(activity))
                AddActivityHierarchyToList(l, dep.FromActivity);
            return l;
        }

        /// <summary>
        /// A BasePlanActivity without children is a leaf and is added once. One with children is
        /// expanded recursively. Anything that is not a BasePlanActivity, or that has no child
        /// collection, contributes nothing.
        /// </summary>
        private static void AddActivityHierarchyToList(List<IPlanActivity> list, IPlanActivity activity)
        {
            var acts = (activity as BasePlanActivity)?.ChildActivities;
            if (acts == null) return;

            if (acts.Count == 0)
            {
                if (!list.Contains(activity))
                    list.Add(activity);
            }
            else
                foreach (var child in acts)
                    AddActivityHierarchyToList(list, child);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same resource appears in two assignments
        /// of one activity.
        /// </summary>
        protected static Dictionary<IGanttResource, double> GetResourcesDictionary(IPlanActivity activity)
        {
            Dictionary<IGanttResource, double> d = new Dictionary<IGanttResource, double>();
            foreach (var item in activity.Assignments)
                d.Add(item.Resource, item.AllocationUnits);
            return d;
        }

        /// <summary>
        /// Books each assigned, editable leaf in dependency order against per-resource load levels.
        /// Each activity is moved to the earliest time from start at which adding its units keeps
        /// every resource within capacity. Predecessor end times are not read here; predecessors
        /// only decide the order in which activities are booked. Summaries, read-only leaves and
        /// leaves without assignments are neither moved nor booked.
        /// </summary>
        public virtual void LevelResources(bool includeCompletingTasks, DateTime start, ICollection<IPlanActivity> movable = null)
        {
            if (!AllActivities.Any())
                return;
            Dictionary<IPlanActivity, List<IPlanActivity>> predecessors = new Dictionary<IPlanActivity, List<IPlanActivity>>();
            Dictionary<IPlanActivity, Dictionary<IGanttResource, double>> resources = new Dictionary<IPlanActivity, Dictionary<IGanttResource, double>>();
            foreach (var item in AllActivities)
            {
                var acts = (item as BasePlanActivity)?.ChildActivities;
                if (acts == null || acts.Count != 0) continue;
                if (item.Assignments != null && item.Assignments.Count != 0 && !item.Properties.IsReadOnly)
                {
                    predecessors.Add(item, GetPredecessorsHierarchy(item));
                    resources.Add(item, GetResourcesDictionary(item));
                }
            }
            // Maps each resource to a map from cumulative load to the time that load stays booked.
            // With capacity 100, if A uses 60 until 10:00 the map is {60:10:00}. B at 50 then sees
            // 60+50>100 and starts at 10:00.
            Dictionary<object, Dictionary<double, DateTime>> used = new Dictionary<object, Dictionary<double, DateTime>>();
            int countBefore = predecessors.Count;
            // Each pass handles the activities whose levelled predecessors are already booked,
            // then removes them from the pending set.
            while (countBefore > 0)
            {
                List<IPlanActivity> readyToBeProcessed = new List<IPlanActivity>();
                foreach (var item in predecessors.Keys)
                {
                    bool canBeProcessed = true;
                    // A predecessor outside the pending set never blocks. Because the ready list
                    // grows during the pass, a predecessor booked earlier in the same pass also
                    // counts, so dictionary order affects how many passes are needed.
                    foreach (var item1 in predecessors[item])
                        if (predecessors.ContainsKey(item1) && !readyToBeProcessed.Contains(item1))
                        {
                            canBeProcessed = false;
                            break;
                        }
                    if (canBeProcessed)
                    {
                        // The candidate begins at the requested start rather than at the
                        // activity's current start, so an activity can also be pulled earlier.
                        DateTime theFirstPossibleStart = start;
                        var rs1 = resources[item];
                        foreach (var item1 in rs1.Keys)
                        {
                            //the first possible start is after all the resources over max capacity are available
                            var val = rs1[item1];
                            if (used.ContainsKey(item1))
                            {
                                var cap = GetResourceCapacity(item1);
                                var rs = used[item1];
                                foreach (var key in rs.Keys)
                                    if (key + val > cap)
                                    {
                                        DateTime newTime = rs[key];
                                        if (newTime > theFirstPossibleStart)
                                            theFirstPossibleStart = newTime;
                                    }
                            }
                        }

                        // Tasks with progress are moved only when includeCompletingTasks is set,
                        // and only the given movable ones when a list is given, but their booking
                        // is still recorded below so later tasks queue behind them.
                        if ((includeCompletingTasks || item.Progress == 0.0) && (movable == null || movable.Contains(item)))
                            if (theFirstPossibleStart != item.Start)
                            {
                                item.PreferredStart = theFirstPossibleStart;
                                item.Start = theFirstPossibleStart;
                            }
                        // Booking runs even for activities that were not moved, so later
                        // activities queue behind their real times.
                        foreach (var item1 in rs1.Keys)
                        {
                            var rs = item1;
                            var val = rs1[item1];
                            Dictionary<double, DateTime> realUsed;
                            if (!used.ContainsKey(rs))
                            {
                                realUsed = new Dictionary<double, DateTime>();
                                used.Add(rs, realUsed);
                            }
                            else
                                realUsed = used[rs];
                            Dictionary<double, DateTime> current = new Dictionary<double, DateTime>();
                            // With AdjustDurationOnAssignment the end comes from this resource's
                            // own assignment, computed from the possibly moved Start. Otherwise it
                            // is the activity's current End.
                            DateTime end = AdjustDurationOnAssignment ? GetEndTimeForAssignmentInActivity(item, item.Effort, item.Assignments.GetAssignmentForResource(rs), WorkTimeSchedule) : item.End;
                            current.Add(val, end);
                            // Each earlier level still booked after this start stacks with this
                            // one as when+val, lasting until the earlier of the two ends.
                            // Continuing the example, C at 50 starting at 10:00 over B's level 50
                            // yields level 100 until the earlier of B's and C's ends.
                            foreach (var when in realUsed.Keys)
                            {
                                DateTime whenEnd = realUsed[when];
                                if (whenEnd > theFirstPossibleStart)
                                {
                                    if (whenEnd < end)
                                        current.Add(when + val, whenEnd);
                                    else
                                        current.Add(when + val, end);
                                }
                            }
                            // Merging keeps the later end when a level is already present, so a
                            // level's recorded end only ever grows.
                            foreach (var key in current.Keys)
                            {
                                DateTime end1 = current[key];
                                if (!realUsed.ContainsKey(key))
                                    realUsed.Add(key, end1);
                                else if (end1 > realUsed[key])
                                    realUsed[key] = end1;
                            }
                        }
                        readyToBeProcessed.Add(item);
                    }
                }
                foreach (var item in readyToBeProcessed)
                    predecessors.Remove(item);
                // When a pass removes nothing, for example when the remaining activities wait on
                // each other, those activities are left as they are and the method returns.
                if (predecessors.Count == countBefore)
                    return; 
                countBefore = predecessors.Count;
            }
        }

        private double GetResourceCapacity(IGanttResource resource)
        {
            if (ResourceCapacityProvider != null)
                return ResourceCapacityProvider(resource);
            return 100.0;
        }

        public ResourceCapacityProviderDelegate ResourceCapacityProvider { get; set; }

        /// <summary>
        /// Groups leaf activities by assigned resource and compares the intervals in each group
        /// pairwise. Whenever two intervals overlap by a positive duration, both are added to the
        /// result and removed from that group. An activity conflicting on several resources can
        /// therefore appear more than once.
        /// </summary>
        public virtual List<IPlanActivity> GetActivitiesWithConflictingAssignments()
        {
            List<IPlanActivity> problems = new List<IPlanActivity>();
            if (AllActivities.Any())
            {
                Dictionary<IGanttResource, List<IPlanActivity>> dict = new Dictionary<IGanttResource, List<IPlanActivity>>();
                foreach (var item in AllActivities)
                {
                    var acts = (item as BasePlanActivity)?.ChildActivities;
                    if (acts == null || acts.Count != 0) continue;
                    if (item.Assignments != null && item.Assignments.Count != 0)
                        foreach (var item1 in item.Assignments)
                        {
                            if (!dict.ContainsKey(item1.Resource)) 
                                dict[item1.Resource] = new List<IPlanActivity>();
                            dict[item1.Resource].Add(item);
                        }
                }
                foreach (var item in dict.Keys)
                {
                    var lst = dict[item];
                    int i = 0;
                    // A removed activity is not compared again in this group, so a later activity
                    // is flagged only if it overlaps one still present in the list.
                    while (i < lst.Count - 1)
                    {
                        bool problem = false;
                        var one = lst[i];
                        TimePeriod oneTimePeriod = new TimePeriod(one.Start, one.End);
                        for (int j = i + 1; j < lst.Count;)
                        {
                            var two = lst[j];
                            TimePeriod twoTimePeriod = new TimePeriod(two.Start, two.End);
                            // Intervals that only touch, with one ending exactly where the other
                            // starts, intersect with zero duration and are not a conflict.
                            TimePeriod? intersection = oneTimePeriod.Intersect(twoTimePeriod);
                            if (intersection != null
                                && intersection.Value.Duration > TimeSpan.Zero)
                            {
                                problem = true;
                                problems.Add(two);
                                lst.RemoveAt(j);
                            }
                            else
                                j++;
                        }
                        if (problem)
                        {
                            problems.Add(one);
                            lst.RemoveAt(i);
                        }
                        else
                            i++;
                    }
                }
            }
            return problems;
        }

        /// <summary>
        /// The start is moved to working time first, and the end is then derived from that adjusted
        /// start; a null schedule falls back to the model's.
        /// </summary>
        public void ConvertToValidTimes(DateTime start, TimeSpan effort, WorkTimeSchedule schedule, ref DateTime adjustedStart, ref DateTime adjustedEnd)
        {
            adjustedStart = start;
            adjustedStart = AdjustStartTime(adjustedStart, effort, schedule ?? WorkTimeSchedule);
            adjustedEnd = ComputeEndTime(adjustedStart, effort, schedule ?? WorkTimeSchedule);
        }

        public DateTime ConvertToValidStartTime(DateTime startTime, TimeSpan optionalLag, TimeSpan effort, WorkTimeSchedule schedule = null)
        {
            var sched = schedule ?? WorkTimeSchedule;

            // A zero lag on a milestone that already sits on a working boundary keeps the time
            // exactly; otherwise the lag extension method computes the result.
            if (optionalLag == TimeSpan.Zero && ApplyMilestoneExceptionToStartTime(startTime, effort, sched))
                return startTime;

            return startTime.AddLagToStartTime(optionalLag, sched);
        }

        /// <summary>
        /// True only for zero effort when the schedule maps the time to itself, so a milestone
        /// keeps a boundary time instead of being pushed to the next working period. A null
        /// schedule, or one whose GetStart throws, also counts as a match because workStart stays
        /// at startTime.
        /// </summary>
        internal static bool ApplyMilestoneExceptionToStartTime(DateTime startTime, TimeSpan effort, WorkTimeSchedule schedule)
        {
            if (effort == TimeSpan.Zero)
            {
                var workStart = startTime;

                try
                {
                    workStart = schedule?.GetStart(startTime, TimeSpan.Zero, null) ?? startTime;
                }
                catch (Exception) { }
                if (workStart == startTime)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Zero effort at an accepted milestone time returns the start unchanged; without a
        /// schedule the effort is simply added.
        /// </summary>
        public static DateTime ComputeEndTime(DateTime start, TimeSpan effort, WorkTimeSchedule schedule)
        {
            if (effort == TimeSpan.Zero && ApplyMilestoneExceptionToStartTime(start, TimeSpan.Zero, schedule))
                return start;
            if (schedule == null)
                return start + effort;
            return schedule.GetEnd(start, effort, null);
        }

        /// <summary>
        /// There is no milestone shortcut here: a zero effort goes straight to the schedule, or to
        /// plain subtraction when no schedule is given.
        /// </summary>
        public static DateTime ComputeStartTime(DateTime end, TimeSpan effort, WorkTimeSchedule schedule)
        {
            if (schedule == null)
                return end - effort;
            return schedule.GetStart(end, effort, null);
        }

        public DateTime ComputeEndTime(IPlanActivity activity)
        {
            return ComputeEndTime(activity, WorkTimeSchedule, AdjustDurationOnAssignment, AutoCalculateSummaryTaskTimes);
        }

        public static DateTime ComputeEndTime(IPlanActivity activity, WorkTimeSchedule schedule, bool adjustDurationOnAssignment, bool autoCalculateSummaryTaskTimes)
        {
            return ComputeEndTime(activity, activity.Effort, schedule, adjustDurationOnAssignment, autoCalculateSummaryTaskTimes);
        }

        /// <summary>
        /// A summary with auto-calculated times and an end that is not blocked takes its children's
        /// end. An activity without assignments, or any activity when adjustment is off, uses its
        /// own schedule or the given one. Otherwise the latest end among all assignments is taken.
        /// </summary>
        internal static DateTime ComputeEndTime(IPlanActivity activity, TimeSpan forEffort, WorkTimeSchedule schedule, bool adjustDurationOnAssignment, bool autoCalculateSummaryTaskTimes)
        {
            var acts = (activity as BasePlanActivity)?.ChildActivities;
            if (acts?.Count > 0 & autoCalculateSummaryTaskTimes && !activity.IsEndTimeBlockedForCorrection)
            {
                return acts.EndTime;
            }
            if (!adjustDurationOnAssignment || activity.Assignments == null || activity.Assignments.Count == 0)
            {
                return ComputeEndTime(activity.Start, forEffort, activity.Schedule ?? schedule);
            }
            var endTime = DateTime.MinValue;
            foreach (var assgn in activity.Assignments)
            {
                var currEnd = GetEndTimeForAssignmentInActivity(activity, forEffort, assgn, activity.Schedule ?? schedule);
                if (currEnd > endTime)
                    endTime = currEnd;
            }
            return endTime;
        }

        /// <summary>
        /// The effort is split evenly over the assignments and stretched by 100/units. For 8h with
        /// two assignments, one at 50%, this gives 4h×2=8h of working time. The schedule is taken
        /// from the resource first, then the bound data source's calendar, then the project's.
        /// </summary>
        public static DateTime GetEndTimeForAssignmentInActivity(IPlanActivity activity, TimeSpan forEffort,
            ResourceAssignment assgn, WorkTimeSchedule prjSchedule)
        {
            if (forEffort == TimeSpan.Zero)
                return activity.Start;
            double ticks = forEffort.Ticks / (double)activity.Assignments.Count;
            ticks *= 100.0 / assgn.AllocationUnits;
            dynamic schedule = assgn.Resource?.Schedule
                               ?? (activity as DataBoundPlanActivity)?.DataSource?.Calendare?.Schedule
                               ?? prjSchedule;

            // The dynamic chain is converted to WorkTimeSchedule at runtime, and a null result
            // falls back to plain tick arithmetic.
            WorkTimeSchedule sched = schedule;

            if (sched != null)
                return sched.GetEnd(activity.Start, TimeSpan.FromTicks((long)ticks), null);
            return activity.Start + TimeSpan.FromTicks((long)ticks);
        }

        /// <summary>
        /// This is the inverse of ComputeEndTime. An unset start (MinValue or MaxValue) gives zero
        /// effort. For an assigned leaf, the smallest unit-scaled working time across assignments
        /// is multiplied by their count: 8 working hours at 100% and at 50% gives 8h and 4h, and
        /// 4h×2=8h.
        /// </summary>
        public TimeSpan ComputeEffort(IPlanActivity activity, DateTime suggestedEndTime)
        {
            var artificialStart = activity.Start;
            if (artificialStart == DateTime.MinValue || artificialStart == DateTime.MaxValue)
                return TimeSpan.Zero;
            WorkTimeSchedule schedule = activity.Schedule
                                        ?? (activity as DataBoundPlanActivity)?.DataSource?.Calendare?.Schedule
                                        ?? WorkTimeSchedule;
            if (AdjustDurationOnAssignment && activity.Assignments != null && activity.Assignments.Count != 0
                && !((activity as BasePlanActivity)?.ChildActivities?.Count > 0))
            {
                var maxTime = TimeSpan.MaxValue;
                foreach (var assgn in activity.Assignments)
                {
                    var resourceSchedule = assgn.Resource.Schedule ?? schedule;
                    TimeSpan currTime = TimeSpan.MinValue;
                    if (resourceSchedule != null)
                    {
                        currTime = resourceSchedule.GetEffort(artificialStart, suggestedEndTime, null);
                        currTime = TimeSpan.FromTicks((long) (currTime.Ticks * (assgn.AllocationUnits / 100.0)));
                    }
                    else
                        currTime = suggestedEndTime - artificialStart;
                    if (currTime < maxTime)
                        maxTime = currTime;
                }
                return TimeSpan.FromTicks(maxTime.Ticks * activity.Assignments.Count);
            }
            return schedule?.GetEffort(artificialStart, suggestedEndTime, null) ?? suggestedEndTime - artificialStart;
        }

        /// <summary>
        /// All effort edits pass through OnBeforeEffortChanging, so subscribers can replace the
        /// value.
        /// </summary>
        public TimeSpan AdjustEffort(IPlanActivity activity, TimeSpan newEffort)
        {
            return OnBeforeEffortChanging(activity, newEffort);
        }

        /// <summary>
        /// Every handler shares one args object, so the NewEffort left after the last handler is
        /// returned.
        /// </summary>
        protected virtual TimeSpan OnBeforeEffortChanging(IPlanActivity activity, TimeSpan newEffort)
        {
            if (BeforeEffortChanging != null)
            {
                var args = new BeforeEffortChangingEventArgs(activity, newEffort);
                BeforeEffortChanging(this, args);
                return args.NewEffort;
            }
            return newEffort;
        }

        /// <summary>
        /// Multiplies duration by total units/100 and rounds up to whole ticks: 10h with
        /// assignments at 50% and 100% gives 15h of effort.
        /// </summary>
        public TimeSpan ConvertDurationToEffort(TimeSpan duration, IPlanActivity activity)
        {
            if (!AdjustDurationOnAssignment || activity.Assignments == null || activity.Assignments.Count == 0)
                return duration;
            double allocUnits = 0;
            foreach (var assgn in activity.Assignments)
                allocUnits += assgn.AllocationUnits;
            return TimeSpan.FromTicks((long)Math.Ceiling(duration.Ticks * (allocUnits / 100.0)));
        }

        public TimeSpan ComputeDuration(IPlanActivity activity)
        {
            return ComputeDuration(activity, activity.Effort, AdjustDurationOnAssignment);
        }

        internal static TimeSpan ComputeDuration(IPlanActivity activity, TimeSpan forEffort,
            bool adjustDurationOnAssignment)
        {
            // Without adjustment or assignments, the activity's own Effort is returned as its
            // duration.
            if (!adjustDurationOnAssignment || activity.Assignments == null || activity.Assignments.Count == 0)
            {
                return activity.Effort;
            }
            bool hasCustomResourcesSchedule = false;
            return ConvertEffortToDuration(activity, forEffort, adjustDurationOnAssignment, ref hasCustomResourcesSchedule);
        }

        protected TimeSpan ConvertEffortToDuration(IPlanActivity activity, TimeSpan effort, bool adjustDurationOnAssignment)
        {
            bool hasCustomResourcesSchedule = false;
            return ConvertEffortToDuration(activity, effort, adjustDurationOnAssignment, ref hasCustomResourcesSchedule);
        }

        /// <summary>
        /// Divides effort by total units/100 and rounds up to whole ticks, so 15h at 150% total
        /// gives 10h. The ref flag is only ever set to true, never cleared, so callers must start
        /// it at false.
        /// </summary>
        internal static TimeSpan ConvertEffortToDuration(IPlanActivity activity, TimeSpan effort, bool adjustDurationOnAssignment, ref bool hasCustomResSchedules)
        {
            if (!adjustDurationOnAssignment || activity.Assignments == null || activity.Assignments.Count == 0)
            {
                return effort;
            }
            double allocUnits = 0;
            foreach (var assgn in activity.Assignments)
            {
                allocUnits += assgn.AllocationUnits;
                if (assgn.Resource.Schedule != null)
                    hasCustomResSchedules = true;
            }
            return TimeSpan.FromTicks((long)Math.Ceiling(effort.Ticks / (allocUnits / 100.0)));
        }

        /// <summary>
        /// Clears the per-activity flags so the next constraint check recomputes MaxStart and
        /// MaxEnd instead of reusing cached values.
        /// </summary>
        public void ResetAllMaxTimeCacheCalculatedMarks()
        {
            foreach (var item in AllActivities)
            {
                item.IsMaxStartCalculated = false;
                item.IsMaxEndCalculated = false;
            }
        }

        /// <summary>
        /// These two use only the model-level schedule and ignore the activity and resource
        /// calendars.
        /// </summary>
        public DateTime GetStart(DateTime endTime, TimeSpan effort)
        {
            if (WorkTimeSchedule == null)
                return endTime - effort;
            return WorkTimeSchedule.GetStart(endTime, effort, null);
        }

        public DateTime GetEnd(DateTime startTime, TimeSpan effort)
        {
            if (WorkTimeSchedule == null)
                return startTime + effort;
            return WorkTimeSchedule.GetEnd(startTime, effort, null);
        }

        /// <summary>
        /// The start is first clamped into a parent's blocked window. It is then snapped to working
        /// time by the assignment schedules or the activity's own, and finally handed to
        /// BeforeStartTimeChanging subscribers. When the parent is end-blocked and the activity
        /// would overrun, the activity is shifted back so it ends at the parent's end.
        /// </summary>
        public DateTime AdjustStartTime(IPlanActivity activity, DateTime startTime)
        {
            bool isConstrainedByAssignments = false;
            var par = activity.Parent;

            if (par != null)
            {
                if (par.IsStartTimeBlockedForCorrection && par.IsEndTimeBlockedForCorrection && activity.Duration >= par.Duration)
                {
                    startTime = par.Start;
                }
                else if (par.IsStartTimeBlockedForCorrection && startTime < par.Start)
                {
                    startTime = par.Start;
                }
                else
                    if (par.IsEndTimeBlockedForCorrection && GetEnd(startTime, activity.Effort) > par.End)
                    startTime = GetStart(par.End, activity.Effort);
            }

            var acts = (activity as BasePlanActivity)?.ChildActivities;
            // Only leaf BasePlanActivity objects reach this branch; when acts is null the
            // comparison with 0 is false.
            if (AdjustDurationOnAssignment && activity.Assignments != null && activity.Assignments.Count > 0 && acts?.Count == 0)
            {
                // Each assignment with its own or a bound calendar proposes a snapped start, and
                // the earliest proposal is kept.
                var maxStart = DateTime.MaxValue;
                foreach (var assgn in activity.Assignments)
                {
                    dynamic schedule = assgn.Resource.Schedule
                                       ?? (activity as DataBoundPlanActivity)?.DataSource?.Calendare?.Schedule;
                    if (schedule != null)
                    {
                        isConstrainedByAssignments = true;
                        DateTime current = AdjustStartTime(startTime, activity.Effort, schedule);
                        if (maxStart > current)
                            maxStart = current;
                    }
                }
                if (isConstrainedByAssignments)
                    startTime = maxStart;
            }
            // Summaries with auto-calculated times keep the clamped value, since their start
            // follows their children.
            if (!isConstrainedByAssignments)
                if (activity.ChildActivities == null || activity.ChildActivities.Count == 0 || !AutoCalculateSummaryTaskTimes)
                    startTime = activity.Schedule != null ? AdjustStartTime(startTime, activity.Effort, activity.Schedule) : AdjustStartTime(startTime, activity.Effort);
            return OnBeforeStartTimeChanging(activity, startTime);
        }

        protected virtual DateTime OnBeforeStartTimeChanging(IPlanActivity activity, DateTime startTime)
        {
            if (BeforeStartTimeChanging != null)
            {
                var args = new BeforeStartTimeChangingEventArgs(activity, startTime);
                BeforeStartTimeChanging(this, args);
                return args.NewStartTime;
            }
            return startTime;
        }

        public DateTime AdjustStartTime(DateTime startTime, TimeSpan effort)
        {
            return AdjustStartTime(startTime, effort, WorkTimeSchedule);
        }

        /// <summary>
        /// MinValue and MaxValue pass through as unset markers, and accepted milestones keep their
        /// exact time. Everything else moves forward to the next working time.
        /// </summary>
        public static DateTime AdjustStartTime(DateTime startTime, TimeSpan effort, WorkTimeSchedule schedule)
        {
            if (startTime == DateTime.MinValue || startTime == DateTime.MaxValue)
                return startTime;
            if (ApplyMilestoneExceptionToStartTime(startTime, effort, schedule))
                return startTime;

            return schedule != null ? schedule.ConvertToNextWorkingTime(startTime) : startTime;
        }

        /// <summary>
        /// Ends snap backwards to the previous working time, the mirror of start snapping.
        /// </summary>
        public static DateTime AdjustEndTime(DateTime endTime, WorkTimeSchedule schedule)
        {
            if (endTime == DateTime.MinValue || endTime == DateTime.MaxValue)
                return endTime;
            return schedule?.ConvertToPreviousWorkingTime(endTime) ?? endTime;
        }

        /// <summary>
        /// On Reset, the flat list is rebuilt from the whole tree, even when only a nested
        /// collection was reset. On Replace, the old subtrees are unregistered before the new ones
        /// are handled. Added subtrees first lose any link to the parent they join, then are
        /// registered. Sort order is refreshed after every change.
        /// </summary>
        private void _actitivites_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IPlanActivity par = sender as IPlanActivity;
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // A reset carries no old items, so the flat list is rebuilt from the tree.
                _allActivities.Clear();
                foreach (var item in Activities)
                    RecursivelyRegisterActivities(item);
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
                foreach (IPlanActivity item in e.OldItems)
                    RecursivelyUnRegisterActivities(item);
            if (e.NewItems != null)
            {
                foreach (IPlanActivity item in e.NewItems)
                {
                    if (par != null)
                        RemoveAnyParentChildDependencies(par, item);
                    RecursivelyRegisterActivities(item);
                }
            }
            else if (e.OldItems != null)
                foreach (IPlanActivity item in e.OldItems)
                    RecursivelyUnRegisterActivities(item);
            Activities.UpdateSortOrder();
        }

        /// <summary>
        /// Links of the activity and all its descendants are removed before detaching it, so no
        /// dependency still points into the removed subtree. OnActivityRemoved then disposes the
        /// activity.
        /// </summary>
        public virtual void RemoveActivity(IPlanActivity activity)
        {
            RecursivelyClearDependencies(activity);
            var par = activity.Parent;
            if (par != null)
                par.ChildActivities?.Remove(activity);
            else
                Activities.Remove(activity);
            OnActivityRemoved(new ActivityEventArgs(activity));
        }

        /// <summary>
        /// Removes every dependency the collection returns for the activity, then recurses so the
        /// whole subtree is unlinked.
        /// </summary>
        protected void RecursivelyClearDependencies(IPlanActivity activity)
        {
            var deps = _dependencies[activity];
            if (deps != null)
            { 
                for (int i = deps.Count - 1; i >= 0; i--)
                {
                    var item = deps[i] as Dependency;
                    Dependencies.Remove(item);
                }
            }
            if (activity.ChildActivities?.Any() != true) return;

            foreach (var item in activity.ChildActivities)
                RecursivelyClearDependencies(item);
        }

        /// <summary>
        /// Next sort order is one past the number of registered activities at any depth.
        /// </summary>
        public int GetNewSortOrder()
        {
            return ActivitiesCount + 1;
        }

        /// <summary>
        /// Registers the activity and its whole subtree, raising _topId whenever a larger Id
        /// appears.
        /// </summary>
        private void RecursivelyRegisterActivities(IPlanActivity activity)
        {
            _allActivities.Add(activity);
            if (_topId < activity.Id)
                _topId = activity.Id;
            if (activity.ChildActivities?.Any() != true) return;

            foreach (var item in activity.ChildActivities)
                RecursivelyRegisterActivities(item);
        }

        private void RecursivelyUnRegisterActivities(IPlanActivity activity)
        {
            _allActivities.Remove(activity);
            if (activity.ChildActivities?.Any() != true) return;

            foreach (var item in activity.ChildActivities)
                RecursivelyUnRegisterActivities(item);
        }

        /// <summary>
        /// Removes only the links whose other end is the given parent, checked for the child and
        /// for each of its descendants.
        /// </summary>
        private void RemoveAnyParentChildDependencies(IPlanActivity parent, IPlanActivity child)
        {
            var deps = _dependencies[child];
            if (deps != null)
                for (int i = deps.Count - 1; i >= 0; i--)
                {
                    var item = deps[i];
                    if (item.FromActivity == parent || item.ToActivity == parent)
                        Dependencies.Remove(item);
                }
            if (child.ChildActivities?.Any() != true) return;
            foreach (var item in child.ChildActivities)
                RemoveAnyParentChildDependencies(parent, item);
        }

        /// <summary>
        /// True when activity lies anywhere in parent's subtree. An activity is not its own
        /// ancestor.
        /// </summary>
        public bool IsAncestor(IPlanActivity parent, IPlanActivity activity)
        {
            if (parent?.ChildActivities == null)
                return false;
            foreach (var item in parent.ChildActivities)
            {
                if (item == activity)
                    return true;
                if (IsAncestor(item, activity))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A null parent means the project activity on both sides. The preferred start is reapplied
        /// after detaching. When moving down within the same parent, the target index drops by one
        /// because the removal shifted later siblings: original 2 to target 5 inserts at 4. The
        /// return value is the 1-based position.
        /// </summary>
        public int ReparentActivity(IPlanActivity activity, IPlanActivity newParent, int newIndex)
        {
            int originalIndex = -1;
            var oldParent = activity.Parent;
            var childrenCollection = activity.Parent ?? ProjectActivity;
            originalIndex = childrenCollection.ChildActivities.IndexOf(activity);
            childrenCollection.ChildActivities.Remove(activity);

            ApplyPreferredStartTimeOnActivity(activity, activity.PreferredStart);

            if (newParent == oldParent && newIndex > originalIndex)
                --newIndex;

            newParent = newParent ?? ProjectActivity;
            // A negative index appends and returns the new child count, which is the appended
            // item's 1-based position.
            if (newIndex < 0)
            {
                newParent.ChildActivities.Add(activity);
                return newParent.ChildActivities.Count;
            }

            newParent.ChildActivities.Insert(newIndex, activity);
            (activity as BasePlanActivity)?.UpdateActivityDependencies();
            return newIndex + 1;
        }

        public IPlanActivityDependency CreateNewDependency(IPlanActivity from, IPlanActivity to)
        {
            return CreateNewDependency(from, to, DependencyType.FinishToStart, TimeSpan.Zero);
        }

        public virtual IPlanActivityDependency CreateNewDependency(IPlanActivity from, IPlanActivity to, DependencyType type, TimeSpan lag)
        {
            return CreateNewDependencyInternal(from, to, type, lag, false);
        }

        /// <summary>
        /// Existing predecessors of the target are cleared before parsing. Each parsed number is
        /// looked up as an activity Id through the indexer, and unknown Ids are skipped. Links are
        /// created without the validity checks.
        /// </summary>
        public virtual IPlanActivityDependency[] CreateNewDependency(IPlanActivity to, string predecessorIndexes)
        {
            DataBoundPlanGantt.ProcessPredecessorString(predecessorIndexes, LagStringUnitsInHours, out var indexes, out var types, out var lags, out string modifiedPredString);
            Dependencies.ClearDependencies(to);

            List<IPlanActivityDependency> createdDeps = new List<IPlanActivityDependency>();

            for (int i = 0; i < indexes.Length; i++)
            {
                var index = indexes[i];
                var dep = this[index];
                if (dep != null)
                    createdDeps.Add(CreateNewDependencyInternal(dep, to, types[i], lags[i], true));
            }
            return createdDeps.ToArray();
        }

        /// <summary>
        /// Unless the caller passes canAddVerified as true, CanAddNewDependency must pass or an
        /// exception is thrown.
        /// </summary>
        protected Dependency CreateNewDependencyInternal(IPlanActivity from, IPlanActivity to, DependencyType type, TimeSpan lag, bool canAddVerified)
        {
            if (!canAddVerified && !CanAddNewDependency(from, to))
                throw new Exception(
                    $"Cannot add a dependency between activities {from.Title} and {to.Title}. They are either already directly or indirectly dependent or one of them is, directly or indirectly, a summary task of another. Use the Model.CanAddNewDependency method to determine if dependencies can be added between two tasks, before adding a new dependency.");
            return new Dependency(this, from, to, type, lag);
        }

        /// <summary>
        /// Runs before newChild is moved under newParent. It removes direct links between the two
        /// and chains from newParent's successors that reach newChild, and the reverse. It repeats
        /// this for newChild's descendants, then removes direct links between newChild and each of
        /// newParent's ancestors.
        /// </summary>
        public void PrepareParenting(IPlanActivity newParent, IPlanActivity newChild)
        {
            RemoveAnyParentChildDependencies(newParent, newChild);
            _dependencyCache = new HashSet<IPlanActivityDependency>();
            foreach (var item in Dependencies.GetSuccessors(newParent))
                RemoveDependenciesLeadingTo(item, newChild);
            // The visited set is emptied between the two walks because they search for different
            // targets.
            _dependencyCache.Clear();
            foreach (var item in Dependencies.GetSuccessors(newChild))
                RemoveDependenciesLeadingTo(item, newParent);
            _dependencyCache = null;

            if (newChild.ChildActivities?.Any() == true)
                foreach (var item in newChild.ChildActivities)
                    PrepareParenting(newParent, item);
            // Links between newChild and the new parent's ancestors are removed too.
            while ((newParent = newParent.Parent) != null)
                RemoveAnyParentChildDependencies(newParent, newChild);
        }

        /// <summary>
        /// Follows the successor chain from dep. A dependency ending at the target is removed. One
        /// ending at a summary is removed when the target lies inside that summary; otherwise the
        /// chain continues through that summary's children's successors.
        /// </summary>
        private void RemoveDependenciesLeadingTo(IPlanActivityDependency dep, IPlanActivity to)
        {
            if (_dependencyCache != null && _dependencyCache.Contains(dep))
                return;
            if (dep.ToActivity == to)
                Dependencies.Remove(dep);
            else
            {
                foreach (var item in Dependencies.GetSuccessors(dep.ToActivity))
                    RemoveDependenciesLeadingTo(item, to);

                if (dep.ToActivity.ChildActivities?.Any() != true) return;
                foreach (var item in dep.ToActivity.ChildActivities)
                    if (IsAncestor(item, to))
                    {
                        Dependencies.Remove(dep);
                        break;
                    }
                    else
                        foreach (var item1 in Dependencies.GetSuccessors(item))
                            RemoveDependenciesLeadingTo(item1, to);
            }
            // Marks the dependency as visited for the current PrepareParenting walk.
            _dependencyCache?.Add(dep);
        }

        public bool CanAddNewDependency(IPlanActivity from, IPlanActivity to)
        {
            return CanAddNewDependency(from, to, NewDependencyAddScenarioType.None);
        }

        /// <summary>
        /// Null, non-BasePlanActivity or read-only ends, including read-only data sources, are
        /// refused even when validation is off. With validation on, a self-link, an existing
        /// constraint either way, or a failed hierarchy and chain check is refused. The custom
        /// validator runs last.
        /// </summary>
        public bool CanAddNewDependency(IPlanActivity from, IPlanActivity to, NewDependencyAddScenarioType addType)
        {
            if (from == null || to == null) 
                return false;
            var fromPlanAct = from as BasePlanActivity;
            var toPlanAct = to as BasePlanActivity;
            if(fromPlanAct == null || toPlanAct == null)
                return false;
            if (fromPlanAct.IsReadOnly || toPlanAct.IsReadOnly)
                return false;
            var fromSourceIsReadOnly = (fromPlanAct as DataBoundPlanActivity)?.DataSource?.IsReadOnly ?? false;
            if (fromSourceIsReadOnly || (toPlanAct as DataBoundPlanActivity)?.DataSource?.IsReadOnly == true)
                return false;
            if (!ValidateDependencySetting)
                return true;

            if (from == to || Dependencies.DoesConstraintExist(from, to, true) ||
                Dependencies.DoesConstraintExist(to, from, false))
                return false;
            if (!CanAddNewDependencyRecursive(from, to, 0))
                return false;
            if (NewDependencyValidator != null) return NewDependencyValidator(from, to, addType);
            return true;

        }

        /// <summary>
        /// Also tests timing: with constraints freshly recalculated, the target placed by this link
        /// must still fit its MaxStart and MaxEnd. A target with blocked times must already satisfy
        /// the link at its current times.
        /// </summary>
        public bool CanAddNewDependency(IPlanActivity from, IPlanActivity to, NewDependencyAddScenarioType addType,
            DependencyType dependencyType, TimeSpan lag)
        {
            if (!CanAddNewDependency(from, to, addType))
                return false;
            to.RecalcTimeConstraints(false);
            WorkTimeSchedule schedule = to.GetScheduleToPlotWith(WorkTimeSchedule);
            switch (dependencyType)
            {
                case DependencyType.FinishToStart:
                    {
                        // The predecessor's end plus lag is snapped back to working time, so a lag
                        // ending just after hours does not push the target into the next period.
                        DateTime adjStart = from.End.AddLagToStartTime(lag, schedule);
                        if (schedule != null)
                            adjStart = schedule.ConvertToPreviousWorkingTime(adjStart);
                        if (to.IsStartTimeBlockedForCorrection || to.IsEndTimeBlockedForCorrection)
                        {
                            return adjStart <= to.Start;
                        }
                        if (adjStart > to.MaxStart)
                            return false;
                        return ComputeEndTime(adjStart, to.Duration, schedule) <= to.MaxEnd;
                    }
                case DependencyType.StartToStart:
                    {
                        DateTime adjStart = from.Start.AddLagToStartTime(lag, schedule);
                        if (to.IsStartTimeBlockedForCorrection || to.IsEndTimeBlockedForCorrection)
                        {
                            return adjStart <= to.Start;
                        }
                        if (adjStart > to.MaxStart)
                            return false;
                        return ComputeEndTime(adjStart, to.Duration, schedule) <= to.MaxEnd;
                    }
                case DependencyType.FinishToFinish:
                    {
                        DateTime adjEnd = from.End.AddLagToStartTime(lag, schedule);
                        if (schedule != null)
                            adjEnd = schedule.ConvertToPreviousWorkingTime(adjEnd);
                        // Summary targets are only compared by end, because their span follows
                        // their children.
                        if (to.IsStartTimeBlockedForCorrection || to.IsEndTimeBlockedForCorrection || to.IsSummary)
                        {
                            return adjEnd <= to.End;
                        }
                        if (adjEnd > to.MaxEnd)
                            return false;
                        return ComputeStartTime(adjEnd, to.Duration, schedule) <= to.MaxStart;
                    }
                case DependencyType.StartToFinish:
                    {
                        DateTime adjStart = from.Start.AddLagToStartTime(lag, schedule);
                        if (to.IsStartTimeBlockedForCorrection || to.IsEndTimeBlockedForCorrection || to.IsSummary)
                        {
                            return adjStart <= to.End;
                        }
                        if (adjStart > to.MaxEnd)
                            return false;
                        return ComputeStartTime(adjStart, to.Duration, schedule) <= to.MaxStart;
                    }
            }
            // Any other dependency type is refused.
            return false;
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

        /// <summary>
        /// Keys look like "3+7" for from Id 3 and to Id 7, and presence alone means the pair was
        /// already examined.
        /// </summary>
        private void AddToDepResultsCache(IPlanActivity from, IPlanActivity to)
        {
            _depTestResults[from.Id + "+" + to.Id] = true;
        }

        private bool IsInDepResultsCache(IPlanActivity from, IPlanActivity to)
        {
            return _depTestResults.ContainsKey(from.Id + "+" + to.Id);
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

        private void AddToDepInParentsResultsCache(IPlanActivity from, IPlanActivity to)
        {
            _depInParents[from.Id + "+" + to.Id] = true;
        }

        private bool IsInDepInParentsResultsCache(IPlanActivity from, IPlanActivity to)
        {
            return _depInParents.ContainsKey(from.Id + "+" + to.Id);
        }

        /// <summary>
        /// Refuses the pair if either activity contains the other, or if from already links to to
        /// or to one of to's ancestors. The same test is then applied to to's children and
        /// successors, and to from's children and predecessors. Level 0 opens the pair cache, and
        /// deeper levels skip pairs already examined.
        /// </summary>
        private bool CanAddNewDependencyRecursive(IPlanActivity from, IPlanActivity to, int level)
        {
            if (!ValidateDependencySetting) return true;
            if (level == 0)
            {
                InitDepResultsCache();
            }
            else if (IsInDepResultsCache(from, to)) return true;
            if (IsAncestor(from, to) || IsAncestor(to, from))
                return false;
            // At level 0 the direct link was already tested by the caller, so only to's ancestors
            // are checked there; deeper levels also check the pair itself.
            if (HasDependencyInParentsRecursive(from, to, level == 0, 0))
                return false;
            AddToDepResultsCache(from, to);
            if (to.ChildActivities?.Any() == true)
                foreach (var item in to.ChildActivities)
                    if (!CanAddNewDependencyRecursive(from, item, level + 1))
                        return false;
            foreach (var item in Dependencies.GetSuccessors(to))
                if (!CanAddNewDependencyRecursive(from, item.ToActivity, level + 1))
                    return false;
            if (from.ChildActivities?.Any() == true)
                foreach (var item in from.ChildActivities)
                    if (!CanAddNewDependencyRecursive(item, to, level + 1))
                        return false;
            foreach (var item in Dependencies.GetPredecessors(from))
                if (!CanAddNewDependencyRecursive(item.FromActivity, to, level + 1))
                    return false;
            if (level == 0)
            {
                ClearDepResultsCache();
            }
            return true;
        }

        /// <summary>
        /// Walks from to up through its parents, looking for an existing link from from. Pairs
        /// found clean are cached so later lookups can skip them.
        /// </summary>
        private bool HasDependencyInParentsRecursive(IPlanActivity from, IPlanActivity to, bool checkSelf, int level)
        {
            if (level == 0)
                InitDepInParentsResultsCache();
            else if (IsInDepInParentsResultsCache(from, to)) return false;
            if (checkSelf && Dependencies.DoesDependencyExist(from, to, true))
                return true;
            if (to.Parent != null && HasDependencyInParentsRecursive(from, to.Parent, true, level + 1))
                return true;
            AddToDepInParentsResultsCache(from, to);
            return false;
        }

        /// <summary>
        /// A summary with auto-calculated times passes the time on to every leaf below it, since
        /// its own start follows its children; any other activity takes the time directly.
        /// </summary>
        public void ApplyPreferredStartTimeOnActivity(IPlanActivity activity, DateTime limitTimeTo)
        {
            if (activity.ChildActivities?.Any() == true && AutoCalculateSummaryTaskTimes)
                foreach (var item in activity.ChildActivities)
                    ApplyPreferredStartTimeOnActivity(item, limitTimeTo);
            else
                activity.Start = limitTimeTo;
        }

        public event ShouldEnforceDependencyConstraintsHandler ShouldEnforceDependencyConstraintsOnActivity;

        protected virtual void OnShouldEnforceDependencyConstraints(EnforceDependencyConstraintsEventArgs args)
        {
            ShouldEnforceDependencyConstraintsOnActivity?.Invoke(this, args);
        }

        /// <summary>
        /// Read-only activities, and started activities when in-progress shifting is off, are never
        /// enforced. For a BasePlanGantt model the handlers decide through args.Enforce.
        /// </summary>
        internal static bool ShouldEnforceDependency(IPlanActivity activity, IPlanGanttModel model)
        {
            if (activity.IsReadOnly)
                return false;
            if (!model.CanShiftInProgressTasks && activity.Progress > 0)
                return false;
            var args = new EnforceDependencyConstraintsEventArgs(activity);
            var gantt = model as BasePlanGantt;
            if (gantt == null)
                return true;
            gantt.OnShouldEnforceDependencyConstraints(args);
            return args.Enforce;
        }

        public event ProvideDefaultWbsidHandler ProvideDefaultWbsid;

        /// <summary>
        /// Reports whether any handler is attached, so callers can skip building the args.
        /// </summary>
        public bool CanProvideWbsid()
        {
            return ProvideDefaultWbsid != null;
        }

        public void RaiseProvideWbsid(ProvideDefaultWbsidEventArgs args)
        {
            ProvideDefaultWbsid?.Invoke(this, args);
        }

        /// <summary>
        /// Shows the whole root collection, with the project activity at the top and expanded;
        /// HideProjectActivity shows only its children.
        /// </summary>
        public void ShowProjectActivity()
        {
            if (ProjectActivity == null)
                return;
            ProjectActivity.IsExpanded = true;
            VisibleActivities = Activities;
            OnPropertyChanged("VisibleActivities");
            ExpandActivity(ProjectActivity);
        }

        public void HideProjectActivity()
        {
            if (ProjectActivity == null)
                return;
            VisibleActivities = ProjectActivity.Children;
            OnPropertyChanged("VisibleActivities");
        }

        public bool IsShowProjectActivity
        {
            // Showing is detected by the first visible item being the project activity; a null
            // visible list reads as hidden.
            get { return VisibleActivities?.Cast<IPlanActivity>()?.FirstOrDefault() == ProjectActivity; }
        }

        public void UpdateVisibleActivities()
        {
            if (IsShowProjectActivity)
                ShowProjectActivity();
            else
                HideProjectActivity();

            OnPropertyChanged("VisibleActivities");
        }

        public event NewActivityAddedEventHandler NewActivityAdded;

        protected virtual void OnNewActivityAdded(NewActivityAddedEventArgs args)
        {
            NewActivityAdded?.Invoke(this, args);
        }

        public event ActivityEventHandler ActivityRemoved;

        /// <summary>
        /// Handlers run before disposal, so they can still read the activity but must not keep it.
        /// </summary>
        protected virtual void OnActivityRemoved(ActivityEventArgs args)
        {
            ActivityRemoved?.Invoke(this, args);
            ((IDisposable) args.Activity).Dispose();
        }

        public WorkTimeSchedule WorkTimeSchedule { get { return _schedule; } set

            {
                // Assigning the same schedule again raises no notification.
                if (_schedule == value)
                    return;
                _schedule = value;
                OnPropertyChanged("WorkTimeSchedule");
            } }

        public ActivitiesCollection Activities => _actitivites;

        public IEnumerable VisibleActivities { get; protected set; }
        DependenciesCollection IPlanGanttModel.Dependencies => Dependencies;
        public DependenciesCollection Dependencies => _dependencies;
        GanttResourcesCollection IPlanGanttModel.GanttResources => GanttResources;
        /// <summary>
        /// Static, so every model instance sees the same resource collection.
        /// </summary>
        public static GanttResourcesCollection GanttResources => _resources;

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public IEnumerator GetEnumerator()
        {
            return _actitivites.GetEnumerator();
        }

        /// <summary>
        /// The tracker is created on first use through the overridable factory.
        /// </summary>
        private ResourceAssignmentTracker ResourceAssignmentTracker => _resourceAssignmentTracker ?? (_resourceAssignmentTracker = CreateResourceAssignmentTracker());

        protected virtual ResourceAssignmentTracker CreateResourceAssignmentTracker()
        {
            return new ResourceAssignmentTracker(this);
        }
        public System.Collections.ObjectModel.ObservableCollection<IPlanActivity> GetResourceActivityList(
            IGanttResource resource)
        {
            return ResourceAssignmentTracker.GetResourceActivityList(resource);
        }

        /// <summary>
        /// Every activity is expanded before filtering so nested children are evaluated and
        /// refreshed. Expansion is then restored in reverse flat order, children before parents,
        /// but only for activities still shown; filtered-out activities stay expanded.
        /// </summary>
        public void Filter(FilterActivitesCallback callback, FilterOptions options)
        {
            if (options == null)
                options = new FilterOptions();
            foreach (var item in AllActivities)
            {
                _expandedDictionary[item] = item.IsExpanded;
                item.IsExpanded = true;
            }
            foreach (IPlanActivity activity in Activities)
                ApplyFilterOnActivity(activity, callback, options);
            foreach (IPlanActivity activity in Activities)
            {
                (activity as BasePlanActivity)?.ChildActivities?.UpdateVisibleCollection();
                (activity as BasePlanActivity)?.ChildActivities?.UpdateRecursively();
            }
            var revArr = AllActivities.ToList();
            revArr.Reverse();
            foreach (var item in revArr)
            {
                if (!item.IsFilteredOut)
                    item.IsExpanded = _expandedDictionary[item];
            }
        }

        public CustomProgressCalculationCallback CustomProgressCalculation { get; }

        /// <summary>
        /// Returns whether the activity is filtered out. Every child is evaluated without
        /// short-circuit, since each sets its own flag. A summary stays visible if any child does,
        /// or if AlwaysShowSummaryTask is set, or if the callback accepts the summary itself. A
        /// leaf without a callback is always visible.
        /// </summary>
        private bool ApplyFilterOnActivity(IPlanActivity activity, FilterActivitesCallback callback, FilterOptions options)
        {
            if (activity.ChildActivities?.Any() == true)
            {
                bool anySubActive = false;
                foreach (var item in activity.ChildActivities)
                {
                    var res = !ApplyFilterOnActivity(item, callback, options);
                    anySubActive |= res;
                }
                if (!options.AlwaysShowSummaryTask)
                {
                    activity.IsFilteredOut = !anySubActive;
                    if (activity.IsFilteredOut && callback != null)
                        activity.IsFilteredOut = !callback(activity);
                }
                else
                    activity.IsFilteredOut = false;
            }
            else if (callback != null)
            {
                var res = !callback(activity);
                activity.IsFilteredOut = res;
            }
            else
                activity.IsFilteredOut = false;
            return activity.IsFilteredOut;
        }

        /// <summary>
        /// The first change in a burst clears the previous burst's records and starts a
        /// zero-interval DispatcherTimer. Its first tick ends the burst, so every change made
        /// before the dispatcher gets to that tick is collected together.
        /// </summary>
        internal void OnBeforeRecordingPropChange(IPlanActivity activity)
        {
            if (!_recordingPropertyChange)
            {
                ClearPropertyChangesCache();
                _recordingPropertyChange = true;
                _recTimer = new DispatcherTimer();
                _recTimer.Interval = TimeSpan.Zero;
                _recTimer.Tick += _recTimer_Tick;
                _recTimer.Start();
            }
            if (!_changeLog.ContainsKey(activity.Id))
                _changeLog[activity.Id] = true;
        }

        /// <summary>
        /// Ids of activities that are no longer in the model are skipped, and the log is emptied
        /// either way.
        /// </summary>
        public void ClearPropertyChangesCache()
        {
            foreach (var item in _changeLog.Keys)
            {
                if (this[item] != null)
                    this[item].LatestPropertyChanges.Clear();
            }
            _changeLog.Clear();
        }

        public event Action<IPlanActivity> OnExpandActivity;

        /// <summary>
        /// These only raise events; the subscribed view does the expanding or collapsing.
        /// </summary>
        public void ExpandActivity(IPlanActivity activity)
        {
            OnExpandActivity?.Invoke(activity);
        }

        public event Action<IPlanActivity> OnCollapseActivity;

        public void CollapseActivity(IPlanActivity activity)
        {
            OnCollapseActivity?.Invoke(activity);
        }

        /// <summary>
        /// The default range spans one year either side of the date at construction.
        /// </summary>
        private IDateRange _dataRange = new VisibleRange(DateTime.Today.Subtract(TimeSpan.FromDays(365.0)),
            DateTime.Today.AddDays(365.0));
        private IRangeGenerator _rangeGenerator;

        public IDateRange DateRange { get { return _dataRange; } 
            set
            {
                _dataRange = value;
                OnPropertyChanged("DateRange");
            }
        }

        public IRangeGenerator RangeGenerator
        {
            get { return _rangeGenerator; }
            set
            {
                _rangeGenerator = value;
                OnPropertyChanged("RangeGenerator");
            }
        }

        /// <summary>
        /// Widens the range to one year beyond the project on each side, and never shrinks it. A
        /// project start or end within a year of DateTime's limits is skipped, since Subtract or
        /// Add would throw outside the representable range. Listeners are notified only when a side
        /// actually grew.
        /// </summary>
        public void UpdateDateRange()
        {
            var year = TimeSpan.FromDays(365.0);
            if (ProjectActivity == null)
                return;
            if (ProjectActivity.Start <= DateTime.MinValue.Add(year) || ProjectActivity.End >= DateTime.MaxValue.Subtract(year)) return;

            var changed = false;
            var min = ProjectActivity.Start.Subtract(year);
            var max = ProjectActivity.End.Add(year);
            VisibleRange range;
            if (DateRange == null)
            {
                range = new VisibleRange(min, max);
                changed = true;
            }
            else
                range = new VisibleRange(DateRange.Start, DateRange.End);
            if (range.Start > min)
            {
                range.Start = min;
                changed = true;
            }
            if (range.End < max)
            {
                range.End = max;
                changed = true;
            }
            if (!changed) return;

            DateRangeChanged(range);
            OnDateRangeChanged?.Invoke(range);
        }

        /// <summary>
        /// A null range takes the new object; otherwise the existing range's bounds are widened in
        /// place.
        /// </summary>
        private void DateRangeChanged(VisibleRange dateRange)
        {
            if (DateRange == null)
                DateRange = dateRange;
            if (DateRange.Start > dateRange.Start)
                DateRange.Start = dateRange.Start;
            if (DateRange.End < dateRange.End)
                DateRange.End = dateRange.End;

            OnPropertyChanged("DateRange");
        }

        /// <summary>
        /// Activities are handled in the given order. Each one that is not first among its siblings
        /// becomes the last child of the sibling just above it.
        /// </summary>
        public virtual void IndentActivities(IEnumerable<IPlanActivity> activities)
        {
            foreach (var activity in activities)
                if (activity.SortOrder > 1)
                {
                    var oldLocation = (activity.Parent ?? ProjectActivity).ChildActivities;
                    if (oldLocation != null)
                    {
                        var prevIndex = oldLocation.IndexOf(activity);
                        if (prevIndex != 0)
                        {
                            var newParent = oldLocation[prevIndex - 1];
                            ReparentActivity(activity, newParent, -1);
                        }
                    }
                }
        }

        /// <summary>
        /// An activity deeper than the first level moves into its grandparent, just after its
        /// former parent, and is appended when the former parent isn't found there. The preferred
        /// start is then applied again.
        /// </summary>
        public virtual void OutdentActivities(IEnumerable<IPlanActivity> activities)
        {
            foreach (var activity in activities)
                if ((activity.Parent != null) && (activity.Parent != ProjectActivity) && activity.Id > 0 && activity.IndentLevel > 1)
                {
                    if (activity.IndentLevel > 1)
                    {
                        var outdentIn = activity.Parent?.Parent;
                        if (outdentIn != null)
                        {
                            var parentsIndex = outdentIn.ChildActivities.IndexOf(activity.Parent);
                            if (parentsIndex != -1)
                                parentsIndex++;
                            ReparentActivity(activity, outdentIn, parentsIndex);
                        }
                    }
                    ApplyPreferredStartTimeOnActivity(activity, activity.PreferredStart);
                }
        }

        public event Action<VisibleRange> OnDateRangeChanged;

        /// <summary>
        /// The first tick ends the burst, so the next recorded change clears these records and
        /// starts a new burst.
        /// </summary>
        private void _recTimer_Tick(object sender, EventArgs e)
        {
            _recordingPropertyChange = false;
            _recTimer.Stop();
            _recTimer = null;
        }
    }
}
