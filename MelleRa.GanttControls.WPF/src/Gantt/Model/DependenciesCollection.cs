using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A wrapper for a list of Dependencies indexed by IActivity
    /// </summary>
    public class DependenciesCollection : ObservableCollection<IActivityDependency>
    {
        /// <summary>
        /// Each dependency is listed under both of its tasks, so one lookup finds both predecessors
        /// and successors.
        /// </summary>
        private Dictionary<IActivity, List<IActivityDependency>> _depByActivities = null;
        /// <summary>
        /// This is true only while the base collection change notification is being raised.
        /// </summary>
        internal bool _inCollectionChanged = false;

        /// <summary>
        /// Constructs a new DependenciesCollection
        /// </summary>
        public DependenciesCollection()
        {
            _depByActivities = new Dictionary<IActivity, List<IActivityDependency>>();
        }

        protected override void ClearItems()
        {
            // unsubscribe from each item to ensure they can be GC'ed
            foreach (IActivityDependency dep in this)
            {
                // Every dependency is disposed before the items are cleared; the base Reset event
                // carries no OldItems, so OnCollectionChanged would not dispose them.
                dep.Dispose();
            }
            base.ClearItems();
            _depByActivities.Clear();
        }

        /// <summary>
        /// Returns the list of IActivityDependencies in which a given IActivity takes part.
        /// </summary>
        /// <param name="activity">The activity for which to look for dependencies.</param>
        /// <returns>The IList<IActivityDependency> of dependencies; or null.</returns>
        public IList<IActivityDependency> this[IActivity activity]
        {
            get
            {
                if (_depByActivities.ContainsKey(activity))
                {
                    // The list is returned read-only so callers cannot desynchronise the index. It
                    // is null, not empty, for a task with no links.
                    return _depByActivities[activity].AsReadOnly();
                }
                return null;
            }
        }

        public bool IsActivityFinishDependentOnAnother(IActivity activity)
        {
            if (this._depByActivities.ContainsKey(activity))
            {
                foreach (IActivityDependency dep in this._depByActivities[activity])
                {
                    if (dep.ToActivity == activity)
                    {
                        // Only finish-to-finish and start-to-finish links constrain the dependent
                        // task's end.
                        if (dep.Type == DependencyType.FinishToFinish || dep.Type == DependencyType.StartToFinish)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether a dependency exist between the task1 and task2.
        /// </summary>
        /// <param name="task1">The task1.</param>
        /// <param name="task2">The task2.</param>
        /// <param name="onlyDirect">if set to <c>true</c> [only direct].</param>
        /// <returns>
        ///   <c>true</c> if [is direct dependent] [the specified task1]; otherwise, <c>false</c>.
        /// </returns>
        public bool DoesDependencyExist(IActivity task1, IActivity task2, bool onlyDirect)
        {
            if (DoesConstraintExist(task1, task2, onlyDirect) || DoesConstraintExist(task2, task1, onlyDirect))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the specified from is a pre-decessor of "to".
        /// </summary>
        /// <param name="from">From activity.</param>
        /// <param name="to">To activity.</param>
        /// <returns>
        ///   <c>true</c> if when scanning the dependency chain, if "from" happens before "to"; otherwise, <c>false</c>.
        /// </returns>
        public bool DoesConstraintExist(IActivity from, IActivity to, bool onlyDirect)
        {
            IList<IActivityDependency> deps = GetPredecessors(to);
            // Without onlyDirect, this walks predecessors recursively. A cycle in the links would
            // recurse without end.
            foreach (IActivityDependency dep in deps)
            {
                if (dep.FromActivity == from)
                {
                    return true;
                }
                else if (!onlyDirect)
                {
                    if (DoesConstraintExist(from, dep.FromActivity, onlyDirect))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clears any dependencies which apply to the activity.
        /// </summary>
        /// <param name="to">The activity for which to clear dependency information.</param>
        public void ClearDependencies(IActivity to)
        {
            IList<IActivityDependency> deps = GetPredecessors(to);
            // GetPredecessors returns a copy, so removing items while iterating it does not
            // disturb the loop.
            foreach (IActivityDependency dep in deps)
            {
                Remove(dep);
            }
        }

        /// <summary>
        /// Returns the list of IGanttDependencies for a given IActivity
        /// </summary>
        /// <param name="to">The IActivity for which to look for dependencies.</param>
        /// <returns>The IList<IGanttDependency> of dependencies</returns>
        public IList<IActivityDependency> GetPredecessors(IActivity to)
        {
            IList<IActivityDependency> fullList = this[to];
            IList<IActivityDependency> ret = new List<IActivityDependency>();

            if (fullList != null)
            {
                foreach (IActivityDependency dep in fullList)
                {
                    if (dep.ToActivity == to)
                    {
                        ret.Add(dep);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the list of IGanttDependencies for a given IActivity id
        /// </summary>
        /// <param name="toId">The ID of the IActivity for which to look for dependencies.</param>
        /// <returns>The IList<IGanttDependency> of dependencies</returns>
        public IList<IActivityDependency> GetPredecessors(int toId)
        {
            // Lookup by ID is a linear scan over the indexed tasks, and only the first task with a
            // matching ID is used.
            foreach (IActivity toAct in _depByActivities.Keys)
            {
                if (toAct.ID == toId)
                {
                    return _depByActivities[toAct].Where(dependency => dependency.ToActivity.ID == toId).ToList();
                }
            }
            return new List<IActivityDependency>();
        }

        /// <summary>
        /// Returns the list of IGanttDependencies for a given IActivity
        /// </summary>
        /// <param name="from">The IActivity for which to look for dependencies.</param>
        /// <returns>The IList<IGanttDependency> of dependencies</returns>
        public IList<IActivityDependency> GetSuccessors(IActivity from)
        {
            IList<IActivityDependency> fullList = this[from];
            IList<IActivityDependency> ret = new List<IActivityDependency>();

            if (fullList != null)
            {
                foreach (IActivityDependency dep in fullList)
                {
                    if (dep.FromActivity == from)
                    {
                        ret.Add(dep);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the list of IGanttDependencies for a given IActivity id
        /// </summary>
        /// <param name="fromId">The ID of the IActivity for which to look for dependencies.</param>
        /// <returns>The IList<IGanttDependency> of dependencies</returns>
        public IList<IActivityDependency> GetSuccessors(int fromId)
        {
            foreach (IActivity from in _depByActivities.Keys)
            {
                if (from.ID == fromId)
                {
                    return _depByActivities[from].Where(dependency => dependency.FromActivity.ID == fromId).ToList();
                }
            }
            return new List<IActivityDependency>();
        }

        /// <summary>
        /// Handles changes to this collection and automatically
        /// updates as a result.
        /// </summary>
        /// <param name="e">the CollectionChanged event arguments.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Removed dependencies are unindexed and disposed before listeners are told of the
            // change.
            if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move && e.Action != NotifyCollectionChangedAction.Replace)
            {
                foreach (IActivityDependency oldD in e.OldItems)
                {
                    UnsubscribeToChildEvents(oldD);
                    ClearDependencyCacheInfo(oldD);
                    oldD.Dispose();
                }
            }

            if (e.NewItems != null && e.Action != NotifyCollectionChangedAction.Move && e.Action != NotifyCollectionChangedAction.Replace)
            {
                foreach (IActivityDependency newD in e.NewItems)
                {
                    // New dependencies are indexed before the notification, so listeners can
                    // already look them up by task.
                    CacheDependencyInfo(newD);
                    SubscribeToChildEvents(newD);
                }
            }

            try
            {
                _inCollectionChanged = true;
                base.OnCollectionChanged(e);
            }
            finally
            {
                _inCollectionChanged = false;
            }
        }

        /// <summary>
        /// Event subscription for this collection, used when updating collection.
        /// </summary>
        /// <param name="dependency"></param>
        void SubscribeToChildEvents(IActivityDependency dependency)
        {
        }

        /// <summary>
        /// Event unsubscription for this collection, used when updating collection.
        /// </summary>
        /// <param name="dependency"></param>
        void UnsubscribeToChildEvents(IActivityDependency dependency)
        {
        }

        /// <summary>
        /// Override for setting a new index item. This method ensures the dictionary
        /// of Dependencies per IActivity is updated as well.
        /// </summary>
        /// <param name="index">The index to set to.</param>
        /// <param name="item">The item to add at the index.</param>
        protected override void SetItem(int index, IActivityDependency item)
        {
            // The replaced dependency is unindexed and disposed before the new one is stored.
            ClearDependencyCacheInfo(this[index]);
            this[index].Dispose();

            base.SetItem(index, item);
            CacheDependencyInfo(this[index]);
        }

        /// <summary>
        /// Caches a dependency into the Dictionary of dependencies for the IActivity
        /// </summary>
        /// <param name="dependency">The IGanttDependency to cache.</param>
        private void CacheDependencyInfo(IActivityDependency dependency)
        {
            IActivity from = dependency.FromActivity;
            IActivity to = dependency.ToActivity;

            // A self-link, where from equals to, is added twice to the same list.
            if (!(_depByActivities.ContainsKey(from)))
            {
                _depByActivities[from] = new List<IActivityDependency>();
            }
            _depByActivities[from].Add(dependency);

            if (!(_depByActivities.ContainsKey(to)))
            {
                _depByActivities[to] = new List<IActivityDependency>();
            }
            _depByActivities[to].Add(dependency);
        }

        /// <summary>
        /// Clears the dependency caching information from the dictionary.
        /// </summary>
        /// <param name="dependency">The IGanttDependency to clear caching information for.</param>
        private void ClearDependencyCacheInfo(IActivityDependency dependency)
        {
            IActivity from = dependency.FromActivity;
            IActivity to = dependency.ToActivity;

            // This throws KeyNotFoundException if the dependency was never indexed. Lists left
            // empty are removed, so ContainsKey means the task has at least one link.
            _depByActivities[from].Remove(dependency);
            if (_depByActivities[from].Count == 0)
            {
                _depByActivities.Remove(from);
            }

            _depByActivities[to].Remove(dependency);
            if (_depByActivities[to].Count == 0)
            {
                _depByActivities.Remove(to);
            }
        }
    }
}
