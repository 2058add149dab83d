/*
 * Tracks how heavily each resource of a Gantt model is loaded over time. The tracker builds one
 * ResourceLoadList per resource and keeps them in a lookup keyed by that resource. Each list turns
 * the resource's assigned activities into periods that carry the assignment's allocation. It then
 * merges them into one time-ordered LoadInfo sequence, splitting segments where periods overlap
 * and summing their percentages. Each list listens to its activity collection and to "Times"
 * changes on each activity. It rebuilds from scratch, either 200 ms after the last change via the
 * dispatcher or, without a dispatcher, at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelleRa.GanttControls.HierarchicalModel;
using System.Windows.Threading;
using System.Collections.Specialized;
using System.Threading;
using MelleRa.GanttControls.ModelsUtils;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Class that captures resource load details per resource;
    /// </summary>
    public class ResourceLoadTracker
    {
        IGanttModel _model;
        ResourceLoadLists _resourceLoadLists;
        /// <summary>
        /// May be null; the lists then rebuild synchronously on the caller's thread instead of
        /// deferring to the dispatcher.
        /// </summary>
        Dispatcher _dispatcher;
        bool _enableRoundingToDays = true;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="model"></param>
        /// <param name="dispatcher"></param>
        /// <param name="enableRoundingToDays"></param>
        public ResourceLoadTracker(IGanttModel model, Dispatcher dispatcher,bool enableRoundingToDays)
        {
            _enableRoundingToDays = enableRoundingToDays;
            _dispatcher = dispatcher;
            if (model == null)
            {
                throw new ArgumentException("model cannot be null in ResourceLoadTracker constructor.");
            }
            _model = model;
            _resourceLoadLists = new ResourceLoadLists();
            // Lists are built only for the resources present at construction; GanttResources is
            // read once here, and each list computes its initial load inside its own constructor.
            foreach (var item in _model.GanttResources)
            {
               _resourceLoadLists.Add(new ResourceLoadList(item as IGanttResource,_model, _dispatcher,_enableRoundingToDays));
            }
        }

        /// <summary>
        /// Constructor with rounding set to true.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="dispatcher"></param>
        public ResourceLoadTracker(IGanttModel model,Dispatcher dispatcher)
            :this(model,dispatcher,true)
        {

        }

        /// <summary>
        /// List of resources load lists.
        /// </summary>
        public ResourceLoadLists ResourceLoadLists
        {
            get
            {
                return _resourceLoadLists;
            }
        }
    }

    /// <summary>
    /// A class that holds load information.
    /// </summary>
    public class LoadInfo
    {
        /// <summary>
        /// Time period.
        /// </summary>
        public TimePeriod TimePeriod
        {
            get;
            private set;
        }

        /// <summary>
        /// Load percentage in total
        /// </summary>
        public double LoadPerc
        {
            get;
            // Settable within the assembly so that AddLoadInfo can add an overlapping load to an
            // existing segment in place.
            internal set;
        }


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <param name="loadPer"></param>
        public LoadInfo(DateTime start, DateTime end, double loadPer)
        {
            // The period is given as the start plus the span end - start; for 09:00 to 17:00 that
            // is 8 hours.
            TimePeriod = new TimePeriod(start, end - start);
            LoadPerc = loadPer;
        }

        /// <summary>
        /// String representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("Start: {0}, End: {1}, Load: {2}", TimePeriod.Start, TimePeriod.End, LoadPerc);
        }

    }

    /// <summary>
    /// A lookup based list that contains ResourceLoadList indexed by Gantt Resource.
    /// </summary>
    public class ResourceLoadLists : LookUpList<IGanttResource, ResourceLoadList>
    {
        /// <summary>
        /// Returns Resource the by which the ResourceLoadList is indexed.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override IGanttResource GetKeyFromValue(ResourceLoadList value)
        {
            // Keys each list by the resource it was built for, so the tracker's lists can be
            // looked up by IGanttResource.
            return value.Resource;
        }
    }

    /// <summary>
    /// Class stores activity load infos in a collection.
    /// </summary>
    public class ResourceLoadList
    {
        /// <summary>
        /// Ordered by start time. Refresh clears and refills this same instance, so anything bound
        /// to LoadInfos stays attached across rebuilds.
        /// </summary>
        ObservableCollection<LoadInfo> _orderedLoadInfos;
        IGanttResource _resource;
        Dispatcher _dispatcher;
        /// <summary>
        /// Resource for which the load list is created.
        /// </summary>
        public IGanttResource Resource
        {
            get
            {
                return _resource;
            }
        }
      
        ObservableCollection<IActivity> _activities;
        IGanttModel _model;
        bool _enableRoundToDays = true;

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="model"></param>
        /// <param name="dispatcher"></param>
        /// <param name="enableRoundTodays"></param>
        public ResourceLoadList(IGanttResource resource, IGanttModel model, Dispatcher dispatcher, bool enableRoundTodays)
        {
            _enableRoundToDays = enableRoundTodays;
            _model = model;
            _resource = resource;
            _orderedLoadInfos = new ObservableCollection<LoadInfo>();
            _dispatcher = dispatcher;
            // The model's list must be an ObservableCollection<IActivity>: otherwise the as-cast
            // yields null and the subscription on the next line throws.
            _activities = model.GetResourceActivityList(resource) as ObservableCollection<IActivity>;
            _activities.CollectionChanged += activities_CollectionChanged;
            // Activities present now are hooked here; activities added later are hooked in
            // activities_CollectionChanged.
            foreach (var item in _activities)
            {
                item.PropertyChanged += activity_PropertyChanged;
            }
            InitLoadInfo();
        }

        void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change reported as "Times" triggers a rebuild; other property changes leave
            // the load untouched.
            if (e.PropertyName == "Times")
            {
                DelayedRefresh();
            }
        }

        /// <summary>
        /// Returns load infos collection organised in the required time granularity.
        /// </summary>
        public ObservableCollection<LoadInfo> LoadInfos
        {
            get
            {
                return _orderedLoadInfos;
            }
        }

        ObservableCollection<IActivity> AssignedActivities
        {
            get
            {
                return _activities;
            }
        }

        /// <summary>
        /// Called when the activity collection is changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void activities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Added activities are hooked and removed ones unhooked before the rebuild, so removed
            // activities stop triggering refreshes.
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    (item as IActivity).PropertyChanged += activity_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    (item as IActivity).PropertyChanged -= activity_PropertyChanged;
                }
            }
            DelayedRefresh();
        }

        Timer refreshTimer;

        //refreshes with slight delay as the refresh may depends on multiple activity property changes that may happen.
        void DelayedRefresh()
        {
            if (_dispatcher != null)
            {
                // Each call disposes the pending one-shot timer and starts a new 200 ms countdown,
                // so a burst of changes less than 200 ms apart leads to one Refresh, 200 ms after
                // the last change. The timer callback runs on a thread-pool thread, which is why
                // Refresh is posted to the dispatcher instead of being called directly.
                if (refreshTimer != null)
                {
                    refreshTimer.Dispose();
                }
                refreshTimer = new Timer(delegate(object state)
                {
                    _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        Refresh();

                    }));

                }, null, 200, System.Threading.Timeout.Infinite);
            }
            else
            {
                Refresh();
            }
        }

        /// <summary>
        /// Refreshes the load infos.
        /// </summary>
        void Refresh()
        {
            // Clearing must come first, because AddLoadInfo merges into whatever is already
            // present; without it every load would be added again.
            _orderedLoadInfos.Clear();
            InitLoadInfo();
        }

        //Inits load info by calculation load infos from assigned activities.
        void InitLoadInfo()
        {
            List<LoadInfo> loadInfos = new List<LoadInfo>();
            foreach (var assignedActivity in AssignedActivities)
            {
                // The activity must hold an assignment for this resource; its AllocationUnits
                // becomes the percentage the segments carry.
                ResourceAssignment assignment = assignedActivity.Assignments.GetAssignmentForResource(Resource);
                double allocation = assignment.AllocationUnits;
                DateTime startTime = assignedActivity.StartTime;
                TimeSpan effort = assignedActivity.Effort;
                if (_model.AdjustDurationOnAssignment && effort != TimeSpan.Zero)
                {
                    // The effort is split across the activity's assignments and stretched by 100
                    // over this resource's allocation. For 8 hours, two assignments and 50 units:
                    // 8 / 2 * (100 / 50) = 8 hours; at 100 units the result would be 4 hours.
                    effort = TimeSpan.FromTicks((long)(effort.Ticks / (double)assignedActivity.Assignments.Count * (100.0 / assignment.AllocationUnits)));


                }
                // The resource's own schedule takes precedence over the model's; with neither, the
                // load is one plain span from the start time.
                WorkTimeSchedule schedule = Resource.Schedule != null ? Resource.Schedule : _model.WorkTimeSchedule;
                if (schedule != null)
                {
                    foreach (TimePeriod period in schedule.ConvertToNextWorkingTimeIntervals(startTime, effort, null))
                    {
                        // The start is probed one minute earlier. If the schedule returns that
                        // minute unchanged, the start is kept. If the returned time falls on an
                        // earlier date, the start moves back to midnight of the period's day.
                        // Otherwise it moves back to the returned time.
                        DateTime prev = schedule.ConvertToPreviousWorkingTime(period.Start - TimeSpan.FromMinutes(1));
                        if (prev == period.Start - TimeSpan.FromMinutes(1))
                        {
                            prev = period.Start;
                        }
                        else if (prev.Date != period.Start.Date)
                        {
                            prev = period.Start.Date;
                        }
                        // The end is probed one minute later in the same way: unchanged keeps the
                        // end, a later date moves it to the next midnight, and otherwise it moves
                        // to the returned time. A 09:00 to 17:00 period whose probes land on other
                        // dates becomes 00:00 to 24:00 of that day.
                        DateTime next = schedule.ConvertToNextWorkingTime(period.End + TimeSpan.FromMinutes(1));
                        if (next == period.End + TimeSpan.FromMinutes(1))
                        {
                            next = period.End;
                        }
                        else if (next.Date != period.End.Date)
                        {
                            next = period.End.Date + TimeSpan.FromDays(1);
                        }
                        loadInfos.Add(new LoadInfo(prev, next, allocation));
                    }
                }
                else
                {
                    // Without a schedule the effort counts as elapsed time from the start, with no
                    // non-working gaps.
                    loadInfos.Add(new LoadInfo(startTime, startTime + effort, allocation));
                }
            }
            // AddLoadInfo finds each segment's place by scanning, so the periods are added in the
            // order they were produced.
            AddLoadInfos(loadInfos);
        }

        void AddLoadInfos(List<LoadInfo> loadInfos)
        {
            foreach (var li in loadInfos)
            {
                AddLoadInfo(li);
            }
        }

        /// <summary>
        /// Merges one segment into the ordered list by walking it from the front. A segment ending
        /// at or before the current one's start goes in front of it, and one starting at or after
        /// the last one's end goes after it. An overlap splits the pieces so the shared span
        /// carries the sum of both loads. Any part of the new segment beyond the current one
        /// becomes the new li, and the walk continues.
        /// </summary>
        void AddLoadInfo(LoadInfo li)
        {
            int count = _orderedLoadInfos.Count;
            if (count == 0)
            {
                _orderedLoadInfos.Add(li);
            }
            else
            {
                int i;
                for (i = 0; i <= _orderedLoadInfos.Count - 1; i++)
                {
                    LoadInfo oldli = _orderedLoadInfos[i];
                    // Earlier segments were already passed, so a segment ending here fits between
                    // this one and its predecessor, possibly joining either neighbour.
                    if (li.TimePeriod.End <= oldli.TimePeriod.Start)
                    {
                        CombineOrInsert(i, li);
                        break;
                    }
                    else if (i == _orderedLoadInfos.Count - 1)
                    {
                        // Reached on the last segment only; a new segment that does not start
                        // before its end is appended, possibly joined to it.
                        if (oldli.TimePeriod.End <= li.TimePeriod.Start)
                        {
                            CombineWithPrevOrInsert(i + 1, li);
                            break;
                        }
                    }
                    // A null or zero-length overlap, as with periods that only touch, moves on to
                    // the next segment.
                    TimePeriod? intersect = oldli.TimePeriod.Intersect(li.TimePeriod);
                    if (intersect != null)
                    {
                        if (intersect.Value.Duration > TimeSpan.Zero)
                        {

                            // The existing segment lies inside the new one: its load rises in
                            // place, the part of li before it is inserted in front, and any part
                            // after it continues as li.
                            if (oldli.TimePeriod.Equals(intersect))
                            {
                                oldli.LoadPerc += li.LoadPerc;
                                if (li.TimePeriod.Start < intersect.Value.Start)
                                {
                                    int combined = CombineWithPrevOrInsert(i, new LoadInfo(li.TimePeriod.Start, intersect.Value.Start, li.LoadPerc));
                                    // CombineWithPrevOrInsert returns 1 when it joined the piece
                                    // to the previous segment, so i + 1 - combined points at oldli
                                    // again either way: a plain insert at i pushes oldli to i + 1,
                                    // while a join leaves it at i.
                                    i = i + 1 - combined;
                                }
                                if (intersect.Value.End < li.TimePeriod.End)
                                {
                                    li = new LoadInfo(intersect.Value.End, li.TimePeriod.End, li.LoadPerc);
                                }
                                else
                                {
                                    break;
                                }
                            }
                            else if (li.TimePeriod.Equals(intersect))
                            {
                                // The new segment lies inside the existing one. If the existing
                                // one starts earlier, it is split into up to three pieces: its own
                                // load before, the summed load over li, and its own load after
                                // when it runs past li.
                                if (oldli.TimePeriod.Start < li.TimePeriod.Start)
                                {
                                    _orderedLoadInfos.Insert(i, new LoadInfo(oldli.TimePeriod.Start, li.TimePeriod.Start, oldli.LoadPerc));
                                    LoadInfo newli = new LoadInfo(intersect.Value.Start, intersect.Value.End, oldli.LoadPerc + li.LoadPerc);
                                    _orderedLoadInfos.RemoveAt(i + 1);
                                    _orderedLoadInfos.Insert(i + 1, newli);
                                    if (oldli.TimePeriod.End > li.TimePeriod.End)
                                    {
                                        _orderedLoadInfos.Insert(i + 2, new LoadInfo(intersect.Value.End, oldli.TimePeriod.End, oldli.LoadPerc));
                                    }
                                    break;
                                }
                                else
                                {
                                    // Same start: the overlap gets the summed load, and the rest
                                    // of the existing segment continues as li at its own load, so
                                    // the walk places it after. An identical period just adds the
                                    // load.
                                    if (oldli.TimePeriod.End > li.TimePeriod.End)
                                    {
                                        LoadInfo newoldli = new LoadInfo(intersect.Value.End, oldli.TimePeriod.End, oldli.LoadPerc);
                                        oldli = new LoadInfo(intersect.Value.Start, intersect.Value.End, oldli.LoadPerc + li.LoadPerc);
                                        _orderedLoadInfos.RemoveAt(i);
                                        _orderedLoadInfos.Insert(i, oldli);
                                        li = newoldli;
                                    }
                                    else
                                    {
                                        oldli.LoadPerc += li.LoadPerc;
                                        break;
                                    }
                                }
                            }
                            else
                            {

                                // Partial overlap with li starting first: li's leading part goes
                                // in front, the overlap gets the sum, and the existing segment is
                                // cut down to its tail.
                                if (li.TimePeriod.Start < intersect.Value.Start)
                                {
                                    int combined = CombineWithPrevOrInsert(i, new LoadInfo(li.TimePeriod.Start, intersect.Value.Start, li.LoadPerc));
                                    i = i + 1 - combined;
                                    _orderedLoadInfos.Insert(i, new LoadInfo(intersect.Value.Start, intersect.Value.End, oldli.LoadPerc + li.LoadPerc));
                                    i++;
                                    _orderedLoadInfos.RemoveAt(i);
                                    _orderedLoadInfos.Insert(i, new LoadInfo(intersect.Value.End, oldli.TimePeriod.End, oldli.LoadPerc));
                                    break;
                                }
                                else
                                {
                                    // Partial overlap with the existing segment starting first: it
                                    // is replaced by its head and the summed overlap, and li's
                                    // tail continues against the following segments.
                                    _orderedLoadInfos.RemoveAt(i);
                                    int combined = CombineWithPrevOrInsert(i, new LoadInfo(oldli.TimePeriod.Start, intersect.Value.Start, oldli.LoadPerc));
                                    i = i + 1 - combined;
                                    _orderedLoadInfos.Insert(i, new LoadInfo(intersect.Value.Start, intersect.Value.End, oldli.LoadPerc + li.LoadPerc));
                                    li = new LoadInfo(intersect.Value.End, li.TimePeriod.End, li.LoadPerc);
                                }
                            }
                        }
                    }
                }

                // Any part of li that ran past every segment is appended here. For [08-12 at 50]
                // plus [10-14 at 30], the walk leaves [08-10 at 50] and [10-12 at 80], and this
                // line appends [12-14 at 30].
                if (i >= _orderedLoadInfos.Count)
                {
                    _orderedLoadInfos.Add(li);
                }
            }

        }
        /// <summary>
        /// Inserts li at i, first joining it with the preceding segment when that segment ends
        /// exactly at li's start with an exactly equal load; returns 1 when joined, else 0.
        /// </summary>
        int CombineWithPrevOrInsert(int i, LoadInfo li)
        {
            int combined = 0;
            if (i > 0)
            {
                LoadInfo previous = _orderedLoadInfos[i - 1];
                if (previous.TimePeriod.End == li.TimePeriod.Start && previous.LoadPerc == li.LoadPerc)
                {
                    combined++;
                    _orderedLoadInfos.RemoveAt(i - 1);
                    i--;
                    li = new LoadInfo(previous.TimePeriod.Start, li.TimePeriod.End, li.LoadPerc);
                }
            }
            _orderedLoadInfos.Insert(i, li);
            return combined;

        }

        /// <summary>
        /// Works like CombineWithPrevOrInsert, but can also join li with the segment at i when li
        /// ends at its start with an equal load and i is below Count - 1. The return value counts
        /// the joins, from 0 to 2.
        /// </summary>
        int CombineOrInsert(int i, LoadInfo li)
        {
            int combined = 0;
            if (i > 0)
            {
                LoadInfo previous = _orderedLoadInfos[i - 1];
                if (previous.TimePeriod.End == li.TimePeriod.Start && previous.LoadPerc == li.LoadPerc)
                {
                    combined++;
                    _orderedLoadInfos.RemoveAt(i - 1);
                    i--;
                    li = new LoadInfo(previous.TimePeriod.Start, li.TimePeriod.End, li.LoadPerc);
                }
            }
            if (i < _orderedLoadInfos.Count - 1)
            {
                LoadInfo next = _orderedLoadInfos[i];
                if (li.TimePeriod.End == next.TimePeriod.Start && li.LoadPerc == next.LoadPerc)
                {
                    combined++;
                    _orderedLoadInfos.RemoveAt(i);
                    li = new LoadInfo(li.TimePeriod.Start, next.TimePeriod.End, li.LoadPerc);
                }
            }
            _orderedLoadInfos.Insert(i, li);
            return combined;
        }

    }


}
