/*
 * Holds event argument types for tree item notifications, the flat ordered list of tree
 * containers, and a link from a flat data source to a FlatItemsSourceList. The container list
 * hooks Expanded and Collapsed on every member. A collapse has the tree clear the item's
 * hierarchy. An expansion of an initialized item is queued until its next LayoutUpdated, and then
 * its children are prepared into the flat lists. FlatListDataConnection copies a plain enumerable
 * into the node list, wrapping each element in a FlexyNodeData over a detached level -1 tree item.
 * It follows Add, Remove and Reset notifications from the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.GanttControls.ModelsUtils;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Used for both expanding and collapsing; the item's IsExpanded tells which one happened.
    /// </summary>
    public class NodeExpansionStateChangedEventArgs : FlexyTreeViewItemEventArgs
    {
        public NodeExpansionStateChangedEventArgs(FlexyTreeViewItem tvi):base(tvi)
        {
        }
    }
    public class FlexyTreeViewItemEventArgs : EventArgs
    {
        public FlexyTreeViewItem TreeViewItem { get; private set; }
        public FlexyTreeViewItemEventArgs(FlexyTreeViewItem tvi)
        {
            this.TreeViewItem = tvi;
        }
    }
    public class FlexyTreeViewItemsList : ObservableCollection<FlexyTreeViewItem>
    {
        FlexyTree _parent;

        public FlexyTreeViewItemsList(FlexyTree parent)
        {
            this._parent = parent;
            this.TreeItemsGettingLaidOut = new Dictionary<FlexyTreeViewItem, int>();
        }

        /// <summary>
        /// Handlers are detached with new delegate instances, which works because delegates compare
        /// equal by target and method.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            if (e.NewItems != null)
            {
                foreach (FlexyTreeViewItem tvi in e.NewItems)
                {
                    tvi.Expanded += new RoutedEventHandler(item_Expanded);
                    tvi.Collapsed += new RoutedEventHandler(item_Collapsed);
                }
            }

            if (e.OldItems != null)
            {
                foreach (FlexyTreeViewItem tvi in e.OldItems)
                {
                    tvi.Expanded -= new RoutedEventHandler(item_Expanded);
                    tvi.Collapsed -= new RoutedEventHandler(item_Collapsed);
                }
            }
        }

        /// <summary>
        /// A Clear produces a Reset with no OldItems, so handlers must be detached here while the
        /// items can still be listed.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (FlexyTreeViewItem tvi in this)
            {
                tvi.Expanded -= new RoutedEventHandler(item_Expanded);
                tvi.Collapsed -= new RoutedEventHandler(item_Collapsed);
            }
            base.ClearItems();
        }



        void item_Collapsed(object sender, RoutedEventArgs e)
        {
            // Acts only when Source and OriginalSource are the same element.
            if(e.Source == e.OriginalSource)
                this._parent.ClearHierarchyFromList(sender as FlexyTreeViewItem, false);
        }

        /// <summary>
        /// Used as a set of expanded items waiting for layout; the value is always 1.
        /// </summary>
        Dictionary<FlexyTreeViewItem, int> TreeItemsGettingLaidOut { get; set; }

        void item_Expanded(object sender, RoutedEventArgs e)
        {
            if (e.Source == e.OriginalSource)
            {
                FlexyTreeViewItem expandedItem = sender as FlexyTreeViewItem;

                if (expandedItem.IsInit)
                {
                    // The indexer assignment means expanding an item that is already queued does
                    // not throw.
                    this.TreeItemsGettingLaidOut[expandedItem] = 1;
                    expandedItem.LayoutUpdated += new EventHandler(tvi_LayoutUpdated);
                }
            }
        }

        /// <summary>
        /// Does nothing for items that are not queued. The prepare path also calls it, so a parent
        /// whose children were already inserted is not prepared a second time.
        /// </summary>
        internal void ExpandedProcessed(FlexyTreeViewItem tvi)
        {
            if (this.TreeItemsGettingLaidOut.ContainsKey(tvi))
            {
                tvi.LayoutUpdated -= tvi_LayoutUpdated;
                this.TreeItemsGettingLaidOut.Remove(tvi);
            }
        }

        void tvi_LayoutUpdated(object sender, EventArgs e)
        {
            // The keys are copied first because PrepareChildren and ExpandedProcessed change the
            // dictionary during the loop. A LayoutUpdated from any queued item processes every
            // queued item.
            FlexyTreeViewItem[] items = new FlexyTreeViewItem[this.TreeItemsGettingLaidOut.Keys.Count];
            this.TreeItemsGettingLaidOut.Keys.CopyTo(items, 0);

            foreach (var item in items)
            {
                try
                {
                    // Checked again because processing an earlier item can already have removed a
                    // later one.
                    if (this.TreeItemsGettingLaidOut.ContainsKey(item))
                        item.PrepareChildren();
                }
                finally
                {
                    // In a finally block, so an item is taken out of the queue and unhooked even
                    // when preparing its children throws.
                    this.ExpandedProcessed(item);
                }
            }

        }
    }

    /// <summary>
    /// Owns no nodes beyond the target list. Disposing it detaches from the source and empties the
    /// list.
    /// </summary>
    class FlatListDataConnection : IDisposable
    {
        FlatItemsSourceList _destList;
        System.Collections.IEnumerable _dataSource;

        public FlatListDataConnection(System.Collections.IEnumerable flatListsource,
            FlatItemsSourceList destList)
        {
            this._destList = destList;
            this.DataSource = flatListsource;
            // The target list is filled once at construction from the current contents of the
            // source.
            this.UpdateList();
        }

        private System.Collections.IEnumerable DataSource
        {
            get { return this._dataSource; }
            // Handlers move from the old source to the new one. Sources without change
            // notifications are read only at the times UpdateList runs.
            set
            {
                if (this._dataSource != value)
                {
                    if (this._dataSource != null)
                        this.UnwireDataSourceEvents();

                    this._dataSource = value;

                    if (this._dataSource != null)
                        this.WireDataSourceEvents();
                }
            }
        }

        private void UnwireDataSourceEvents()
        {
            INotifyCollectionChanged d = this.DataSource as INotifyCollectionChanged;
            if (d != null)
                d.CollectionChanged -= NotifyingDataSource_CollectionChanged;
        }

        private void WireDataSourceEvents()
        {
            INotifyCollectionChanged d = this.DataSource as INotifyCollectionChanged;
            if (d != null)
                d.CollectionChanged += NotifyingDataSource_CollectionChanged;
        }

        private void NotifyingDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset rebuilds the list, Add and Remove are applied in place, Replace throws
            // NotSupportedException, and Move and other actions are ignored.
            switch (e.Action)
            {
                default:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    this.UpdateList();
                    break;
                case NotifyCollectionChangedAction.Add:
                    this.OnItemsAdded(e);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    this.OnItemsRemoved(e);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Clears the target list and inserts each source element at consecutive indexes from 0. A
        /// null source leaves the list empty.
        /// </summary>
        private void UpdateList()
        {
            this._destList.Clear();
            if (this.DataSource == null)
                return;
            int index = 0;
            foreach (object item in this.DataSource)
            {
                OnAddItem(item, index);
                ++index;
            }
        }

        /// <summary>
        /// New nodes keep the source's positions. For example, two items at NewStartingIndex 2 go
        /// in at 2 and 3.
        /// </summary>
        void OnItemsAdded(NotifyCollectionChangedEventArgs e)
        {
            int index = e.NewStartingIndex;
            foreach (object item in e.NewItems)
            {
                OnAddItem(item, index);
                ++index;
            }
        }

        void OnAddItem(object item, int index)
        {
            // The tree item has no tree or parent and Level -1. It carries the element as its
            // DataContext, which FlexyNodeData reads as its Data.
            FlexyNodeData fnd = new FlexyNodeData(new FlexyTreeViewItem(null, null, -1) { DataContext = item });
            this._destList.Insert(index, fnd);
        }

        /// <summary>
        /// Removes at OldStartingIndex once per removed element, because each removal shifts the
        /// next element into that index. For example, two items from index 3 cause RemoveAt(3)
        /// twice.
        /// </summary>
        void OnItemsRemoved(NotifyCollectionChangedEventArgs e)
        {
            int index = e.OldStartingIndex;
            foreach (var item in e.OldItems)
            {
                OnRemoveItem(item, index);
            }
        }
        void OnRemoveItem(object item, int index)
        {
            this._destList.RemoveAt(index);
        }

        public void Dispose()
        {
            this.DataSource = null;
            this._destList.Clear();
        }
    }
}
