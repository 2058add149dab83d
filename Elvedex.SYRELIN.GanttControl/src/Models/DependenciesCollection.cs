/*
 * Keeps an observable list of plan activity dependencies, plus a side index from each activity to
 * the dependencies that start or end at it. OnCollectionChanged keeps that index in step with the
 * list: removed items are unindexed and disposed, added items are indexed, and moves are ignored.
 * The predecessor, successor, constraint and finish checks read only the index, through the
 * activity indexer. ClearItems disposes all items and empties the index itself, because the reset
 * notification from a clear carries no old items.
 */
using Elvedex.SYRELIN.GanttControl.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Elvedex.SYRELIN.GanttControl.Models
{
    public class DependenciesCollection : ObservableCollection<IPlanActivityDependency>
    {
        /// <summary>
        /// Each dependency is listed under both its source and its target activity. A dependency
        /// added twice, or one whose two ends are the same activity, therefore appears twice in a
        /// list.
        /// </summary>
        private readonly Dictionary<IPlanActivity, List<IPlanActivityDependency>> _depByActivities;

        /// <summary>
        /// Stays true only while base.OnCollectionChanged raises the event, so code in the assembly
        /// can tell whether it is running inside a change notification.
        /// </summary>
        internal bool _inCollectionChanged;

        public DependenciesCollection()
        {
            _depByActivities = new Dictionary<IPlanActivity, List<IPlanActivityDependency>>();
        }

        protected override void ClearItems()
        {
            foreach (var dependency in this)
            {
                dependency.Dispose();
            }

            base.ClearItems();
            _depByActivities.Clear();
        }

        /// <summary>
        /// Check if given activity's finish depends on other activity finish or start of another activity
        /// </summary>
        public bool IsActivityFinishDependentOnAnother(IPlanActivity activity)
        {
            // An activity with no dependency at either end is absent from the index, so the check
            // returns false early.
            if (!_depByActivities.ContainsKey(activity))
            {
                return false;
            }

            // check successor and predecessor for float calculations as gantt currently
            // identifies "predecessor" dependencies as those cases described below.

            foreach (var x in _depByActivities[activity])
            {
                // Only dependencies that end at this activity count, and of those only the
                // FinishFinish and StartFinish types, which constrain the target's finish.
                if (x.ToActivity == activity)
                {
                    if (x.Type == Telerik.Windows.Controls.GanttView.DependencyType.FinishFinish || x.Type == Telerik.Windows.Controls.GanttView.DependencyType.StartFinish)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool DoesDependencyExist(IPlanActivity task1, IPlanActivity task2, bool onlyDirect)
        {
            // Tests both directions, so the order of the two activities does not matter.
            return DoesConstraintExist(task1, task2, onlyDirect) ||
                DoesConstraintExist(task2, task1, onlyDirect);
        }

        /// <summary>
        /// Walks backwards from the target through its predecessors. For example, with A→B and B→C,
        /// the call (A, C, false) sees only B before C and then recurses on (A, B), where it finds
        /// A and returns true. With onlyDirect set, the same call returns false.
        /// </summary>
        public bool DoesConstraintExist(IPlanActivity from, IPlanActivity to, bool onlyDirect)
        {
            foreach (var predecessorDependency in GetPredecessors(to))
            {
                if (predecessorDependency.FromActivity == from)
                {
                    return true;
                }

                if (!onlyDirect &&
                    (DoesConstraintExist(from, predecessorDependency.FromActivity, onlyDirect)))
                {
                    return true;
                }
            }

            return false;
        }

        public void ClearDependencies(IPlanActivity to)
        {
            foreach (var predecessorDependency in GetPredecessors(to))
            {
                // Remove returns true while an equal item is still in the list, so this loop
                // removes duplicates as well. The loop is safe to run because GetPredecessors
                // returns a new list, which these removals cannot change.
                while (Remove(predecessorDependency))
                {
                    //clear ALL instances of dependency
                }
            }
        }

        public IList<IPlanActivityDependency> GetPredecessors(IPlanActivity to)
        {
            // The indexer returns null for an activity that is not indexed, and that case ends in
            // an empty list.
            var dependencies = this[to];

            IList<IPlanActivityDependency> predecessors = new List<IPlanActivityDependency>();

            if (dependencies != null)
            {
                foreach (var dependency in dependencies)
                {
                    // The Contains check drops repeated entries, so each dependency is listed once
                    // even if it was added more than once.
                    if ((dependency.ToActivity == to) && !(predecessors.Contains(dependency)))
                    {
                        predecessors.Add(dependency);
                    }
                }
            }

            return predecessors;
        }

        public IList<IPlanActivityDependency> GetPredecessors(int toId)
        {
            // Matches by Id rather than by reference and uses the first indexed activity with that
            // Id. If no activity has that Id, it returns an empty list instead of null.
            return (from key in _depByActivities.Keys where key.Id == toId select _depByActivities[key].Where(dependency => dependency.ToActivity.Id == toId).Distinct().ToList()).FirstOrDefault() ??
                   new List<IPlanActivityDependency>();
        }

        public IList<IPlanActivityDependency> GetSuccessors(IPlanActivity from)
        {
            var dependencies = this[from];

            IList<IPlanActivityDependency> successors = new List<IPlanActivityDependency>();

            if (dependencies != null)
            {
                foreach (var dependency in dependencies)
                {
                    if ((dependency.FromActivity == from) && !(successors.Contains(dependency)))
                    {
                        successors.Add(dependency);
                    }
                }
            }

            return successors;
        }

        public IList<IPlanActivityDependency> GetSuccessors(int fromId)
        {
            return (from key in _depByActivities.Keys where key.Id == fromId select _depByActivities[key].Where(dependency => dependency.FromActivity.Id == fromId).Distinct().ToList()).FirstOrDefault() ??
                   new List<IPlanActivityDependency>();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // A Move keeps every item in the collection, so the index is left alone. A Replace has
            // both old and new items, so the old item is unindexed and disposed before the new one
            // is indexed.
            if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (IPlanActivityDependency dependency in e.OldItems)
                {
                    UnsubscribeToChildEvents(dependency);
                    ClearDependencyCacheInfo(dependency);
                    dependency.Dispose();
                }
            }

            if (e.NewItems != null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (IPlanActivityDependency dependency in e.NewItems)
                {
                    CacheDependencyInfo(dependency);
                    SubscribeToChildEvents(dependency);
                }
            }

            try
            {
                // The try/finally resets the flag even when a subscriber throws.
                _inCollectionChanged = true;
                base.OnCollectionChanged(e);
            }
            finally
            {
                _inCollectionChanged = false;
            }
        }

        private void SubscribeToChildEvents(IPlanActivityDependency dependency)
        {
        }

        private void UnsubscribeToChildEvents(IPlanActivityDependency dependency)
        {
        }

        /// <summary>
        /// Replacing an item raises a Replace notification, which OnCollectionChanged handles as
        /// one removal followed by one addition.
        /// </summary>
        protected override void SetItem(int index, IPlanActivityDependency item)
        {
            base.SetItem(index, item);
        }

        /// <summary>
        /// Stores efficient lookup information 
        /// May contain duplicates when multiple dependencies have the same predecesor and successor
        /// </summary>
        private void CacheDependencyInfo(IPlanActivityDependency dependency)
        {
            var from = dependency.FromActivity;
            var to = dependency.ToActivity;

            // Creates the activity's list on first use. The same steps then run for the target
            // activity, which may be the same activity.
            if (!_depByActivities.ContainsKey(from))
            {
                _depByActivities[from] = new List<IPlanActivityDependency>();
            }

            _depByActivities[from].Add(dependency);

            if (!_depByActivities.ContainsKey(to))
            {
                _depByActivities[to] = new List<IPlanActivityDependency>();
            }

            _depByActivities[to].Add(dependency);
        }

        private void ClearDependencyCacheInfo(IPlanActivityDependency dependency)
        {
            var from = dependency.FromActivity;
            var to = dependency.ToActivity;

            // Assumes the dependency was indexed when it was added. Each Remove takes out one
            // occurrence, and an activity whose list becomes empty is dropped from the index,
            // which keeps the early return in IsActivityFinishDependentOnAnother valid.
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

        /// <summary>
        /// Provides a read-only, index view of the dependencies for the given activity
        /// </summary>
        public IList<IPlanActivityDependency> this[IPlanActivity activity]
        {
            get
            {
                // Returns null rather than an empty list, so callers must check for null.
                if (!_depByActivities.ContainsKey(activity))
                {
                    return null;
                }

                // AsReadOnly wraps the live list, so later adds and removes show through in a view
                // a caller already holds.
                return _depByActivities[activity].AsReadOnly();
            }
        }
    }
}
