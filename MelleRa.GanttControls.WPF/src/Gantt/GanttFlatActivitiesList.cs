/*
 * Keeps a flat, observable list of row views for a hierarchical Gantt model: the visible
 * activities in depth-first order, each child directly after its parent, with the subtrees of
 * collapsed or filtered-out activities left out. The list is built from the model once, then
 * follows the model's NewActivityAdded event and each view's ExpandedChanged event to insert or
 * remove rows below a view. OnCollectionChanged keeps a map from activity to view matched to the
 * list, and the activity indexer and Contains read that map. After changes the control is asked to
 * refresh display indices, and this list's own renumbering runs through a deferred update keyed by
 * a tag string.
 */
using System;
using System.Collections.Generic;
using MelleRa.Windows.Controls.Gantt.Model;
using System.Collections.ObjectModel;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Collections.Specialized;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttFlatActivitiesList : ObservableCollection<IActivityView>, IHierarchicalList, IUIUpdateable
    {
        private IGanttModel model;
        private GanttControl gantt;
        /// <summary>
        /// Stays false while the constructor fills the list, so OnCollectionChanged skips the
        /// per-item refresh and the constructor refreshes once at the end.
        /// </summary>
        private bool _init = false;

        Dictionary<IActivity, IActivityView> _dictActivityVsView = new Dictionary<IActivity, IActivityView>();

        #region Constructor
        public GanttFlatActivitiesList(IGanttModel model, GanttControl ganttControl)
        {
            this.model = model;
            this.gantt = ganttControl;
            CreateFromModel();
            ListenToModelChanges();

            gantt.RefreshDisplayIndex();
            _init = true;
        }

        public void Dispose()
        {
            // Clearing first unsubscribes and disposes every view before the model reference is
            // dropped.
            ClearItems();
            model.NewActivityAdded -= new NewActivityAddedEventHandler(model_NewActivityAdded);
            model = null;
        } 
        #endregion

        private bool _ignoreRemove;
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
        }

        /// <summary>
        /// Moves count adjacent rows beginning at start so that they sit before the row that was at
        /// dest, and returns the new index of the first moved row. topRow is the first row whose
        /// position changed, and the model's sort order is updated from that row on.
        /// </summary>
        public int Move(int start, int count, int dest)
        {
            using (new DelayUpdates())
            {
                try
                {
                    _ignoreRemove = true;
                    int topRow;
                    int bottomRow;
                    if (dest > start)
                    {
                        topRow = start;
                        for (int i = 0; i < count; i++)
                        {
                            // Each pass takes the row now at start, the next one of the block,
                            // because the rows before it have already moved down. With rows a to
                            // h, start 2, count 2 and dest 6, c and then d go from index 2 to 5,
                            // giving a b e f c d g h, and 4 (dest - count) is returned.
                            var v = base[start];
                            // base.RemoveAt is used because this class's own RemoveAt throws; the
                            // view is reinserted, not disposed.
                            base.RemoveAt(start);
                            InsertItem(dest - 1, v);
                        }
                        bottomRow = dest - count;
                    }
                    else
                    {
                        topRow = dest;
                        for (int i = 0; i < count; i++)
                        {
                            // When moving up, the block stays below the insertion point, so its
                            // i-th row is at start + i and goes to dest + i. With start 5, count 2
                            // and dest 1, a to h becomes a f g b c d e h and 1 is returned.
                            var v = base[start + i];
                            base.RemoveAt(start + i);
                            InsertItem(dest + i, v);
                        }
                        bottomRow = dest;
                    }
                    gantt.Model.UpdateSortOrderFrom(base[topRow].Activity);
                    return bottomRow;
                }
                finally
                {
                    _ignoreRemove = false;
                }
            }
        }

        private void ListenToModelChanges()
        {
            model.NewActivityAdded += new NewActivityAddedEventHandler(model_NewActivityAdded);
        }

        void model_NewActivityAdded(object sender, NewActivityAddedEventArgs args)
        {
            IActivity newActivity = args.NewActivity;
            int level = 0;
            // Only the activity's own row is added here, so an activity that already has children
            // is rejected.
            if (newActivity.ChildActivities.Count > 0)
            {
                throw new NotSupportedException("Encountered a newly added activity which already has children. This is not supported.");
            }
            IActivityView parentView = null;
            if (args.Parent != null)    //args parent can be set even when level is 0.
            {
                parentView = this[args.Parent];
                if (parentView == null)
                {
                    throw new NotSupportedException("Encountered a new activity whose parent activity is not already in the view.");
                }
                level = parentView.IndentLevel + 1;
            }

            if (parentView != null)
            {
                // A child of a collapsed parent has no row; otherwise it goes at the end of the
                // parent's block.
                if (!parentView.Activity.IsExpanded)
                {
                    return;
                }
                // Starts below the parent and skips each row indented deeper than it, which are
                // its descendants. For a parent at row 3 with indent 0, rows 4 and 5 deeper and
                // row 6 at indent 0, the new row goes in at 6.
                int index = IndexOf(parentView) + 1;
                while (index < Count && this[index].IndentLevel > parentView.IndentLevel)
                {
                    index++;
                }
                this.Insert(index, new GanttActivityView(newActivity, parentView, model, gantt));
                return;
            }

            // Without a parent the activity gets a top-level row at the end of the list.
            AddActivities(newActivity, parentView, model, level);
        }

        private void CreateFromModel()
        {
            // Clear goes through ClearItems, so existing views are unsubscribed and disposed
            // before the rebuild; filtered-out activities and their subtrees get no rows.
            Clear();
            foreach (var act in model.Activities)
            {
                if (act.IsFilteredOut) { continue; }
                AddActivities(act, null, model, 0);
            }
        }

        /// <summary>
        /// Adds the view and then, only when it is expanded, its unfiltered children recursively,
        /// which gives the depth-first order that the insertion and removal code relies on.
        /// </summary>
        private void AddActivities(IActivity activity, IActivityView parentView, IGanttModel model, int level)
        {
            GanttActivityView view = new GanttActivityView(activity, parentView, model, gantt);
            this.Add(view);

            if (view.IsParent && activity.IsExpanded)
            {
                foreach (var act in activity.ChildActivities)
                {
                    if (act.IsFilteredOut) { continue; }
                    AddActivities(act, view, model, level + 1);
                }
            }
        }

        /// <summary>
        /// Rows are removed while the activity still reports expanded, because the recursive step
        /// stops at once for a collapsed activity; the flag is cleared only afterwards.
        /// </summary>
        private void ClearHierarchyFromList(IActivityView parentView)
        {
            int index = this.IndexOf(parentView);
            ClearHierarchyFromListRecursive(parentView, index);
            parentView.Activity.IsExpanded = false;
        }

        /// <summary>
        /// index is the parent's row. Each following row whose ParentView is this parent is a
        /// child: its own descendants, directly below it, are removed first, then the child itself,
        /// and the next sibling moves up to the same index. The first row with another parent ends
        /// the block, and count is read again because every removal shortens the list.
        /// </summary>
        private void ClearHierarchyFromListRecursive(IActivityView parentView, int index)
        {
            if (!parentView.Activity.IsExpanded)
            {
                return;
            }

            int count = Count;
            index++;
            while (count > index)
            {
                IActivityView itemToBeRemoved = this[index];
                if (itemToBeRemoved.ParentView != parentView)
                {
                    break;
                }
                ClearHierarchyFromListRecursive(itemToBeRemoved, index);
                RemoveAndDispose(index);
                count = Count;
            }
        }

        internal void RemoveAndDispose(int index)
        {
            var view = base[index];
            base.RemoveAt(index);
            view.Dispose();
        }

        /// <summary>
        /// This hides the base RemoveAt instead of overriding it, so it applies only to calls made
        /// through this type; the code here uses base.RemoveAt or RemoveAndDispose, which also
        /// disposes the view.
        /// </summary>
        public new void RemoveAt(int index)
        {
            throw new Exception("Not supported. Use RemoveAndDispose method instead.");
        }

        public new void Remove(IActivityView item)
        {
            throw new Exception("Not supported. Use RemoveAndDispose method instead.");
        }

        internal void RemoveAndDispose(IActivityView view)
        {
            RemoveAndDispose(IndexOf(view));
        }

        /// <summary>
        /// The activity is marked expanded first because the recursive step adds nothing for a
        /// collapsed activity; -1 makes it look up the parent's row.
        /// </summary>
        private void AddHierarchyToList(IActivityView parentView)
        {
            parentView.Activity.IsExpanded = true;
            int index = -1; //if -1, do not add to view on expander toggle.
            AddHierarchyToList(parentView, ref index);
        }

        /// <summary>
        /// index is passed by reference and ends at the last row inserted, so each child lands
        /// after the previous child's whole subtree. For a parent at row 4 and a first child A with
        /// two visible children, A goes to 5, its children to 6 and 7, and the next child to 8.
        /// </summary>
        private void AddHierarchyToList(IActivityView parentView, ref int index)
        {
            if (index == -1)    //see if parent view needs to send back
            {
                index = this.IndexOf(parentView);
            }

            if (!parentView.Activity.IsExpanded)
            {
                return;
            }

            foreach (var act in parentView.Activity.ChildActivities)
            {
                if (act.IsFilteredOut) { continue; }
                GanttActivityView chActView = new GanttActivityView(act, parentView, model, gantt);
                index = index + 1;
                this.Insert(index, chActView);

                AddHierarchyToList(chActView, ref index);
            }
        }

        #region Indexers

        public IActivityView this[IActivity activity]
        {
            get
            {
                // Reads the map kept by OnCollectionChanged, so only activities that have a row
                // right now are found; for any other activity the dictionary throws
                // KeyNotFoundException.
                return _dictActivityVsView[activity];
            }
        }



        public bool Contains(IActivity activity)
        {
            return _dictActivityVsView.ContainsKey(activity);
        }


        /// <summary>
        /// A Reset notification carries no OldItems, so the views are unsubscribed here, before the
        /// base clear. They are copied out first so they can still be disposed once the list is
        /// empty.
        /// </summary>
        protected override void ClearItems()
        {
            var views = this;
            foreach (var v in views)
            {
                UnsubscribeToActivityView(v);
            }
            var arr = new IActivityView[this.Count];
            this.CopyTo(arr, 0);
            base.ClearItems();

            foreach (var v in arr)
            {
                v.Dispose();
            }
        }

        /// <summary>
        /// Each add, remove, replace and move passes through here, which keeps the activity map and
        /// the ExpandedChanged subscriptions matched to the rows actually in the list.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (e.OldItems != null)
            {
                foreach (IActivityView view in e.OldItems)
                {
                    UnsubscribeToActivityView(view);
                }
            }

            if (e.NewItems != null)
            {
                foreach (IActivityView view in e.NewItems)
                {
                    SubscribeToActivityView(view);
                }
            }
            if (_init)
            {
                gantt.RefreshDisplayIndex();
            }
        } 
        #endregion

        #region Subscribe/Unsubscribe

        private void SubscribeToActivityView(IActivityView view)
        {
            // One view per activity is kept; a second view for the same activity replaces the
            // earlier entry.
            _dictActivityVsView[view.Activity] = view;
            view.ExpandedChanged += new EventHandler(view_ExpandedChanged);
        }

        void UnsubscribeToActivityView(IActivityView view)
        {
            _dictActivityVsView.Remove(view.Activity);
            view.ExpandedChanged -= new EventHandler(view_ExpandedChanged);
        }

        #endregion

        /// <summary>
        /// Toggling a view removes or inserts the rows below it, then renumbers the display indices
        /// and raises RowVisiblityChanged.
        /// </summary>
        void view_ExpandedChanged(object sender, EventArgs e)
        {
            IActivityView view = sender as IActivityView;
            if (!view.IsExpanded)
            {
                ClearHierarchyFromList(view);
            }
            else
            {
                AddHierarchyToList(view);
            }

            gantt.RefreshDisplayIndex();
            OnRowVisiblityChanged();
        }

        public event EventHandler RowVisiblityChanged;
        protected virtual void OnRowVisiblityChanged()
        {
            if (RowVisiblityChanged != null)
            {
                RowVisiblityChanged(this, EventArgs.Empty);
            }
        }

        internal void RefreshDisplayIndexOfChildren()
        {
            // The renumbering does not happen here: PartialUpdate runs it only for this exact tag
            // string, so the two strings have to stay equal.
            DelayUpdateUtil.TryDelayedUpdate(this, "RefreshDisplayIndexOfChildren");
        }

        /// <summary>
        /// With chart virtualization the table renumbers its own rows; otherwise each row's
        /// DisplayIndex becomes its position in the list, starting at 0.
        /// </summary>
        private void RefreshDisplayIndexOfChildrenPrivate()
        {
            int displayIndex = -1;
            if (gantt.UseChartVirtualization)
            {
                if (gantt.GanttTable != null)
                {
                    gantt.GanttTable.ClearDisplayIndexOfChildren(false);
                    gantt.GanttTable.RefreshDisplayIndexOfChildrenPrivate();
                }
            }
            else
            {
                for (int i = 0; i < Count; i++)
                {
                    displayIndex++;
                    base[i].DisplayIndex = displayIndex;
                }
            }
        }

        #region IHierarchicalList Members

        public int VisibleIndexOf(IActivityView view)
        {
            // Returns the cached DisplayIndex, so the result matches the last renumbering, which
            // may lag behind the current list position.
            return view.DisplayIndex;
        }

        int IHierarchicalList.VisibleIndexOf(object view)
        {
            return VisibleIndexOf(view as IActivityView);
        }

        object IHierarchicalList.this[int i]
        {
            get { return this[i]; }
        }
        #endregion

        void IUIUpdateable.PartialUpdate(object tag)
        {
            // Any other tag is ignored.
            if (tag.ToString().Equals("RefreshDisplayIndexOfChildren"))
            {
                RefreshDisplayIndexOfChildrenPrivate();
            }
        }

        void IUIUpdateable.TotalUpdate()
        {

        }
    }
}
