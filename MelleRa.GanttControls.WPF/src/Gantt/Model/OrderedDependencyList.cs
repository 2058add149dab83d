/*
 * Builds a doubly linked ordering of activities from a dependency collection. As each dependency
 * is processed, its source activity is placed ahead of its target activity. A dictionary maps each
 * activity to its list node. Each node carries an index, and setting a node's index renumbers the
 * nodes after it. Enumeration starts at the first node and yields activities, not nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    internal class OrderedDependencyList : IEnumerable
    {
        public class DepTreeItem
        {
            public DepTreeItem(IActivity activity)
            {
                this.Activity = activity;
            }

            public DepTreeItem Previous { get; set; }
            public DepTreeItem Next { get; set; }
            public IActivity Activity { get; set; }

            /// <summary>
            /// -1 means the node has not been numbered yet. Every insert path assigns the node a
            /// real index.
            /// </summary>
            int _index = -1;
            public int Index 
            {
                get { return _index; }
                // Setting a new value renumbers the following nodes to value+1, value+2 and so on,
                // and stops as soon as a node already holds the right number. For example, setting
                // 3 on a node whose successors hold 3 and 4 changes them to 4 and 5.
                set
                {
                    if (_index != value)
                    {
                        _index = value;

                        if (Next != null)
                            Next.Index = _index + 1;
                    }
                }
            }
        }
        DepTreeItem first;
        DepTreeItem last;

        DependenciesCollection _deps;
        Dictionary<IActivity, DepTreeItem> _dict = new Dictionary<IActivity, DepTreeItem>();

        public OrderedDependencyList(DependenciesCollection deps)
        {
            _deps = deps;
            // Dependencies are processed in collection order, and the resulting order can depend
            // on that sequence.
            foreach (Dependency dep in deps)
            {
                this.ProcessDependency(dep);
            }
        }
        /// <summary>
        /// Places one dependency's two activities in the list. An activity seen for the first time
        /// gets a new node that is linked next to its partner. If both activities are already
        /// known, the list changes only when the target sits ahead of the source.
        /// </summary>
        private void ProcessDependency(IActivityDependency dep)
        {
            DepTreeItem fromItem = null;
            if(_dict.ContainsKey(dep.FromActivity))
                fromItem = _dict[dep.FromActivity];

            DepTreeItem toItem = null;
            if (_dict.ContainsKey(dep.ToActivity))
                toItem = _dict[dep.ToActivity];
            
            // If neither activity is known yet, both are appended, with the source first.
            if (fromItem == null)
            {
                if (toItem == null)
                {
                    DepTreeItem item = new DepTreeItem(dep.FromActivity);
                    _dict[dep.FromActivity] = item;
                    this.Append(item);

                    item = new DepTreeItem(dep.ToActivity);
                    _dict[dep.ToActivity] = item;
                    this.Append(item);
                }
                else
                {
                    // If only the target is known, the new source node is put directly in front of
                    // it.
                    DepTreeItem item = new DepTreeItem(dep.FromActivity);
                    _dict[dep.FromActivity] = item;
                    this.InsertBefore(item, toItem);
                }
            }
            else
            {
                if (toItem == null)
                {
                    // If only the source is known, the new target node is put directly behind it.
                    DepTreeItem item = new DepTreeItem(dep.ToActivity);
                    _dict[dep.ToActivity] = item;
                    this.InsertAfter(item, fromItem);
                }
                else
                {
                    // When the target sits ahead of the source, the source moves in front of the
                    // target. Its own predecessors are then reprocessed so they move ahead too.
                    // For example, A(0) B(1) C(2) with the dependency C→A becomes C(0) A(1) B(2).
                    if (toItem.Index < fromItem.Index)
                    {
                        this.InsertBefore(fromItem, toItem);

                        foreach (IActivityDependency d in _deps.GetPredecessors(fromItem.Activity))
                        {
                            if (!object.ReferenceEquals(d, dep))
                                ProcessDependency(d);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlinks item from its current place, if it has one, and relinks it directly in front of
        /// insertItem. This serves both for a new node and for moving an existing one.
        /// </summary>
        public void InsertBefore(DepTreeItem item, DepTreeItem insertItem)
        {
            if (item.Previous != null)
                item.Previous.Next = item.Next;
            if (item.Next != null)
                item.Next.Previous = item.Previous;

            // Moving the tail away makes its predecessor the new tail.
            if (object.ReferenceEquals(item, this.last))
                this.last = item.Previous;

            item.Next = insertItem;
            item.Previous = insertItem.Previous;
            if (insertItem.Previous != null)
                insertItem.Previous.Next = item;
            insertItem.Previous = item;

            // Numbering starts at the item's new position. The Index setter then carries the
            // renumbering forward until the indices line up again.
            if (item.Previous != null)
                item.Index = item.Previous.Index + 1;
            else
            {
                this.first = item;
                item.Index = 0;
            }
        }

        /// <summary>
        /// Links item directly behind insertItem without unlinking it first, so it is used only for
        /// new nodes. The item becomes the tail when nothing follows it.
        /// </summary>
        public void InsertAfter(DepTreeItem item, DepTreeItem insertItem)
        {
            item.Next = insertItem.Next;
            item.Previous = insertItem;
            if (insertItem.Next != null)
                insertItem.Next.Previous = item;
            insertItem.Next = item;

            if (item.Next == null)
                this.last = item;

            item.Index = item.Previous.Index + 1;
        }
        /// <summary>
        /// The first node appended to an empty list becomes both head and tail with index 0. Each
        /// later node gets the tail's index plus one.
        /// </summary>
        public void Append(DepTreeItem item)
        {
            if (this.first == null)
            {
                this.first = this.last = item;
                item.Index = 0;
            }
            else
            {
                this.last.Next = item;
                item.Previous = this.last;
                item.Index = this.last.Index + 1;
                this.last = item;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new MyEnumerator(this);
        }

        class MyEnumerator : IEnumerator
        {
            OrderedDependencyList _list;
            public MyEnumerator(OrderedDependencyList list)
            {
                _list = list;
            }
            DepTreeItem current;
            public object Current
            {
                get { return current.Activity; }
            }

            /// <summary>
            /// A null current marks the start, so the first call moves to the head. Each later call
            /// steps one node on and returns false after the tail.
            /// </summary>
            public bool MoveNext()
            {
                if (current == null)
                    current = _list.first;
                else
                    current = current.Next;

                return (current != null);
            }

            public void Reset()
            {
                current = null;
            }
        }
    }
}
