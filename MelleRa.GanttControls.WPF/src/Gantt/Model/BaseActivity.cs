/*
 * Implements a Gantt activity that holds its start time, effort, progress, visibility, WBS ids,
 * child activities and resource assignments, and hands all calendar arithmetic to its IGanttModel.
 * The StartTime, Effort, Duration and EndTime setters feed one another: end time is never stored
 * directly but rebuilt from start and effort by the model and cached until a time-related
 * notification clears it. Every change goes through OnPropertyChanged, which also raises "Times",
 * refreshes the milestone flag and may record the property name for the model. Child-collection
 * and assignment events come back as delayed updates that end in PartialUpdate or TotalUpdate,
 * which roll child times up into this summary activity. The Calc* methods walk predecessors,
 * successors, parent and children to bound where the activity may move, and ConstraintedStartTime
 * and ConstraintedEndTime clamp user moves to the bounds that RecalcTimeConstraints last stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.ComponentModel;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model {
    /// <summary>
    /// Subclasses must supply CreateNewChildActivity and may override
    /// CreateChildActivitiesCollection, GetDefaultStartTime, Dispose, OnTimesChanged,
    /// OnPropertyChanged(name, oldValue) and the two update methods.
    /// </summary>
    public abstract class BaseActivity: IActivity, INotifyPropertyChanged, IDisposable, IUIUpdateable {
        /// <summary>
        /// Starts at MinValue only until the constructor replaces it with today's date, as adjusted
        /// by the model.
        /// </summary>
        protected DateTime _startTime = DateTime.MinValue;        
        private ResourceAssignmentCollection _assignments;
        private ActivitiesCollection _childActivities;
        private IDictionary<string, object> propertiesDictionary;
        private int id;
        private bool _isExpanded = true;
        private bool _isVisible = true;
        private IActivity _parent;
        /// <summary>
        /// Holds -2 until a row position is assigned; changing it raises VerticalPositionChanged,
        /// not PropertyChanged.
        /// </summary>
        private int _displayIndex = -2;
        private int _sortOrder = -1;
        private DateTime _prefStartTime;
        /// <summary>
        /// Null means EndTime is recomputed by the model on its next read; every time-related
        /// notification clears it through OnTimesChanged.
        /// </summary>
        private DateTime? cachedEndTime;
        /// <summary>
        /// Set while the Duration setter runs, so the Effort setter it calls does not try to set
        /// Duration back.
        /// </summary>
        private bool _durationSetting;
        private TimeSpan _effort;
        /// <summary>
        /// Set while the Effort setter runs, so the Duration setter it calls skips converting the
        /// duration back to effort and the two setters do not recurse.
        /// </summary>
        private bool _effortSetting;
        /// <summary>
        /// Only read when the activity has children; a leaf reports its own Effort as cumulative
        /// effort.
        /// </summary>
        private TimeSpan _cumEffort;
        /// <summary>
        /// The manual WBS id; it is only returned while _isAutoWBSID is false.
        /// </summary>
        private string _wbsID = string.Empty;
        private string _defWbsID = string.Empty;
        private bool _isAutoWBSID = true;
        private double _progressPercent;
        private WorkTimeSchedule _schedule;
        private bool _isFilteredOut;
        private bool _isMilestone;
        private string _predecssorIndexString;
        private string _name;
        private string _description;

        private LatestPropertyChangesList _latestPropertyChanges;
        /// <summary>
        /// While true, UpdatePredecessorString returns at once and leaves PredecessorIndexString as
        /// it is.
        /// </summary>
        internal bool processingPredString = false;
        private bool _isReadOnly = false;
        private bool _isStartTimeBlockedForCorrection;
        private bool _isEndTimeBlockedForCorrection;

        /// <summary>
        /// Turns end-time caching on by default; the flag is static, so it applies to every
        /// activity at once.
        /// </summary>
        static BaseActivity() {
            IsEndTimeCachingEnabled = true;
        }

        public abstract IActivity CreateNewChildActivity(object optionalArg);

        #region Constructors

        /// <summary>
        /// The model must be valid here because the start time, the ID counter and later
        /// notifications all go through it. Event hookups come before the first StartTime
        /// assignment, and ResetTimeConstraints runs last so the Min/Max bounds start fully open.
        /// </summary>
        internal BaseActivity(IGanttModel model) {
            this.Model = model;

            // Post-increment: this activity takes the counter's current value and the next
            // activity gets one more.
            id = BaseGanttModel.IdCounter++;
            _assignments = new ResourceAssignmentCollection(this);
            propertiesDictionary = new Dictionary<string, object>();

            _latestPropertyChanges = new LatestPropertyChangesList(this);
            // Built through a virtual method so a subclass can supply its own collection type; all
            // four child events are routed back into this activity.
            _childActivities = CreateChildActivitiesCollection();
            _childActivities.PropertyChanged += childActivities_PropertyChanged;
            _childActivities.CollectionChanged += childActivities_CollectionChanged;
            _childActivities.ChildCollectionChanged += childActivities_ChildCollectionChanged;
            _childActivities.AdjustStartTimeForConstraints += _childActivities_AdjustStartTimeForConstraints;

            _assignments.CollectionChanged += _assignments_CollectionChanged;
            ((INotifyPropertyChanged)_assignments).PropertyChanged += Assignments_PropertyChanged;

            // DateTime.Today is local midnight; re-creating it from its ticks keeps the same clock
            // time but marks it as UTC before the model snaps it to a valid start with a one-day
            // span.
            _startTime = model.AdjustStartTime(new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc), TimeSpan.FromDays(1.0));
            // The preferred start is the default start and does not go through the model
            // adjustment the start time got.
            _prefStartTime = GetDefaultStartTime();

            ResetTimeConstraints();
        }

        /// <summary>
        /// Only "ResourceInfo" changes inside the assignments are passed on; "Assignments" in turn
        /// makes OnPropertyChanged raise Times and EndTime as well.
        /// </summary>
        private void Assignments_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "ResourceInfo") {
                OnPropertyChanged("Assignments");
            }
        }
        #endregion

        #region IDispose
        /// <summary>
        /// Dispose clears _childActivities, so its null value doubles as the disposed flag.
        /// </summary>
        public bool IsDisposed {
            get { return _childActivities == null; }
        }

        /// <summary>
        /// A second call returns early because _childActivities is already null. Handlers are
        /// detached before the collection is disposed and dropped, so this activity stops receiving
        /// its events.
        /// </summary>
        public virtual void Dispose() {
            if (_childActivities == null) {
                return;
            }
            _childActivities.PropertyChanged -= childActivities_PropertyChanged;
            _childActivities.CollectionChanged -= childActivities_CollectionChanged;
            _childActivities.ChildCollectionChanged -= childActivities_ChildCollectionChanged;
            _childActivities.AdjustStartTimeForConstraints -= _childActivities_AdjustStartTimeForConstraints;
            _childActivities.Dispose();
            _childActivities = null;

            _assignments.CollectionChanged -= _assignments_CollectionChanged;
            ((INotifyPropertyChanged)_assignments).PropertyChanged -= Assignments_PropertyChanged;
            _assignments = null;

        }
        #endregion
        /// <summary>
        /// Queues a delayed update tagged "AssignmentsCollectionChanged"; that tag makes
        /// PartialUpdate raise Assignments, EndTime and Duration instead of running TotalUpdate.
        /// </summary>
        private void _assignments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null || e.OldItems != null || e.Action == NotifyCollectionChangedAction.Reset) {
                DelayUpdateUtil.TryDelayedUpdate(this, "AssignmentsCollectionChanged");
            }
        }

        /// <summary>
        /// The explicit interface member only forwards to the internal raiser below.
        /// </summary>
        void IActivity.OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args) {
            OnConvertResourceListFromResourceString(args);
        }
        internal event ConvertResourceListFromResourceStringHandler ConvertResourceListFromResourceString;
        internal void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args) {
            if (ConvertResourceListFromResourceString != null) {
                ConvertResourceListFromResourceString(this, args);
            }
        }
        public IGanttModel Model { get; set; }

        /// <summary>
        /// Picks the calendar used to draw and time this activity. The activity's own Schedule wins
        /// over the default, and the single resource's schedule wins over both, but only for a leaf
        /// with exactly one assignment whose resource has a schedule. Example: two assignments, or
        /// any children, give the activity or default schedule.
        /// </summary>
        public WorkTimeSchedule GetScheduleToPlotWith(WorkTimeSchedule defaultSchedule) {
            ResourceAssignmentCollection assignments = this.Assignments;
            WorkTimeSchedule toReturn = (Schedule != null) ? Schedule : defaultSchedule;

            if ((assignments == null) || (assignments.Count == 0) ||
            (assignments.Count > 1) || ChildActivities.Count > 0) {
                return toReturn;
            }

            if (assignments.Count == 1 && assignments[0].Resource.Schedule != null) {
                return assignments[0].Resource.Schedule;
            }
            return toReturn;
        }

        protected virtual ActivitiesCollection CreateChildActivitiesCollection() {
            return new ActivitiesCollection(this, this.Model);
        }

        /// <summary>
        /// Returns the activity itself and ignores assignments; OnPropertyChanged raises "Times"
        /// for every start, end, effort, duration, assignment and milestone change, so listeners on
        /// Times get one notice for all of them.
        /// </summary>
        public IActivity Times {
            get { return this; }
            set { }
        }
        public virtual DateTime StartTime {
            get {
                return _startTime;
            }
            set {
                // An unchanged value does nothing, even if predecessors or the model would now
                // place the start elsewhere.
                if (StartTime != value) {

                    // The stored start can differ from value, because predecessors may push it
                    // later and the model may snap it to working time.
                    ValidateAndSetStartTime(value);

                    if (IsStartTimeBlockedForCorrection) {
                        // Make sure tasks in hierarchy are consistent with the parent, such as
                        // downward shifted dates must be same in the hierarchy.
                        ChildActivities.StartTime = StartTime;
                        // Children receive both the start and the preferred start, so later
                        // recalculation does not pull them back off the parent's blocked start.
                        ChildActivities.PreferredStartTime = PreferredStartTime;
                    }
                }
            }
        }

        /// <summary>
        /// Three steps in order: predecessor constraints push the requested start later, the model
        /// snaps it to a valid start, and only a real change is stored and announced. Exceptions
        /// from the model are swallowed, so the constrained value is kept as it is.
        /// </summary>
        protected void ValidateAndSetStartTime(DateTime newSt) {
            var args = new AdjustStartTimeEventArgs(this, newSt);
            OnAdjustStartTimeForConstraints(args);
            newSt = args.StartTime;

            // Skips the model adjustment only when the new start equals the current end and effort
            // is zero. Example: a milestone ending 9:00 moved to 9:00 keeps 9:00 exactly instead
            // of being snapped to working time.
            if (newSt != EndTime || Effort.TotalHours > 0) {
                try {
                    newSt = Model.AdjustStartTime(this, newSt);
                }
                catch (Exception) { }
            }

            if (StartTime != newSt) {
                _startTime = newSt;

                using (var delayUpdates = new DelayUpdates()) {
                    // A leaf's end follows from its start and effort, so the cache is dropped and
                    // EndTime announced; a parent's end comes from its children through
                    // TotalUpdate.
                    if (!IsParent)
                    {
                        cachedEndTime = null;
                        OnPropertyChanged("EndTime");
                    }

                    // Raised after EndTime, so the Times notice from EndTime already carries the
                    // new start.
                    OnPropertyChanged("StartTime");
                }
            }
        }

        /// <summary>
        /// Re-parenting recomputes visibility: the activity is visible only when the new parent is
        /// both expanded and visible, and always visible with no parent.
        /// </summary>
        public IActivity Parent {
            get {
                return _parent;
            }
            set {
                if (_parent != value) {
                    _parent = value;
                    IsVisible = IsParentExpanded && IsParentVisible;
                    OnPropertyChanged("Parent");
                }
            }
        }

        private bool IsParentExpanded {
            get {
                return Parent == null || Parent.IsExpanded;
            }
        }

        private bool IsParentVisible {
            get {
                return Parent == null || Parent.IsVisible;
            }
        }

        /// <summary>
        /// Returns where predecessor constraints would push the current start, without changing
        /// anything.
        /// </summary>
        internal DateTime ComputeConstrainedStartTime() {
            var args = new AdjustStartTimeEventArgs(this, StartTime);
            OnAdjustStartTimeForConstraints(args);
            return args.StartTime;
        }

        /// <summary>
        /// Does nothing unless the model enforces dependencies and allows it for this activity.
        /// Otherwise takes the latest of the requested start and each predecessor's
        /// ComputeLatestToActivityStartTime, so it only moves a start later. Example: requested Mon
        /// 8:00 with predecessors giving Tue 9:00 and Mon 17:00 yields Tue 9:00.
        /// </summary>
        protected void OnAdjustStartTimeForConstraints(AdjustStartTimeEventArgs args) {
            if (!Model.EnforceDependencyConstraints || !BaseGanttModel.ShouldEnforceDependency(this, this.Model)) {
                return;
            }

            var expectedMinStartTime = args.StartTime;
            foreach (var dependency in this.Model.Dependencies.GetPredecessors(this)) {
                var currentMinStartTime = dependency.ComputeLatestToActivityStartTime();
                if (currentMinStartTime > expectedMinStartTime) {
                    expectedMinStartTime = currentMinStartTime;
                }
            }

            args.StartTime = expectedMinStartTime;
            // Subscribers may push further; the child-collection handler below calls this method
            // on a child's args, so a parent's predecessors also bound its children.
            if (AdjustStartTimeForConstraints != null) {
                AdjustStartTimeForConstraints(this, args);
            }
        }

        public event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        /// <summary>
        /// Today's local date with its ticks marked as UTC, with no model adjustment.
        /// </summary>
        protected virtual DateTime GetDefaultStartTime() {
            return new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
        }
        #region IActivity Members
        /// <summary>
        /// Stored as given; nothing here validates or snaps it.
        /// </summary>
        public virtual DateTime PreferredStartTime {
            get { return _prefStartTime; }
            set {
                if (PreferredStartTime != value) {
                    _prefStartTime = value;
                    OnPropertyChanged("PreferredStartTime");
                }
            }
        }

        public static bool IsEndTimeCachingEnabled { get; set; }

        /// <summary>
        /// Clearing the cache first matters: UpdateIsMileStone reads EndTime, which then recomputes
        /// it from the new values.
        /// </summary>
        protected virtual void OnTimesChanged() {            
            cachedEndTime = null; // recalc end time next time on demand.
            UpdateIsMileStone();
        }

        /// <summary>
        /// A milestone is any activity whose start equals its end, such as zero effort. The
        /// IsMilestone notice re-enters OnTimesChanged once, which finds the same value and stops.
        /// </summary>
        protected void UpdateIsMileStone() {
            if (StartTime == EndTime) {
                IsMilestone = true;
            }
            else {
                IsMilestone = false;
            }
        }

        /// <summary>
        /// Computed by the model from start and effort. With caching on, the first read stores the
        /// value until a time notification clears it; with caching off, every read asks the model.
        /// </summary>
        public DateTime EndTime {
            get {
                if (IsEndTimeCachingEnabled) {
                    if (!cachedEndTime.HasValue) {
                        cachedEndTime = Model.ComputeEndTime(this);
                    }
                    return cachedEndTime.Value;
                }

                return Model.ComputeEndTime(this);
            }
            set {
                // Values earlier than StartTime are ignored without an error, as is an unchanged
                // end.
                if (EndTime != value && value >= StartTime) {
                    UpdateEndTime(value);
                    // A blocked parent forces its children to the same end.
                    if (IsEndTimeBlockedForCorrection) {
                        // Make sure tasks in hierarchy are consistent with the parent, such as
                        // downward shifted dates must be same in the hierarchy.
                        ChildActivities.EndTime = EndTime;
                    }
                }
            }
        }

        /// <summary>
        /// Stores a known end in the cache and in the children without asking the model, then sets
        /// Effort. If the effort differs, the Effort setter clears the cache and the end is
        /// recomputed on the next read; if it matches, the given end stays cached.
        /// </summary>
        protected void SetPreCalculatedEndTime(DateTime endTime, TimeSpan effort) {
            cachedEndTime = endTime;
            ChildActivities.EndTime = endTime;
            this.Effort = effort;
        }

        /// <summary>
        /// The end is derived from effort, so moving it means asking the model for the effort
        /// between start and the new end. If the effort stays the same, only EndTime is announced
        /// so views still refresh.
        /// </summary>
        private void UpdateEndTime(DateTime value) {
            cachedEndTime = null;
            var newEffort = this.Model.ComputeEffort(this, value);
            if (Effort != newEffort) {
                this.Effort = newEffort;
            }
            else {
                OnPropertyChanged("EndTime");
            }
        }

        /// <summary>
        /// Nothing is stored; the model derives duration from the activity's current values on each
        /// read.
        /// </summary>
        public TimeSpan Duration {
            get {
                return Model.ComputeDuration(this);
            }
            set {
                var previousDuration = Model.ComputeDuration(this);
                // Values equal to the current duration do nothing, so the before/after duration
                // events are not raised.
                if (previousDuration == value) return;

                // Holds the previous duration; the checks below compare the new duration against
                // it.
                var currentEffortSetting = previousDuration;
                // When entered from the Effort setter, effort is already set, so the conversion
                // back to effort and the events are skipped here.
                if (!_effortSetting) {
                    _durationSetting = true;
                    RaiseBeforeActivityDurationChanging();
                    var newEffort = this.Model.ConvertDurationToEffort(value, this);
                    this.Effort = newEffort;
                }

                // check for pref start time needs update
                // but has been overriden to conform to WorkSchedule
                if (value > currentEffortSetting) {
                    // Growing: if the longer span from the current start would pass MaxEndTime,
                    // the activity is moved back so it ends exactly at MaxEndTime. Example:
                    // MaxEndTime Fri 17:00 and a three-day duration give the start three working
                    // days before Fri 17:00.
                    if (CalcEndTime(StartTime, value) > MaxEndTime) {
                        var newStart = CalcStartTime(MaxEndTime, value);
                        PreferredStartTime = newStart;
                        StartTime = newStart;
                    }
                }
                else if (value < currentEffortSetting) {
                    // Shrinking: if the shorter span would end before MinEndTime, the start moves
                    // later so the activity still ends at MinEndTime.
                    if (CalcEndTime(StartTime, value) < MinEndTime) {
                        var newStart = CalcStartTime(MinEndTime, value);
                        PreferredStartTime = newStart;
                        StartTime = newStart;
                    }
                }

                // Only the setter that raised BeforeActivityDurationChanging raises
                // ActivityDurationChanged and clears its own flag, so each outside change produces
                // one pair of events.
                if (!_effortSetting) {
                    RaiseActivityDurationChanged();
                    _durationSetting = false;
                }
            }
        }

        public TimeSpan Effort {
            get {
                return _effort;
            }
            set {
                // The early return compares the requested value, before the model's AdjustEffort
                // has changed it.
                if (Effort == value) return;

                var previousEffort = _effort;
                var previousCumEffort = CumulativeEffort;
                // The model may round or limit the requested effort; the adjusted value is what
                // gets stored.
                var effortToSet = this.Model.AdjustEffort(this, value);
                _effort = effortToSet;

                // Outside a Duration set, this setter owns the change: it raises the before event,
                // and its flag stops the Duration setter from converting back to effort.
                if (!_durationSetting) {
                    _effortSetting = true;
                    RaiseBeforeActivityDurationChanging();
                    this.Duration = this.Model.ComputeDuration(this);
                }

                // Effort and CumulativeEffort carry their previous values; each time-related
                // notice also clears the end-time cache and re-evaluates the milestone flag.
                OnPropertyChanged("Effort", previousEffort);
                OnPropertyChanged("Duration");
                cachedEndTime = null;
                OnPropertyChanged("EndTime");
                OnPropertyChanged("CumulativeEffort", previousCumEffort);

                if (!_durationSetting) {
                    RaiseActivityDurationChanged();
                    _effortSetting = false;
                }
            }
        }

        /// <summary>
        /// A leaf reports its own Effort; a parent reports the total last copied from its child
        /// collection. The null check keeps the getter usable after Dispose.
        /// </summary>
        public TimeSpan CumulativeEffort {
            get {
                //Please don't remove the parentheses around the comparison!
                if ((ChildActivities == null) || (this.ChildActivities.Count == 0)) {
                    return Effort;
                }
                return _cumEffort;
            }
            // Only written when the children report a CumulativeEffort change.
            private set {
                if (_cumEffort != value) {
                    TimeSpan old = _cumEffort;
                    _cumEffort = value;
                    OnPropertyChanged("CumulativeEffort", old);
                }
            }
        }

        /// <summary>
        /// Accepts 0 to 100 inclusive; anything else throws ArgumentException and leaves the old
        /// value. Example: 100 is stored, 100.5 throws.
        /// </summary>
        public double ProgressPercent {
            get {
                return _progressPercent;
            }
            set {
                if (ProgressPercent != value) {
                    if (value < 0 || value > 100) {
                        throw new ArgumentException(string.Format("Specified value for ProgressPercent ({0}) is out of valid range, please specify a value between 0 and 100.", value));
                    }
                    _progressPercent = value;
                    OnPropertyChanged("ProgressPercent");
                }
            }
        }

        /// <summary>
        /// A new calendar can change what counts as a valid start, so the current start is
        /// validated again and EndTime announced even if the start stays the same.
        /// </summary>
        public WorkTimeSchedule Schedule {
            get {
                return _schedule;
            }
            set {
                if (_schedule != value) {
                    _schedule = value;
                    OnPropertyChanged("Schedule");
                    ValidateAndSetStartTime(this.StartTime);
                    OnPropertyChanged("EndTime");
                }
            }
        }
        #endregion

        #region Display / Visibility

        /// <summary>
        /// Pushes visibility to direct children only; each child's IsVisible setter then carries it
        /// on to its own children, so collapsing hides the whole subtree.
        /// </summary>
        public bool IsExpanded {
            get { return _isExpanded; }
            set {
                if (_isExpanded != value) {
                    _isExpanded = value;
                    foreach (var act in ChildActivities) {
                        act.IsVisible = (IsExpanded && IsVisible);
                    }
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        

        public bool IsVisible {
            // Effective visibility also requires not being filtered out, while the setter compares
            // and stores the raw flag.
            get { return _isVisible & !_isFilteredOut; }
            set {
                if (_isVisible != value) {
                    _isVisible = value;
                    // Children get this activity's effective visibility, filter included, combined
                    // with its expanded state.
                    foreach (var act in ChildActivities) {
                        act.IsVisible = (IsExpanded && IsVisible);
                    }
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Raises IsVisible too, because the IsVisible getter depends on this flag; children are
        /// not updated here.
        /// </summary>
        public bool IsFilteredOut {
            get { return _isFilteredOut; }
            set {
                if (_isFilteredOut != value) {
                    _isFilteredOut = value;
                    OnPropertyChanged("IsFilteredOut");
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Reports a change only through VerticalPositionChanged, so row layout can react without a
        /// PropertyChanged notice.
        /// </summary>
        public int DisplayIndex {
            get { return _displayIndex; }
            set {
                if (_displayIndex != value) {
                    _displayIndex = value;
                    OnVerticalPositionChanged();
                }
            }
        }

        /// <summary>
        /// A plain value with no change notice and no link to DisplayIndex here.
        /// </summary>
        public int Index { get; set; }

        private void OnVerticalPositionChanged() {
            if (VerticalPositionChanged != null) {
                VerticalPositionChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler VerticalPositionChanged;

        /// <summary>
        /// Only UpdateIsMileStone writes it, so the flag always follows StartTime == EndTime after
        /// a time change.
        /// </summary>
        public bool IsMilestone {
            get { return _isMilestone; }
            private set {
                if (_isMilestone != value) {
                    _isMilestone = value;
                    OnPropertyChanged("IsMilestone");
                }
            }
        }

        #endregion

        #region IActivity Members

        /// <summary>
        /// An activity is critical when its buffered finish reaches the project finish or its own
        /// entry in taskFinishConstraints. A leaf is also critical when a Finish-to-Start or
        /// Start-to-Start successor of it, or of any ancestor, starts no later than the lagged
        /// buffered finish and is itself critical. A parent is critical when any child is. Without
        /// a model the result is false.
        /// </summary>
        public bool IsCritical(DateTime projectFinishConstraint, TimeSpan deadlineBuffer, IDictionary<IActivity, DateTime> taskFinishConstraints) {
            if (Model != null) {
                var allActivities = Model.AllActivities;
                var schedule = Model.WorkTimeSchedule;

                // With no model calendar the buffer is added as wall-clock time; with one it is
                // counted forward in working time from EndTime. Example without a calendar:
                // EndTime Mon 17:00 plus a one-day buffer gives Tue 17:00.
                var bufferedFinish = schedule == null ? EndTime + deadlineBuffer :
                    (new TimePeriodCollection(schedule.ConvertToNextWorkingTimeIntervals(EndTime, deadlineBuffer))).Finish;

                if (bufferedFinish >= projectFinishConstraint) {
                    return true;
                }

                if (taskFinishConstraints != null && taskFinishConstraints.ContainsKey(this)) {
                    var constraint = taskFinishConstraints[this];
                    if (bufferedFinish >= constraint) {
                        return true;
                    }
                }

                if (this.ChildActivities.Count == 0) {
                    // Walking up through the ancestors lets a leaf inherit links that start from
                    // its summary tasks.
                    for (var a = this as IActivity; a != null; a = a.Parent) {
                        // Links are found by scanning every activity's predecessor list for one
                        // coming from the current ancestor, so the cost grows with all activities
                        // times their predecessors for each level.
                        foreach (var successor in allActivities) {
                            foreach (var rl in Model.Dependencies.GetPredecessors(successor)) {
                                if (rl.FromActivity == a) {
                                    if (rl.Type == DependencyType.FinishToStart || rl.Type == DependencyType.StartToStart) {
                                        // The leaf's own buffered finish is used for every link,
                                        // including Start-to-Start links and links from an
                                        // ancestor.
                                        if (AdjustFinishForLag(bufferedFinish, rl.Lag, schedule) >= successor.StartTime) {
                                            if (successor.IsCritical(projectFinishConstraint, deadlineBuffer, taskFinishConstraints)) {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else {
                    foreach (var act in ChildActivities) {
                        if (act.IsCritical(projectFinishConstraint, deadlineBuffer, taskFinishConstraints)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies a link lag to a finish time. Without a calendar it is plain addition: Tue 12:00
        /// with a lag of -2 hours gives Tue 10:00. With a calendar, positive lag is counted forward
        /// and negative lag backward in working time, and both results are snapped forward to the
        /// next working time.
        /// </summary>
        private DateTime AdjustFinishForLag(DateTime finish, TimeSpan lag, WorkTimeSchedule schedule) {
            if (schedule == null) {
                return finish + lag;
            }
            if (lag >= TimeSpan.Zero) {
                DateTime laggedFinish = new TimePeriodCollection(schedule.ConvertToNextWorkingTimeIntervals(finish, lag)).Finish;
                return schedule.ConvertToNextWorkingTime(laggedFinish);
            }
            else {
                var laggedFinish = new TimePeriodCollection(schedule.ConvertToPreviousWorkingTimeIntervals(finish, -lag)).Finish;

                // we don't want to violate logic link, so we must not adjust to previous working time.

                return schedule.ConvertToNextWorkingTime(laggedFinish);
            }
        }
        #endregion

        #region Collection

        /// <summary>
        /// Lets the parent's predecessors bound a start requested by one of its children.
        /// </summary>
        void _childActivities_AdjustStartTimeForConstraints(object sender, AdjustStartTimeEventArgs args) {
            OnAdjustStartTimeForConstraints(args);
        }

        /// <summary>
        /// Events from this activity's own collection are re-sent with this activity as the sender;
        /// events from deeper activities keep their original sender.
        /// </summary>
        private void childActivities_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (sender is ActivitiesCollection) {
                sender = this;
            }
            OnChildCollectionChanged(sender, e);
        }

        private void childActivities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Listeners see this collection's own changes through the same ChildCollectionChanged
            // event as nested ones.
            OnChildCollectionChanged(this, e);

            if (e.Action == NotifyCollectionChangedAction.Remove) {
                // With the last child gone, the activity is a leaf again, so the model places it
                // at its own preferred start instead of at its children's span.
                if (ChildActivities.Count == 0) {
                    this.Model.ApplyPreferredStartTimeOnActivity(this, PreferredStartTime);
                }
            }
            // With the first child, CumulativeEffort switches from Effort to the children's total,
            // so the change is announced with Effort as the old value.
            if (e.Action == NotifyCollectionChangedAction.Add && ChildActivities.Count == 1) {
                OnPropertyChanged("CumulativeEffort", Effort);
            }
        }

        private void childActivities_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Child time changes queue a delayed update with a null tag, which reaches
            // TotalUpdate, but only when the model rolls summary times up; with that off, the
            // parent keeps its own times.
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime" || e.PropertyName == "PreferredStartTime" || e.PropertyName == "Effort") {
                if (Model.AutoCalculateSummaryTaskTimes) {
                    DelayUpdateUtil.TryDelayedUpdate(this, null);
                }
            }
            else if (e.PropertyName == "ProgressPercent") {
                // Progress and cumulative effort are copied straight from the collection's
                // aggregates rather than through a delayed update.
                ProgressPercent = ChildActivities.ProgressPercent;
            }
            else if (e.PropertyName == "CumulativeEffort") {
                CumulativeEffort = ChildActivities.CumulativeEffort;
            }
        }

        /// <summary>
        /// A free-form bag of extra values; changes to it raise no notification.
        /// </summary>
        public IDictionary<string, object> Properties { get { return propertiesDictionary; } }

        /// <summary>
        /// Starts from the shared counter; the setter accepts any value and does not check it
        /// against other activities' IDs.
        /// </summary>
        public int ID {
            get {
                return id;
            }
            set {
                if (id != value) {
                    id = value;
                    OnPropertyChanged("ID");
                }
            }
        }

        public ResourceAssignmentCollection Assignments {
            get {
                return _assignments;
            }
        }

        public int SortOrder {
            get {
                return _sortOrder;
            }
            set {
                if (_sortOrder != value) {
                    _sortOrder = value;
                    OnPropertyChanged("SortOrder");
                }
            }
        }

        /// <summary>
        /// In auto mode the default id is returned; otherwise the manually set id. Setting null or
        /// empty switches back to auto mode. Example: setting "1.2" returns "1.2"; setting ""
        /// afterwards returns DefaultWBSID.
        /// </summary>
        public string WBSID {
            get {
                if (IsAutoWBSID) {
                    return _defWbsID;
                }
                else {
                    return _wbsID;
                }
            }
            set {
                IsAutoWBSID = string.IsNullOrEmpty(value);
                if (_wbsID != value) {
                    _wbsID = value;
                    OnPropertyChanged("WBSID");
                }
            }
        }

        /// <summary>
        /// While in auto mode, the default id is the visible WBSID, so WBSID is announced as well.
        /// </summary>
        public string DefaultWBSID {
            get {
                return _defWbsID;
            }
            set {
                if (_defWbsID != value) {
                    _defWbsID = value;
                    OnPropertyChanged("DefaultWBSID");
                    if (IsAutoWBSID) {
                        OnPropertyChanged("WBSID");
                    }
                }
            }
        }

        /// <summary>
        /// Only code in this assembly can switch the mode directly; outside code does it by setting
        /// WBSID.
        /// </summary>
        public bool IsAutoWBSID {
            get {
                return _isAutoWBSID;
            }
            internal set {
                if (_isAutoWBSID != value) {
                    _isAutoWBSID = value;
                    OnPropertyChanged("IsAutoWBSID");
                }
            }
        }

        /// <summary>
        /// Kept up to date by UpdatePredecessorString from the model's current predecessor links.
        /// </summary>
        public string PredecessorIndexString {
            get {
                return _predecssorIndexString;
            }
            internal set {
                if (_predecssorIndexString != value) {
                    _predecssorIndexString = value;
                    OnPropertyChanged("PredecessorIndexString");
                }
            }
        }

        public string ActivityName {
            get {
                return _name;
            }
            set {
                if (_name != value) {
                    _name = value;
                    OnPropertyChanged("ActivityName");
                }
            }
        }

        public string Description {
            get {
                return _description;
            }
            set {
                if (_description != value) {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Returns a start of MinValue or MaxValue as is, and the start for zero or negative
        /// progress. Otherwise takes that percentage of the working hours and measures it forward
        /// from the start on the activity's or the model's calendar. Example: 25% of 16 hours is
        /// 240 minutes from the start.
        /// </summary>
        public DateTime ProgressEndTime {
            get {
                if (StartTime == DateTime.MaxValue || StartTime == DateTime.MinValue) {
                    return StartTime;
                }
                if (this.ProgressPercent <= 0) {
                    return this.StartTime;
                }
                var effort = GetWorkingHoursTimeSpan();
                var progressTimespan = TimeSpan.FromMinutes((ProgressPercent / 100.0) * effort.TotalMinutes);
                var progressEndTime = BaseGanttModel.ComputeEndTime(StartTime, progressTimespan, Schedule != null ? Schedule : this.Model.WorkTimeSchedule);
                return progressEndTime;
            }
        }

        /// <summary>
        /// Uses Effort unless the activity has assignments and a calendar exists; then it counts
        /// the calendar's working time between StartTime and EndTime. The resource calendar from
        /// GetScheduleToPlotWith is not consulted here.
        /// </summary>
        public TimeSpan GetWorkingHoursTimeSpan() {
            TimeSpan effort = Effort;
            var schedule = Schedule != null ? Schedule : this.Model.WorkTimeSchedule;
            if (this.Assignments.Count > 0 && schedule != null)
            {

                effort = schedule.GetEffort(StartTime, EndTime);
            }
            return effort;
        }
        #endregion
        #region IActivity Members

        /// <summary>
        /// Becomes null after Dispose, which IsDisposed relies on.
        /// </summary>
        public ActivitiesCollection ChildActivities {
            get { return _childActivities; }
        }

        #endregion
        #region IActivity Members

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler ChildCollectionChanged;

        /// <summary>
        /// The sender is this activity for its own collection's changes, or the deeper activity for
        /// nested ones.
        /// </summary>
        protected void OnChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
            if (ChildCollectionChanged != null) {
                ChildCollectionChanged(sender, args);
            }
        }

        #endregion

        #region IActivity Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shortcut for notices that carry no previous value.
        /// </summary>
        protected internal void OnPropertyChanged(string name) {
            OnPropertyChanged(name, null);
        }

        /// <summary>
        /// Time-related names first clear the end-time cache, refresh the milestone flag and raise
        /// "Times", which is not in the list, so the recursion stops there. "Assignments" also
        /// raises EndTime. The named event goes out after those, with the old value attached, and
        /// the name is then recorded. Example: an Effort change raises Times before Effort.
        /// </summary>
        protected virtual void OnPropertyChanged(string name, object oldValue) {
            if (name == "EndTime" || name == "StartTime" || name == "Effort" || name == "Duration" || name == "Assignments" || name == "IsMilestone") {
                OnTimesChanged();
                OnPropertyChanged("Times", oldValue);
            }

            if (name == "Assignments") {
                OnPropertyChanged("EndTime");
            }
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedWithOldValueEventArgs(name, oldValue));
            }
            RecordLatestPropertyChange(name);
        }

        #endregion

        /// <summary>
        /// Skips names that only affect layout or the combined Times notice. The model must be a
        /// BaseGanttModel whenever recording is on, or the cast throws. Each name is stored once
        /// however often it changes.
        /// </summary>
        private void RecordLatestPropertyChange(string propName) {
            if (!Model.RecordLatestPropertyChanges || propName == "Times" || propName == "IsVisible" || propName == "IsExpanded") {
                return;
            }

            ((BaseGanttModel)Model).OnBeforeRecordingPropChange(this);

            if (!LatestPropertyChanges.Contains(propName)) {
                LatestPropertyChanges.Add(propName);
            }
        }

        public LatestPropertyChangesList LatestPropertyChanges {
            get {
                return this._latestPropertyChanges;
            }
        }

        /// <summary>
        /// Called by dependency collection to notify that a predecessor dependency is just added.
        /// </summary>
        /// <param name="dependency"></param>
        public virtual void OnAddedPredecessorDependency(IActivityDependency dependency) {
            // Only links pointing at this activity are watched, so their changes rebuild this
            // activity's predecessor string.
            if (dependency.ToActivity == this) {
                dependency.PropertyChanged += dependency_PropertyChanged;
                UpdatePredecessorString();
            }
        }

        /// <summary>
        /// Called by dependency collection to notify that a predecessor dependency is just removed.
        /// </summary>
        /// <param name="dependency"></param>
        public virtual void OnRemovedPredecessorDependency(IActivityDependency dependency) {
            // Unsubscribes without checking the link's target; removing a handler that was never
            // added has no effect.
            dependency.PropertyChanged -= dependency_PropertyChanged;
            UpdatePredecessorString();
        }

        private void dependency_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            UpdatePredecessorString();
        }

        /// <summary>
        /// Rebuilds the string from the model's predecessors of this activity, formatting lags in
        /// hours or not as the model specifies.
        /// </summary>
        internal void UpdatePredecessorString() {
            if (processingPredString) {
                return;
            }

            string predStr = DataBoundGanttModel.ConstructPredecessorString(Model.Dependencies.GetPredecessors(this), Model.LagStringUnitsInHours);
            this.PredecessorIndexString = predStr;
        }

        /// <summary>
        /// A summary activity with auto-calculated times shifts each child instead of itself and
        /// lets the roll-up move it. A leaf only ever moves later: its start becomes the model's
        /// valid start for its effort at or after the target. Example: start Mon with target Wed
        /// moves it; target Sun before does nothing.
        /// </summary>
        public void ShiftForwardTo(DateTime startTime) {
            if ((ChildActivities.Count > 0) && (Model.AutoCalculateSummaryTaskTimes)) {
                using (new DelayUpdates()) {
                    foreach (IActivity child in ChildActivities) {
                        child.ShiftForwardTo(startTime);
                    }
                }
            }
            else if (this.StartTime < startTime) {
                var newStartTime = this.Model.ConvertToValidStartTime(startTime, TimeSpan.Zero, this.Effort);
                this.StartTime = newStartTime;
            }
        }

        /// <summary>
        /// Name, start date, effort in hours and child count, for debugging output.
        /// </summary>
        public override string ToString() {
            return String.Format("{0}; {1}/{2}hrs; ChildCount: {3} ", this.ActivityName, this.StartTime.ToShortDateString(), this.Effort.TotalHours, this.ChildActivities.Count);
        }

        public bool IsReadOnly {
            get {
                return _isReadOnly;
            }
            set {
                if (_isReadOnly != value) {
                    _isReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }

        /// <summary>
        /// Unblocking a parent lets its children's times be recalculated, since they were held to
        /// the parent's start while blocked.
        /// </summary>
        public bool IsStartTimeBlockedForCorrection {
            get {
                return _isStartTimeBlockedForCorrection;
            }
            set {
                if (_isStartTimeBlockedForCorrection != value) {
                    _isStartTimeBlockedForCorrection = value;

                    if (_isStartTimeBlockedForCorrection == false && IsParent) {
                        ChildActivities.RecalculateTimes();
                    }

                    OnPropertyChanged("IsStartTimeBlockedForCorrection");
                }
            }
        }

        /// <summary>
        /// Unblocking a parent's end triggers the same child recalculation as unblocking its start.
        /// </summary>
        public bool IsEndTimeBlockedForCorrection {
            get {
                return _isEndTimeBlockedForCorrection;
            }
            set {
                if (_isEndTimeBlockedForCorrection != value) {
                    _isEndTimeBlockedForCorrection = value;

                    if (_isEndTimeBlockedForCorrection == false && IsParent) {
                        ChildActivities.RecalculateTimes();
                    }

                    OnPropertyChanged("IsEndTimeBlockedForCorrection");
                }
            }
        }

        /// <summary>
        /// A blocked start is its own minimum. Otherwise the minimum is the latest of each
        /// Finish-to-Start predecessor's end plus lag, each Start-to-Start predecessor's start plus
        /// lag, and the parent's own minimum, computed recursively up the tree. Other link types
        /// are ignored; with no links and no parent the result is MinValue.
        /// </summary>
        public DateTime CalcMinStartTime(bool predcessorsById) {
            if (IsStartTimeBlockedForCorrection) {
                return StartTime;
            }

            var minStartTime = DateTime.MinValue;

            var toSchedule = Model.WorkTimeSchedule;
            var toSchedulePlot = GetScheduleToPlotWith(toSchedule);

            // Predecessors can be found by ID or by this object, as the caller chooses.
            var predecessorList = predcessorsById ? Model.Dependencies.GetPredecessors(ID) : Model.Dependencies.GetPredecessors(this);

            foreach (var constraint in predecessorList) {
                switch (constraint.Type) {
                    case DependencyType.FinishToStart: {
                            var predStart = TimeComputingUtils.AddLagToStartTime(constraint.FromActivity.EndTime, constraint.Lag, toSchedulePlot);
                            if (predStart > minStartTime) {
                                minStartTime = predStart;
                            }
                            break;
                        }
                    case DependencyType.StartToStart: {
                            var predStart = TimeComputingUtils.AddLagToStartTime(constraint.FromActivity.StartTime, constraint.Lag, toSchedulePlot);
                            if (predStart > minStartTime) {
                                minStartTime = predStart;
                            }
                            break;
                        }
                }
            }

            if (Parent != null) {
                var parentPredStart = Parent.CalcMinStartTime(false);
                if (parentPredStart > minStartTime) {
                    minStartTime = parentPredStart;
                }
            }

            return minStartTime;
        }

        /// <summary>
        /// Starts the cached walk over successors, parents and children, then has the model clear
        /// every activity's cache flags, so the next call recomputes from scratch instead of
        /// reusing this walk's values.
        /// </summary>
        public DateTime CalcMaxStartTime(bool successorsById, bool calcWithoutChildren = false, bool calcWithoutParents = false) {
            var maxStartTime = CalcMaxStartTimeInternal(successorsById, false, false);
            this.Model.ResetAllMaxTimeCacheCalculatedMarks();
            return maxStartTime;
        }

        /// <summary>
        /// Returns the latest start that keeps every successor link satisfied. Each activity
        /// computes once per walk: the result is stored in MaxStartTime with
        /// IsMaxStartTimeCalculated set, and later visits reuse it. MaxValue means no bound.
        /// </summary>
        private DateTime CalcMaxStartTimeInternal(bool successorsById, bool calcWithoutChildren = false, bool calcWithoutParents = false) {
            if (IsStartTimeBlockedForCorrection) {
                return StartTime;
            }

            if (IsMaxStartTimeCalculated) {
                return MaxStartTime;
            }

            var maxStartTime = DateTime.MaxValue;

            var schedule = Model.WorkTimeSchedule;

            var successorList = successorsById ? this.Model.Dependencies.GetSuccessors(ID) : this.Model.Dependencies.GetSuccessors(this);

            foreach (var constraint in successorList) {
                var successor = constraint.ToActivity as BaseActivity;
                if (successor != null) {
                    // Each successor's lag is counted on that successor's calendar.
                    var succToSchedulePlot = successor.GetScheduleToPlotWith(schedule);
                    switch (constraint.Type) {
                        case DependencyType.StartToStart: {
                                // min ES of successors less successor lag
                                DateTime successorStart;
                                // A fixed successor, being read-only or blocked, bounds this
                                // activity with its current times; a movable one uses its own
                                // latest start, tightened by the start implied by its latest end.
                                if (successor.IsReadOnly ||
                                successor.IsStartTimeBlockedForCorrection || successor.IsEndTimeBlockedForCorrection) {
                                    successorStart = successor.StartTime;
                                }
                                else {
                                    successorStart = successor.CalcMaxStartTimeInternal(false, false, calcWithoutParents);

                                    var successorMinEndTime = successor.CalcMaxEndTime(false, calcWithoutParents);
                                    if (successorMinEndTime != DateTime.MaxValue) {
                                        var successorStartMinEndTime = successor.CalcStartTime(successorMinEndTime);
                                        if (successorStartMinEndTime < successorStart) {
                                            successorStart = successorStartMinEndTime;
                                        }
                                    }
                                }

                                // An unbounded successor is skipped, so no lag arithmetic is done
                                // on MaxValue.
                                if (successorStart != DateTime.MaxValue) {
                                    var subStart = TimeComputingUtils.AddLagToStartTime(successorStart, -constraint.Lag, succToSchedulePlot);
                                    if (subStart < maxStartTime) {
                                        maxStartTime = subStart;
                                    }
                                }
                                break;
                            }
                        // Start-to-Finish links bound this start by the successor's latest end
                        // less the lag; a summary successor's current end is used instead of a
                        // recursive bound.
                        case DependencyType.StartToFinish: {
                                // min EF of successors less successor lag
                                DateTime successorEnd;
                                if (successor.IsReadOnly ||
                                successor.IsStartTimeBlockedForCorrection || successor.IsEndTimeBlockedForCorrection) {
                                    successorEnd = successor.EndTime;
                                }
                                else if (successor.IsParent) {
                                    successorEnd = successor.EndTime;
                                }
                                else {
                                    successorEnd = successor.CalcMaxEndTimeInternal(false, calcWithoutParents);

                                    var successorMinStartTime = successor.CalcMaxStartTimeInternal(false, false, calcWithoutParents);
                                    if (successorMinStartTime != DateTime.MaxValue) {
                                        var successorStartMinEndTime = successor.CalcEndTime(successorMinStartTime);
                                        if (successorStartMinEndTime < successorEnd) {
                                            successorEnd = successorStartMinEndTime;
                                        }
                                    }
                                }

                                if (successorEnd != DateTime.MaxValue) {
                                    var subEnd = TimeComputingUtils.AddLagToStartTime(successorEnd, -constraint.Lag, succToSchedulePlot);
                                    if (subEnd < maxStartTime) {
                                        maxStartTime = subEnd;
                                    }
                                }
                                break;
                            }
                    }
                }
            }

            // A parent may not start later than its earliest child can, counting both each child's
            // latest start and the start implied by its latest end.
            if (IsParent && !calcWithoutChildren) {
                var maxChildStart = DateTime.MaxValue;

                foreach (BaseActivity child in ChildActivities) {
                    // Children are computed without their parent term, so the walk does not go
                    // back up into this parent.
                    var childMaxStart = child.CalcMaxStartTimeInternal(false, false, true);
                    if (maxChildStart > childMaxStart) {
                        maxChildStart = childMaxStart;
                    }

                    var childMaxEnd = child.CalcMaxEndTimeInternal(false, true);
                    if (childMaxEnd != DateTime.MaxValue) {
                        childMaxStart = child.CalcStartTime(childMaxEnd);
                        if (maxChildStart > childMaxStart) {
                            maxChildStart = childMaxStart;
                        }
                    }
                }

                if (maxStartTime > maxChildStart) {
                    maxStartTime = maxChildStart;
                }
            }

            // The parent's own latest start, computed without its children to avoid a loop,
            // applies only when it is earlier than both the current bound and the earliest sibling
            // start. Example: siblings start Tue and the parent's bound is Mon, so Mon applies; a
            // Wed bound is ignored.
            if (Parent != null && !Parent.IsStartTimeBlockedForCorrection && !calcWithoutParents) {
                var maxSiblingStart = DateTime.MaxValue;

                if (Parent.ChildActivities.Count > 1) {
                    // Siblings are told apart by ID.
                    maxSiblingStart = Parent.ChildActivities.Where(child => child.ID != ID).Min(child => child.StartTime);
                }

                var parentMaxStart = ((BaseActivity)Parent).CalcMaxStartTimeInternal(false, true, false);
                if (parentMaxStart < maxSiblingStart && parentMaxStart < maxStartTime) {
                    maxStartTime = parentMaxStart;
                }
            }

            // The memo doubles as the public MaxStartTime, so the value stays visible after the
            // flags are reset.
            IsMaxStartTimeCalculated = true;
            MaxStartTime = maxStartTime;

            return maxStartTime;
        }

        /// <summary>
        /// A blocked end is its own minimum. Otherwise the minimum is the latest Finish-to-Finish
        /// predecessor end plus lag and Start-to-Finish predecessor start plus lag, raised to the
        /// latest child minimum for a parent.
        /// </summary>
        public DateTime CalcMinEndTime(bool predcessorsById, bool calcWithoutChildren = false) {
            if (IsEndTimeBlockedForCorrection) {
                return EndTime;
            }

            var minEndTime = DateTime.MinValue;

            var schedule = Model.WorkTimeSchedule;
            var toSchedulePlot = GetScheduleToPlotWith(schedule);

            var predecessorList = predcessorsById ? this.Model.Dependencies.GetPredecessors(ID) : this.Model.Dependencies.GetPredecessors(this);

            foreach (var constraint in predecessorList) {
                switch (constraint.Type) {
                    case DependencyType.FinishToFinish: {
                            var predEnd = TimeComputingUtils.AddLagToStartTime(constraint.FromActivity.EndTime, constraint.Lag, toSchedulePlot);
                            if (predEnd > minEndTime) {
                                minEndTime = predEnd;
                            }
                            break;
                        }
                    case DependencyType.StartToFinish: {
                            var predStart = TimeComputingUtils.AddLagToStartTime(constraint.FromActivity.StartTime, constraint.Lag, toSchedulePlot);
                            if (predStart > minEndTime) {
                                minEndTime = predStart;
                            }
                            break;
                        }
                }
            }

            if (IsParent && !calcWithoutChildren) {
                // Only reached when children exist, so Max always has items.
                var childrenMax = ChildActivities.Max(child => child.CalcMinEndTime(false));

                if (minEndTime < childrenMax) {
                    minEndTime = childrenMax;
                }
            }

            // For a child of an unblocked parent, the parent's minimum end, computed without its
            // children, replaces the result whenever it is later than the latest sibling end.
            if (Parent != null && !Parent.IsEndTimeBlockedForCorrection) {
                var siblingMin = DateTime.MinValue;

                if (Parent.ChildActivities.Count > 1) {
                    siblingMin = Parent.ChildActivities.Where(child => child.ID != ID).Max(child => child.EndTime);
                }

                var parentPredStart = Parent.CalcMinEndTime(false, true);
                if (parentPredStart > siblingMin) {
                    minEndTime = parentPredStart;
                }
            }

            return minEndTime;
        }

        /// <summary>
        /// Same wrapper pattern as CalcMaxStartTime: a cached walk followed by a reset of all cache
        /// flags.
        /// </summary>
        public DateTime CalcMaxEndTime(bool successorsById, bool calcWithoutParents = false) {
            var maxStartTime = CalcMaxEndTimeInternal(successorsById, false);
            this.Model.ResetAllMaxTimeCacheCalculatedMarks();
            return maxStartTime;
        }

        /// <summary>
        /// Returns the latest end that keeps successor links satisfied. Finish-to-Start successors
        /// give their latest start less lag; Finish-to-Finish successors give their latest end less
        /// lag; the parent's latest end caps the result. Results are cached in MaxEndTime for the
        /// rest of the walk.
        /// </summary>
        private DateTime CalcMaxEndTimeInternal(bool successorsById, bool calcWithoutParents = false) {
            if (IsEndTimeBlockedForCorrection) {
                return EndTime;
            }

            if (IsMaxEndTimeCalculated) {
                return MaxEndTime;
            }

            var maxEndTime = DateTime.MaxValue;

            var schedule = Model.WorkTimeSchedule;

            var successorList = successorsById ? this.Model.Dependencies.GetSuccessors(ID) : this.Model.Dependencies.GetSuccessors(this);

            foreach (var constraint in successorList) {
                var successor = constraint.ToActivity as BaseActivity;
                if (successor != null) {
                    var succToSchedulePlot = successor.GetScheduleToPlotWith(schedule);
                    switch (constraint.Type) {
                        case DependencyType.FinishToStart: {
                                // min ES of successors less successor lag
                                DateTime successorStart;
                                if (successor.IsReadOnly ||
                                successor.IsStartTimeBlockedForCorrection || successor.IsEndTimeBlockedForCorrection) {
                                    successorStart = successor.StartTime;
                                }
                                else {
                                    successorStart = successor.CalcMaxStartTimeInternal(false, false, calcWithoutParents);
                                    var successorMinEnd = successor.CalcMaxEndTimeInternal(false, calcWithoutParents);
                                    if (successorMinEnd != DateTime.MaxValue) {
                                        var successorStartMinEnd = successor.CalcStartTime(successorMinEnd);
                                        if (successorStartMinEnd < successorStart) {
                                            successorStart = successorStartMinEnd;
                                        }
                                    }
                                }

                                if (successorStart != DateTime.MaxValue) {
                                    var subEnd = TimeComputingUtils.AddLagToStartTime(successorStart, -constraint.Lag, succToSchedulePlot);
                                    if (subEnd < maxEndTime) {
                                        maxEndTime = subEnd;
                                    }
                                }
                                break;
                            }
                        case DependencyType.FinishToFinish: {
                                // min EF of successors less successor lag
                                DateTime successorEnd;
                                if (successor.IsReadOnly ||
                                successor.IsStartTimeBlockedForCorrection || successor.IsEndTimeBlockedForCorrection) {
                                    successorEnd = successor.EndTime;
                                }
                                else if (successor.IsParent) {
                                    successorEnd = successor.EndTime;
                                }
                                else {
                                    successorEnd = successor.CalcMaxEndTimeInternal(false, calcWithoutParents);

                                    // This nested start bound is computed with its parent term
                                    // included.
                                    var successorMinStart = successor.CalcMaxStartTimeInternal(false, false, false);
                                    if (successorMinStart != DateTime.MaxValue) {
                                        var successorStartMinEnd = successor.CalcEndTime(successorMinStart);
                                        if (successorStartMinEnd < successorEnd) {
                                            successorEnd = successorStartMinEnd;
                                        }
                                    }
                                }

                                if (successorEnd != DateTime.MaxValue) {
                                    var subEnd = TimeComputingUtils.AddLagToStartTime(successorEnd, -constraint.Lag, succToSchedulePlot);
                                    if (subEnd < maxEndTime) {
                                        maxEndTime = subEnd;
                                    }
                                }
                                break;
                            }
                    }
                }
            }

            if (Parent != null && !calcWithoutParents) {
                var parentPredEnd = ((BaseActivity)Parent).CalcMaxEndTimeInternal(false, false);
                if (parentPredEnd < maxEndTime) {
                    maxEndTime = parentPredEnd;
                }
            }

            IsMaxEndTimeCalculated = true;
            MaxEndTime = maxEndTime;

            return maxEndTime;
        }

        /// <summary>
        /// Measures the current Duration backward from endTime on the plotting calendar.
        /// </summary>
        public DateTime CalcStartTime(DateTime endTime) {
            return CalcStartTime(endTime, Duration);
        }

        private DateTime CalcStartTime(DateTime endTime, TimeSpan duration) {
            var schedule = GetScheduleToPlotWith(this.Model.WorkTimeSchedule);
            return BaseGanttModel.ComputeStartTime(endTime, duration, schedule);
        }

        /// <summary>
        /// Measures the current Duration forward from startTime on the plotting calendar.
        /// </summary>
        public DateTime CalcEndTime(DateTime startTime) {
            return CalcEndTime(startTime, Duration);
        }

        private DateTime CalcEndTime(DateTime startTime, TimeSpan duration) {
            var schedule = GetScheduleToPlotWith(this.Model.WorkTimeSchedule);
            return BaseGanttModel.ComputeEndTime(startTime, duration, schedule);
        }

        /// <summary>
        /// Returns zero for an empty or reversed span and MaxValue when either end is open.
        /// Otherwise it is wall-clock time without a calendar, or working time with one. Example
        /// without a calendar: Mon 8:00 to Mon 12:00 gives 4 hours.
        /// </summary>
        public TimeSpan CalcDuration(DateTime start, DateTime end) {
            if (start >= end) {
                return TimeSpan.Zero;
            }

            if (start == DateTime.MinValue || end == DateTime.MaxValue) {
                return TimeSpan.MaxValue;
            }

            var schedule = Model.WorkTimeSchedule;
            var schedulePlot = GetScheduleToPlotWith(schedule);
            if (schedulePlot == null) {
                return end - start;
            }

            return schedulePlot.GetEffort(start, end);
        }

        /// <summary>
        /// These six bounds are filled by RecalcTimeConstraints and opened again by
        /// ResetTimeConstraints; the Constrainted setters clamp to whatever they last held.
        /// </summary>
        public DateTime MinStartTime { get; private set; }

        public DateTime MaxStartTime { get; private set; }

        public DateTime MinEndTime { get; private set; }

        public DateTime MaxEndTime { get; private set; }

        public TimeSpan MinDuration { get; private set; }

        public TimeSpan MaxDuration { get; private set; }

        /// <summary>
        /// Zero and MaxValue pass through unchanged, so an open bound is not converted into a
        /// finite effort.
        /// </summary>
        public TimeSpan MinEffort {
            get {
                if (MinDuration == TimeSpan.Zero || MinDuration == TimeSpan.MaxValue) {
                    return MinDuration;
                }
                return this.Model.ConvertDurationToEffort(this.MinDuration, this);
            }
        }

        public TimeSpan MaxEffort {
            get {
                if (MaxDuration == TimeSpan.Zero || MaxDuration == TimeSpan.MaxValue) {
                    return MaxDuration;
                }
                return this.Model.ConvertDurationToEffort(this.MaxDuration, this);
            }
        }

        /// <summary>
        /// Cache flags for the max-time walks, set by the internal methods and cleared through the
        /// model after each public call.
        /// </summary>
        public bool IsMaxStartTimeCalculated { get; set; }

        public bool IsMaxEndTimeCalculated { get; set; }

        /// <summary>
        /// Durations are derived from the four times: the shortest span runs from the latest start
        /// to the earliest end, the longest from the earliest start to the latest end. Example
        /// without a calendar: MinStartTime Mon 8:00 and MaxEndTime Fri 17:00 give a MaxDuration of
        /// 4 days 9 hours.
        /// </summary>
        public void RecalcTimeConstraints(bool dependenciesById) {
            MinStartTime = CalcMinStartTime(dependenciesById);
            MaxStartTime = CalcMaxStartTime(dependenciesById);
            MinEndTime = CalcMinEndTime(dependenciesById);
            MaxEndTime = CalcMaxEndTime(dependenciesById);
            MinDuration = CalcDuration(MaxStartTime, MinEndTime);
            MaxDuration = CalcDuration(MinStartTime, MaxEndTime);
        }

        /// <summary>
        /// Opens every bound; the constructor calls it so a new activity is unconstrained.
        /// </summary>
        public void ResetTimeConstraints() {
            MinStartTime = DateTime.MinValue;
            MaxStartTime = DateTime.MaxValue;
            MinEndTime = DateTime.MinValue;
            MaxEndTime = DateTime.MaxValue;
            MinDuration = TimeSpan.Zero;
            MaxDuration = TimeSpan.MaxValue;
        }

        public DateTime ConstraintedStartTime {
            get {
                return this.StartTime;
            }
            set {
                // The new value is compared with the start's date at midnight, so picking the date
                // the activity already starts on changes nothing.
                if (StartTime.Date == value) {
                    return;
                }

                var toSchedulePlot = GetScheduleToPlotWith(Model.WorkTimeSchedule);

                // The earliest start is the later of MinStartTime and the start needed to still
                // end at MinEndTime; the latest start is the earlier of MaxStartTime and the start
                // that ends at MaxEndTime.
                var minStartTime = MinStartTime;
                if (MinEndTime != DateTime.MinValue) {
                    minStartTime = TimeComputingUtils.GetMax(BaseGanttModel.ComputeStartTime(MinEndTime, Duration, toSchedulePlot), minStartTime);
                }


                var maxStartTime = MaxStartTime;

                if (MaxEndTime != DateTime.MaxValue) {
                    maxStartTime = TimeComputingUtils.GetMin(BaseGanttModel.ComputeStartTime(MaxEndTime, Duration, toSchedulePlot), maxStartTime);
                }


                var startTime = value;

                // Clamped into the window, then stored as both preferred and actual start.
                // Example: picking Wed when the earliest allowed start is Thu gives Thu.
                startTime = TimeComputingUtils.GetMax(startTime, minStartTime);
                startTime = TimeComputingUtils.GetMin(startTime, maxStartTime);

                PreferredStartTime = startTime;
                StartTime = startTime;
            }
        }

        public DateTime ConstraintedEndTime {
            get {
                return this.EndTime;
            }
            set {
                var oldEndTime = this.EndTime;
                // As with the start, picking the date the activity already ends on changes
                // nothing.
                if (oldEndTime.Date == value) {
                    return;
                }
                var toSchedulePlot = GetScheduleToPlotWith(Model.WorkTimeSchedule);

                var endTime = value;
                // A non-milestone's end is pulled back to the previous working time, so a date
                // picked at midnight lands at the end of the last working period.
                if (Duration != TimeSpan.Zero && toSchedulePlot != null) {
                    endTime = toSchedulePlot.ConvertToPreviousWorkingTime(endTime);
                }

                // An end before the start, or any end for a milestone, moves the whole activity
                // instead of resizing it, which is not allowed while the start is blocked.
                if (endTime < StartTime || Duration == TimeSpan.Zero) {
                    // we must not shift Start date if the start date is blocked for correction
                    if (IsStartTimeBlockedForCorrection) {
                        return;
                    }

                    // The end window comes from the end bounds and from the ends implied by the
                    // start bounds at the current duration.
                    var minEndTime = MinEndTime;
                    if (MinStartTime != DateTime.MinValue) {
                        minEndTime = TimeComputingUtils.GetMax(BaseGanttModel.ComputeEndTime(MinStartTime, Duration, toSchedulePlot), minEndTime);
                    }

                    var maxEndTime = MaxEndTime;

                    if (MaxStartTime != DateTime.MaxValue) {
                        maxEndTime = TimeComputingUtils.GetMin(BaseGanttModel.ComputeEndTime(MaxStartTime, Duration, toSchedulePlot), maxEndTime);
                    }

                    endTime = TimeComputingUtils.GetMax(endTime, minEndTime);
                    endTime = TimeComputingUtils.GetMin(endTime, maxEndTime);

                    if (Duration != TimeSpan.Zero) {
                        var startTime = BaseGanttModel.ComputeStartTime(endTime, Duration, toSchedulePlot);
                        // If keeping the duration would start at or before MinStartTime, the
                        // activity is pinned to MinStartTime and ends at the last working time
                        // before the next midnight.
                        if (startTime <= this.MinStartTime) {
                            this.StartTime = MinStartTime;
                            this.EndTime = toSchedulePlot != null ? toSchedulePlot.ConvertToPreviousWorkingTime(MinStartTime.Date.AddDays(1.0)) : MinStartTime.Date.AddDays(1.0);
                        }
                        else {
                            this.StartTime = startTime;
                        }
                    }
                    else {
                        // A milestone moves by the same amount as its end. Example: end Wed 9:00
                        // moved to Mon 9:00 gives a shift of two days, so the start moves two days
                        // earlier.
                        var shift = this.EndTime - endTime;
                        this.StartTime = this.StartTime - shift;
                    }
                    return;
                }

                // A normal end change is clamped only by MinEndTime and MaxEndTime, then set
                // through EndTime, which changes effort and keeps the start.
                endTime = TimeComputingUtils.GetMax(endTime, MinEndTime);
                endTime = TimeComputingUtils.GetMin(endTime, MaxEndTime);

                EndTime = endTime;
            }
        }

        /// <summary>
        /// True while the child collection holds any activity; this decides whether times are
        /// derived from children.
        /// </summary>
        public bool IsParent {
            get {
                return ChildActivities.Count != 0;
            }
        }
        #region IActivity Members
        #region Indent/Outdent
        /// <summary>
        /// Fits this activity into a new parent's window before indenting. A start earlier than
        /// both the parent's start and MinStartTime moves to that MinStartTime. An end past both
        /// the parent's end and MaxEndTime moves the activity back to end at MaxEndTime; if that
        /// would start before MinStartTime, the end is cut to MaxEndTime instead and the start
        /// kept.
        /// </summary>
        public void AdjustIndentTimes(IActivity newParent) {

            if (StartTime < newParent.StartTime && StartTime < newParent.MinStartTime) {
                var shiftedStart = newParent.MinStartTime;

                PreferredStartTime = shiftedStart;
                StartTime = shiftedStart;
            }

            if (EndTime >= newParent.EndTime && EndTime > newParent.MaxEndTime) {
                var shiftedStart = CalcStartTime(newParent.MaxEndTime);
                if (shiftedStart < newParent.MinStartTime) {
                    EndTime = newParent.MaxEndTime;
                    return;
                }

                PreferredStartTime = shiftedStart;
                StartTime = shiftedStart;
            }
        }
        #endregion

        #region IActivity Members
        /// <summary>
        /// This class itself calls neither start-time raiser; callers bracket their own start moves
        /// with them.
        /// </summary>
        public event EventHandler<EventArgs> BeforeActivityStartTimeChanging;
        public void RaiseBeforeActivityStartTimeChanging() {
            if (BeforeActivityStartTimeChanging != null) {
                BeforeActivityStartTimeChanging(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> ActivityStartTimeChanged;
        public void RaiseActivityStartTimeChanged() {
            if (ActivityStartTimeChanged != null) {
                ActivityStartTimeChanged(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> BeforeActivityDurationChanging;
        /// <summary>
        /// The Duration and Effort setters raise this pair around each outside change, once per
        /// change.
        /// </summary>
        public void RaiseBeforeActivityDurationChanging() {
            if (BeforeActivityDurationChanging != null) {
                BeforeActivityDurationChanging(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> ActivityDurationChanged;
        public void RaiseActivityDurationChanged() {
            if (ActivityDurationChanged != null) {
                ActivityDurationChanged(this, new EventArgs());
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Plain layout values with no change notices.
        /// </summary>
        public double LeftOffsetX { get; set; }

        public double RightOffsetX { get; set; }

        #region IUIUpdateable Members

        /// <summary>
        /// The tag must be null or a string, or the cast throws. The assignments tag only refreshes
        /// the affected notices; any other tag, null included, runs the full roll-up.
        /// </summary>
        public virtual void PartialUpdate(object tag)
        {
            if (tag != null && (string)tag == "AssignmentsCollectionChanged") {
                OnPropertyChanged("Assignments");
                OnPropertyChanged("EndTime");
                OnPropertyChanged("Duration");
                return;
            }

            TotalUpdate();
        }

        /// <summary>
        /// Runs only for a parent when the model rolls summary times up; otherwise nothing changes.
        /// </summary>
        public virtual void TotalUpdate()
        {
            if ((ChildActivities.Count > 0) && (Model.AutoCalculateSummaryTaskTimes))
            {
                // Kept so the end logic below can tell whether the roll-up actually moved the
                // start.
                DateTime prevStartTime = StartTime;

                StartTime = ChildActivities.StartTime;
                
                // MinValue from the collection means it has no preferred start, and the current
                // one is kept.
                if (ChildActivities.PreferredStartTime != DateTime.MinValue) {
                    PreferredStartTime = ChildActivities.PreferredStartTime;
                }

                // && binds tighter than ||, so a blocked end alone takes the first branch. That
                // branch keeps the end and lets UpdateEndTime recompute effort; it also runs while
                // the children are recalculating, when the start moved but the end still matches
                // the children's.
                if (ChildActivities.isRecalculatingTimes && prevStartTime != ChildActivities.StartTime && EndTime != DateTime.MinValue && EndTime == ChildActivities.EndTime
                    || IsEndTimeBlockedForCorrection) {
                    UpdateEndTime(EndTime);
                }
                else {
                    // Otherwise the end follows the children's end, which goes through the EndTime
                    // setter and recomputes effort.
                    EndTime = ChildActivities.EndTime;
                }
            }
        }

        #endregion
    }
}
