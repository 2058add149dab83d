/*
 * An ordered list of tree row nodes, looked up by each node's Data object. Any insert or removal
 * renumbers SortOrder from the changed index before listeners are notified. Removed nodes are
 * disposed, except in a Move. Display index refresh is deferred through DelayUpdateUtil, which
 * calls back into PartialUpdate with the same tag string. Before every insert and removal, the
 * list raises BeforeCollectionChange, flagged by whether the removal went through Remove(item).
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using MelleRa.GanttControls.ModelsUtils;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FlatItemsSourceList : LookUpList<object, IFlexyNodeData>, MelleRa.Windows.Controls.Gantt.IHierarchicalList, IUIUpdateable
    {

        /// <summary>
        /// The owning tree, from which the gantt control is found on first use.
        /// </summary>
        FlexyTree _parentFT;
        FlexyGantt _fgantt;

        internal FlatItemsSourceList(FlexyTree flexyTree)
        {
            this._parentFT = flexyTree;
        }

        FlexyTable FlexyTable { get { return this.FlexyGantt.FlexyTable; } }

        /// <summary>
        /// Searched among the tree's ancestors on first access and cached. While the search finds
        /// nothing, it is repeated on each access.
        /// </summary>
        FlexyGantt FlexyGantt
        {
            get
            {
                if (this._fgantt == null)
                    this._fgantt = this._parentFT.FindAncestor<FlexyGantt>();
                return this._fgantt;
            }
        }

        /// <summary>
        /// Lookups by key therefore map a data object to the node that wraps it.
        /// </summary>
        protected override object GetKeyFromValue(IFlexyNodeData value)
        {
            return value.Data;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Renumbering and disposal run before base raises the event, so listeners already see
            // the new SortOrder values.
            if (e.NewItems != null)
            {
                this.UpdateSortOrderFrom(e.NewStartingIndex);
            }

            if (e.OldItems != null)
            {
                // A Move keeps the same node objects, so only real removals dispose them, which
                // resets DisplayIndex to -2 and detaches data notifications.
                if (e.Action != NotifyCollectionChangedAction.Move)
                    foreach (IFlexyNodeData d in e.OldItems)
                        d.Dispose();

                this.UpdateSortOrderFrom(e.OldStartingIndex);
            }

            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Numbering continues from the predecessor's SortOrder, and index 0 restarts at 1. For
        /// example, orders 1,2,3,4 with index 1 removed become 1,2,3. An index equal to Count
        /// changes nothing.
        /// </summary>
        public void UpdateSortOrderFrom(int index)
        {
            int order;
            if (index == 0)
                order = 1;
            else
                order = this[index - 1].SortOrder + 1;

            for (int i = index; i < this.Count; )
            {
                this[i].SortOrder = order++;
                ++i;
            }
        }

        public void RemoveSource(object dataSource)
        {
            IFlexyNodeData node = this.GetItemFromDataSource(dataSource);
            if (node != null)
                this.Remove(node);
        }

        /// <summary>
        /// Uses the base keyed indexer, not the override below, so a data object that is an int is
        /// still looked up by key rather than by position.
        /// </summary>
        public IFlexyNodeData GetItemFromDataSource(object dataSource)
        {
            return base[dataSource];
        }

        internal void RefreshDisplayIndexOfChildren()
        {
            // The tag must match the string checked in PartialUpdate, or the deferred refresh
            // never runs.
            DelayUpdateUtil.TryDelayedUpdate(this, "RefreshDisplayIndexOfChildren");
        }

        void RefreshDisplayIndexOfChildrenPrivate()
        {
            // Starts at -1 and is incremented before use, so the first row gets 0 and the rest
            // follow in list order.
            int currIndex = -1;

            if (this.FlexyGantt.UseChartVirtualization)
            {
                if (this.FlexyTable != null)
                {
                    // With chart virtualization on, the table numbers the rows itself inside a
                    // DelayUpdates scope.
                    using (new DelayUpdates())
                    {
                        this.FlexyTable.RefreshDisplayIndexOfChildrenPrivate();
                    }
                }
            }
            else
            {
                for (int i = 0; i < this.Count; i++)
                {
                    currIndex++;
                    this.Items[i].DisplayIndex = currIndex;
                }
            }
        }

        void IUIUpdateable.PartialUpdate(object tag)
        {
            // Tags are compared through ToString, and any other tag is ignored.
            if (tag.ToString().Equals("RefreshDisplayIndexOfChildren"))
                this.RefreshDisplayIndexOfChildrenPrivate();
        }

        void IUIUpdateable.TotalUpdate()
        {
        }


        #region IHierarchicalList Members

        int MelleRa.Windows.Controls.Gantt.IHierarchicalList.VisibleIndexOf(object view)
        {
            // Gives the node's own DisplayIndex, which is -2 for a disposed node.
            return (view as IFlexyNodeData).DisplayIndex;
        }

        object MelleRa.Windows.Controls.Gantt.IHierarchicalList.this[int i]
        {
            get
            {
                return this.Items[i];
            }
        }

        #endregion

        public override IFlexyNodeData this[object key]
        {
            get
            {
                // An int key is read as a position and any other key as a data lookup. To find a
                // data object that is a boxed int, use GetItemFromDataSource.
                if (key is int)
                    return this.Items[(int)key];
                else
                    return base[key];
            }
        }

        public virtual event EventHandler<BeforeCollectionChangeEventArgs> BeforeCollectionChange;
        
        /// <summary>
        /// True only while Remove(item) runs; the finally block resets it even if the removal
        /// throws.
        /// </summary>
        bool _isItemRemovedBySrc { get; set; }

        public bool Remove(IFlexyNodeData item)
        {
            try
            {
                this._isItemRemovedBySrc = true;
                return base.Remove(item);
            }
            finally
            {
                this._isItemRemovedBySrc = false;
            }
        }

        protected override void InsertItem(int index, IFlexyNodeData item)
        {
            // Raised before the base change, so handlers still see the list as it was.
            if (this.BeforeCollectionChange != null)
                this.BeforeCollectionChange.DynamicInvoke(this, new BeforeCollectionChangeEventArgs(_isItemRemovedBySrc));
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            if (this.BeforeCollectionChange != null)
                this.BeforeCollectionChange.DynamicInvoke(this, new BeforeCollectionChangeEventArgs(_isItemRemovedBySrc));
            base.RemoveItem(index);
        }

    }

    public class BeforeCollectionChangeEventArgs : EventArgs
    {
        public bool IsItemRemovedByIndex { get; private set; }
        
        public BeforeCollectionChangeEventArgs(bool isItemRemovedBySrc)
        {
            // The flag is inverted, so inserts and removals by index report true and only
            // Remove(item) reports false.
            this.IsItemRemovedByIndex = !isItemRemovedBySrc;
        }
    }
}
