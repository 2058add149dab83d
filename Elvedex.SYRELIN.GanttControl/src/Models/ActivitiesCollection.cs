/*
 * Keeps an observable list of plan activities, either the top level of a Gantt model or the
 * children of one parent activity, and keeps summary values for those children. Each insert,
 * removal or reset subscribes or unsubscribes child events. It renumbers default WBS ids from the
 * first changed index and rebuilds the filtered visible list down the tree. When the model
 * auto-calculates summary task times, child start, end, preferred start, effort and progress are
 * folded into this collection's properties. Incremental updates come through PartialUpdate and
 * full recomputation through TotalUpdate, and UpdateParent copies the resulting span onto the
 * parent activity. StartTime and EndTime changes on the top-level collection refresh the model's
 * date range.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.UndoRedoManager;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Data;

namespace Elvedex.SYRELIN.GanttControl.Models
{
    using Elvedex.SYRELIN.GanttControl.Models.Addings;

    /// <summary>
    /// Hides the base PropertyChanged with its own event; OnPropertyChanged raises both, so
    /// handlers on either one see the summary properties below.
    /// </summary>
    public class ActivitiesCollection : ObservableCollection<IPlanActivity>, IUIUpdateable, IDisposable
    {
        /// <summary>
        /// parent activity if applied for children collection
        /// </summary>
        protected readonly IPlanActivity _parent;

        /// <summary>
        /// True while UpdateTimes or RecalculateTimes is running; RecalculateTimes returns at once
        /// while it is set, so a nested call made while the parent is being updated does not start
        /// a second full pass.
        /// </summary>
        internal bool IsRecalculatingTimes;
        private bool _disposed;
        /// <summary>
        /// The constructor sets this to -1, and ProgressPercent reports that value as 0 until a
        /// real value is assigned.
        /// </summary>
        private double _progressPercent;

        #region Properties

        private IPlanGanttModel Model { get; }

        /// <summary>
        /// parent activity if applied for children collection
        /// </summary>
        public IPlanActivity Parent => _parent;

        private ObservableItemCollection<IPlanActivity> _visibleCollection = new ObservableItemCollection<IPlanActivity>();
        /// <summary>
        /// MaxValue start and MinValue end form an empty span, so with a first child the Start
        /// &lt;= StartTime and End &gt;= EndTime tests in UpdateTimes take that child's values
        /// directly.
        /// </summary>
        private DateTime _startTime = DateTime.MaxValue;
        private DateTime _endTime = DateTime.MinValue;
        private DateTime _prefStartTime = DateTime.MinValue;
        private TimeSpan _cumEffort = TimeSpan.Zero;

        #endregion

        #region Public methods

        /// <summary>
        /// A null parent marks the top-level collection. Otherwise the parent's WBS changes are
        /// watched so the children can be renumbered, and Dispose removes that handler.
        /// </summary>
        public ActivitiesCollection(IPlanActivity parent, IPlanGanttModel model)
        {
            _parent = parent;
            Model = model;
            _progressPercent = -1;


            if (_parent != null)
            {
                _parent.PropertyChanged += _parent_PropertyChanged;
            }
        }

        /// <summary>
        /// Disposes each child, then sets the flag that turns PartialUpdate and TotalUpdate into
        /// no-ops. VisibleCollection returns null after this.
        /// </summary>
        public void Dispose()
        {
            foreach (var plan in this)
            {
                plan.Dispose();
            }

            _disposed = true;

            if (_parent != null)
            {
                _parent.PropertyChanged -= _parent_PropertyChanged;
            }

            _visibleCollection.Clear();

            _visibleCollection = null;
        }

        private void _parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to the parent's own WBS id makes each child ask again for its default id.
            if (e.PropertyName == "DefaultWbsid" || e.PropertyName == "Wbsid")
            {
                UpdateChildWbsiDs();
            }
        }

        /// <summary>
        /// The shared ref counter starts at 1 and keeps running from one activity to the next,
        /// giving one continuous numbering. Undo pushes are switched off for the whole pass, and
        /// the finally block switches them back on even after the early return taken while the
        /// model is being built.
        /// </summary>
        public void UpdateSortOrder()
        {
            try
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                if (DataBoundPlanGantt.IsBuildingModel)
                {
                    return;
                }

                var id = 1;
                foreach (var activity in this)
                {
                    (activity as BasePlanActivity)?.UpdateSortOrder(ref id);
                }
            }
            finally
            {
                UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
            }
        }



        /// <summary>
        /// Does nothing unless the model is a BasePlanGantt whose CanProvideWbsid returns true.
        /// </summary>
        internal void UpdateChildWbsiDs()
        {
            if (!IsWBSCalcEnabled())
            {
                return;
            }

            for (var i = 0; i < Count; i++)
            {
                UpdateChildWbsid(i);
            }
        }

        /// <summary>
        /// The event carries the child, its current Wbsid, its position and this collection.
        /// Whatever NewWbsid the handlers leave in the event becomes the child's DefaultWbsid.
        /// </summary>
        private void UpdateChildWbsid(int childIndex)
        {
            var child = this[childIndex];
            var @event = new ProvideDefaultWbsidEventArgs(child, child.Wbsid, childIndex, this);
            (Model as BasePlanGantt)?.RaiseProvideWbsid(@event);
            child.DefaultWbsid = @event.NewWbsid;
        }

        private bool IsWBSCalcEnabled()
        {
            return Model is BasePlanGantt m && m.CanProvideWbsid();
        }

        /// <summary>
        /// A Reset event carries no OldItems, so OnCollectionChanged cannot unsubscribe the cleared
        /// children; when summary times are auto-calculated this is done here, before the base
        /// removes them.
        /// </summary>
        protected override void ClearItems()
        {
            if (Model.AutoCalculateSummaryTaskTimes)
            {
                foreach (var activity in this)
                {
                    UnsubscribeToChildEvents(activity);
                }
            }
            base.ClearItems();
        }
        
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            // The lowest affected index. Every position from there to the end may have shifted, so
            // all of them are renumbered. For example, a move from index 4 to index 1 gives min(4,
            // 1) = 1, and removing index 2 from five items renumbers indexes 2 and 3 of the
            // remaining four.
            var firstChanged = int.MaxValue;

            if (e.OldItems != null)
            {
                firstChanged = e.OldStartingIndex;
                foreach (var activity in e.OldItems.Cast<IPlanActivity>())
                {
                    UnsubscribeToChildEvents(activity);
                }
            }
            if (e.NewItems != null)
            {
                firstChanged = firstChanged < e.NewStartingIndex ? firstChanged : e.NewStartingIndex;
                foreach (var activity in e.NewItems.Cast<IPlanActivity>())
                {
                    SubscribeToChildEvents(activity);
                }
            }

            if (firstChanged != int.MaxValue && IsWBSCalcEnabled())
            {
                for (var i = firstChanged; i < Count; i++)
                {
                    UpdateChildWbsid(i);
                }
            }

            // An emptied collection goes back to the empty-span values, so the next added child
            // sets the span directly.
            if ((e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset) && Count == 0 && Model.AutoCalculateSummaryTaskTimes)
            {
                StartTime = DateTime.MaxValue;
                EndTime = DateTime.MinValue;
                PreferredStartTime = DateTime.MaxValue;
            }

            // Visible-list upkeep runs only for BasePlanGantt models.
            if (!(Model is BasePlanGantt m))
                return;

            UpdateVisibleCollection();
            UpdateRecursively();

            // && binds tighter than ||: the model's visible list is rebuilt for the top-level
            // collection, and for the project activity's children when the project row itself is
            // hidden.
            if (_parent == null || _parent == m.ProjectActivity && !m.IsShowProjectActivity)
            {
                m.UpdateVisibleActivities();
            }
        }

        public IEnumerable VisibleCollection => _visibleCollection;

        /// <summary>
        /// The visible list is replaced only when its contents or order differ, which avoids Clear
        /// and AddRange notifications on every change. The pass then recurses into each visible
        /// child whose Index, IndentLevel and DisplayIndex are all non-negative.
        /// </summary>
        public void UpdateVisibleCollection()
        {
            var filteredActivities = this.Where(x => !x.IsFilteredOut).ToList();
            try
            {
                if (!IsEqualCollections(_visibleCollection, filteredActivities))
                {
                    _visibleCollection.Clear();
                    _visibleCollection.AddRange(filteredActivities);
                }
            }
            catch (Exception)
            {
                throw;
            }

            foreach (var child in filteredActivities)
            {
                if ((child.Index >= 0) && (child.IndentLevel >= 0) && (child.DisplayIndex >= 0))
                    (child as BasePlanActivity)?.ChildActivities?.UpdateVisibleCollection();
            }
        }

        /// <summary>
        /// Compares position by position; == on interface-typed references is reference equality.
        /// [A,B] against [B,A] returns false, and two empty lists return true.
        /// </summary>
        private bool IsEqualCollections(IList<IPlanActivity> first, IList<IPlanActivity> second)
        {
            if (first.Count != second.Count)
            {
                return false;
            }

            if (!first.Any())
            {
                return true;
            }

            return !first.Where((t, i) => !(t == second[i])).Any();
        }

        /// <summary>
        /// Walks visible children depth-first before this level, then passes the tag to the parent
        /// activity's PartialUpdate.
        /// </summary>
        public void UpdateRecursively()
        {
            foreach (var child in _visibleCollection)
            {
                (child as BasePlanActivity)?.ChildActivities?.UpdateRecursively();
            }
            (_parent as BasePlanActivity)?.PartialUpdate("AssignmentsCollectionChanged");
        }

        /// <summary>
        /// Sets the child's Parent to this collection's parent, which is null at top level. With
        /// auto-calculated times, a child whose Start is at or before its constrained start is
        /// shifted forward to that time. Its times are then queued and its cumulative effort is
        /// added to this collection's total.
        /// </summary>
        protected virtual void SubscribeToChildEvents(IPlanActivity activity)
        {
            if (!DataBoundPlanGantt.IsBuildingModel)
            {
                UpdateProgressPercent();
            }

            activity.Parent = _parent;
            activity.ChildCollectionChanged += activity_ChildCollectionChanged;

            if (!Model.AutoCalculateSummaryTaskTimes)
            {
                return;
            }

            activity.PropertyChanged += activity_PropertyChanged;
            activity.AdjustStartTimeForConstraints += activity_AdjustStartTimeForConstraints;

            var constrainedTime = ((BasePlanActivity)activity).ComputeConstrainedStartTime();

            if (((IDateRange)activity).Start <= constrainedTime)
            {
                activity.ShiftForwardTo(constrainedTime);
            }

            DelayUpdateUtil.TryDelayedUpdate(this, activity);

            UpdateEffort(TimeSpan.Zero, activity.CumulativeEffort);
        }

        /// <summary>
        /// Mirror of SubscribeToChildEvents. It queues an update with no child and subtracts the
        /// removed child's cumulative effort.
        /// </summary>
        protected virtual void UnsubscribeToChildEvents(IPlanActivity activity)
        {
            activity.Parent = null;
            activity.ChildCollectionChanged -= activity_ChildCollectionChanged;

            if (!Model.AutoCalculateSummaryTaskTimes)
            {
                return;
            }

            activity.PropertyChanged -= activity_PropertyChanged;
            activity.AdjustStartTimeForConstraints -= activity_AdjustStartTimeForConstraints;

            DelayUpdateUtil.TryDelayedUpdate(this, null);

            UpdateEffort(activity.CumulativeEffort, TimeSpan.Zero);
        }
        
        private void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnChildPropertyChanged(sender as IPlanActivity, e);
        }

        /// <summary>
        /// Start, End, PreferredStart and Times changes queue a delayed update. A CumulativeEffort
        /// change must arrive as PropertyChangedWithOldValueEventArgs so the old value can be
        /// swapped for the new one. Progress is not recomputed while DelayUpdateUtil.IsUpdating is
        /// set.
        /// </summary>
        protected virtual void OnChildPropertyChanged(IPlanActivity child, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Start" || e.PropertyName == "End" || e.PropertyName == "PreferredStart" || e.PropertyName == "Times")
                DelayUpdateUtil.TryDelayedUpdate(this, child);

            if (e.PropertyName == "CumulativeEffort")
                UpdateEffort((TimeSpan)((PropertyChangedWithOldValueEventArgs)e).OldValue, child.CumulativeEffort);

            if (e.PropertyName == "Progress" || (Model.CustomProgressCalculation != null && (e.PropertyName == "Effort" || e.PropertyName == "CumulativeEffort")))
            {
                if (!DelayUpdateUtil.IsUpdating)
                {
                    UpdateProgressPercent();
                }
            }
        }

        private void DelayUpdate(IPlanActivity activity)
        {
            DelayUpdateUtil.TryDelayedUpdate(this, activity);
        }

        /// <summary>
        /// Swaps a child's old effort for its new one: a total of 10h with old 2h and new 5h
        /// becomes 13h. If TimeSpan arithmetic overflows, it throws, and the total is set to
        /// TimeSpan.MaxValue.
        /// </summary>
        private void UpdateEffort(TimeSpan oldValue, TimeSpan newValue)
        {
            var sum = CumulativeEffort;
            try
            {
                sum -= oldValue;
                sum += newValue;
            }
            catch (Exception)
            {
                sum = TimeSpan.MaxValue;
            }
            CumulativeEffort = sum;
        }

        /// <summary>
        /// Incremental update: a child can only widen the span here. If the child's start is not
        /// earlier, it may have been the one that set the old minimum, so a full recomputation is
        /// flagged. The end is checked only if nothing is flagged yet. For example, with a span of
        /// 08:00–17:00 and a child moved to 07:00–12:00, StartTime becomes 07:00, but 12:00 &lt;
        /// 17:00 triggers RecalculateTimes. The flag is cleared before that call, since
        /// RecalculateTimes would otherwise return at once.
        /// </summary>
        private void UpdateTimes(IPlanActivity activity)
        {
            if (!Model.AutoCalculateSummaryTaskTimes)
            {
                return;
            }

            IsRecalculatingTimes = true;

            var needRecalulation = false;
            if (activity.Start <= StartTime && (_parent == null || !_parent.IsStartTimeBlockedForCorrection))
            {
                StartTime = activity.Start;
            } else
            {
                needRecalulation = true;
            }
            if (activity.PreferredStart <= PreferredStartTime && (_parent == null || !_parent.IsStartTimeBlockedForCorrection))
            {
                PreferredStartTime = activity.PreferredStart;
            }
            else
            {
                needRecalulation = true;
            }

            if (!needRecalulation)
            {
                if (activity.End >= EndTime && (_parent == null || !_parent.IsEndTimeBlockedForCorrection))
                {
                    EndTime = activity.End;
                }
                else
                {
                    needRecalulation = true;
                }
            }

            UpdateParent();

            IsRecalculatingTimes = false;

            if (needRecalulation)
            {
                RecalculateTimes();
            }
        }

        /// <summary>
        /// Full scan of all children. If both parent bounds are blocked and a child is longer than
        /// the parent, the child is clipped to the parent's range. If only the start is blocked, an
        /// early child that has no blocked bound of its own is moved to the parent's start. If only
        /// the end is blocked, a late, unblocked child gets a start that the model's GetStart
        /// computes from the parent end and the child's effort. Blocked parent bounds then override
        /// the computed minimum and maximum. An empty collection leaves the span unchanged.
        /// </summary>
        public void RecalculateTimes()
        {
            if (!Model.AutoCalculateSummaryTaskTimes || IsRecalculatingTimes)
            {
                return;
            }

            IsRecalculatingTimes = true;

            if (Count > 0)
            {
                var minStart = DateTime.MaxValue;
                var maxEnd = DateTime.MinValue;
                var prefStart = DateTime.MaxValue;
                foreach (var activity in this)
                {
                    if (_parent != null)
                    {
                        //handling of fixed parent task
                        if (_parent.IsStartTimeBlockedForCorrection && _parent.IsEndTimeBlockedForCorrection && (activity.End - activity.Start) > (_parent.End - _parent.Start))
                        {
                            activity.Start = _parent.Start;
                            activity.End = _parent.End;
                        }
                        else if (_parent.IsStartTimeBlockedForCorrection && activity.Start < _parent.Start)
                        {
                            if (!activity.IsStartTimeBlockedForCorrection && !activity.IsEndTimeBlockedForCorrection) activity.Start = _parent.Start;
                        }
                        else if (_parent.IsEndTimeBlockedForCorrection && activity.End > _parent.End && !activity.IsStartTimeBlockedForCorrection && !activity.IsEndTimeBlockedForCorrection)
                        {
                            activity.Start = activity.Model.GetStart(_parent.End, activity.Effort);
                        }
                    }

                    if (activity.Start < minStart) minStart = activity.Start;
                    if (activity.PreferredStart < prefStart) prefStart = activity.PreferredStart;
                    if (activity.End > maxEnd) maxEnd = activity.End;
                }
                if (_parent == null || !_parent.IsStartTimeBlockedForCorrection)
                {
                    StartTime = minStart;
                }
                else
                {
                    StartTime = _parent.Start;
                }

                if (_parent == null || !_parent.IsEndTimeBlockedForCorrection)
                {
                    EndTime = maxEnd;
                }
                else
                {
                    EndTime = _parent.End;
                }

                if (_parent == null || !_parent.IsStartTimeBlockedForCorrection)
                {
                    PreferredStartTime = prefStart;
                }
                else
                {
                    PreferredStartTime = _parent.PreferredStart;
                }

                UpdateParent();
            }

            IsRecalculatingTimes = false;
        }

        /// <summary>
        /// Unblocked parent bounds always take this span. A blocked bound is still widened when the
        /// children exceed it: a parent start blocked at 09:00 with StartTime 08:00 becomes 08:00.
        /// </summary>
        public void UpdateParent()
        {
            if (_parent == null)
            {
                return;
            }

            if (!_parent.IsStartTimeBlockedForCorrection || StartTime < _parent.Start)
            {
                _parent.Start = StartTime;
            }

            if (!_parent.IsEndTimeBlockedForCorrection || EndTime > _parent.End)
            {
                _parent.End = EndTime;
            }
        }

        /// <summary>
        /// The top-level collection keeps no progress. Below 0.001h of total effort, progress is a
        /// plain average. Otherwise it is weighted by each child's cumulative effort and capped at
        /// 100. For example, 2h at 50 and 6h at 100 gives (100 + 600) / 8 = 87.5.
        /// </summary>
        private void UpdateProgressPercent()
        {
            if (_parent == null)
            {
                return;
            }

            if (Count == 0 || !Model.AutoCalculateSummaryTaskTimes)
            {
                ProgressPercent = 0;
                return;
            }

            if (Model.CustomProgressCalculation != null)
            {
                ProgressPercent = Model.CustomProgressCalculation(_parent);
                return;
            }

            if (Count == 0)
            {
                ProgressPercent = 0;
                return;
            }

            if (CumulativeEffort.TotalHours < 0.001)
            {
                double sum = 0;
                foreach (var activity in this)
                {
                    sum += activity.Progress;
                }
                ProgressPercent = sum / Count;
            }
            else
            {
                double progress = 0;
                foreach (var activity in this)
                {
                    progress += activity.CumulativeEffort.TotalHours * activity.Progress;
                }
                var percent = progress / CumulativeEffort.TotalHours;
                ProgressPercent = percent > 100 ? 100 : percent;
            }
        }

        /// <summary>
        /// Running average from the previous mean: a mean of 40 over two children plus a new child
        /// at 70 gives (40·2 + 70) / 3 = 50. Removal reverses this using Count + 1.
        /// </summary>
        private void UpdateProgressPercentForChild(IPlanActivity child, bool added)
        {
            if (Model.CustomProgressCalculation != null && _parent != null)
            {
                ProgressPercent = Model.CustomProgressCalculation(_parent);
                return;
            }

            if (added)
            {
                var percent = ProgressPercent * (Count - 1);
                percent += child.Progress;
                ProgressPercent = percent / Count;
            }
            else
            {
                if (Count == 0)
                {
                    ProgressPercent = 0;
                    return;
                }

                var percent = ProgressPercent * (Count + 1);
                percent -= child.Progress;
                ProgressPercent = percent / Count;
            }
        }

        /// <summary>
        /// Does nothing after disposal or while the model is being built. An activity tag triggers
        /// the incremental path, and any other tag a full recomputation.
        /// </summary>
        public void PartialUpdate(object tag)
        {
            if (_disposed || DataBoundPlanGantt.IsBuildingModel)
            {
                return;
            }

            if (tag is IPlanActivity childActivity)
            {
                UpdateTimes(childActivity);
                UpdateProgressPercent();
            }
            else
            {
                TotalUpdate();
            }
        }

        public void TotalUpdate()
        {
            if (_disposed)
            {
                return;
            }

            RecalculateTimes();
            UpdateProgressPercent();
        }
        #endregion

        private void activity_AdjustStartTimeForConstraints(object sender, AdjustStartTimeEventArgs args)
        {
            OnAdjustStartTimeForConstraints(args);
        }

        private void activity_ChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnChildCollectionChanged(sender, e);
        }

        /// <summary>
        /// Equal values return early, which avoids the date-range refresh and the notification.
        /// </summary>
        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                if (_startTime == value)
                    return;

                _startTime = value;
                UpdateDateRange();
                OnPropertyChanged(new PropertyChangedEventArgs("StartTime"));
            }
        }
        /// <summary>
        /// Unlike StartTime and EndTime, this setter does not refresh the model's date range.
        /// </summary>
        public DateTime PreferredStartTime
        {
            get { return _prefStartTime; }
            set
            {
                if (_prefStartTime == value)
                    return;

                _prefStartTime = value;
                OnPropertyChanged(new PropertyChangedEventArgs("PreferredStartTime"));
            }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set
            {
                if (_endTime == value)
                    return;

                _endTime = value;
                UpdateDateRange();
                OnPropertyChanged(new PropertyChangedEventArgs("EndTime"));
            }
        }
        public TimeSpan CumulativeEffort
        {
            get { return _cumEffort; }
            internal set
            {
                if (_cumEffort == value)
                    return;
                _cumEffort = value;
                OnPropertyChanged(new PropertyChangedEventArgs("CumulativeEffort"));
            }
        }

        public double ProgressPercent
        {
            // The -1 set at construction reads as 0. The setter ignores changes under 0.0001, but
            // a first assignment of 0 still notifies, because it differs from -1 by 1.
            get { return Math.Abs(_progressPercent - -1) < 0.0001 ? 0 : _progressPercent; }
            internal set
            {
                if (Math.Abs(_progressPercent - value) < 0.0001)
                    return;
                _progressPercent = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ProgressPercent"));
            }
        }

        /// <summary>
        /// Only the top-level collection updates the model's date range; child collections affect
        /// it through their parent's times.
        /// </summary>
        public void UpdateDateRange()
        {
            if (_parent != null)
            {
                return;
            }

            Model.UpdateDateRange();
        }

        protected void OnAdjustStartTimeForConstraints(AdjustStartTimeEventArgs args)
        {
            AdjustStartTimeForConstraints?.Invoke(this, args);
        }

        public event AdjustStartTimeForConstraintsEventHandler AdjustStartTimeForConstraints;

        public event NotifyCollectionChangedEventHandler ChildCollectionChanged;

        /// <summary>
        /// The sender of the child's event is passed on unchanged, so listeners see the activity
        /// that raised it rather than this collection.
        /// </summary>
        protected void OnChildCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            ChildCollectionChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// The string overload below raises only this event, not the base collection's.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
            base.OnPropertyChanged(e);
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

}
