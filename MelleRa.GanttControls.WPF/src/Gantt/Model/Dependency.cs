using System;
using System.ComponentModel;
using System.Linq;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A Dependency is realized as constraints on which IActivities
    /// another IActivity can start after. This object serves as our mechanism
    /// of prohibiting unsafe moves of activities.
    /// </summary>
    public class Dependency : IActivityDependency, INotifyPropertyChanged, IDisposable, IUIUpdateable
    {
        private bool ensuringActivityOrder;

        /// <summary>
        /// Gets the parent model.
        /// </summary>
        private IGanttModel Model { get; set; }

        /// <summary>
        /// Constructs a new Dependency using the FinishToStart type.
        /// </summary>
        /// <param name="from">The activity from.</param>
        /// <param name="to">The activity to.</param>
        internal Dependency(IGanttModel model, IActivity from, IActivity to) : this(model, from, to, DependencyType.FinishToStart)
        {
        }

        /// <summary>
        /// Constructs a new Dependency.
        /// </summary>
        /// <param name="from">The activity from.</param>
        /// <param name="to">The activity to.</param>
        /// <param name="type">The dependency type.</param>
        internal Dependency(IGanttModel model, IActivity from, IActivity to, DependencyType type)
        {
            this.Model = model;
            this.FromActivity = from;
            this.ToActivity = to;
            this.Type = type;
            this.Lag = TimeSpan.Zero;

            // Activity dependent properties are reflected in this dependency
            this.FromActivity.PropertyChanged += new PropertyChangedEventHandler(Activity_PropertyChanged);
            this.ToActivity.PropertyChanged += new PropertyChangedEventHandler(Activity_PropertyChanged);

            // The initial check is deferred and skipped entirely while a model is being loaded.
            this.TryUpdate();
        }

        #region IDisposable

        public void Dispose()
        {
            this.FromActivity.PropertyChanged -= new PropertyChangedEventHandler(Activity_PropertyChanged);
            this.ToActivity.PropertyChanged -= new PropertyChangedEventHandler(Activity_PropertyChanged);

            // Queued updates for this dependency are dropped so EnsureActivityOrder never runs on
            // a removed link.
            DelayUpdateUtil.RemoveUpdates(this);

            // no need to update and pull to right the activity if the activity is getting deleted
            // (while it's being edited), as the "Schedule from finish" scheduling mode would to otherwise
            // happen for deleted activities
            if (ToActivity is BaseActivity && (ToActivity as BaseActivity).IsDisposed)
            {
                return;
            }

            /// Apply preferred start time to previously constrained activity
            Model.ApplyPreferredStartTimeOnActivity(ToActivity, ToActivity.PreferredStartTime);

        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event occurs when a user has changed a property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Calls the PropertyChanged registered handler to indicate that the specified property has changed.
        /// </summary>
        /// <param name="name">The name of the property that changed.</param>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }

            // A change of Type or Lag alters the rule, so the ordering is rechecked.
            MonitorThisChanges(name);
        }

        private void TryUpdate()
        {
            if (!DataBoundGanttModel.IsBuildingModel)
            {
                DelayUpdateUtil.TryDelayedUpdate(this, null);
            }
        }

        /// <summary>
        /// Conditionally updates this object as the result of an interrelated change.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        private void MonitorThisChanges(string propertyName)
        {
            if (propertyName == "Type" || propertyName == "Lag")
            {
                TryUpdate();
            }
        }

        private void Activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the timing of either task can invalidate the ordering. Other properties are
            // relevant only when they change the predecessor's displayed index.
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime")
            {
                TryUpdate();
            }
            else if (sender == FromActivity)
            {
                if (e.PropertyName == "SortOrder")
                {
                    if (ToActivity is BaseActivity)
                    {
                        (ToActivity as BaseActivity).OnPropertyChanged("PredecessorIndexString");
                    }
                }
            }
       }
        #endregion

        #region IUIUpdateable Members

        void IUIUpdateable.PartialUpdate(object tag)
        {
            (this as IUIUpdateable).TotalUpdate();
        }

        void IUIUpdateable.TotalUpdate()
        {
            EnsureActivityOrder();
        }

        #endregion

        /// <summary>
        /// Determines whether moving the specified activity to the start time is allowable
        /// based on it's predecessors.
        /// </summary>
        /// <param name="activity">The activity being moved or resized.</param>
        /// <param name="startTime">The start time to move the activity to. </param>
        /// <param name="schedule">The active working time schedule.</param>
        /// <returns>
        /// true if the activity can be moved to the specified start time; otherwise false.
        /// </returns>
        public bool CanMoveActivityTo(IActivity activity, DateTime startTime, WorkTimeSchedule schedule)
        {
            if (activity == this._toActivity)
            {
                DateTime newEndTime = DateTime.MinValue;
                // The proposed start is snapped to working time first, so the check uses the times
                // the move would actually produce.
                this.Model.ConvertToValidTimes(startTime, activity.Effort, schedule, ref startTime, ref newEndTime);

                TimeSpan error = this.ComputeErrorTimeSpan(FromActivity.StartTime, FromActivity.EndTime, startTime, newEndTime);

                // check if the new start time is OK with dependency
                if (error < TimeSpan.Zero)
                {
                    return false;
                }

                // check if the new start time will be adjusted to some valid time 
                // by the constraint (because of project calendar)
                DateTime timeConsideringConstraint = this.Model.ConvertToValidStartTime(startTime - error, this.Lag, activity.Effort);
                if (startTime < timeConsideringConstraint)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compute the latest (excluding Finish to finish and start to finish) start time of the TO
        /// activity based on the dependency type, From and To activities
        /// </summary>
        /// <returns>The latest start time </returns>
        public DateTime ComputeLatestToActivityStartTime()
        {
            switch (Type)
            {
                case DependencyType.StartToStart:
                    return this.Model.ConvertToValidStartTime(this.FromActivity.StartTime, Lag, this.ToActivity.Duration);
                case DependencyType.FinishToFinish:
                    // A summary task's span comes from its children, so finish-based constraints
                    // do not set its start; MinValue never constrains it.
                    if (ToActivity.IsParent)
                    {
                        return DateTime.MinValue;
                    }
                    // The required finish is turned into a start by going back the task's duration
                    // from the predecessor's end.
                    DateTime toStartFinishBase = this.Model.GetStart(this.FromActivity.EndTime, this.ToActivity.Duration);
                    return this.Model.ConvertToValidStartTime(toStartFinishBase, Lag, this.ToActivity.Duration);
                case DependencyType.StartToFinish:
                    if (ToActivity.IsParent)
                    {
                        return DateTime.MinValue;
                    }
                    DateTime toFinishFinishBase = this.Model.GetStart(this.FromActivity.StartTime, this.ToActivity.Duration);
                    return this.Model.ConvertToValidStartTime(toFinishFinishBase, Lag, this.ToActivity.Duration);
                case DependencyType.FinishToStart:
                default:
                    return this.Model.ConvertToValidStartTime(this.FromActivity.EndTime, Lag, this.ToActivity.Duration);
            }
        }

        /// <summary>
        /// EnsureActivityOrder checks the mutual activity ordering to ensure it is matching to the
        /// dependency, if IGanttModel.EnforceDependencyConstraints is true it will
        /// attempt to move/resize one of the activities to match.
        /// </summary>
        public void EnsureActivityOrder()
        {
            // The guard stops reentry, since shifting the dependent task raises StartTime and
            // EndTime, which queue this check again.
            if (!this.Model.EnforceDependencyConstraints || ensuringActivityOrder)
            {
                return;
            }
            try
            {
                ensuringActivityOrder = true;

                // Selected update strategy
                // The adjusted activity or the To activity is updated. This call is silent in the model, no locks or other actions are performed
                // except the StartTime, EndTime and Preferred Start Time update
                // Rationale: If we also update the from activity for dependency, other activities and their deps. will also need to be checked and updated too

                if (!BaseGanttModel.ShouldEnforceDependency(ToActivity, this.Model))
                {
                    return;
                }

                // Compute the time span which defines how much the "To" activity is before or after a valid position based on a dependency
                TimeSpan error = ComputeErrorTimeSpan(FromActivity.StartTime, FromActivity.EndTime, ToActivity.StartTime, ToActivity.EndTime);

                // Compute the time at which the To activity should start
                DateTime latestToActivityStartTime = ComputeLatestToActivityStartTime();

                // When the To activity starts too early,
                // shift it forward.
                if (ToActivity.StartTime < latestToActivityStartTime)
                {
                    // Invert the sign of the error
                    error = -error;
                    // The adjusted error is not used after this point; only the shift below has an
                    // effect.
                    if (error < TimeSpan.Zero)
                    {
                        error = TimeSpan.Zero;
                    }
                    // Only the dependent task is moved, so correcting it does not spread back to
                    // the predecessor.
                    ToActivity.ShiftForwardTo(latestToActivityStartTime);
                    
                }

                // When the To activity starts later than needed,
                // apply the preferred start time.
                else if (ToActivity.StartTime > latestToActivityStartTime && !DataBoundGanttModel.IsBuildingModel)
                {
                    this.Model.ApplyPreferredStartTimeOnActivity(this.ToActivity, latestToActivityStartTime);
                }

            }
            finally
            {
                ensuringActivityOrder = false;
            }
        }

        /// <summary>
        /// Computes the error tim span between the from and to.
        /// </summary>
        /// <param name="fromStart">The start time of the activity from.</param>
        /// <param name="fromEnd">The end time of the activity from.</param>
        /// <param name="toStart">The start time of the activity to.</param>
        /// <param name="toEnd">The end time of the activity to.</param>
        /// <returns>The computed timespan between the dates</returns>
        private TimeSpan ComputeErrorTimeSpan(DateTime fromStart, DateTime fromEnd, DateTime toStart, DateTime toEnd)
        {
            // Compute where the ToActivity is compared to the valid position according to dependency
            TimeSpan error = TimeSpan.Zero;
            // A positive result means the dependent side is after the predecessor's reference
            // point. Example: finish-to-start with predecessor end 10:00 and dependent start 12:00
            // gives +2h. Lag is not included.
            switch (Type)
            {
                case DependencyType.FinishToFinish:
                    error = toEnd - fromEnd;
                    break;
                case DependencyType.StartToFinish:
                    error = toEnd - fromStart;
                    break;
                case DependencyType.StartToStart:
                    error = toStart - fromStart;
                    break;
                case DependencyType.FinishToStart:
                default:
                    error = toStart - fromEnd;
                    break;
            }
            return error;
        }

        /// <summary>
        /// Gets the activity from.
        /// </summary>
        public IActivity FromActivity
        {
            get { return _fromActivity; }
            private set
            {
                if (_fromActivity != value)
                {
                    _fromActivity = value;
                    OnPropertyChanged("FromActivity");
                }
            }
        }
        private IActivity _fromActivity;

        /// <summary>
        /// Gets the activity to.  This is the activity that must wait before starting.
        /// </summary>
        public IActivity ToActivity
        {
            get { return _toActivity; }
            private set
            {
                if (_toActivity != value)
                {
                    _toActivity = value;
                    OnPropertyChanged("ToActivity");
                }
            }
        }
        private IActivity _toActivity;

        /// <summary>
        /// Gets or sets the DependencyType type of dependency to use when evaluation dependency.
        /// </summary>
        public DependencyType Type
        {
            get { return _type; }
            set 
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }
        private DependencyType _type;

        /// <summary>
        /// Gets or sets the amount of time required for scheduling before or after this dependency.
        /// </summary>
        public TimeSpan Lag
        {
            get { return _lag; }
            set
            {
                if (_lag != value)
                {
                    _lag = value;
                    OnPropertyChanged("Lag");
                }
            }
        }
        private TimeSpan _lag;

        public object Tag
        {
            get { return _tag; }
            set
            {
                if (_tag != value)
                {
                    _tag = value;
                    OnPropertyChanged("Tag");
                }
            }
        }
        private object _tag;

        /// <summary>
        /// Gets a string representation of this Dependency.
        /// </summary>
        /// <returns>
        /// A string representation of this Dependency.
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0} / {1}; {2}", FromActivity.ActivityName, ToActivity.ActivityName, Type);
        }
    }

}
