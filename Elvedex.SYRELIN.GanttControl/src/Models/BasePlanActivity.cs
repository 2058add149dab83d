/*
 * Models one activity of a Gantt plan. It holds the activity's start, cached end, effort,
 * progress, schedule, visibility, WBS id and predecessor text, and reports changes through
 * OnPropertyChanged, which calls a typed callback, raises PropertyChanged with the old value and
 * records the change for undo/redo. Start goes through ValidateAndSetStartTime, which moves it
 * past predecessors and lets the model snap it. End is computed by the model and cached until a
 * change to the times clears it, and writing End or Duration is turned into a new Effort. Child
 * activities live in an ActivitiesCollection whose events are relayed back, so a summary can
 * recompute from its children. The Calc* methods walk predecessors, successors, children and
 * parents to produce MinStart, MaxStart, MinEnd and MaxEnd, which the Constrainted* setters use to
 * clamp edits, while the predecessor string and the model's dependency objects are kept in step
 * both ways.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using MelleRa.GanttControls.HierarchicalModel;
using NewDependencyAddScenarioType = MelleRa.Windows.Controls.Gantt.NewDependencyAddScenarioType;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.UndoRedoManager;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;
using Telerik.Windows.Core;

namespace Elvedex.SYRELIN.GanttControl.Models
{
    using Elvedex.SYRELIN.GanttControl.Models.Addings;

    /// <summary>
    /// Subclasses supply CreateNewChildActivity and may replace the child collection through
    /// CreateChildActivitiesCollection. That factory is virtual and is called from this
    /// constructor, so an override runs before the subclass's own constructor body and must not
    /// rely on fields that body sets.
    /// </summary>
    public abstract class BasePlanActivity : IPlanActivity, IActivityAttributesChanged, IUIUpdateable
    {
        #region Constructor(s)

        internal BasePlanActivity(IPlanGanttModel model)
        {
            Model = model;
            // Post-increment of the shared static counter: if the counter reads 5, this activity
            // gets id 5 and the next activity created gets 6.
            _id = BaseGanttModel.IdCounter++;
            _assignments = new ResourceAssignmentCollection(this);

            #region Initialize properties collection dictionary

            Properties = new Dictionary<string, object>();

            #endregion

            LatestPropertyChanges = new LatestPropertyChangesList(this);

            // The collection comes from the virtual factory first, so the handlers below are
            // attached to whichever collection the subclass returns.
            _childActivities = CreateChildActivitiesCollection();
            // These handlers relay the children's time, progress, effort and structure changes up
            // to this activity; Dispose detaches the same handlers in the same order.
            _childActivities.PropertyChanged += _childActivities_PropertyChanged;
            _childActivities.CollectionChanged += _childActivities_CollectionChanged;
            _childActivities.ChildCollectionChanged += _childActivities_ChildCollectionChanged;
            _childActivities.AdjustStartTimeForConstraints += _childActivities_AdjustStartTimeForConstraints;
            _assignments.CollectionChanged += _assignments_CollectionChanged;
            ((INotifyPropertyChanged)_assignments).PropertyChanged += _assignments_PropertyChanged;

            // Today's local midnight ticks are relabelled as UTC without conversion. The model may
            // then move this instant, given a one-day span, before it becomes the initial start.
            _startTime = model.AdjustStartTime(new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc), TimeSpan.FromDays(1));

            // PreferredStart takes the unadjusted default, so it can differ from Start when the
            // model moved the initial start.
            _prefStartTime = GetDefaultStartTime();

            // Opens every constraint bound to its widest range (MinValue, MaxValue, zero,
            // TimeSpan.MaxValue) until RecalcTimeConstraints computes real ones.
            ResetTimeConstraints();
        }

        #endregion

        /// <summary>
        /// Creates a new child activity.
        /// </summary>
        public abstract IPlanActivity CreateNewChildActivity(IPlanActivityBoundObject optionalArg);

        #region Event Handlers

        /// <summary>
        /// Only a ResourceInfo change inside an assignment is forwarded. It is raised as an
        /// Assignments change, which the two-argument OnPropertyChanged widens into End and Times
        /// notifications.
        /// </summary>
        private void _assignments_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ResourceInfo")
            {
                OnPropertyChanged(nameof(Assignments));
            }
        }

        /// <summary>
        /// A null child collection is the disposed marker. Dispose sets it last, and after that
        /// IsSummary is false and Children returns null.
        /// </summary>
        public bool IsDisposed => _childActivities == null;

        public virtual void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // Dependencies this activity holds are taken out of the model's dependency list before
            // the children are disposed.
            foreach (var dependency in _dependencies)
            {
                Model.Dependencies.Remove(dependency);
            }

            // Children are disposed recursively while this activity's handlers are still attached
            // to their collection.
            foreach (var childActivity in ChildActivities)
            {
                childActivity.Dispose();
            }

            // Handlers are detached before the collection is disposed and cleared, so disposing it
            // raises nothing back into this object.
            _childActivities.PropertyChanged -= _childActivities_PropertyChanged;
            _childActivities.CollectionChanged -= _childActivities_CollectionChanged;
            _childActivities.ChildCollectionChanged -= _childActivities_ChildCollectionChanged;
            _childActivities.AdjustStartTimeForConstraints -= _childActivities_AdjustStartTimeForConstraints;
            _childActivities.Dispose();
            // From here on IsDisposed reports true, and a second Dispose call returns at the top.
            _childActivities = null;

            _assignments.CollectionChanged -= _assignments_CollectionChanged;
            ((INotifyPropertyChanged)_assignments).PropertyChanged -= _assignments_PropertyChanged;
            _assignments = null;
        }

        private void _assignments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reacts only when items were added or removed or the list was reset; other collection
            // actions are ignored. Announcing Assignments also triggers End and Times again
            // through the two-argument overload.
            if (e.NewItems != null || e.OldItems != null || e.Action == NotifyCollectionChangedAction.Reset)
            {
                OnPropertyChanged(nameof(Assignments));
                OnPropertyChanged(nameof(Children));
                OnPropertyChanged(nameof(End));

                OnPropertyChanged(nameof(Duration));
            }
        }

        /// <summary>
        /// The explicit interface member forwards to the internal method, so both routes raise the
        /// same event.
        /// </summary>
        void IPlanActivity.OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args)
        {
            OnConvertResourceListFromResourceString(args);
        }

        /// <summary>
        /// Handles ConvertResourceListFromResourceString.
        /// </summary>
        /// <param name="args">The arguments</param>
        internal void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args)
        {
            ConvertResourceListFromResourceString?.Invoke(this, args);
        }

        /// <summary>
        /// Raised when getting the resource list from the specified resource string.
        /// </summary>
        internal event ConvertResourceListFromResourceStringHandler ConvertResourceListFromResourceString;

        #endregion

        #region Implemented Methods

        /// <summary>
        /// Gets the schedule to plot with.
        /// </summary>
        /// <param name="defaultSchedule">The default schedule.</param>
        public WorkTimeSchedule GetScheduleToPlotWith(WorkTimeSchedule defaultSchedule)
        {
            // Picks the working-time calendar used to turn durations into dates for this activity.
            ResourceAssignmentCollection assignments = Assignments;

            WorkTimeSchedule activitySchedule = Schedule ?? defaultSchedule;
            // A resource's calendar is used only for a leaf activity with exactly one assignment.
            // With no assignment, two or more, or any child, the result is the activity's own
            // Schedule, or defaultSchedule when that is null.
            if (assignments == null || assignments.Count == 0 || assignments.Count != 1 || ChildActivities is { } childa
                && childa.Any())
            {
                return activitySchedule;
            }

            // Example: a leaf with one assigned resource that has no schedule falls back to the
            // activity's Schedule, or to defaultSchedule.
            return assignments[0].Resource.Schedule != null
                ? assignments[0].Resource.Schedule
                : activitySchedule;
        }

        #endregion

        private ResourceAssignmentCollection _assignments;
        private ActivitiesCollection _childActivities;
        /// <summary>
        /// Local list of the dependencies this activity exposes through IDependant and IGanttTask.
        /// UpdatePredecessorString rebuilds it from the model's predecessors of this activity.
        /// </summary>
        private readonly ObservableCollection<IPlanActivityDependency> _dependencies =
            new ObservableCollection<IPlanActivityDependency>();

        protected virtual ActivitiesCollection CreateChildActivitiesCollection()
        {
            return new ActivitiesCollection(this, Model);
        }

        private int _id;
        private IPlanActivity _parent;

        /// <summary>
        /// Preferred start kept apart from the actual start; the last-child-removed handler hands
        /// it back to the model, and TotalUpdate copies it from the children.
        /// </summary>
        private DateTime _prefStartTime;
        protected DateTime _startTime = DateTime.MinValue;

        /// <summary>
        /// Null means the end must be recomputed by the model on the next End read. A value is kept
        /// only while caching is enabled.
        /// </summary>
        private DateTime? _cachedEndTime;

        /// <summary>
        /// Re-entrancy flags shared by the Duration and Effort setters. Whichever setter starts
        /// first raises the Before/After duration pair and the other one stays silent.
        /// </summary>
        private bool _durationSetting, _effortSetting;
        private TimeSpan _effort;
        /// <summary>
        /// Sum reported by the child collection; CumulativeEffort returns it only while the
        /// activity has children.
        /// </summary>
        private TimeSpan _cumEffort;
        private double _progressPercent;
        private WorkTimeSchedule _schedule;
        private bool _isFilteredOut;
        private bool _isMilestone;
        private int _sortOrder;
        private string _predecssorIndexString;
        private string _title;
        private string _description;
        /// <summary>
        /// While true, UpdatePredecessorString returns at once, so the predecessor text and the
        /// local dependency list are not rebuilt.
        /// </summary>
        internal bool ProcessingPredString;
        private bool _isExpanded = true;
        private bool _isVisible = true;
        /// <summary>
        /// _wbsId holds a manually entered WBS id and _defWbsId the automatic one; _isAutoWbsid
        /// chooses which one Wbsid returns.
        /// </summary>
        private string _wbsId = string.Empty;
        private string _defWbsId = string.Empty;
        private bool _isAutoWbsid = true;

        /// <summary>
        /// <inheritDoc />
        /// </summary>
        public IPlanGanttModel Model { get; set; }

        /// <summary>
        /// Caching of End is a static switch shared by every activity and starts enabled.
        /// </summary>
        static BasePlanActivity()
        {
            IsEndTimeCachingEnabled = true;
        }

        /// <summary>
        /// Returns the activity itself and ignores writes. A Times notification, raised after any
        /// time-related change, tells bindings on this path that start, end, effort, duration or
        /// assignments may have changed.
        /// </summary>
        public IPlanActivity Times
        {
            get => this;
            set { /*DO NOTHING*/}
        }

        /// <summary>
        /// Start time of the activity.
        /// </summary>
        public virtual DateTime Start
        {
            get { return _startTime; }
            set
            {
                if (Start == value)
                {
                    return;
                }

                ValidateAndSetStartTime(value);

                // With the start blocked for correction, the new start and preferred start are
                // pushed down into the child collection.
                if (IsStartTimeBlockedForCorrection)
                {
                    ChildActivities.StartTime = Start;
                    ChildActivities.PreferredStartTime = PreferredStart;
                }
            }
        }

        protected void ValidateAndSetStartTime(DateTime newSt)
        {

            // Step one: predecessors, and listeners of AdjustStartTimeForConstraints, may move the
            // requested start later.
            var arg = new AdjustStartTimeEventArgs(this, newSt);
            OnAdjustStartTimeForConstraints(arg);
            newSt = arg.StartTime;

            // The model's adjustment is skipped only for an activity with no positive effort whose
            // requested start equals its current End. Such a zero-length activity keeps exactly
            // that instant.
            if (newSt != End || Effort.TotalHours > 0)
            {
                try
                {
                    // An exception from the model's adjustment is swallowed, and the constrained
                    // start from step one is used as it is.
                    newSt = Model.AdjustStartTime(this, newSt);
                }
                catch (Exception)
                {
                    // keep the constrained start time
                }
            }

            // Stops when the constraints and the model brought the value back to the current
            // start, so nothing is raised.
            if (Start == newSt)
            {
                return;
            }

            _startTime = newSt;
            // Only a leaf clears its cached end and announces End here. A summary keeps its cached
            // end.
            if (!IsSummary)
            {
                ClearCachedEnd();
                OnPropertyChanged(nameof(End));
            }
            OnPropertyChanged(nameof(Start));
        }

        /// <summary>
        /// Gets or sets the parent activity.
        /// </summary>
        public virtual IPlanActivity Parent
        {
            get { return _parent; }
            set
            {
                if (_parent == value)
                {
                    return;
                }
                _parent = value;
                // Visibility follows the new parent: shown only if that parent is expanded and
                // visible. A null parent makes the activity visible.
                IsVisible = IsParentExpanded && IsParentVisible;

                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// A root activity counts as having an expanded and visible parent.
        /// </summary>
        private bool IsParentExpanded => Parent == null || Parent.IsExpanded;

        private bool IsParentVisible => Parent == null || Parent.IsVisible;

        /// <summary>
        /// Runs the predecessor pass on the current start and returns the result without applying
        /// it.
        /// </summary>
        internal DateTime ComputeConstrainedStartTime()
        {
            var arg = new AdjustStartTimeEventArgs(this, Start);
            OnAdjustStartTimeForConstraints(arg);
            return arg.StartTime;
        }

        /// <summary>
        /// Moves the start time past the predecessors and raises the AdjustStartTimeForConstraints event.
        /// </summary>
        protected void OnAdjustStartTimeForConstraints(AdjustStartTimeEventArgs args)
        {
            // Without dependency enforcement, either model-wide or for this activity, the
            // arguments are left untouched and the event is not raised.
            if (!Model.EnforceDependencyConstraints || !BasePlanGantt.ShouldEnforceDependency(this, Model))
            {
                return;
            }

            // The latest start demanded by any predecessor wins. Example: a request for Mon 08:00
            // with predecessors demanding Mon 10:00 and Tue 09:00 gives Tue 09:00.
            var latestStart = args.StartTime;

            foreach (var dep in Model.Dependencies.GetPredecessors(this))
            {
                var latestActivityStart = dep.ComputeLatestToActivityStartTime();
                if (latestActivityStart > latestStart)
                {
                    latestStart = latestActivityStart;
                }
            }

            // The start is only ever moved later here, never earlier.
            args.StartTime = latestStart;

            // Listeners may move the start further. The owning activity listens to its child
            // collection's event of the same name and runs its own predecessor pass on the same
            // arguments.
            AdjustStartTimeForConstraints?.Invoke(this, args);
        }

        /// <summary>
        /// Raised when the start time is adjusted for constraints.
        /// </summary>
        public event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        /// <summary>
        /// Gets the default start time.
        /// </summary>
        protected virtual DateTime GetDefaultStartTime()
        {
            // Today's local midnight ticks labelled as UTC; subclasses may override it.
            return new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
        }

        /// <summary>
        /// Preferred Start time of the activity.
        /// </summary>
        public virtual DateTime PreferredStart
        {
            get { return _prefStartTime; }
            set
            {
                if (PreferredStart == value)
                {
                    return;
                }
                _prefStartTime = value;
                OnPropertyChanged(nameof(PreferredStart));
            }
        }

        /// <summary>
        /// Runs for every time-related notification. The cached end survives when the end is
        /// blocked for correction.
        /// </summary>
        protected virtual void OnTimesChanged()
        {
            ClearCachedEnd(true);
            UpdateIsMileStone();
        }

        /// <summary>
        /// Updates the milestone.
        /// </summary>
        protected void UpdateIsMileStone()
        {
            // An activity with zero effort is a milestone even if its end differs from its start;
            // so is one whose start equals its end.
            IsMilestone = Effort == TimeSpan.Zero || Start == End;
        }

        /// <summary>
        /// Gets or sets whether to enable or disable end time caching. Caching is enabled by default.
        /// </summary>
        public static bool IsEndTimeCachingEnabled { get; set; }

        /// <summary>
        /// End time of the activity.
        /// </summary>
        public DateTime End
        {
            get
            {
                if (IsEndTimeCachingEnabled)
                {
                    // The end is computed lazily, and only once until something clears the cache.
                    // With caching off, every read asks the model again.
                    if (!_cachedEndTime.HasValue)
                    {
                        _cachedEndTime = Model.ComputeEndTime(this);
                    }

                    return _cachedEndTime.Value;
                }

                return Model.ComputeEndTime(this);
            }
            set
            {
                // Writing the current end is a no-op. An end earlier than Start is dropped without
                // an error.
                if (End == value)
                {
                    return;
                }

                /* ignore invalid end date values */
                if (value < Start)
                {
                    return;
                }

                // For a leaf this becomes a new Effort; for a summary it becomes the cached end
                // plus a recalculation of the children.
                UpdateEndTime(value);

                // With the end blocked for correction, the resulting end is also pushed down into
                // the child collection.
                if (IsEndTimeBlockedForCorrection)
                {
                    ChildActivities.EndTime = End;
                }
            }
        }

        public void SetPreCalculatedEndTime(DateTime endTime, TimeSpan effort)
        {
            // Effort is set first because its setter clears the cached end unless the end is
            // blocked. The cache is written afterwards, so End reads back endTime whatever the
            // model would compute.
            Effort = effort;
            _cachedEndTime = endTime;
            ChildActivities.EndTime = endTime;
        }

        internal void UpdateEndTime(DateTime value)
        {
            // A leaf stores no end of its own; its end is expressed through effort.
            if (!IsSummary)
            {
                UpdateSimpleActivityEnd(value);
                return;
            }

            // A summary keeps the value in the cache and lets the child collection recalculate its
            // times.
            _cachedEndTime = value;
            ChildActivities.RecalculateTimes();
        }

        private void UpdateSimpleActivityEnd(DateTime dateTime)
        {
            ClearCachedEnd();
            // The cache is cleared first so that later End reads ask the model. The model converts
            // the span from Start to the new end into an effort.
            TimeSpan comEff = Model.ComputeEffort(this, dateTime);
            // When the effort changes, the Effort setter announces End among its notifications.
            // When the effort stays the same, End is announced here so listeners still see the new
            // value.
            if (Effort != comEff)
            {
                Effort = comEff;
                return;
            }

            OnPropertyChanged(nameof(End));
        }

        /// <summary>
        /// Adds the specified dependency to the list.
        /// </summary>
        public IDependency AddDependency(IGanttTask fromTask, DependencyType type)
        {
            // Creates the dependency in the model with zero lag. Returns null when the model is
            // not a BasePlanGantt; fromTask is passed as null when it is not an IPlanActivity.
            return (Model as BasePlanGantt)?.CreateNewDependency(fromTask as IPlanActivity, this, type, TimeSpan.Zero);
        }

        /// <summary>
        /// Removes the given dependency from the list.
        /// </summary>
        public bool RemoveDependency(IDependency dependency)
        {
            // Returns false when the model is not a BasePlanGantt or the argument is not an
            // IPlanActivityDependency that the model's list removes.
            return ((Model as BasePlanGantt)?.Dependencies.Remove(dependency as IPlanActivityDependency)) ?? false;
        }

        /// <summary>
        /// Both interface views expose the same local list.
        /// </summary>
        IEnumerable IDependant.Dependencies => _dependencies;

        IEnumerable IGanttTask.Dependencies => _dependencies;

        /// <summary>
        /// Touches only the local list, not the model's dependency collection.
        /// </summary>
        public void AddDependency(IPlanActivityDependency dependency)
        {
            _dependencies.Add(dependency);
        }

        public void RemoveDependency(IPlanActivityDependency dependency)
        {
            _dependencies.Remove(dependency);
        }

        public void ClearCachedEnd(bool check = false)
        {
            // The non-short-circuit & needs both parts: the cache survives only when a caller
            // passes check and the end is blocked for correction. A plain call always clears it.
            if (IsEndTimeBlockedForCorrection & check)
            {
                return;
            }
            _cachedEndTime = null;
        }

        /// <summary>
        /// Duration of the activity.
        /// </summary>
        public TimeSpan Duration
        {
            // Not cached: every read asks the model for the duration between the current times.
            get { return Model.ComputeDuration(this); }
            set
            {
                TimeSpan actDur = Model.ComputeDuration(this);
                if (actDur == value)
                {
                    return;
                }

                TimeSpan oldDur = actDur;

                // Starts the pair only when the change did not come from the Effort setter.
                // _durationSetting then keeps UpdateEffort from raising its own Duration
                // notification and duration events.
                if (!_effortSetting)
                {
                    _durationSetting = true;
                    RaiseBeforeActivityDurationChanging();
                    Effort = Model.ConvertDurationToEffort(value, this);
                }

                // A longer duration that would end past MaxEnd moves the activity back. Example:
                // MaxEnd Fri 17:00 and a duration that would end Mon 12:00 when started Thu 08:00;
                // the new start is the time that ends at Fri 17:00 with this duration.
                if (value > oldDur)
                {
                    // With MaxEnd at its default DateTime.MaxValue this test is never true, so
                    // unconstrained activities keep their start.
                    if (CalcEnd(Start, value) > MaxEnd)
                    {
                        var newStart = CalcStart(MaxEnd, value);
                        PreferredStart = newStart;
                        Start = newStart;
                    }
                }
                else if (value < oldDur)
                {
                    // A shorter duration that would end before MinEnd moves the start later, so
                    // that the end lands on MinEnd.
                    if (CalcEnd(Start, value) < MinEnd)
                    {
                        var newStart = CalcStart(MinEnd, value);
                        PreferredStart = newStart;
                        Start = newStart;
                    }
                }

                // Closes the pair started above, and only in that case; the flag is reset after
                // the After event.
                if (!_effortSetting)
                {
                    RaiseActivityDurationChanged();
                    _durationSetting = false;
                }
            }
        }

        /// <summary>
        /// Effort of the activity.
        /// </summary>
        public TimeSpan Effort
        {
            get { return _effort; }
            set
            {
                if (Effort == value)
                {
                    return;
                }

                UpdateEffort(value);
            }
        }

        protected void UpdateEffort(TimeSpan value)
        {
            TimeSpan oldEffort = _effort, oldCumEffort = CumulativeEffort;

            // The model may correct the requested effort, so the stored value can differ from
            // value.
            TimeSpan newEffort = Model.AdjustEffort(this, value);
            _effort = newEffort;
            // Effort goes out twice: first with the old value, only through the two-argument
            // overload; then through the one-argument overload, which also calls OnEffortChanged
            // and passes a null old value.
            OnPropertyChanged(nameof(Effort), oldEffort);
            OnPropertyChanged(nameof(Effort));

            // When Effort was set directly, this call owns the Before/After duration pair.
            // _effortSetting stays true until the end, so a Duration write made by a listener
            // meanwhile skips its own effort conversion and events.
            if (!_durationSetting)
            {
                _effortSetting = true;
                RaiseBeforeActivityDurationChanging();
                OnPropertyChanged(nameof(Duration));
            }

            // A blocked end keeps its cached value even though the effort changed.
            ClearCachedEnd(true);
            OnPropertyChanged(nameof(End));
            OnPropertyChanged(nameof(CumulativeEffort), oldCumEffort);

            // Inside a Duration write, the Duration setter raises the After event and resets its
            // own flag.
            if (_durationSetting)
            {
                return;
            }

            RaiseActivityDurationChanged();
            _effortSetting = false;
        }

        /// <summary>
        /// Cumulative effort of all child activities.
        /// </summary>
        public TimeSpan CumulativeEffort
        {
            get
            {
                // A leaf reports its own effort. A summary reports the sum last pushed by the
                // child collection.
                if (ChildActivities == null || ChildActivities.Count == 0)
                {
                    return Effort;
                }
                // _cumEffort is fed only by the child collection's CumulativeEffort notification,
                // so it can be stale until that collection reports.
                return _cumEffort;
            }
            private set
            {
                if (_cumEffort == value)
                {
                    return;
                }
                TimeSpan oldCumEffort = _cumEffort;
                _cumEffort = value;
                OnPropertyChanged(nameof(CumulativeEffort), oldCumEffort);
            }
        }

        /// <summary>
        /// Percentage of the activity completed
        /// </summary>
        public double Progress
        {
            get { return _progressPercent; }
            set
            {
                // Differences up to 0.0001 are ignored. The tolerance test comes before the range
                // test, so writing 100.00005 while progress is 100 returns silently instead of
                // throwing.
                if (Math.Abs(Progress - value) <= 0.0001)
                {
                    return;
                }
                // Values from 0 to 100 inclusive are accepted. Anything else throws
                // ArgumentException and leaves the progress unchanged.
                if (value < 0 || value > 100)
                {
                    throw new ArgumentException(string.Format("Specified value for ProgressPercent ({0}) is out of valid range, please specify a value between 0 and 100.", value));
                }
                _progressPercent = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        /// <summary>
        /// Deadline for this activity as UTC.  An activity with a deadline in the past will appear red when it is critical.
        /// </summary>
        public DateTime? Deadline { get; set; }

        /// <summary>
        /// Gets or sets the schedule (working hours) of the activity.
        /// </summary>
        public WorkTimeSchedule Schedule
        {
            get { return _schedule; }
            set
            {
                if (_schedule == value)
                {
                    return;
                }

                // The start is run through validation again, since the model may snap it to the
                // new working hours. End is announced because the model computes it from the
                // schedule.
                _schedule = value;

                OnPropertyChanged(nameof(Schedule));
                ValidateAndSetStartTime(Start);
                OnPropertyChanged(nameof(End));
            }
        }

        /// <summary>
        /// Flag indicating whether the items in this activity's visible collection are visible or not
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }
                _isExpanded = value;

                // The model is told to expand or collapse before listeners are notified.
                if (_isExpanded)
                {
                    Model.ExpandActivity(this);
                }
                else
                {
                    Model.CollapseActivity(this);
                }
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// Flag indicating whether this activity is visible or not
        /// </summary>
        public bool IsVisible
        {
            get
            {
                // A filtered-out activity reads as invisible whatever its stored visibility. The
                // raw filter field is used here, not IsFilteredOut.
                return _isVisible && !_isFilteredOut;
            }
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                // Each child becomes visible only if this activity is expanded and visible, filter
                // included. A collapsed parent therefore hides every child.
                foreach (IPlanActivity childActivity in ChildActivities)
                {
                    childActivity.IsVisible = IsExpanded && IsVisible;
                }

                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Flag determining whether this activity is filtered out or not
        /// </summary>
        public bool IsFilteredOut
        {
            get
            {
                if (_isFilteredOut)
                {
                    //if it is a summary task, it has to check if all the child tasks are fltered out as well.
                    if (IsSummary)
                    {
                        // A filtered summary still counts as shown while at least one child is not
                        // filtered out.
                        return ChildActivities.All(x => x.IsFilteredOut);
                    }
                    return true;
                }
                return false;
            }
            set
            {
                if (_isFilteredOut == value)
                {
                    return;
                }

                // IsVisible is announced as well because its getter reads the filter field.
                _isFilteredOut = value;

                OnPropertyChanged(nameof(IsFilteredOut));
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Position in the parent's visible collection. A root, or a parent whose visible
        /// collection is not a Collection of IPlanActivity, gives 0; an activity missing from that
        /// collection gives -1 from IndexOf.
        /// </summary>
        public int DisplayIndex => (Parent?.ChildActivities?.VisibleCollection as Collection<IPlanActivity>)?
                .IndexOf(this) ?? 0;

        /// <summary>
        /// Same value as SortOrder, so a project activity reports 0.
        /// </summary>
        public int Index => SortOrder;

        /// <summary>
        /// Flag indicating whether this activity is a milestone or not
        /// </summary>
        public bool IsMilestone
        {
            get { return _isMilestone; }
            set
            {
                if (_isMilestone == value)
                {
                    return;
                }
                _isMilestone = value;
                OnPropertyChanged(nameof(IsMilestone));
            }
        }

        /// <summary>
        /// Flag determining whether this activity is a project activity or not
        /// </summary>
        public bool IsProjectActivity { get; set; }

        /// <summary>
        /// Returns false without a model. Otherwise it decides whether this activity, padded by
        /// deadlineBuffer, endangers the project finish, its own finish constraint, or a critical
        /// successor.
        /// </summary>
        public bool IsCritical(DateTime projectFinishConstraint, TimeSpan deadlineBuffer, IDictionary<IPlanActivity, DateTime> taskFinishConstraints)
        {
            if (Model == null)
            {
                return false;
            }

            var allActvities = Model.AllActivities;
            var schedule = Model.WorkTimeSchedule;
            // Without a calendar the buffer is added as clock time; with one, the buffer is laid
            // out over working intervals starting at End.
            var finish = schedule == null
                ? End + deadlineBuffer
                : new TimePeriodCollection(schedule.ConvertToNextWorkingTimeIntervals(End, deadlineBuffer)).Finish;

            // Example: End Fri 15:00 with a two-hour buffer and no calendar gives Fri 17:00, which
            // is critical against a project finish of Fri 17:00 because the test is inclusive.
            if (finish >= projectFinishConstraint)
            {
                return true;
            }

            // The per-task constraint applies only when the dictionary contains this activity.
            if (taskFinishConstraints != null && taskFinishConstraints.ContainsKey(this))
            {
                var finishConstraint = taskFinishConstraints[this];
                if (finish >= finishConstraint)
                {
                    return true;
                }
            }

            // For a leaf, this activity and each of its ancestors in turn are checked against
            // every activity in the model that has them as a predecessor.
            if (ChildActivities.Count == 0)
            {
                for (IPlanActivity parent = this; parent != null; parent = parent.Parent)
                {
                    foreach (var otherActivity in allActvities)
                    {

                        foreach (var dep in Model.Dependencies.GetPredecessors(otherActivity))
                        {
                            if (dep.FromActivity == parent)
                            {
                                // Only finish-start and start-start links count, and both are
                                // compared using this activity's padded finish, not its start.
                                if (dep.Type == DependencyType.FinishStart || dep.Type == DependencyType.StartStart)
                                {
                                    var finishAdjustedForLag = AdjustFinishForLag(finish, dep.Lag, schedule);
                                    // The link is critical when the lag-shifted finish reaches the
                                    // successor's start and that successor is critical itself. The
                                    // recursion follows the chain of successors.
                                    if (finishAdjustedForLag >= otherActivity.Start && otherActivity.IsCritical(projectFinishConstraint, deadlineBuffer, taskFinishConstraints))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // A summary is critical as soon as any child is critical; its own dependencies are
                // not examined.
                foreach (var activity in ChildActivities)
                {
                    if (activity.IsCritical(projectFinishConstraint, deadlineBuffer, taskFinishConstraints))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private DateTime AdjustFinishForLag(DateTime finish, TimeSpan lag, WorkTimeSchedule schedule)
        {
            // Without a calendar the lag is added as plain clock time, negative lags included.
            if (schedule == null)
            {
                return finish + lag;
            }

            var res = finish;
            // A zero lag takes this branch: laying out zero working time from finish and then
            // snapping to the next working time.
            if (lag >= TimeSpan.Zero)
            {
                var newFinish = new TimePeriodCollection(schedule.ConvertToNextWorkingTimeIntervals(finish, lag)).Finish;
                res = schedule.ConvertToNextWorkingTime(newFinish);
            }
            else
            {
                // A negative lag is laid out backwards over working intervals, and the Finish of
                // the resulting period collection is then moved to the next working time.
                var newStart = new TimePeriodCollection(schedule.ConvertToPreviousWorkingTimeIntervals(finish, -lag)).Finish;
                res = schedule.ConvertToNextWorkingTime(newStart);
            }

            return res;
        }

        private void _childActivities_AdjustStartTimeForConstraints(object sender, AdjustStartTimeEventArgs args)
        {
            // A child's start adjustment also runs through this activity's own predecessors, using
            // the same arguments.
            OnAdjustStartTimeForConstraints(args);
        }

        private void _childActivities_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // A collection sender is replaced by this activity; senders that are not collections,
            // from deeper levels, pass through unchanged.
            if (sender is ActivitiesCollection)
            {
                sender = this;
            }

            OnChildCollectionChanged(sender, e);
        }

        private void _childActivities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChildCollectionChanged(this, e);
            // When the last child is removed, this activity becomes a leaf again and the model
            // re-applies its preferred start.
            if (e.Action == NotifyCollectionChangedAction.Remove && ChildActivities.Count == 0)
            {
                Model.ApplyPreferredStartTimeOnActivity(this, PreferredStart);
            }
            // When the first child arrives, CumulativeEffort switches from returning Effort to
            // returning the children's sum, so the change is announced with Effort as the old
            // value.
            if (e.Action == NotifyCollectionChangedAction.Add && ChildActivities.Count == 1)
            {
                OnPropertyChanged(nameof(CumulativeEffort), Effort);
            }
        }

        private void _childActivities_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ActivitiesCollection.StartTime)
                || e.PropertyName == nameof(ActivitiesCollection.EndTime) || e.PropertyName == nameof(ActivitiesCollection.PreferredStartTime))
            {
                // Child time changes are handed to DelayUpdateUtil with a null tag, and only when
                // summary times are calculated automatically.
                if (Model.AutoCalculateSummaryTaskTimes)
                {
                    DelayUpdateUtil.TryDelayedUpdate(this, null);
                }
            }
            else if (e.PropertyName == nameof(ActivitiesCollection.ProgressPercent))
            {
                // Progress is copied from the children's value; it still has to lie between 0 and
                // 100.
                Progress = ChildActivities.ProgressPercent;
            }
            else if (e.PropertyName == nameof(ActivitiesCollection.CumulativeEffort))
            {
                // The private setter announces the change only when the sum actually differs.
                CumulativeEffort = ChildActivities.CumulativeEffort;
            }
        }

        #region Implement IPlanActivity

        /// <summary>
        /// Free-form bag of named values, created empty in the constructor.
        /// </summary>
        public IDictionary<string, object> Properties { get; }

        /// <summary>
        /// Unique identifier of the activity.
        /// </summary>
        public virtual int Id
        {
            // A project activity always reads as 0 and ignores writes.
            get { return IsProjectActivity ? 0 : _id; }
            set
            {
                if (_id == value || IsProjectActivity)
                {
                    return;
                }
                _id = value;
                OnPropertyChanged(nameof(Id));
                // The successors' predecessor strings contain this id, so each of them is
                // rewritten.
                UpdateGanttDependencies();
            }
        }

        /// <summary>
        /// The indentation level of this activity
        /// </summary>
        public virtual int IndentLevel
        {
            get
            {
                // Counts ancestors: a root is 0, its child 1, a grandchild 2.
                return (Parent?.IndentLevel ?? -1) + 1;
            }
        }

        /// <summary>
        /// List of ResourceAssignments.
        /// </summary>
        public ResourceAssignmentCollection Assignments => _assignments;

        /// <summary>
        /// List of resources assigned to this activity.
        /// </summary>
        public IList Resources => Assignments;

        /// <summary>
        /// The manually entered sort order value for the activity.
        /// </summary>
        public int SortOrder => IsProjectActivity ? 0 : _sortOrder;

        // it's a crutch, and we should avoid them
        public void SetSortOrderHardly(int newSortOrder)
        {
            // Writes the field only: no notification and no Id update, unlike UpdateSortOrder.
            _sortOrder = newSortOrder;
        }

        /// <summary>
        /// Numbers the subtree depth-first, parent before children, advancing the shared counter.
        /// Example: with the counter at 1, a parent gets 1, its first child 2, that child's child
        /// 3, its second child 4, and the counter ends at 5.
        /// </summary>
        public void UpdateSortOrder(ref int newSortOrder)
        {
            try
            {
                // Pushes to the undo/redo stack are suppressed during renumbering; the finally
                // block turns them back on even if an exception is thrown.
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;

                if (!IsProjectActivity)
                {
                    // A project activity consumes no number, but its children are still numbered.
                    _sortOrder = newSortOrder++;

                    OnPropertyChanged(nameof(SortOrder));
                }

                // Outside model building, the id follows the new sort order. A zero order leaves
                // the id unchanged, and the Id setter ignores project activities.
                if (!DataBoundPlanGantt.IsBuildingModel && SortOrder > 0)
                {
                    Id = SortOrder;
                }

                if (!IsSummary)
                {
                    return;
                }

                // Children that are not BasePlanActivity are skipped and consume no number.
                foreach (var child in ChildActivities)
                {
                    (child as BasePlanActivity)?.UpdateSortOrder(ref newSortOrder);
                }
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }

        /// <summary>
        /// Work Breakdown Structure (WBS) ID.
        /// </summary>
        public string Wbsid
        {
            get
            {
                // Example: after Wbsid is set to "1.2.a" the getter returns "1.2.a"; after it is
                // set to null or "" the getter returns the default id.
                return IsAutoWbsid ? _defWbsId : _wbsId;
            }
            set
            {
                // The mode is switched before the equality test, so writing an empty value flips
                // back to automatic even when the stored manual id is already empty.
                IsAutoWbsid = string.IsNullOrEmpty(value);
                if (_wbsId == value)
                {
                    return;
                }
                _wbsId = value;
                OnPropertyChanged(nameof(Wbsid));
            }
        }

        /// <summary>
        /// Default Work Breakdown Structure (WBS) ID.
        /// </summary>
        public string DefaultWbsid
        {
            get { return _defWbsId; }
            set
            {
                if (_defWbsId == value)
                {
                    return;
                }
                _defWbsId = value;
                OnPropertyChanged(nameof(DefaultWbsid));
                // In automatic mode Wbsid reads this field, so its change is announced too.
                if (IsAutoWbsid)
                {
                    OnPropertyChanged(nameof(Wbsid));
                }
            }
        }

        /// <summary>
        /// Flag determining whether WBS id is automatically assigned one or set by user.
        /// </summary>
        public bool IsAutoWbsid
        {
            get { return _isAutoWbsid; }
            internal set
            {
                if (_isAutoWbsid == value)
                {
                    return;
                }
                _isAutoWbsid = value;
                OnPropertyChanged(nameof(IsAutoWbsid));
            }
        }

        /// <summary>
        /// The 'predecessor:dependency type+lag' string. This makes up of a string of id's of activities with respect to the predecessors, command with their dependency and lag config,
        /// all of these are separated with a comma.
        /// </summary>
        public string PredecessorIndexString
        {
            get
            {
                return _predecssorIndexString;
            }
            set
            {
                if (_predecssorIndexString == value)
                {
                    return;
                }
                _predecssorIndexString = value;
                // The model's dependencies are rebuilt before the text is announced. The rebuild
                // writes the validated text back through this setter, so a token the model
                // rejects, or whose id model[] does not resolve, is dropped after one extra pass.
                UpdateActivityDependencies();
                OnPropertyChanged(nameof(PredecessorIndexString));
            }
        }

        /// <summary>
        /// Task Name;
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                {
                    return;
                }
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Task Details
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value)
                {
                    return;
                }
                _description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public DateTime ProgressEnd
        {
            get
            {
                DateTime start = Start;
                // The extremes of DateTime are returned as they are, and no calendar arithmetic is
                // done on them.
                if (start == DateTime.MaxValue || start == DateTime.MinValue)
                {
                    return start;
                }

                // Progress of zero, or a negative stored value, puts the progress end at the
                // start.
                if (Progress <= 0)
                {
                    return start;
                }

                TimeSpan effort = GetWorkingHoursTimeSpan();
                // Example: 25% progress on 16 working hours is 240 completed minutes, laid out
                // from Start on the activity's calendar, or on the model's calendar when the
                // activity has none.
                var completed = TimeSpan.FromMinutes((Progress / 100) * effort.TotalMinutes);
                return BaseGanttModel.ComputeEndTime(start, completed, Schedule ?? Model.WorkTimeSchedule);
            }
        }

        public TimeSpan GetWorkingHoursTimeSpan()
        {
            // An activity whose start is not before its end has no working time.
            if (Start >= End)
            {
                return TimeSpan.Zero;
            }

            var effort = Effort;
            WorkTimeSchedule calendar = Schedule ?? Model.WorkTimeSchedule;
            // With at least one assignment and a calendar, the working time between Start and End
            // replaces the stored effort. Otherwise the stored effort is returned.
            if (Assignments.Count > 0 && calendar != null)
            {
                effort = calendar.GetEffort(Start, End);
            }
            return effort;
        }

        #region Tree Specific Methods & Properties

        /// <summary>
        /// Collection of child activities.
        /// </summary>
        public ActivitiesCollection ChildActivities => _childActivities;

        /// <summary>
        /// Enumeration of all visible child activities. This is used in Gantt and Grid.
        /// </summary>
        public IEnumerable Children
        {
            get
            {
                // Null only after Dispose.
                if (ChildActivities == null)
                {
                    return null;
                }

                var res = ChildActivities.VisibleCollection;
                return res;
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Both of these flags work more for properties, then for collections. Have seen that there is a crash if we change collection.
        /// </summary>
        public bool IgnoreSelfUpdates { get; set; }

        public bool IgnoreBdUpdates { get; set; }

        /// <summary>
        /// Raised when the collection of child activities has changed.
        /// </summary>
        public event NotifyCollectionChangedEventHandler ChildCollectionChanged;

        /// <summary>
        /// Raises the ChildCollectionChanged event.
        /// </summary>
        protected void OnChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // The sender is passed through, so relayed events keep the sender chosen by the relay
            // handlers.
            ChildCollectionChanged?.Invoke(sender, args);
        }


        /// <summary>
        /// Raised when a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            // First calls the typed callback for the property, then always falls through to the
            // two-argument overload with a null old value.
            switch (name)
            {
                // Times is expanded into five full notifications. Each of them comes back to Times
                // only through the two-argument overload, which does not return here, so the chain
                // ends.
                case nameof(Times):
                    OnPropertyChanged("Start");
                    OnPropertyChanged("End");
                    OnPropertyChanged("Effort");
                    OnPropertyChanged("Duration");
                    OnPropertyChanged("Assignments");
                    break;
                case nameof(Id):
                    OnIdChanged?.Invoke(Id);
                    break;
                case nameof(IndentLevel):
                    OnIndentLevelChanged?.Invoke(IndentLevel);
                    break;
                case nameof(Title):
                    OnTitleChanged?.Invoke(Title);
                    break;
                // A sort order change is also reported to the indent callback.
                case nameof(SortOrder):
                    OnSortOrderChanged?.Invoke(SortOrder);
                    OnIndentLevelChanged?.Invoke(IndentLevel);
                    break;
                case nameof(Start):
                    OnStartChanged?.Invoke(Start);
                    break;
                case nameof(PreferredStart):
                    OnPreferredStartChanged?.Invoke(PreferredStart);
                    break;
                case nameof(Duration):
                    OnDurationChanged?.Invoke(Duration);
                    break;
                case nameof(Effort):
                    OnEffortChanged?.Invoke(Effort);
                    break;
                case nameof(End):
                    OnEndChanged?.Invoke(End);
                    break;
                case nameof(PredecessorIndexString):
                    OnPredecessorsChanged?.Invoke(PredecessorIndexString);
                    break;
                case nameof(Progress):
                    OnProgressChanged?.Invoke(Progress);
                    break;
                case nameof(Schedule):
                    OnSheduleChanged?.Invoke(Schedule);
                    break;
                case nameof(Description):
                    OnDescriptionChanged?.Invoke(Description);
                    break;
                // The assignments callback receives the collection's text form rather than the
                // collection itself.
                case nameof(Assignments):
                    OnAssignedChanged?.Invoke(Assignments.AsText);
                    break;
                case nameof(Wbsid):
                    OnWbsChanged?.Invoke(Wbsid);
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

            OnPropertyChanged(name, null);
        }

        protected virtual void OnPropertyChanged(string name, object oldValue)
        {
            // Every time-related name, IsMilestone included, clears the cached end and re-checks
            // the milestone flag before listeners run. A listener reading End therefore gets a
            // fresh value unless the end is blocked.
            if (name == nameof(End)
                || name == nameof(Start)
                || name == nameof(Effort)
                || name == nameof(Duration)
                || name == nameof(Assignments)
                || name == nameof(IsMilestone))
            {
                // The IsMilestone case ends: UpdateIsMileStone writes IsMilestone, and that setter
                // returns at once when the value is already the same.
                OnTimesChanged();
                OnPropertyChanged(nameof(Times), oldValue);
            }

            // A change of assignments alters the computed end, so End is announced in full as
            // well.
            if (name == nameof(Assignments))
            {
                OnPropertyChanged(nameof(End));
            }

            // PropertyChanged receives PropertyChangedWithOldValueEventArgs, so handlers can read
            // the old value when one was passed.
            PropertyChanged?.Invoke(this, new PropertyChangedWithOldValueEventArgs(name, oldValue));

            // Recording comes after the event has gone out to listeners.
            RecordLatestPropertyChange(name);
        }

        #region Undo/Redo

        /// <summary>
        /// Records the latest property changes for undo/redo usage.
        /// </summary>
        /// <param name="propName"></param>
        private void RecordLatestPropertyChange(string propName)
        {
            // Aggregate and view-only names are never recorded. When recording is on, the model
            // must be a BasePlanGantt, since the direct cast below throws otherwise. Each property
            // name is added once per list.
            if (!Model.RecordLatestPropertyChanges
                || propName == nameof(Times)
                || propName == nameof(IsVisible)
                || propName == nameof(IsExpanded))
            {
                return;
            }

            ((BasePlanGantt) Model).OnBeforeRecordingPropChange(this);
            if (!LatestPropertyChanges.Contains(propName))
            {
                LatestPropertyChanges.Add(propName);
            }
        }

        public LatestPropertyChangesList LatestPropertyChanges { get; }

        #endregion

        #region Implement methods & properties related to dependency

        public virtual void OnAddedPredecessorDependency(IPlanActivityDependency dependency)
        {
            // Dependencies whose target is another activity are ignored here.
            if (dependency.ToActivity != this)
            {
                return;
            }

            // Subscribing means any later change on the dependency, such as its lag or type,
            // rebuilds the predecessor string.
            dependency.PropertyChanged += _dependency_PropertyChanged;
            UpdatePredecessorString();
        }

        public virtual void OnRemovedPredecessorDependency(IPlanActivityDependency dependency)
        {
            // No target check is needed: in C#, removing a handler that was never added does
            // nothing.
            dependency.PropertyChanged -= _dependency_PropertyChanged;
            UpdatePredecessorString();
        }

        private void _dependency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdatePredecessorString();
        }

        internal void UpdatePredecessorString()
        {
            if (ProcessingPredString)
            {
                return;
            }

            // The text is built from the model's current predecessors of this activity, in the
            // model's lag units.
            var predText = DataBoundPlanGantt.ConstructPredecessorString(
                Model.Dependencies.GetPredecessors(this), Model.LagStringUnitsInHours);

            // The local list is cleared and filled again from the same predecessor set, so it
            // matches the text.
            _dependencies.Clear();

            foreach (var dep in Model.Dependencies.GetPredecessors(this))
            {
                AddDependency(dep);
            }

            // The field is written directly, not through the setter, so the text is not parsed
            // again and the dependencies are not rebuilt.
            _predecssorIndexString = predText;
            OnPropertyChanged(nameof(PredecessorIndexString));
        }

        #endregion


        /// <summary>
        /// Shifts the activity, or its child activities, forward to start at or after the given DateTime.
        /// </summary>
        /// <param name="startTime">Minimum DateTime for start of the activity</param>       
        public void ShiftForwardTo(DateTime startTime)
        {
            // A summary with automatic times shifts only its children; its own times then follow
            // from them.
            if (ChildActivities != null && ChildActivities.Any() && Model.AutoCalculateSummaryTaskTimes)
            {
                foreach (var ch in ChildActivities)
                {
                    ch.ShiftForwardTo(startTime);
                }
            }
            else
            {
                // A leaf that already starts at or after the given time is not moved.
                if (Start >= startTime)
                {
                    return;
                }

                // The calendar comes from the first assigned resource. A data-bound activity
                // without one falls back to its data source's Calendare schedule, resolved
                // dynamically at run time.
                dynamic schedule = Assignments.FirstOrDefault()?.Resource.Schedule;
                if (schedule is null && this is DataBoundPlanActivity boundActivity)
                {
                    schedule = ((dynamic) boundActivity.DataSource)?.Calendare?.Schedule;
                }

                // The model turns the requested time into a valid start, and the
                // ConstraintedChartStart setter then clamps it into MinStart to MaxStart, which
                // also sets PreferredStart.
                ConstraintedChartStart = Model.ConvertToValidStartTime(startTime, TimeSpan.Zero, Effort, schedule);
            }
        }

        /// <summary>
        /// Returns a string representation of the activity
        /// </summary>
        public override string ToString()
        {
            return $"{Title}; {Start.ToShortDateString()}/{Effort.TotalHours}hrs; ChildCount: {ChildActivities.Count} ";
        }

        private bool _isReadOnly;

        /// <summary>
        /// Determines whether the activity can be changed or not.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value)
                {
                    return;
                }
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        private bool _isStartTimeBlockedForCorrection;

        /// <summary>
        /// Determines whether is able to change the start time or not.
        /// </summary>
        public bool IsStartTimeBlockedForCorrection
        {
            get
            {
                return _isStartTimeBlockedForCorrection;
            }
            set
            {
                if (_isStartTimeBlockedForCorrection == value)
                {
                    return;
                }
                _isStartTimeBlockedForCorrection = value;
                // Unblocking the start of a summary makes the children recalculate its times at
                // once.
                if (!_isStartTimeBlockedForCorrection && IsSummary)
                {
                    ChildActivities.RecalculateTimes();
                }
                OnPropertyChanged(nameof(IsStartTimeBlockedForCorrection));
            }
        }

        private bool _isEndTimeBlockedForCorrection;

        /// <summary>
        /// Determines whether is able to change the end time or not.
        /// </summary>
        public bool IsEndTimeBlockedForCorrection
        {
            get { return _isEndTimeBlockedForCorrection; }
            set
            {
                if (_isEndTimeBlockedForCorrection == value)
                {
                    return;
                }
                _isEndTimeBlockedForCorrection = value;
                // Unblocking the end of a summary likewise makes the children recalculate.
                if (!_isEndTimeBlockedForCorrection && IsSummary)
                {
                    ChildActivities.RecalculateTimes();
                }
                OnPropertyChanged(nameof(IsEndTimeBlockedForCorrection));
            }
        }

        public DateTime CalcMinStart(bool predcessorsById)
        {
            // A blocked start is its own minimum.
            if (IsStartTimeBlockedForCorrection)
            {
                return Start;
            }

            // MinValue means no lower bound; it is returned when there are neither predecessors
            // nor a parent.
            DateTime newStart = DateTime.MinValue;

            WorkTimeSchedule schedule = Model.WorkTimeSchedule;
            // Lags are laid out on this activity's own plotting calendar, not on the
            // predecessor's.
            WorkTimeSchedule wtSchedule = GetScheduleToPlotWith(schedule);

            var preds = predcessorsById
                ? Model.Dependencies.GetPredecessors(Id)
                : Model.Dependencies.GetPredecessors(this);

            foreach (IPlanActivityDependency dependency in preds)
            {
                switch (dependency.Type)
                {
                    // Finish-start: this activity may begin once the predecessor has ended, plus
                    // the lag.
                    case DependencyType.FinishStart:
                    {
                        var dependentStart = TimeComputingUtils.AddLagToStartTime(dependency.FromActivity.End, dependency.Lag,
                            wtSchedule);
                        if (dependentStart > newStart)
                        {
                            newStart = dependentStart;
                        }
                        break;
                    }
                    // Start-start: this activity may begin once the predecessor has started, plus
                    // the lag. Finish-finish and start-finish bind the end and are handled in
                    // CalcMinEnd.
                    case DependencyType.StartStart:
                    {
                        var dependentStart = TimeComputingUtils.AddLagToStartTime(dependency.FromActivity.Start, dependency.Lag,
                            wtSchedule);
                        if (dependentStart > newStart)
                        {
                            newStart = dependentStart;
                        }
                        break;
                    }
                }
            }
            // The parent's minimum start, found by reference rather than by id, also applies.
            // Example: predecessors allow Tue 08:00 and the parent Wed 08:00, so the result is Wed
            // 08:00.
            var parentStart = Parent?.CalcMinStart(false) ?? DateTime.MinValue;
            if (parentStart > newStart)
            {
                newStart = parentStart;
            }

            return newStart;
        }

        public DateTime CalcMaxStart(bool successorsById, bool calcWithoutChildren = false, bool calcWithoutParents = false)
        {
            // The wrapper resets every memo mark in the model after the walk, so the next query
            // starts fresh.
            var result = CalcMaxStartInternal(successorsById, false, false);

            Model.ResetAllMaxTimeCacheCalculatedMarks();

            return result;
        }

        private DateTime CalcMaxStartInternal(bool successorsById, bool calcWithoutChildren = false, bool calcWithoutParents = false)
        {
            // Returns the latest allowed start: successors, children and parent can each lower it
            // from DateTime.MaxValue.
            if (IsStartTimeBlockedForCorrection)
            {
                return Start;
            }

            // Memo for this walk: a value already computed is reused until the model resets the
            // marks.
            if (IsMaxStartCalculated)
            {
                return MaxStart;
            }

            var newStart = DateTime.MaxValue;
            var schedule = Model.WorkTimeSchedule;
            var succs = successorsById ? Model.Dependencies.GetSuccessors(Id) : Model.Dependencies.GetSuccessors(this);

            foreach (var dependency in succs)
            {
                var plannedSucc = dependency.ToActivity as BasePlanActivity;

                if (plannedSucc != null)
                {
                    var succSchedule = plannedSucc.GetScheduleToPlotWith(schedule);
                    switch (dependency.Type)
                    {
                        // Start-start: the successor's latest start, minus the lag, bounds this
                        // activity's start.
                        case DependencyType.StartStart:
                        {
                            DateTime succSummaryStart;
                            // A successor that cannot move is held to its current start.
                            if (plannedSucc.IsReadOnly || plannedSucc.IsStartTimeBlockedForCorrection ||
                                plannedSucc.IsEndTimeBlockedForCorrection)
                            {
                                succSummaryStart = plannedSucc.Start;
                            }
                            else
                            {
                                var maxSuccStart = plannedSucc.CalcMaxStartInternal(false, false, calcWithoutParents);
                                succSummaryStart = maxSuccStart;

                                // The successor's latest end also limits its start: ending at that
                                // time with its duration may require an earlier start than its own
                                // latest start.
                                var maxSuccEnd = plannedSucc.CalcMaxEnd(false, calcWithoutParents);
                                if (maxSuccEnd != DateTime.MaxValue)
                                {
                                    var succStart = plannedSucc.CalcStart(maxSuccEnd);
                                    if (succStart < succSummaryStart)
                                    {
                                        succSummaryStart = succStart;
                                    }
                                }
                            }

                            // A successor without an upper bound contributes nothing.
                            if (succSummaryStart == DateTime.MaxValue)
                            {
                                continue;
                            }

                            // Example: the successor may start no later than Thu 08:00 with a lag
                            // of 8 working hours, so this activity may start no later than that
                            // time moved back 8 working hours on the successor's calendar.
                            var baseStart = TimeComputingUtils.AddLagToStartTime(succSummaryStart, -dependency.Lag,
                                succSchedule);
                            if (baseStart < newStart)
                            {
                                newStart = baseStart;
                            }

                            break;
                        }
                        // Start-finish: the successor's latest end, minus the lag, bounds this
                        // activity's start.
                        case DependencyType.StartFinish:
                        {
                            DateTime succSummaryEnd;
                            if (plannedSucc.IsReadOnly || plannedSucc.IsStartTimeBlockedForCorrection ||
                                plannedSucc.IsEndTimeBlockedForCorrection)
                            {
                                succSummaryEnd = plannedSucc.End;
                            }
                            else if (plannedSucc.IsSummary)
                            {
                                succSummaryEnd = plannedSucc.End;
                            }
                            else
                            {
                                // A leaf successor's latest end is further limited by the end that
                                // follows from its latest start. A summary successor uses its
                                // current end.
                                var maxSuccEnd = plannedSucc.CalcMaxEndInternal(false, calcWithoutParents);
                                succSummaryEnd = maxSuccEnd;

                                var maxSuccStart = plannedSucc.CalcMaxStartInternal(false, false, calcWithoutParents);
                                if (maxSuccStart != DateTime.MaxValue)
                                {
                                    var succEnd = plannedSucc.CalcEnd(maxSuccStart);
                                    if (succEnd < succSummaryEnd)
                                    {
                                        succSummaryEnd = succEnd;
                                    }
                                }
                            }

                            if (succSummaryEnd == DateTime.MaxValue)
                            {
                                continue;
                            }

                            var baseStart = TimeComputingUtils.AddLagToStartTime(succSummaryEnd, -dependency.Lag,
                                succSchedule);
                            if (baseStart < newStart)
                            {
                                newStart = baseStart;
                            }

                            break;
                        }
                    }
                }
            }

            // A summary may start no later than the earliest latest start of its children,
            // counting the start each child needs to meet its own latest end. The children are
            // walked without their parents, so the walk does not come back here.
            if (IsSummary && !calcWithoutChildren)
            {
                var vmin = DateTime.MaxValue;
                foreach (BasePlanActivity child in ChildActivities)
                {
                    var childMax = child.CalcMaxStartInternal(false, false, true);
                    if (vmin > childMax)
                    {
                        vmin = childMax;
                    }
                    var childEnd = child.CalcMaxEndInternal(false, true);
                    if (childEnd != DateTime.MaxValue)
                    {
                        childMax = child.CalcStart(childEnd);
                        if (vmin > childMax)
                        {
                            vmin = childMax;
                        }
                    }
                }

                if (newStart > vmin)
                {
                    newStart = vmin;
                }
            }

            // When the parent's start is not blocked, the parent's latest start, computed without
            // its children, is the next candidate.
            if (Parent != null && !Parent.IsStartTimeBlockedForCorrection && !calcWithoutParents)
            {
                DateTime limit = DateTime.MaxValue;
                var siblings = Parent.Children as ObservableCollection<IPlanActivity> ??
                               new ObservableCollection<IPlanActivity>();
                if (siblings.Count > 1)
                {
                    // limit is the earliest start among the other siblings, found by id. With one
                    // sibling or none it stays MaxValue.
                    limit = siblings.Where(child => child.Id != Id).Min(child => child.Start);
                }

                // The parent's bound replaces the result only when it is earlier than both the
                // siblings' earliest start and the bound found so far.
                var parentMax = ((BasePlanActivity)Parent).CalcMaxStartInternal(false, true);
                if (parentMax < limit && parentMax < newStart)
                {
                    newStart = parentMax;
                }
            }

            // The result is stored as MaxStart, and the mark tells later visits in the same walk
            // to reuse it.
            IsMaxStartCalculated = true;
            MaxStart = newStart;

            return newStart;
        }

        public DateTime CalcMinEnd(bool predcessorsById, bool calcWithoutChildren = false)
        {
            // A blocked end is its own minimum.
            if (IsEndTimeBlockedForCorrection)
            {
                return End;
            }

            // Returns the earliest allowed end, starting from DateTime.MinValue, which means no
            // lower bound.
            var newEnd = DateTime.MinValue;
            var schedule = Model.WorkTimeSchedule;
            var wtSchedule = GetScheduleToPlotWith(schedule);

            var preds = predcessorsById
                ? Model.Dependencies.GetPredecessors(Id)
                : Model.Dependencies.GetPredecessors(this);

            foreach (IPlanActivityDependency dependency in preds)
            {
                switch (dependency.Type)
                {
                    // Finish-finish: this activity may end no earlier than the predecessor's end
                    // plus the lag.
                    case DependencyType.FinishFinish:
                    {
                        var dependentEnd = TimeComputingUtils.AddLagToStartTime(dependency.FromActivity.End, dependency.Lag,
                            wtSchedule);
                        if (dependentEnd > newEnd)
                        {
                            newEnd = dependentEnd;
                        }

                        break;
                    }
                    // Start-finish: this activity may end no earlier than the predecessor's start
                    // plus the lag.
                    case DependencyType.StartFinish:
                    {
                        var dependentEnd = TimeComputingUtils.AddLagToStartTime(dependency.FromActivity.Start, dependency.Lag,
                            wtSchedule);
                        if (dependentEnd > newEnd)
                        {
                            newEnd = dependentEnd;
                        }

                        break;
                    }
                }
            }

            // A summary cannot end before the latest minimum end of its children.
            if (IsSummary && !calcWithoutChildren)
            {
                var summaryMinEnd = ChildActivities.Max(child => child.CalcMinEnd(false, false));
                if (newEnd < summaryMinEnd)
                {
                    newEnd = summaryMinEnd;
                }
            }

            // When the parent's end is not blocked, the parent's minimum end, computed without its
            // children, is compared with the latest end of the other siblings. The parent's value
            // becomes the result when it is later.
            if (Parent != null && !((ITimeBlockedForCorrection)Parent).IsEndTimeBlockedForCorrection)
            {
                DateTime limitEnd = DateTime.MinValue;
                var siblings = Parent.Children as ObservableCollection<IPlanActivity> ??
                               new ObservableCollection<IPlanActivity>();
                if (siblings.Count > 1)
                {
                    limitEnd = siblings.Where(child => child.Id != Id).Max(child => child.End);
                }

                var parentMinEnd = Parent.CalcMinEnd(false, true);

                if (parentMinEnd > limitEnd)
                {
                    newEnd = parentMinEnd;
                }
            }

            return newEnd;
        }

        public DateTime CalcMaxEnd(bool successorsById, bool calcWithoutParents = false)
        {
            var result = CalcMaxEndInternal(successorsById, false);

            // Like CalcMaxStart, the wrapper clears all memo marks in the model once the walk is
            // finished.
            Model.ResetAllMaxTimeCacheCalculatedMarks();

            return result;
        }

        private DateTime CalcMaxEndInternal(bool successorsById, bool calcWithoutParents = false)
        {
            if (IsEndTimeBlockedForCorrection)
            {
                return End;
            }
            // Memo for this walk, shared with the start walk so that each activity is computed
            // once.
            if (IsMaxEndCalculated)
            {
                return MaxEnd;
            }

            var newEnd = DateTime.MaxValue;
            var schedule = Model.WorkTimeSchedule;

            var succs = successorsById ? Model.Dependencies.GetSuccessors(Id) : Model.Dependencies.GetSuccessors(this);

            foreach (var dependency in succs)
            {
                var plannedSucc = dependency.ToActivity as BasePlanActivity;

                if (plannedSucc != null)
                {
                    var succSchedule = plannedSucc.GetScheduleToPlotWith(schedule);
                    switch (dependency.Type)
                    {
                        // Finish-start: the successor's latest start, minus the lag, bounds this
                        // activity's end.
                        case DependencyType.FinishStart:
                        {
                            DateTime succSummaryStart;
                            if (plannedSucc.IsReadOnly || plannedSucc.IsStartTimeBlockedForCorrection ||
                                plannedSucc.IsEndTimeBlockedForCorrection)
                            {
                                succSummaryStart = plannedSucc.Start;
                            }
                            else
                            {
                                var maxSuccStart = plannedSucc.CalcMaxStartInternal(false, false, calcWithoutParents);
                                succSummaryStart = maxSuccStart;

                                var maxSuccEnd = plannedSucc.CalcMaxEndInternal(false, calcWithoutParents);
                                if (maxSuccEnd != DateTime.MaxValue)
                                {
                                    var succStart = plannedSucc.CalcStart(maxSuccEnd);
                                    if (succStart < succSummaryStart)
                                    {
                                        succSummaryStart = succStart;
                                    }
                                }
                            }

                            if (succSummaryStart == DateTime.MaxValue)
                            {
                                continue;
                            }

                            var baseEnd = TimeComputingUtils.AddLagToStartTime(succSummaryStart, -dependency.Lag,
                                succSchedule);

                            if (baseEnd < newEnd)
                            {
                                newEnd = baseEnd;
                            }

                            break;
                        }
                        // Finish-finish: the successor's latest end, minus the lag, bounds this
                        // activity's end. A frozen or summary successor contributes its current
                        // end.
                        case DependencyType.FinishFinish:
                        {
                            DateTime succSummaryEnd;
                            if (plannedSucc.IsReadOnly || plannedSucc.IsStartTimeBlockedForCorrection ||
                                plannedSucc.IsEndTimeBlockedForCorrection)
                            {
                                succSummaryEnd = plannedSucc.End;
                            }
                            else if (plannedSucc.IsSummary)
                            {
                                succSummaryEnd = plannedSucc.End;
                            }
                            else
                            {
                                var maxSuccEnd = plannedSucc.CalcMaxEndInternal(false, calcWithoutParents);
                                succSummaryEnd = maxSuccEnd;

                                var maxSuccStart = plannedSucc.CalcMaxStartInternal(false, false, false);
                                if (maxSuccStart != DateTime.MaxValue)
                                {
                                    var succEnd = plannedSucc.CalcEnd(maxSuccStart);
                                    if (succEnd < succSummaryEnd)
                                    {
                                        succSummaryEnd = succEnd;
                                    }
                                }
                            }

                            if (succSummaryEnd == DateTime.MaxValue)
                            {
                                continue;
                            }


                            var baseEnd = TimeComputingUtils.AddLagToStartTime(succSummaryEnd, -dependency.Lag,
                                succSchedule);
                            if (baseEnd < newEnd)
                            {
                                newEnd = baseEnd;
                            }

                            break;
                        }
                    }
                }
            }

            // The parent's latest end caps the result unless the walk was asked to skip parents.
            if (Parent != null && !calcWithoutParents)
            {
                var parentMax = ((BasePlanActivity)Parent).CalcMaxEndInternal(false);
                if (parentMax < newEnd)
                {
                    newEnd = parentMax;
                }
            }

            // The result is stored as MaxEnd and marked as computed for the rest of this walk.
            IsMaxEndCalculated = true;
            MaxEnd = newEnd;

            return newEnd;
        }

        public DateTime CalcStart(DateTime endTime)
        {
            // Uses the current Duration; the private overload accepts another duration.
            return CalcStart(endTime, Duration);
        }

        private DateTime CalcStart(DateTime endTime, TimeSpan duration)
        {
            // Both directions use this activity's plotting calendar, so a single-resource leaf is
            // laid out on the resource's working time.
            var schedule = GetScheduleToPlotWith(Model.WorkTimeSchedule);
            return BaseGanttModel.ComputeStartTime(endTime, duration, schedule);
        }

        public DateTime CalcEnd(DateTime startTime)
        {
            return CalcEnd(startTime, Duration);
        }

        private DateTime CalcEnd(DateTime startTime, TimeSpan duration)
        {
            var schedule = GetScheduleToPlotWith(Model.WorkTimeSchedule);
            return BaseGanttModel.ComputeEndTime(startTime, duration, schedule);
        }

        public TimeSpan CalcDuration(DateTime start, DateTime end)
        {
            // A start at or after the end gives zero. RecalcTimeConstraints relies on this when
            // the latest start falls after the earliest end.
            if (start >= end)
            {
                return TimeSpan.Zero;
            }

            // An open bound on either side means the duration is unbounded, reported as
            // TimeSpan.MaxValue.
            if (start == DateTime.MinValue || end == DateTime.MaxValue)
            {
                return TimeSpan.MaxValue;
            }

            var schedule = Model.WorkTimeSchedule;
            var wtSchedule = GetScheduleToPlotWith(schedule);

            // Example: Mon 08:00 to Mon 12:00 with no calendar gives 4 hours; with a calendar,
            // only the working time in that span counts.
            return wtSchedule == null ? end - start : wtSchedule.GetEffort(start, end);
        }

        /// <summary>
        /// Bounds filled by RecalcTimeConstraints and reset by ResetTimeConstraints. The
        /// Constrainted* setters and the Duration setter clamp edits with them.
        /// </summary>
        public DateTime MinStart { get; private set; }

        public DateTime MaxStart { get; private set; }

        public DateTime MinEnd { get; private set; }

        public DateTime MaxEnd { get; private set; }

        public TimeSpan MinDuration { get; private set; }

        public TimeSpan MaxDuration { get; private set; }

        public TimeSpan MinEffort
        {
            get
            {
                // Zero and MaxValue are sentinels (no minimum, no maximum) and are passed through
                // unconverted.
                return MinDuration == TimeSpan.Zero || MinDuration == TimeSpan.MaxValue
                    ? MinDuration
                    : Model.ConvertDurationToEffort(MinDuration, this);
            }
        }

        public TimeSpan MaxEffort
        {
            get
            {
                return MaxDuration == TimeSpan.Zero || MaxDuration == TimeSpan.MaxValue
                    ? MaxDuration
                    : Model.ConvertDurationToEffort(MaxDuration, this);
            }
        }

        /// <summary>
        /// Memo marks for the max-start and max-end walks. The walks set them, and the model clears
        /// them after each top-level query.
        /// </summary>
        public bool IsMaxStartCalculated { get; set; }

        public bool IsMaxEndCalculated { get; set; }

        public void RecalcTimeConstraints(bool dependenciesById)
        {
            // The marks are cleared first, so earlier results are not reused.
            IsMaxEndCalculated = false;
            IsMaxStartCalculated = false;
            // The order matters: the duration bounds below are derived from the four time bounds.
            MinStart = CalcMinStart(dependenciesById);
            MaxStart = CalcMaxStart(dependenciesById);
            MinEnd = CalcMinEnd(dependenciesById);
            MaxEnd = CalcMaxEnd(dependenciesById);

            // The shortest duration runs from the latest start to the earliest end, the longest
            // from the earliest start to the latest end. Example: MinStart Mon 08:00, MaxStart Wed
            // 08:00, MinEnd Tue 17:00, MaxEnd Fri 17:00 gives MinDuration zero, since Wed precedes
            // Tue 17:00 is false, and MaxDuration the span Mon 08:00 to Fri 17:00.
            MinDuration = CalcDuration(MaxStart, MinEnd);
            MaxDuration = CalcDuration(MinStart, MaxEnd);
        }

        public void ResetTimeConstraints()
        {
            // Widest possible bounds: no limit on either time and any duration.
            MinStart = DateTime.MinValue;
            MaxStart = DateTime.MaxValue;
            MinEnd = DateTime.MinValue;
            MaxEnd = DateTime.MaxValue;
            MinDuration = TimeSpan.Zero;
            MaxDuration = TimeSpan.MaxValue;
        }

        public DateTime ConstraintedStart
        {
            get { return Start; }
            set
            {
                // Only the date is compared, so a value on the same day as the current start, such
                // as midnight of that day, is ignored.
                if (Start.Date == value)
                {
                    return;
                }

                var schedule = GetScheduleToPlotWith(Model.WorkTimeSchedule);
                // The lower bound is MinStart, raised to the start that ends exactly at MinEnd
                // with the current duration.
                var constrainedStart = MinStart;
                if (MinEnd != DateTime.MinValue)
                {
                    var start = BaseGanttModel.ComputeStartTime(MinEnd, Duration, schedule);
                    constrainedStart = TimeComputingUtils.GetMax(start, constrainedStart);
                }

                // The upper bound is MaxStart, lowered to the start that ends exactly at MaxEnd.
                var maxStart = MaxStart;
                if (MaxEnd != DateTime.MaxValue)
                {
                    var end = BaseGanttModel.ComputeStartTime(MaxEnd, Duration, schedule);
                    maxStart = TimeComputingUtils.GetMin(end, maxStart);
                }

                // Clamped up to the lower bound first and down to the upper bound last, so the
                // upper bound wins when the two cross.
                var preconstrainedStart = TimeComputingUtils.GetMax(value, constrainedStart);
                preconstrainedStart = TimeComputingUtils.GetMin(preconstrainedStart, maxStart);
                // Preferred and actual start both receive the clamped value; Start still runs
                // through dependency and model validation.
                PreferredStart = preconstrainedStart;
                Start = preconstrainedStart;
            }
        }

        public DateTime ConstraintedChartStart
        {
            get { return Start; }
            set
            {
                // Same clamping as ConstraintedStart, but the full date and time is compared, so
                // moves within the same day are applied.
                if (Start == value)
                {
                    return;
                }

                var schedule = GetScheduleToPlotWith(Model.WorkTimeSchedule);
                var constrainedStart = MinStart;
                if (MinEnd != DateTime.MinValue)
                {
                    var start = BaseGanttModel.ComputeStartTime(MinEnd, Duration, schedule);
                    constrainedStart = TimeComputingUtils.GetMax(start, constrainedStart);
                }

                var maxStart = MaxStart;
                if (MaxEnd != DateTime.MaxValue)
                {
                    var end = BaseGanttModel.ComputeStartTime(MaxEnd, Duration, schedule);
                    maxStart = TimeComputingUtils.GetMin(end, maxStart);
                }

                var preconstrainedStart = TimeComputingUtils.GetMax(value, constrainedStart);
                preconstrainedStart = TimeComputingUtils.GetMin(preconstrainedStart, maxStart);

                PreferredStart = preconstrainedStart;
                Start = preconstrainedStart;
            }
        }

        public DateTime ConstraintedEnd
        {
            get { return End; }
            set
            {
                // Date-only comparison, as in ConstraintedStart: picking the current end's day
                // changes nothing.
                if (End.Date == value)
                {
                    return;
                }

                var schedule = GetScheduleToPlotWith(Model.WorkTimeSchedule);

                var preconstrainedEnd = value;
                if (Duration != TimeSpan.Zero)
                {
                    // A picked date with nonzero duration means the last working time before the
                    // next midnight. Example: Tue 00:00 on an 08:00 to 17:00 calendar becomes Tue
                    // 17:00.
                    preconstrainedEnd = schedule.ConvertToPreviousWorkingTime(preconstrainedEnd.AddDays(1));
                }
                // An end before the start, or a zero-length activity, is treated as moving the
                // whole activity rather than resizing it.
                if (preconstrainedEnd < Start || Duration == TimeSpan.Zero)
                {
                    // With its start blocked, the activity cannot be moved and the edit is
                    // dropped.
                    if (IsStartTimeBlockedForCorrection)
                    {
                        return;
                    }

                    // The end is clamped between the ends reachable from MinStart and MaxStart
                    // with the current duration, and MinEnd and MaxEnd.
                    var constrainedEnd = MinEnd;
                    if (MinStart != DateTime.MinValue)
                    {
                        var min = BaseGanttModel.ComputeEndTime(MinStart, Duration, schedule);
                        constrainedEnd = TimeComputingUtils.GetMax(min, constrainedEnd);
                    }

                    var maxEnd = MaxEnd;
                    if (MaxStart != DateTime.MaxValue)
                    {
                        var max = BaseGanttModel.ComputeEndTime(MaxStart, Duration, schedule);
                        maxEnd = TimeComputingUtils.GetMax(max, maxEnd);
                    }

                    preconstrainedEnd = TimeComputingUtils.GetMax(preconstrainedEnd, constrainedEnd);
                    preconstrainedEnd = TimeComputingUtils.GetMin(preconstrainedEnd, maxEnd);

                    if (Duration != TimeSpan.Zero)
                    {
                        var newStart = BaseGanttModel.ComputeStartTime(preconstrainedEnd, Duration, schedule);
                        // When the snapped start falls at or before MinStart, the activity is
                        // pinned to MinStart. Its end is set to the last working time of that day.
                        if (newStart <= MinStart)
                        {
                            // The start snapped by the calendar falls before the minimum start,
                            // so the activity starts at the minimum start and ends at the last working time of that day
                            Start = MinStart;
                            End = schedule.ConvertToPreviousWorkingTime(MinStart.Date.AddDays(1));
                        }
                        else
                        {
                            Start = newStart;
                        }
                    }
                    else
                    {
                        // A zero-length activity is shifted by the gap between its current end and
                        // the clamped end.
                        var difference = End - preconstrainedEnd;
                        Start = Start - difference;
                    }

                    return;
                }

                // Otherwise the end is clamped into MinEnd to MaxEnd and written, which for a leaf
                // recomputes the effort.
                var endTime = TimeComputingUtils.GetMax(preconstrainedEnd, MinEnd);
                endTime = TimeComputingUtils.GetMin(endTime, MaxEnd);

                End = endTime;
            }
        }

        public DateTime ConstraintedChartEnd
        {
            get { return End; }
            set
            {
                if (End == value)
                {
                    return;
                }

                var schedule = GetScheduleToPlotWith(Model.WorkTimeSchedule);
                var preconstrainedEnd = value;

                // Same handling as ConstraintedEnd, but the value is used as given: no date-only
                // comparison and no snapping to the end of the working day.
                if (preconstrainedEnd < Start || Duration == TimeSpan.Zero)
                {
                    if (IsStartTimeBlockedForCorrection)
                    {
                        return;
                    }

                    var constrainedEnd = MinEnd;
                    if (MinStart != DateTime.MinValue)
                    {
                        var min = BaseGanttModel.ComputeEndTime(MinStart, Duration, schedule);
                        constrainedEnd = TimeComputingUtils.GetMax(min, constrainedEnd);
                    }

                    var maxEnd = MaxEnd;
                    if (MaxStart != DateTime.MaxValue)
                    {
                        var max = BaseGanttModel.ComputeEndTime(MaxStart, Duration, schedule);
                        maxEnd = TimeComputingUtils.GetMax(max, maxEnd);
                    }

                    preconstrainedEnd = TimeComputingUtils.GetMax(preconstrainedEnd, constrainedEnd);
                    preconstrainedEnd = TimeComputingUtils.GetMin(preconstrainedEnd, maxEnd);

                    if (Duration != TimeSpan.Zero)
                    {
                        var newStart = BaseGanttModel.ComputeStartTime(preconstrainedEnd, Duration, schedule);
                        if (newStart <= MinStart)
                        {
                            // The start snapped by the calendar falls before the minimum start,
                            // so the activity starts at the minimum start and ends at the last working time of that day
                            Start = MinStart;
                            End = schedule.ConvertToPreviousWorkingTime(MinStart.Date.AddDays(1));
                        }
                        else
                        {
                            Start = newStart;
                        }
                    }
                    else
                    {
                        var difference = End - preconstrainedEnd;
                        Start = Start - difference;
                    }

                    return;
                }

                var ret = preconstrainedEnd;

                var endTime = TimeComputingUtils.GetMax(ret, MinEnd);
                endTime = TimeComputingUtils.GetMin(endTime, MaxEnd);
                End = endTime;
            }
        }

        public bool IsSummary
        {
            get
            {
                var children = ChildActivities;
                // True only while at least one child exists; false after Dispose.
                return children != null && children.Any();
            }
        }

        public void AdjustIndentTimes(IPlanActivity newParent)
        {
            // Moves the start to the new parent's MinStart when it is earlier than both the
            // parent's start and its MinStart.
            if (Start < newParent.Start && Start < newParent.MinStart)
            {
                var parentStartTime = newParent.MinStart;
                PreferredStart = parentStartTime;
                Start = parentStartTime;
            }

            // When the end runs past both the parent's end and its MaxEnd, the activity is shifted
            // back to end at MaxEnd. If that start would fall before the parent's MinStart, only
            // the end is cut instead, which changes the effort.
            if (End >= newParent.End && End > newParent.MaxEnd)
            {
                var endStart = CalcStart(newParent.MaxEnd);
                if (endStart < newParent.MinStart)
                {
                    End = newParent.MaxEnd;
                }
                else
                {
                    PreferredStart = endStart;
                    Start = endStart;
                }
            }
        }

        public event EventHandler<EventArgs> BeforeActivityStartTimeChanging;

        public void RaiseBeforeActivityStartTimeChanging()
        {
            BeforeActivityStartTimeChanging?.Invoke(this, new EventArgs());
        }

        public event EventHandler<EventArgs> ActivityStartTimeChanged;

        public void RaiseActivityStartTimeChanged()
        {
            ActivityStartTimeChanged?.Invoke(this, new EventArgs());
        }

        public event EventHandler<EventArgs> BeforeActivityDurationChanging;

        /// <summary>
        /// The Duration and Effort setters raise this and ActivityDurationChanged as a pair around
        /// a single duration change.
        /// </summary>
        public void RaiseBeforeActivityDurationChanging()
        {
            BeforeActivityDurationChanging?.Invoke(this, new EventArgs());
        }

        public event EventHandler<EventArgs> ActivityDurationChanged;

        public void RaiseActivityDurationChanged()
        {
            ActivityDurationChanged?.Invoke(this, new EventArgs());
        }

        public double LeftOffsetX { get; set; }

        public double RightOffsetX { get; set; }

        /// <summary>
        /// Public entry to the full notification path: typed callback, PropertyChanged and undo
        /// recording.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        public virtual void PartialUpdate(object tag)
        {
            // tag is cast to string, so a tag of any other type throws InvalidCastException; a
            // null tag leads to TotalUpdate.
            if ((string)tag == "AssignmentsCollectionChanged")
            {
                OnPropertyChanged(nameof(Assignments));
                OnPropertyChanged(nameof(Children));
                OnPropertyChanged(nameof(End));
                OnPropertyChanged(nameof(Duration));
            }
            else
            {
                TotalUpdate();
            }
        }

        public virtual void TotalUpdate()
        {
            // Acts only for a summary with automatically calculated times. The start is always
            // taken from the children.
            if (ChildActivities != null && ChildActivities.Any() && Model.AutoCalculateSummaryTaskTimes)
            {
                DateTime oldStart = Start;
                Start = ChildActivities.StartTime;

                // MinValue from the children means no preferred start, so the current one is kept.
                if (ChildActivities.PreferredStartTime != DateTime.MinValue)
                {
                    PreferredStart = ChildActivities.PreferredStartTime;
                }

                // The summary keeps its own end, only re-applied, when the children moved the
                // start during a recalculation and the end still matches theirs, or when the end
                // is blocked. Otherwise it takes the children's end.
                if ((ChildActivities.IsRecalculatingTimes && oldStart != ChildActivities.StartTime
                     && End != DateTime.MinValue && End == ChildActivities.EndTime) || IsEndTimeBlockedForCorrection)
                {
                    UpdateEndTime(End);
                }
                else
                {
                    End = ChildActivities.EndTime;
                }
            }
        }

        public double GetResourceUsage()
        {
            // With no assignments the usage counts as 100; otherwise only the first assignment's
            // allocation counts.
            if (Assignments == null || Assignments.Count == 0)
            {
                return 100;
            }

            return Assignments[0].AllocationUnits;
        }


        public object SaveState()
        {
            return null;
        }

        public void LoadState(object state)
        {
        }

        public void InsertChildAtIndex(object item, int index)
        {
            throw new NotImplementedException();
        }

        public void Remove(object item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The bool results of these callbacks are discarded by OnPropertyChanged.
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

        /// <summary>
        /// Same path as RaisePropertyChanged, reached through IActivityAttributesChanged.
        /// </summary>
        public void OnAttributeChanged(string name)
        {
            OnPropertyChanged(name);
        }

        #region Private Members

        internal void UpdateActivityDependencies()
        {
            // While the model is being built, the text is kept as it is and no dependencies are
            // created.
            if (DataBoundPlanGantt.IsBuildingModel)
            {
                return;
            }

            // The validated text is written back through the PredecessorIndexString setter, which
            // stops once the text no longer changes.
            UpdateActivityDependency(Model, this, PredecessorIndexString, out var tmp);
            PredecessorIndexString = tmp;
        }

        private static void UpdateActivityDependency(IPlanGanttModel model, IPlanActivity activity, string predText,
            out string validatedText)
        {
            int[] ids;
            DependencyType[] depTypes;
            TimeSpan[] lags;
            string originalTokens;

            // Parsing yields parallel arrays indexed together: ids[j] goes with depTypes[j] and
            // lags[j].
            DataBoundPlanGantt.ProcessPredecessorString(predText, model.LagStringUnitsInHours, out ids, out depTypes,
                out lags, out originalTokens);

            // Every dependency of the activity is removed from the model first, so the text fully
            // replaces the previous set.
            model.Dependencies.ClearDependencies(activity);

            validatedText = string.Empty;
            for (var j = 0; j < ids.Length; j++)
            {
                // Ids refer to activities by Id through the model's indexer; a token whose
                // activity is null is skipped and left out of the validated text.
                var baseActivity = model[ids[j]];

                var valid = true;
                // With validation enabled, the model may also reject a link.
                if (model.ValidateDependencySetting)
                {
                    valid = model.CanAddNewDependency(baseActivity, activity, NewDependencyAddScenarioType.Type3,
                        depTypes[j], lags[j]);
                }

                // Only dependencies actually created contribute a token, written in canonical
                // form.
                if (baseActivity != null && valid)
                {
                    model.CreateNewDependency(baseActivity, activity, depTypes[j], lags[j]);

                    var validToken = CreateDepStringFor(baseActivity.Id, depTypes[j], lags[j],
                        model.LagStringUnitsInHours);
                    validatedText += validToken;
                    validatedText += ",";
                }
            }
            // Removes the trailing comma; when no token is valid the result is the empty string.
            validatedText = validatedText.TrimEnd(',');
        }

        private void UpdatePredecessorStringByPredecessorInstances()
        {
            // The field is written directly, so this text is not parsed back into dependencies.
            _predecssorIndexString = GetPredecessorString(Model.Dependencies.GetPredecessors(this));

            OnPropertyChanged(nameof(PredecessorIndexString));
        }

        protected void UpdateGanttDependencies()
        {
            if (DataBoundPlanGantt.IsBuildingModel)
            {
                return;
            }

            // Runs after an id change: successor strings are built from predecessor ids, so each
            // successor rebuilds its text from the dependency objects.
            foreach (var successor in Model.Dependencies.GetSuccessors(this))
            {
                (successor.ToActivity as BasePlanActivity)?.UpdatePredecessorStringByPredecessorInstances();
            }
        }

        private string GetPredecessorString(IList<IPlanActivityDependency> dependencies)
        {
            var valid = string.Empty;
            foreach (var dependency in dependencies)
            {
                // Tokens are joined with commas and no spaces.
                if (!string.IsNullOrWhiteSpace(valid))
                {
                    valid += ",";
                }

                // Lags are written here in the model's lag unit, the same unit used when parsing.
                valid += CreateDepStringFor(dependency.FromActivity.Id, dependency.Type, dependency.Lag, Model.LagStringUnitsInHours);
            }

            return valid;
        }

        private static string CreateDepStringFor(int id, DependencyType depType, TimeSpan lag,
            double lagStringUnitsInHours)
        {
            // Token layout: id, then a type suffix, then an optional signed lag.
            var valid = id.ToString();
            switch (depType)
            {
                case DependencyType.FinishFinish:
                    valid += "FF";
                    break;
                case DependencyType.StartFinish:
                    valid += "SF";
                    break;
                case DependencyType.StartStart:
                    valid += "SS";
                    break;
                // Finish-start has no suffix, so a bare id means a finish-start link.
                case DependencyType.FinishStart:
                    break;
            }

            // The lag is written in the model's units with the invariant culture, so the decimal
            // mark is always a dot. Example: id 12, start-start, 4 hours with units of 8 hours
            // gives "12SS+0.5"; a lag of -16 hours gives "12SS-2"; a zero lag adds nothing.
            if (lag > TimeSpan.Zero)
            {
                valid += "+" + (lag.TotalHours / lagStringUnitsInHours).ToString(CultureInfo.InvariantCulture);
            }
            else if (lag < TimeSpan.Zero)
            {
                valid += "-" + (-(lag.TotalHours / lagStringUnitsInHours)).ToString(CultureInfo.InvariantCulture);
            }

            return valid;
        }

        #endregion
    }
}
