/*
 * Holds the child activities of one parent activity and keeps summary values over them: StartTime
 * is the earliest child start, EndTime the latest child end, PreferredStartTime the earliest
 * preferred start, CumulativeEffort the sum of child efforts, and ProgressPercent the mean of the
 * children or the model's custom result. Adding a child hooks its events and removing it unhooks
 * them. Time changes are queued through DelayUpdateUtil with this collection and either the child
 * or null as tag. The IUIUpdateable members then merge one child's times incrementally or, for any
 * other tag, rescan every child. Children are also given WBS ids by the model whenever their
 * positions shift or the parent's DefaultWBSID changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// An ActivitiesCollection contains a list of child IActivities
    /// IActivities contain a reference to a collection and therefore 
    /// an ActivitiesCollection represents a hierarchy.
    /// <p>We consider all ActivitiesCollection to be a collection of Subprojects, some
    /// of which may be decomposable into other collections of child Subprojects.</p>
    /// </summary>
    public class ActivitiesCollection : ObservableCollection<IActivity>, IUIUpdateable, IDisposable
    {
        /// <summary>
        /// Null for a top-level collection; every parent-dependent step below (blocked-time checks,
        /// progress updates, the DefaultWBSID subscription) checks for null first.
        /// </summary>
        private IActivity _parent = null;
        private IGanttModel _model;

        private IGanttModel Model
        {
            get { return _model; }
        }

        /// <summary>
        /// StartTime starts at MaxValue and EndTime at MinValue, so the first child merged by
        /// UpdateTimes always passes both comparisons and sets them.
        /// </summary>
        private DateTime _startTime = DateTime.MaxValue;
        private DateTime _endTime = DateTime.MinValue;
        private DateTime _prefStartTime = DateTime.MinValue;
        private TimeSpan _cumEffort = TimeSpan.Zero;

        /// <summary>
        /// Set while UpdateTimes or RecalculateTimes is writing the summary times, and cleared when
        /// they finish.
        /// </summary>
        internal bool isRecalculatingTimes = false;

        public event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        public event NotifyCollectionChangedEventHandler ChildCollectionChanged;

        private bool _disposed = false;

        /// <summary>
        /// Constructs a new ActivitiesCollection
        /// </summary>
        public ActivitiesCollection(IActivity parent, IGanttModel model)
        {
            _parent = parent;
            _model = model;
            // -1 marks progress as not yet computed; the ProgressPercent getter reports 0 in that
            // state.
            _progressPercent = -1;

            if (_parent != null)
            {
                // Renumbers the children whenever the parent's DefaultWBSID changes; Dispose
                // removes this handler so the parent no longer holds a reference to this
                // collection.
                _parent.PropertyChanged += new PropertyChangedEventHandler(_parent_PropertyChanged);
            }
        }

        public void Dispose()
        {
            // Children are disposed first, and _disposed is then set so later queued updates
            // return early in PartialUpdate and TotalUpdate.
            foreach (IActivity act in this)
            {
                act.Dispose();
            }
            _disposed = true;

            if (_parent != null)
            {
                // A fresh delegate over the same target and method is equal to the one added, so
                // this removes the original subscription.
                _parent.PropertyChanged -= new PropertyChangedEventHandler(_parent_PropertyChanged);
            }
        }

        void _parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DefaultWBSID")
            {
                UpdateChildWBSIDs();
            }
        }

        /// <summary>
        /// Does nothing unless the model is a BaseGanttModel that reports it can provide WBS ids.
        /// </summary>
        internal void UpdateChildWBSIDs()
        {
            if (!IsWBSCalcEnabled())
            {
                return;
            }

            for (int i = 0; i < this.Count; i++)
            {
                UpdateChildWBSID(i);
            }
        }

        /// <summary>
        /// The model raises its provider event with the child, its current WBSID, its index and
        /// this collection, and whatever the handler leaves in NewWBSID becomes the child's
        /// DefaultWBSID.
        /// </summary>
        private void UpdateChildWBSID(int childIndex)
        {
            IActivity child = this[childIndex];
            ProvideDefaultWBSIDEventArgs args = new ProvideDefaultWBSIDEventArgs(child, child.WBSID, childIndex, this);
   
            (Model as BaseGanttModel).RaiseProvideWbsid(args);

            child.DefaultWBSID = args.NewWBSID;
        }

        /// <summary>
        /// Also guards the cast in UpdateChildWBSID: a model that is not a BaseGanttModel returns
        /// false here, so the cast is never reached.
        /// </summary>
        private bool IsWBSCalcEnabled()
        {
            if (!(Model is BaseGanttModel) || !((Model as BaseGanttModel).CanProvideWBSID()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A Reset notification carries no OldItems, so OnCollectionChanged cannot unhook cleared
        /// children; they are unhooked here while they are still in the list.
        /// </summary>
        protected override void ClearItems()
        {
            if (Model.AutoCalculateSummaryTaskTimes)
            {
                // unsubscribe from each item to ensure they can be GC'ed
                foreach (IActivity act in this)
                {
                    UnsubscribeToChildEvents(act);
                }
            }
            base.ClearItems();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            // WBS ids are renumbered from the lowest index the change touched up to the end.
            // Removing index 3 from ten items renumbers the eight remaining items from index 3;
            // moving an item from 5 to 2 renumbers from 2. int.MaxValue means neither OldItems nor
            // NewItems was present.
            int firstAffectedIndex = int.MaxValue;

            if (e.OldItems != null)
            {
                firstAffectedIndex = e.OldStartingIndex;

                foreach (IActivity oldC in e.OldItems)
                {
                    UnsubscribeToChildEvents(oldC);
                }
            }

            if (e.NewItems != null)
            {
                firstAffectedIndex = firstAffectedIndex < e.NewStartingIndex ? firstAffectedIndex : e.NewStartingIndex; 

                foreach (IActivity newC in e.NewItems)
                {
                    SubscribeToChildEvents(newC);
                }
            }

            if (firstAffectedIndex != int.MaxValue && IsWBSCalcEnabled())
            {
                for (int i = firstAffectedIndex; i < this.Count; i++)
                {
                    UpdateChildWBSID(i);
                }
            }

            // Once the last child is gone, the summary times return to their sentinels so the next
            // added child sets them outright.
            if ((e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset) && this.Count == 0 &&
                this.Model.AutoCalculateSummaryTaskTimes) // in this case, set default values
            {
                StartTime = DateTime.MaxValue;
                EndTime = DateTime.MinValue;
                PreferredStartTime = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Event subscriptions related to automatically maintaining this collection.
        /// </summary>
        /// <param name="activity">The child activity to subscribe to.</param>
        protected virtual void SubscribeToChildEvents(IActivity activity)
        {
            // We never update progress percent during projects loading
            if (!DataBoundGanttModel.IsBuildingModel)
            {
                // The new child is already in the list, so Count includes it. For example, a mean
                // of 50 over two children plus a new child at 80 gives (50*2+80)/3 = 60.
                UpdateProgressPercentForChild(activity, true);
            }

            // assign parent to child
            if (activity is BaseActivity)
            {
                (activity as BaseActivity).Parent = this._parent;
            }
            
            // This subscription is made even when summary times are not auto-calculated, so nested
            // collection changes still bubble up through ChildCollectionChanged.
            activity.ChildCollectionChanged += new NotifyCollectionChangedEventHandler(activity_ChildCollectionChanged);

            if (!Model.AutoCalculateSummaryTaskTimes)
            {
                return;
            }
            activity.PropertyChanged += new PropertyChangedEventHandler(activity_PropertyChanged);

            activity.AdjustStartTimeForConstraints += new AdjustStartTimeForConstraintsEventHandler(activity_AdjustStartTimeForConstraints);

            // A newly added child that starts at or before its constrained start is shifted
            // forward to that start before its times are merged into the summary.
            var constrainedStartTime = (activity as BaseActivity).ComputeConstrainedStartTime();
            if (activity.StartTime <= constrainedStartTime)
            {
                activity.ShiftForwardTo(constrainedStartTime);
            }
            DelayUpdateUtil.TryDelayedUpdate(this, activity);

            // Old value zero means the child's whole cumulative effort is added to this
            // collection's total.
            UpdateEffort(TimeSpan.Zero, activity.CumulativeEffort);
        }

        /// <summary>
        /// Event subscriptions related to automatically maintaining this collection.
        /// </summary>
        /// <param name="activity">The child activity to unsubscribe to.</param>
        protected virtual void UnsubscribeToChildEvents(IActivity activity)
        {
            // invalid parent to child
            if (activity is BaseActivity)
            {
                (activity as BaseActivity).Parent = null;
            }

            activity.ChildCollectionChanged -= new NotifyCollectionChangedEventHandler(activity_ChildCollectionChanged);

            if (!Model.AutoCalculateSummaryTaskTimes)
            {
                return;
            }
            activity.PropertyChanged -= new PropertyChangedEventHandler(activity_PropertyChanged);

            activity.AdjustStartTimeForConstraints -= new AdjustStartTimeForConstraintsEventHandler(activity_AdjustStartTimeForConstraints);

            // A null tag asks for a full rescan, because removing a child can shrink the summary
            // span, which the incremental merge cannot detect.
            DelayUpdateUtil.TryDelayedUpdate(this, null);

            // Subtracts the removed child's whole cumulative effort from the total.
            UpdateEffort(activity.CumulativeEffort, TimeSpan.Zero);
        }

        /// <summary>
        /// Handles notification that a child IActivity's property has changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Arguments for the property changed event.</param>
        private void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnChildPropertyChanged(sender as IActivity, e);
        }

        /// <summary>
        /// Updates the times of this collection when children have an effect on this collections
        /// collective time.
        /// </summary>
        /// <param name="child">The IActivity child.</param>
        /// <param name="e">Arguments for the property changed event.</param>
        protected virtual void OnChildPropertyChanged(IActivity child, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime" || e.PropertyName == "PreferredStartTime")
            {
                DelayUpdateUtil.TryDelayedUpdate(this, child);
            }
            if (e.PropertyName == "CumulativeEffort")
            {
                // Expects the event args to carry the previous effort, so only the change is
                // applied; for example, a total of 10h with a child going from 4h to 6h becomes
                // 12h.
                UpdateEffort((TimeSpan)(e as PropertyChangedWithOldValueEventArgs).OldValue, child.CumulativeEffort);
            }

            // While DelayUpdateUtil reports an update in progress, progress is left alone here;
            // PartialUpdate and TotalUpdate both recompute it after the times.
            if (e.PropertyName == "ProgressPercent" || (Model.CustomProgressCalculation != null && (e.PropertyName == "Effort" || e.PropertyName == "CumulativeEffort")))
            {
                if (!DelayUpdateUtil.IsUpdating)
                {
                    UpdateProgressPercent();
                }
            }
        }

        private void DelayUpdate(IActivity activity)
        {
            DelayUpdateUtil.TryDelayedUpdate(this, activity);
        }

        /// <summary>
        /// Applies a delta rather than rescanning; adding passes zero as the old value and removal
        /// passes zero as the new value.
        /// </summary>
        private void UpdateEffort(TimeSpan oldValue, TimeSpan newValue)
        {
            TimeSpan cumEffort = this.CumulativeEffort;
            cumEffort -= oldValue;
            cumEffort += newValue;
            CumulativeEffort = cumEffort;
        }

        /// <summary>
        /// The incremental merge can only widen the span. If the child now starts later than the
        /// summary start, it may have been the child that set that start, so a full rescan is
        /// forced. For example, with a span of 1–10 and the first child moving from 1 to 3, 3 is
        /// not &lt;= 1, so a rescan follows. A parent that blocks correction also forces a rescan.
        /// The end time is only checked when no rescan is pending yet.
        /// </summary>
        private void UpdateTimes(IActivity activity)
        {
            if (!Model.AutoCalculateSummaryTaskTimes)
            {
                return;
            }

            isRecalculatingTimes = true;
            bool forceTotalRecalc = false;

            if (activity.StartTime <= StartTime && (_parent == null || !_parent.IsStartTimeBlockedForCorrection))
            {
                StartTime = activity.StartTime;
            }
            else
            {
                forceTotalRecalc = true;                
            }

            if (activity.PreferredStartTime <= PreferredStartTime && (_parent == null || !_parent.IsStartTimeBlockedForCorrection))
            {
                PreferredStartTime = activity.PreferredStartTime;
            }
            else
            {
                forceTotalRecalc = true;
            }

            if (!forceTotalRecalc)
            {
                if (activity.EndTime >= EndTime && (_parent == null || !_parent.IsEndTimeBlockedForCorrection))
                {
                    EndTime = activity.EndTime;
                }
                else
                {
                    forceTotalRecalc = true;
                }
            }

            // Cleared before RecalculateTimes runs, which sets the flag again for its own pass.
            isRecalculatingTimes = false;

            if (forceTotalRecalc)
            {
                RecalculateTimes();
            }
        }

        /// <summary>
        /// Takes the minimum start, minimum preferred start and maximum end over all children.
        /// Where the parent blocks correction, the parent's own times are copied instead. An empty
        /// collection leaves the values untouched.
        /// </summary>
        public void RecalculateTimes()
        {
            if (!Model.AutoCalculateSummaryTaskTimes)
            {
                return;
            }

            isRecalculatingTimes = true;

            if (this.Count > 0)
            {
                DateTime tempStartTime = DateTime.MaxValue;
                DateTime tempEndTime = DateTime.MinValue;
                DateTime tempPrefStartTime = DateTime.MaxValue;

                foreach (IActivity activity in this)
                {
                    if (activity.StartTime < tempStartTime)
                        tempStartTime = activity.StartTime;
                    if (activity.PreferredStartTime < tempPrefStartTime)
                        tempPrefStartTime = activity.PreferredStartTime;
                    if (activity.EndTime > tempEndTime)
                        tempEndTime = activity.EndTime;
                }

                using (DelayUpdates u = new DelayUpdates())
                {
                    if (_parent == null || !_parent.IsStartTimeBlockedForCorrection)
                    {
                        StartTime = tempStartTime;
                    }
                    else
                    {
                        StartTime = _parent.StartTime;
                    }

                    if (_parent == null || !_parent.IsEndTimeBlockedForCorrection)
                    {
                        EndTime = tempEndTime;
                    }
                    else
                    {
                        EndTime = _parent.EndTime;
                    }

                    if (_parent == null || !_parent.IsStartTimeBlockedForCorrection)
                    {
                        PreferredStartTime = tempPrefStartTime;
                    }
                    else
                    {
                        PreferredStartTime = _parent.PreferredStartTime;
                    }    
                }
            }

            isRecalculatingTimes = false;
        }

        /// <summary>
        /// No parent leaves progress unchanged. An empty collection, or auto-calculation switched
        /// off, gives 0. Otherwise the model's custom calculation is used, or else the plain mean;
        /// for example, children at 20, 40 and 90 give 50.
        /// </summary>
        private void UpdateProgressPercent()
        {
            if (_parent == null)
            {
                return;
            }

            if (this.Count == 0 || !Model.AutoCalculateSummaryTaskTimes)
            {
                ProgressPercent = 0;
                return;
            }

            //use custom progress calculation if available
            if (Model.CustomProgressCalculation != null)
            {
                ProgressPercent = Model.CustomProgressCalculation(this._parent);
                return;
            }

            double totalSum = 0;

            foreach (var child in this)
            {
                totalSum += child.ProgressPercent;
            }

            ProgressPercent = totalSum / this.Count;
        }
        /// <summary>
        /// Adjusts the stored mean by one child instead of rescanning. In the removal branch the
        /// child has already left, so Count+1 restores the old size; an empty result gives 0.
        /// </summary>
        private void UpdateProgressPercentForChild(IActivity child, bool added)
        {
            //use custom progress calculation if available
            if (Model.CustomProgressCalculation != null && _parent != null)
            {
                ProgressPercent = Model.CustomProgressCalculation(this._parent);
                return;
            }

            
            if (added)
            {
                var sum = ProgressPercent * (this.Count - 1);
                sum += child.ProgressPercent;
                ProgressPercent = sum / this.Count;
            }
            else
            {
                if (this.Count == 0)
                {
                    ProgressPercent = 0;
                    return;
                }

                var sum = ProgressPercent * (this.Count + 1);
                sum -= child.ProgressPercent;
                ProgressPercent = sum / this.Count;
            }
        }

        #region IUIUpdateable Members

        /// <summary>
        /// An activity tag merges that child's times and then recomputes progress; any other tag
        /// falls through to a full update.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            if (_disposed)
            {
                return;
            }

            if (tag is IActivity)
            {
                UpdateTimes(tag as IActivity);
                UpdateProgressPercent();
            }
            else
            {
                ((IUIUpdateable)this).TotalUpdate();
            }
        }

        void IUIUpdateable.TotalUpdate()
        {
            if (_disposed)
            {
                return;
            }

            RecalculateTimes();
            UpdateProgressPercent();
        }

        #endregion

        /// <summary>
        /// Handles notification that a child IActivity has its
        /// IActivity.AdjustStartTimeForConstraints fired.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">Arguments for this event.</param>
        private void activity_AdjustStartTimeForConstraints(object sender, AdjustStartTimeEventArgs args)
        {            
            OnAdjustStartTimeForConstraints(args);
        }

        /// <summary>
        /// Handles notification that a child IActivity has its
        /// IActivity.ChildCollectionChanged fired.
        /// </summary>
        private void activity_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChildCollectionChanged(sender, e);
        }

        /// <summary>
        /// The start time of this ActivitiesCollection. Represents the minimum
        /// of the child items start times.
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            // Setters are internal and raise the change notification only when the value actually
            // differs.
            internal set
            {
                if (_startTime != value)
                {
                    _startTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("StartTime"));
                }
            }
        }

        public DateTime PreferredStartTime
        {
            get { return _prefStartTime; }
            internal set
            {
                if (_prefStartTime != value)
                {
                    _prefStartTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("PreferredStartTime"));
                }
            }
        }

        /// <summary>
        /// The end time of this ActivitiesCollection.  Represents the maximum of
        /// the child items end times.
        /// </summary>
        public DateTime EndTime
        {
            get { return _endTime; }
            internal set
            {
                if (_endTime != value)
                {
                    _endTime = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("EndTime"));
                }
            }
        }

        public TimeSpan CumulativeEffort
        {
            get { return _cumEffort; }
            internal set
            {
                if (_cumEffort != value)
                {
                    _cumEffort = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CumulativeEffort"));
                }
            }
        }

        private double _progressPercent;

       /// <summary>
        /// Gets or sets the progress percent
        /// </summary>
        public double ProgressPercent
        {
            get
            {
                // Readers never see the -1 marker set in the constructor; they get 0 until a real
                // value is stored.
                return _progressPercent != -1 ? _progressPercent : 0;
            }
            internal set
            {
                if (_progressPercent != value)
                {
                    _progressPercent = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ProgressPercent"));
                }
            }
        }

        /// <summary>
        /// Fires the AdjustStartTimeForConstraints event.
        /// </summary>
        /// <param name="args">The AdjustStartTimeEventArgs for this event.</param>
        protected void OnAdjustStartTimeForConstraints(AdjustStartTimeEventArgs args)
        {
            if (AdjustStartTimeForConstraints != null)
            {
                AdjustStartTimeForConstraints(this, args);
            }
        }

        /// <summary>
        /// Fires the ChildCollectionChanged event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The NotifyCollectionChangedEventArgs for this event.</param>
        protected void OnChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (ChildCollectionChanged != null)
            {
                ChildCollectionChanged(sender, args);
            }
        }

        /// <summary>
        /// Fires the ObservableCollection.OnPropertyChanged event.
        /// </summary>
        /// <param name="e">Arguments for the property changed event.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The event declared below hides the base class's event, so this raises both:
            // listeners holding this class type use this event, and interface listeners use the
            // base event. The base class's own Count and indexer notifications also pass through
            // this override.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
            base.OnPropertyChanged(e);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
