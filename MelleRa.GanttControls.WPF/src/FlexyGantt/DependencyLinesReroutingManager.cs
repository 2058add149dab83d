/*
 * Keeps dependency lines drawable when rows of a hierarchical FlexyGantt grid collapse. Each
 * original dependency is indexed under the collapsible grid parent of its start task and of its
 * end task. When a parent collapses, a callback builds a substitute dependency from the nearest
 * visible ancestor to the other end. The substitute is appended to the gantt's
 * DependencyListSource and cached under that parent. Expanding the parent finds each substitute by
 * its original and removes it from both places. Changes to the source list keep the indexes
 * current, and node expansion events, subscribed while loaded, drive collapse and expand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Threading;
using MelleRa.GanttControls.ModelsUtils;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class DependencyLinesReroutingManager : IDisposable
    {
        /// <summary>
        /// The first two lookups index original dependencies by the collapsible parent of their
        /// start or end task. The two rerouted lookups hold substitutes keyed by the collapsed
        /// parent passed in as root, not by a task.
        /// </summary>
        DepInfosListedByParent DependencyInfosListedByStartParent;
        DepInfosListedByParent DependencyInfosListedByEndParent;
        DepInfosListedByParent ReroutedDepInfosListedByStartTask;
        DepInfosListedByParent ReroutedDepInfosListedByEndTask;
        IList<object> DepListInfo;
        FlexyGantt fxgantt;

        GetCollapsibleParentCallback getCollapsibleParent;
        CreteReroutedDependencyCallback createReroutedDependency;
        GetGridChildrenOfParentCallback getGridChildrenOfParent;
        GetVisibleParentCallback getVisibleParent;
        GetExpandedStateCallback getExpandedState;
        bool ignoreCollectionChange;


        #region:::::::Constructors::::::::::::

        /// <summary>
        /// All five callbacks must be non-null. DependencyListSource must already be set to a list
        /// that is both IList&lt;object&gt; and INotifyCollectionChanged. Otherwise an
        /// ArgumentException is thrown. The indexes are built before the list's change event is
        /// subscribed.
        /// </summary>
        public DependencyLinesReroutingManager(FlexyGantt flexyGantt,
            GetCollapsibleParentCallback getCollapsibleParentCallback,
            GetVisibleParentCallback getVisibleParentCallback,
            CreteReroutedDependencyCallback createReroutedDependencyCallback,
            GetGridChildrenOfParentCallback getGridChildrenOfParent,
            GetExpandedStateCallback getExpandedState)
        {
            if (getCollapsibleParentCallback == null)
            {
                throw new ArgumentException("getCollapsibleParentCallback cannot be null.");
            }

            if (getVisibleParentCallback == null)
            {
                throw new ArgumentException("getVisibleParentCallback cannot be null.");
            }

            if (createReroutedDependencyCallback == null)
            {
                throw new ArgumentException("creteReroutedDependencyCallback cannot be null.");
            }

            if (getGridChildrenOfParent == null)
            {
                throw new ArgumentException("getGridChildrenOfParent cannot be null.");
            }

            if (getExpandedState == null)
            {
                throw new ArgumentException("getExpandedState cannot be null.");
            }

            getCollapsibleParent = getCollapsibleParentCallback;
            getVisibleParent = getVisibleParentCallback;
            createReroutedDependency = createReroutedDependencyCallback;
            this.getGridChildrenOfParent = getGridChildrenOfParent;
            this.getExpandedState = getExpandedState;

            this.fxgantt = flexyGantt;

            IEnumerable collectionSource = fxgantt.DependencyListSource;

            if (collectionSource == null)
            {
                throw new ArgumentException("The flexyGantt's DependencyListSource is null. Use this utility only if you intend to set DependencyListSource and after you set DependencyListSource.");
            }

            if (!(collectionSource is IList<object>))
            {
                throw new ArgumentException("The flexyGantt's DependencyListSource should be of type IList<object>.");
            }

            if (!(collectionSource is INotifyCollectionChanged))
            {
                throw new ArgumentException("The flexyGantt's DependencyListSource should be of type INotifyCollectionChanged.");
            }

            DepListInfo = collectionSource as IList<object>;

            ProcessDepList();

            if (DepListInfo is INotifyCollectionChanged)
            {
                (DepListInfo as INotifyCollectionChanged).CollectionChanged += listInfo_CollectionChanged;
            }

            // If the gantt is already loaded, the Loaded work runs now, so nodes that are already
            // collapsed are rerouted at once. Loaded stays subscribed either way, so a reload
            // after Unloaded re-attaches the expansion handler.
            if (!flexyGantt.IsLoaded)
            {
                fxgantt.Loaded += fxgantt_Loaded;
            }
            else
            {
                fxgantt_Loaded(null, null);
                fxgantt.Loaded += fxgantt_Loaded;
            }

            fxgantt.Unloaded += new RoutedEventHandler(fxgantt_Unloaded);
        }

        /// <summary>
        /// Detaches from the tree, the gantt and the list, drops references and empties the four
        /// lookups. Substitutes already appended to DependencyListSource are not removed here.
        /// </summary>
        public void Dispose()
        {

            if (fxgantt.FlexyTree != null)
            {
                fxgantt.FlexyTree.NodeExpansionStateChanged -= FlexyTree_NodeExpansionStateChanged;
            }

            fxgantt.Loaded -= new RoutedEventHandler(fxgantt_Loaded);
            fxgantt.Unloaded -= new RoutedEventHandler(fxgantt_Unloaded);

            if (DepListInfo is INotifyCollectionChanged)
            {
                (DepListInfo as INotifyCollectionChanged).CollectionChanged -= listInfo_CollectionChanged;
            }

            getCollapsibleParent = null;
            createReroutedDependency = null;
            fxgantt = null;
            DepListInfo = null;
            DependencyInfosListedByEndParent.Clear();
            DependencyInfosListedByStartParent.Clear();
            ReroutedDepInfosListedByStartTask.Clear();
            ReroutedDepInfosListedByEndTask.Clear();

        }




        #endregion

        #region::::::::::Methods:::::::::::::::

        private void fxgantt_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded re-subscribes and reroutes currently collapsed nodes. Repeated runs add
            // no duplicates, because the collapse path drops a substitute whose start, end and
            // type already exist under the same parent.
            fxgantt.FlexyTree.NodeExpansionStateChanged += new NodeExpansionStateChangedEventHandler(FlexyTree_NodeExpansionStateChanged);

            ProcessCollapsedItemsOnLoad();
        }

        private void ProcessCollapsedItemsOnLoad()
        {
            // Every item is cast to FlexyNodeData, and each collapsed one is handled as if it had
            // just collapsed.
            foreach (FlexyNodeData item in fxgantt.FlatTreeItemsSource)
            {
                if (item.TreeViewItem.IsExpanded == false)
                {
                    ProcessCollapse(item.TreeViewItem.DataContext);
                }
            }
        }

        private void fxgantt_Unloaded(object sender, RoutedEventArgs e)
        {
            fxgantt.FlexyTree.NodeExpansionStateChanged -= new NodeExpansionStateChangedEventHandler(FlexyTree_NodeExpansionStateChanged);
        }

        private void listInfo_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ignoreCollectionChange)
                return;

            // Above conditions are checked since the listsinfo of dependencies may be modified in below events by this class
            if (e.OldItems != null)
            {
                // The foreach casts each removed item to IFGDependencyInfo. Removal is queued on
                // the dispatcher, so it runs after this notification returns, because it may also
                // remove substitutes from this same list.
                foreach (IFGDependencyInfo item in e.OldItems)
                {
                    fxgantt.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                        () =>
                        {
                            ProcessDependencyRemove(item);
                        }));
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if ((!(item is IFGDependencyInfo)))
                    {
                        throw new Exception("Encountered an object in FlexyGantt's DependencyListSource that does not implement IFGDependencyInfo. This is not supported.");
                    }
                    // Indexing runs at once. Rerouting for a collapsed parent is queued, because
                    // it appends to the list that is raising this event. Substitutes built by this
                    // class carry a non-null ReroutedDependency, so they never trigger another
                    // reroute. ProcessDependencyAdd returns false when neither end has a
                    // collapsible parent or both share one, and then nothing is queued.
                    IFGDependencyInfo depInfo = item as IFGDependencyInfo;

                    if (ProcessDependencyAdd(depInfo) && depInfo.ReroutedDependency == null)
                    {
                        fxgantt.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(
                            () =>
                            {
                                ProcessCollapsedTasks(depInfo);
                            }));
                    }
                }
            }

        }

        /// <summary>
        /// Checks each end of a newly added dependency on its own. A substitute is made under that
        /// end's collapsible parent when the parent has no node in FlatTreeItemsSource or its node
        /// is collapsed. A missing node is treated like a collapsed one.
        /// </summary>
        private void ProcessCollapsedTasks(IFGDependencyInfo depInfo)
        {
            object gridItem;

            gridItem = getCollapsibleParent(depInfo.StartTask);

            if (gridItem != null)//this means ganttTask is in grid nodes path
            {
                FlexyNodeData flexyNode = fxgantt.FlatTreeItemsSource.GetItemFromDataSource(gridItem) as FlexyNodeData;

                if (flexyNode == null
                    || ((flexyNode != null) && flexyNode.TreeViewItem.IsExpanded == false))
                {
                    OnProcessDepStartInChildOnCollapse(depInfo, gridItem, ReroutedDepInfosListedByStartTask);
                }
            }


            gridItem = getCollapsibleParent(depInfo.EndTask);

            if (gridItem != null)//this means ganttTask is in grid nodes path
            {
                FlexyNodeData flexyNode = fxgantt.FlatTreeItemsSource.GetItemFromDataSource(gridItem) as FlexyNodeData;

                if (flexyNode == null
                    || ((flexyNode != null) && flexyNode.TreeViewItem.IsExpanded == false))
                {
                    OnProcessDepEndInChildOnCollapse(depInfo, gridItem, ReroutedDepInfosListedByEndTask);
                }
            }

        }

        private void FlexyTree_NodeExpansionStateChanged(object sender, NodeExpansionStateChangedEventArgs e)
        {
            if (e.TreeViewItem.IsExpanded == false)
            {
                ProcessCollapse(e.TreeViewItem.DataContext);
            }
            else
            {
                ProcessExpand(e.TreeViewItem.DataContext);
            }
        }

        private void ProcessCollapse(object item)
        {
            // Dependencies are indexed only under a task's direct collapsible parent. Collapsed
            // children are therefore handled first, depth first, to cover the tasks beneath them,
            // with their substitutes keyed by the child. If the children callback returns null,
            // the item's own lookups are skipped too.
            IEnumerable children = getGridChildrenOfParent(item);

            if (children == null)
                return;

            foreach (object childItem in children)
            {
                if (getExpandedState(childItem) == false)
                {
                    ProcessCollapse(childItem);
                }
            }

            DepInfosInParent depInfosInParentStart, depInfosInParentEnd;
            // Either lookup can come back null when no dependency has an end directly under this
            // item.
            depInfosInParentStart = DependencyInfosListedByStartParent[item];
            depInfosInParentEnd = DependencyInfosListedByEndParent[item];

            if (depInfosInParentStart != null)
            {
                OnProcessDepStartsInChildrenOnCollapse(depInfosInParentStart);
            }
            if (depInfosInParentEnd != null)
            {
                OnProcessDepEndsInChildrenOnCollapse(depInfosInParentEnd);
            }

        }

        private void ProcessExpand(object item)
        {
            // Recurses only into children that are still expanded, because their tasks become
            // visible along with this item. Collapsed children keep their substitutes. Then the
            // substitutes keyed by this item are removed.
            IEnumerable children = getGridChildrenOfParent(item);

            if (children == null)
                return;

            foreach (object childItem in children)
            {
                if (getExpandedState(childItem))
                {
                    ProcessExpand(childItem);
                }
            }


            DepInfosInParent depInfosInParentStart, depInfosInParentEnd;
            depInfosInParentStart = DependencyInfosListedByStartParent[item];
            depInfosInParentEnd = DependencyInfosListedByEndParent[item];

            if (depInfosInParentStart != null)
            {
                OnProcessDepStartsInChildrenOnExpand(depInfosInParentStart);
            }
            if (depInfosInParentEnd != null)
            {
                OnProcessDepEndsInChildrenOnExpand(depInfosInParentEnd);
            }

        }

        private void AddDepToViewAndAddToCache(IFGDependencyInfo newInfo, DepInfosListedByParent list, object rootItem)
        {
            // The substitute goes into the gantt's list so it is drawn, then into the cache under
            // rootItem so expansion can find and remove it.
            DepListInfo.Add(newInfo);

            // Add Rerouted Info
            AddReroutedDependencyToLookUpList(list, newInfo, rootItem);

        }

        private void OnProcessDepStartsInChildrenOnCollapse(DepInfosInParent depInfosInParent)
        {
            List<IFGDependencyInfo> depInfos = depInfosInParent.DepInfos;
            for (int i = 0; i < depInfos.Count; i++)
            {
                OnProcessDepStartInChildOnCollapse(depInfos[i], depInfosInParent.Parent, ReroutedDepInfosListedByStartTask);
            }

        }

        private void OnProcessDepStartInChildOnCollapse(IFGDependencyInfo depInfo, object rootStart, DepInfosListedByParent reRoutedListByStartTask)
        {
            // The substitute starts at the visible ancestor that getVisibleParent returns for the
            // start task under rootStart. It keeps the original end and type and links back
            // through ReroutedDependency. It is kept only if no cached substitute under rootStart
            // has the same start, end and type. Otherwise the new object is discarded.
            object rootTask = getVisibleParent(depInfo.StartTask, rootStart);
            IFGDependencyInfo newDepInfo = createReroutedDependency(rootTask, depInfo.EndTask, depInfo.DependencyType);
            newDepInfo.ReroutedDependency = depInfo;

            if ((FindReroutedDepInfo(reRoutedListByStartTask, rootStart, newDepInfo.StartTask, newDepInfo.EndTask, depInfo.DependencyType) == null))
            {
                AddDepToViewAndAddToCache(newDepInfo, reRoutedListByStartTask, rootStart);
            }
        }
        private void OnProcessDepEndsInChildrenOnCollapse(DepInfosInParent depInfosInParent)
        {
            List<IFGDependencyInfo> depInfos = depInfosInParent.DepInfos;
            for (int i = 0; i < depInfos.Count; i++)
            {
                OnProcessDepEndInChildOnCollapse(depInfos[i], depInfosInParent.Parent, ReroutedDepInfosListedByEndTask);
            }
        }

        private void OnProcessDepEndInChildOnCollapse(IFGDependencyInfo depInfo, object rootEnd, DepInfosListedByParent reRoutedListByEndTask)
        {
            // Mirror of the start case: the substitute keeps the original start and ends at the
            // visible ancestor of the end task under rootEnd.
            object rootItem = getVisibleParent(depInfo.EndTask, rootEnd);
            IFGDependencyInfo newDepInfo = createReroutedDependency(depInfo.StartTask, rootItem, depInfo.DependencyType);
            newDepInfo.ReroutedDependency = depInfo;
            if (FindReroutedDepInfo(reRoutedListByEndTask, rootEnd, newDepInfo.StartTask, newDepInfo.EndTask, depInfo.DependencyType) == null)
            {
                AddDepToViewAndAddToCache(newDepInfo, reRoutedListByEndTask, rootEnd);
            }
        }

        private void OnProcessDepStartsInChildrenOnExpand(DepInfosInParent depInfosInParent)
        {
            List<IFGDependencyInfo> depInfos = depInfosInParent.DepInfos;
            for (int i = 0; i < depInfos.Count; i++)
            {
                OnProcessDepStartInChildOnExpand(depInfos[i], depInfosInParent.Parent, ReroutedDepInfosListedByStartTask);
            }
        }

        private void OnProcessDepStartInChildOnExpand(IFGDependencyInfo depInfo, object rootStart, DepInfosListedByParent reRoutedListByStartTask)
        {
            // Finds the substitute built from this exact original under rootStart. If none is
            // cached, nothing changes.
            IFGDependencyInfo newInfo = FindReroutedDepInfo(reRoutedListByStartTask, rootStart, depInfo);

            if (newInfo != null)
            {
                ClearReroutedDepInfoFromCache(reRoutedListByStartTask, rootStart, newInfo);
            }

        }

        private void OnProcessDepEndsInChildrenOnExpand(DepInfosInParent depInfosInParent)
        {
            List<IFGDependencyInfo> depInfos = depInfosInParent.DepInfos;
            for (int i = 0; i < depInfos.Count; i++)
            {
                OnProcessDepEndInChildOnExpand(depInfos[i], depInfosInParent.Parent, ReroutedDepInfosListedByEndTask);
            }
        }

        private void OnProcessDepEndInChildOnExpand(IFGDependencyInfo depInfo, object rootEnd, DepInfosListedByParent reRoutedListByEndTask)
        {
            IFGDependencyInfo newInfo = FindReroutedDepInfo(reRoutedListByEndTask, rootEnd, depInfo);
            if (newInfo != null)
            {
                ClearReroutedDepInfoFromCache(reRoutedListByEndTask, rootEnd, newInfo);
            }
        }

        private void ClearReroutedDepInfoFromCache(DepInfosListedByParent list, object rootItem, IFGDependencyInfo reroutedDepInfo)
        {
            // Removes only when the parent's cached list holds this exact substitute. An emptied
            // entry is dropped, so later ContainsKey checks report no entry for that parent.
            DepInfosInParent depInfosInParent = list[rootItem];
            if ((depInfosInParent != null)
                && depInfosInParent.DepInfos.Contains(reroutedDepInfo))
            {
                depInfosInParent.DepInfos.Remove(reroutedDepInfo);
                DepListInfo.Remove(reroutedDepInfo);

                if (depInfosInParent.DepInfos.Count == 0)
                {
                    list.Remove(depInfosInParent);
                }
            }
        }

        /// <summary>
        /// Used before a substitute is added, to detect an equivalent one already cached under the
        /// same root.
        /// </summary>
        private IFGDependencyInfo FindReroutedDepInfo(DepInfosListedByParent list, object rootTask, object startTask, object endTask, DependencyType depType)
        {
            if (list.ContainsKey(rootTask))
            {
                foreach (IFGDependencyInfo itm in list[rootTask].DepInfos)
                {
                    if (itm.StartTask == startTask && itm.EndTask == endTask && itm.DependencyType == depType) // This means it is rerouted dependency
                    {
                        return itm;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Used on expand and on removal: matches the substitute whose ReroutedDependency is the
        /// given original.
        /// </summary>
        private IFGDependencyInfo FindReroutedDepInfo(DepInfosListedByParent list, object rootTask, object orgDepInfo)
        {
            if (list.ContainsKey(rootTask))
            {
                foreach (IFGDependencyInfo itm in list[rootTask].DepInfos)
                {
                    if (itm.ReroutedDependency == orgDepInfo)
                        return itm;
                }
            }
            return null;
        }

        private void ProcessDepList()
        {
            // Rebuilds all four lookups from scratch, including empty rerouted caches, and indexes
            // every list item. It throws on any item that doesn't implement IFGDependencyInfo. No
            // substitutes are made here; collapsed nodes are handled when the gantt loads.
            DependencyInfosListedByStartParent = new DepInfosListedByParent();
            DependencyInfosListedByEndParent = new DepInfosListedByParent();
            ReroutedDepInfosListedByStartTask = new DepInfosListedByParent();
            ReroutedDepInfosListedByEndTask = new DepInfosListedByParent();

            for (int i = 0; i < DepListInfo.Count; i++)
            {
                object item = DepListInfo[i];

                if ((!(item is IFGDependencyInfo)))
                {
                    throw new Exception("Encountered an object in FlexyGantt's DependencyListSource that does not implement IFGDependencyInfo. This is not supported.");
                }
                ProcessDependencyAdd(item as IFGDependencyInfo);
            }
        }

        private bool ProcessDependencyAdd(IFGDependencyInfo depInfo)
        {
            object startGridItemTemp;
            object endGridItemTemp;

            startGridItemTemp = getCollapsibleParent(depInfo.StartTask);
            endGridItemTemp = getCollapsibleParent(depInfo.EndTask);

            // Both ends without a collapsible parent, or both under the same one, index nothing
            // and return false. Any pair of different parents returns true.
            if (startGridItemTemp == null && endGridItemTemp == null)
                return false;

            if (startGridItemTemp != endGridItemTemp)
            {
                if (startGridItemTemp != null)
                {
                    // A side is skipped when its parent is an ancestor of the other side's parent.
                    // Example: start under A and end under B, where B is a child of A. The
                    // dependency is indexed only by its end under B, because collapsing A hides
                    // both ends.
                    if (!IsAParent(startGridItemTemp, endGridItemTemp)) // checking if end item is a child of start item
                    {
                        AddDepndencyToLookUpList(DependencyInfosListedByStartParent, depInfo, startGridItemTemp);
                    }
                }

                if (endGridItemTemp != null)
                {
                    if (!IsAParent(endGridItemTemp, startGridItemTemp))
                    {
                        AddDepndencyToLookUpList(DependencyInfosListedByEndParent, depInfo, endGridItemTemp);
                    }
                }
                return true;
            }
            return false;
        }

        private bool IsAParent(object item1, object item2)
        {
            // Walks up from item2 through getCollapsibleParent until it returns null, and returns
            // true if item1 is met. item2 itself isn't compared, so an item is not its own parent.
            object parent2 = item2;

            while ((parent2 = getCollapsibleParent(parent2)) != null)
            {
                if (parent2 == item1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors ProcessDependencyAdd. It takes the original out of both lookups and removes any
        /// substitute cached under the same direct parents. It runs deferred from the
        /// collection-change handler.
        /// </summary>
        private void ProcessDependencyRemove(IFGDependencyInfo depInfo)
        {
            object startGridItemTemp;
            object endGridItemTemp;

            startGridItemTemp = getCollapsibleParent(depInfo.StartTask);
            endGridItemTemp = getCollapsibleParent(depInfo.EndTask);

            if (startGridItemTemp == null && endGridItemTemp == null)
                return;

            if (startGridItemTemp != endGridItemTemp)
            {
                if (startGridItemTemp != null)
                {
                    ClearDependencyFromLookUpList(DependencyInfosListedByStartParent, depInfo, startGridItemTemp);
                    RemoveStartReroutedDepInfo(depInfo, startGridItemTemp);
                }
                if (endGridItemTemp != null)
                {
                    ClearDependencyFromLookUpList(DependencyInfosListedByEndParent, depInfo, endGridItemTemp);
                    RemoveEndReroutedDepInfo(depInfo, endGridItemTemp);
                }
            }
        }

        private void RemoveStartReroutedDepInfo(IFGDependencyInfo depInfo, object rootStart)
        {
            IFGDependencyInfo newDepInfo = FindReroutedDepInfo(ReroutedDepInfosListedByStartTask, rootStart, depInfo);
            if (newDepInfo != null)
            {
                ClearReroutedDepInfoFromCache(ReroutedDepInfosListedByStartTask, rootStart, newDepInfo);
            }
        }

        private void RemoveEndReroutedDepInfo(IFGDependencyInfo depInfo, object rootEnd)
        {
            IFGDependencyInfo newDepInfo = FindReroutedDepInfo(ReroutedDepInfosListedByEndTask, rootEnd, depInfo);
            if (newDepInfo != null)
            {
                ClearReroutedDepInfoFromCache(ReroutedDepInfosListedByEndTask, rootEnd, newDepInfo);
            }
        }

        private void AddDepndencyToLookUpList(DepInfosListedByParent chilDepCollection, IFGDependencyInfo childDepInfo, object parentItem)
        {
            // Creates the parent's entry on first use; otherwise it appends without a duplicate
            // check.
            if (!chilDepCollection.ContainsKey(parentItem))
            {
                List<IFGDependencyInfo> info = new List<IFGDependencyInfo>();
                info.Add(childDepInfo);
                DepInfosInParent depInfosInParent = new DepInfosInParent(parentItem, info);
                chilDepCollection.Add(depInfosInParent);
            }
            else
            {
                chilDepCollection[parentItem].DepInfos.Add(childDepInfo);
            }
        }

        private void ClearDependencyFromLookUpList(DepInfosListedByParent chilDepCollection, IFGDependencyInfo childDepInfo, object parentItem)
        {
            if (chilDepCollection.ContainsKey(parentItem))
            {
                // List.Remove takes out the first matching occurrence. The parent's entry is
                // dropped once its list is empty, mirroring the add.
                chilDepCollection[parentItem].DepInfos.Remove(childDepInfo);
                if (chilDepCollection[parentItem].DepInfos.Count == 0)
                {
                    chilDepCollection.Remove(chilDepCollection[parentItem]);
                }
            }
        }

        /// <summary>
        /// Same structure as AddDepndencyToLookUpList, applied to the two rerouted caches.
        /// </summary>
        private void AddReroutedDependencyToLookUpList(DepInfosListedByParent chilDepCollection, IFGDependencyInfo childDepInfo, object parentItem)
        {
            if (!chilDepCollection.ContainsKey(parentItem))
            {
                List<IFGDependencyInfo> info = new List<IFGDependencyInfo>();
                info.Add(childDepInfo);
                DepInfosInParent depInfosInParent = new DepInfosInParent(parentItem, info);
                chilDepCollection.Add(depInfosInParent);
            }
            else
            {
                chilDepCollection[parentItem].DepInfos.Add(childDepInfo);
            }
        }
        #endregion


    }
}
