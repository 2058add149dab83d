/*
 * Models a scheduling link from a predecessor to a successor activity in a plan Gantt chart, and
 * keeps the successor's start consistent with the link's type and lag. The constructor registers
 * the link in the model's dependency collection and subscribes to both activities. Start or End
 * changes on either activity, and changes to this link's Type or Lag, queue a deferred update
 * through DelayUpdateUtil unless the model is being built. Both IUIUpdateable entry points lead to
 * EnsureActivityOrder, which moves the successor forward or pulls it back through the model.
 * CanMoveActivityTo applies the same error arithmetic to proposed moves, and Dispose unhooks
 * everything and reapplies the successor's preferred start.
 */
namespace Elvedex.SYRELIN.GanttControl.Models
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using MelleRa.GanttControls.HierarchicalModel;
    using MelleRa.Windows.Controls.Gantt.Utils;
    using Elvedex.SYRELIN.GanttControl.Interfaces;
    using Elvedex.SYRELIN.ManagementService.Foundation;

    using Telerik.Windows.Controls.GanttView;
    using Telerik.Windows.Data;

    public class Dependency : IPlanActivityDependency, IDependency, IDisposable, INotifyPropertyChanged, IUIUpdateable
    {
        /// <summary>
        /// Guards EnsureActivityOrder against a nested call while one is running; the finally block
        /// clears it, so an early return or exception cannot leave it set.
        /// </summary>
        private bool _ensuringActivityOrder;
        private IPlanActivity _fromActivity;
        private IPlanActivity _toActivity;
        private DependencyType _type;
        private TimeSpan _lag;
        private object _tag;

        /// <summary>
        /// Both activities must be non-null because their PropertyChanged events are subscribed
        /// directly. The link is added to Model.Dependencies before the first update is queued.
        /// </summary>
        internal Dependency(IPlanGanttModel model, IPlanActivity from, IPlanActivity to, DependencyType type = DependencyType.FinishStart, TimeSpan lag = new TimeSpan())
        {
            this.Model = model;
            this.FromActivity = from;
            this.ToActivity = to;
            this.Type = type;
            this.Lag = lag;

            this.FromActivity.PropertyChanged += this.Activity_PropertyChanged;
            this.ToActivity.PropertyChanged += this.Activity_PropertyChanged;

            this.Model.Dependencies.Add(this);

            this.TryUpdate();
        }

        public void Dispose()
        {
            // Remove remaining event handlers
            this.FromActivity.PropertyChanged -= this.Activity_PropertyChanged;
            this.ToActivity.PropertyChanged -= this.Activity_PropertyChanged;
            // Drops any deferred update that TryUpdate queued for this link and has not yet run.
            DelayUpdateUtil.RemoveUpdates(this);

            // A successor that is already disposed is left alone; otherwise its preferred start is
            // reapplied now that this constraint no longer holds it.
            if (this.ToActivity is BasePlanActivity toActivity && toActivity.IsDisposed)
            {
                return;
            }

            // Ensure time slot fits dependencies settings after disposing, because time slot's length has been changed.
            this.Model.ApplyPreferredStartTimeOnActivity(this.ToActivity, this.ToActivity.PreferredStart);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            // Listeners are notified first, and only then can a Type or Lag change queue a
            // recalculation.
            this.MonitorThisChanges(name);
        }

        private void TryUpdate()
        {
            // While DataBoundPlanGantt reports a model build in progress, changes queue nothing.
            if (!DataBoundPlanGantt.IsBuildingModel)
            {
                DelayUpdateUtil.TryDelayedUpdate(this, null);
            }
        }

        private void MonitorThisChanges(string propertyName)
        {
            if (propertyName == nameof(this.Type) || propertyName == nameof(this.Lag))
            {
                this.TryUpdate();
            }
        }

        private void Activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A Start or End change on either end re-enforces the link. A SortOrder change on the
            // predecessor only makes the successor re-announce PredecessorIndexString. A SortOrder
            // change on the successor is ignored.
            if (e.PropertyName == nameof(Activity.Start) || e.PropertyName == nameof(Activity.End))
            {
                this.TryUpdate();
            }
            else if (sender == this.FromActivity && e.PropertyName == nameof(IPlanActivity.SortOrder))
            {
                (this.ToActivity as BasePlanActivity)?.OnAttributeChanged(nameof(IPlanActivity.PredecessorIndexString));
            }
        }

        /// <summary>
        /// The tag is ignored, so a partial update performs the same full enforcement as
        /// TotalUpdate.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            ((IUIUpdateable)this).TotalUpdate();
        }

        void IUIUpdateable.TotalUpdate()
        {
            this.EnsureActivityOrder();
        }

        /// <summary>
        /// Only the successor is constrained; for any other activity the result is true. The
        /// proposed start is first normalised to a valid start and end using the activity's effort
        /// and schedule.
        /// </summary>
        public bool CanMoveActivityTo(IPlanActivity activity, DateTime startTime, WorkTimeSchedule schedule)
        {
            var canMove = true;
            if (activity == this._toActivity)
            {
                DateTime endTime = DateTime.MinValue;
                this.Model.ConvertToValidTimes(startTime, activity.Effort, schedule, ref startTime, ref endTime);
                TimeSpan error = this.ComputeErrorTimeSpan(this.FromActivity.Start, this.FromActivity.End, startTime, endTime);

                // A negative error means the proposed slot already violates the link, for example
                // a FinishStart successor starting before the predecessor ends.
                if (error < TimeSpan.Zero)
                {
                    // Can't move activity further
                    canMove = false;
                }
                else
                {
                    // Subtracting the error recovers the predecessor's anchor point for this type.
                    // For FinishStart, error = startTime - FromActivity.End, so the argument
                    // equals FromActivity.End, which is then converted with the lag, effort and
                    // schedule.
                    DateTime newStartTime = this.Model.ConvertToValidStartTime(startTime - error, this.Lag, activity.Effort, schedule);

                    // For example, the predecessor ends at 10:00 and the proposed start is 10:30,
                    // giving an error of 30 minutes. If the lag-adjusted valid start comes out at
                    // 11:00, then 10:30 is earlier and the move is refused.
                    if (startTime < newStartTime)
                    {
                        // dependency forbids the activity to be moved, because changes time slot's length
                        canMove = false;
                    }
                }
            }

            return canMove;
        }
        public DateTime ComputeLatestToActivityStartTime()
        {
            // The first assignment's resource schedule is used first, then the data-bound source's
            // calendar schedule, otherwise null. The dynamic type defers overload resolution of
            // ConvertToValidStartTime to run time.
            dynamic schedule = this.ToActivity.Assignments?.FirstOrDefault()?.Resource.Schedule ?? (this.ToActivity as DataBoundPlanActivity)?.DataSource?.Calendare?.Schedule;

            switch (this.Type)
            {
                case DependencyType.StartStart:
                    return this.Model.ConvertToValidStartTime(this.FromActivity.Start, this.Lag, this.ToActivity.Duration, schedule);
                case DependencyType.FinishFinish:
                    // Returning DateTime.MinValue for a summary successor means
                    // EnsureActivityOrder never sees Start < startTime, so such a successor is
                    // never shifted forward.
                    if (this.ToActivity.IsSummary)
                    {
                        return DateTime.MinValue;
                    }
                    // For finish-anchored types, GetStart derives a successor start from the
                    // anchor and the successor's Duration before the lag is applied.
                    var start = this.Model.GetStart(this.FromActivity.End, this.ToActivity.Duration);
                    return this.Model.ConvertToValidStartTime(start, this.Lag, this.ToActivity.Duration, schedule);
                case DependencyType.StartFinish:
                    if (this.ToActivity.IsSummary)
                    {
                        return DateTime.MinValue;
                    }
                    var startTime = this.Model.GetStart(this.FromActivity.Start, this.ToActivity.Duration);
                    return this.Model.ConvertToValidStartTime(startTime, this.Lag, this.ToActivity.Duration, schedule);
                // The default branch covers FinishStart: the predecessor's end plus the lag.
                default:
                    return this.Model.ConvertToValidStartTime(this.FromActivity.End, this.Lag, this.ToActivity.Duration, schedule);
            }
        }

        public void EnsureActivityOrder()
        {
            // Nothing is done when the model disables constraint enforcement or a call is already
            // in progress.
            if (!this.Model.EnforceDependencyConstraints || this._ensuringActivityOrder)
            {
                return;
            }

            try
            {
                this._ensuringActivityOrder = true;

                // This return still passes through finally, so the guard is reset.
                if (!(BasePlanGantt.ShouldEnforceDependency(this.ToActivity, this.Model)))
                {
                    return;
                }

                TimeSpan error = this.ComputeErrorTimeSpan(this.FromActivity.Start, this.FromActivity.End, this.ToActivity.Start, this.ToActivity.End);
                var startTime = this.ComputeLatestToActivityStartTime();

                // A successor that starts too early is shifted forward to the earliest allowed
                // start. One that starts later is pulled back through the model's preferred-start
                // logic, but not during a model build.
                if (this.ToActivity.Start < startTime)
                {
                    // need to move dependent activity to the latest time slot in regard to time shift error and dependency
                    error = -error;
                    if (error < TimeSpan.Zero)
                    {
                        error = TimeSpan.Zero;
                    }

                    this.ToActivity.ShiftForwardTo(startTime);
                }
                else if (this.ToActivity.Start > startTime && !DataBoundPlanGantt.IsBuildingModel)
                {
                    // Removing dependency makes it possible to shift it back so that activity time will shrink
                    Model.ApplyPreferredStartTimeOnActivity(this.ToActivity, startTime);
                }
            }
            finally
            {
                this._ensuringActivityOrder = false;
            }
        }

        /// <summary>
        /// The sign carries the meaning: positive is slack and negative is a violation. For
        /// example, with FinishStart, a predecessor ending at 10:00 and a successor starting at
        /// 09:00 give -1 hour. Unknown types use the FinishStart formula.
        /// </summary>
        private TimeSpan ComputeErrorTimeSpan(DateTime fromStart, DateTime fromEnd, DateTime toStart, DateTime toEnd)
        {
            TimeSpan error = TimeSpan.Zero;

            switch (this.Type)
            {
                case DependencyType.FinishFinish:
                    error = toEnd - fromEnd;
                    break;
                case DependencyType.StartFinish:
                    error = toEnd - fromStart;
                    break;
                case DependencyType.StartStart:
                    error = toStart - fromStart;
                    break;
                case DependencyType.FinishStart:
                default:
                    error = toStart - fromEnd;
                    break;
            }

            return error;
        }

        /// <summary>
        /// Set only in the constructor. ApplyPreferredStartTimeOnActivity, ConvertToValidStartTime
        /// and the dependency collection are reached through it.
        /// </summary>
        private IPlanGanttModel Model
        {
            get; }

        public IPlanActivity FromActivity
        {
            get
            {
                return this._fromActivity;
            }

            private set
            {
                // Assigning the same activity raises no notification.
                if (this._fromActivity == value)
                {
                    return;
                }

                this._fromActivity = value;
                this.OnPropertyChanged(nameof(this.FromActivity));
            }
        }

        public IPlanActivity ToActivity
        {
            get
            {
                return this._toActivity;
            }

            private set
            {
                if (this._toActivity == value)
                {
                    return;
                }

                this._toActivity = value;
                this.OnPropertyChanged(nameof(this.ToActivity));
            }
        }

        /// <summary>
        /// A value that is not an IPlanActivity becomes null. When the predecessor changes, the
        /// link leaves Model.Dependencies and is added back, so collection observers see the new
        /// link. FromTask is raised even when nothing changed.
        /// </summary>
        public IGanttTask FromTask
        {
            get
            {
                return this.FromActivity;
            }
            set
            {
                var activity = value as IPlanActivity;
                if (activity != this.FromActivity)
                {
                    this.Model.Dependencies.Remove(this);
                    if (this.FromActivity != null)
                    {
                        this.FromActivity.PropertyChanged -= this.Activity_PropertyChanged;
                    }

                    this.FromActivity = activity;
                    if (activity != null)
                    {
                        activity.PropertyChanged += this.Activity_PropertyChanged;
                    }

                    // The removal disposed the link, which also unhooked ToActivity; it is hooked
                    // again and the new link is enforced, as in the constructor.
                    this.ToActivity.PropertyChanged += this.Activity_PropertyChanged;
                    this.Model.Dependencies.Add(this);
                    this.TryUpdate();
                }

                this.OnPropertyChanged(nameof(this.FromTask));
            }
        }

        public DependencyType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                if (this._type == value)
                {
                    return;
                }

                this._type = value;
                // Through OnPropertyChanged and MonitorThisChanges, a new type queues
                // re-enforcement.
                this.OnPropertyChanged(nameof(this.Type));
            }
        }

        public TimeSpan Lag
        {
            get
            {
                return this._lag;
            }
            set
            {
                if (this._lag == value)
                {
                    return;
                }

                this._lag = value;
                // As with Type, a new lag queues re-enforcement.
                this.OnPropertyChanged(nameof(this.Lag));
            }
        }

        public object Tag
        {
            get
            {
                return this._tag;
            }
            set
            {
                // This compares object references, so two separately boxed equal values count as
                // different and raise a notification.
                if (this._tag == value)
                {
                    return;
                }

                this._tag = value;
                this.OnPropertyChanged(nameof(this.Tag));
            }
        }

        public override string ToString()
        {
            // Produces "FromTitle / ToTitle; Type". Both activities must be non-null.
            return $"{this.FromActivity.Title} / {this.ToActivity.Title}; {this.Type}";
        }
    }
}
