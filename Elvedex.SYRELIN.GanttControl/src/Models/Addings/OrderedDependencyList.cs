using System.Collections;
using System.Collections.Generic;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
	// used to return a list of activities ordered so that predecessors come before their successors
	internal class OrderedDependencyList : IEnumerable
	{
		public class DepTreeItem
		{
			private int _index = -1;

			public DepTreeItem(IPlanActivity activity)
			{
				Activity = activity;
			}

			public DepTreeItem Previous { get; set; }
			public DepTreeItem Next { get; set; }
			public IPlanActivity Activity { get; set; }

			/// <summary>
			/// Setting an index renumbers every following item by walking Next. It stops early at a
			/// node that already holds the right value. Example: an item set to 2 makes the next
			/// ones 3, 4, ...
			/// </summary>
			public int Index
			{
				get { return _index; }
				set
				{
					if (_index == value)
					{
						return;
					}

					_index = value;

					// need to increment subsequent ones...
					if (Next != null)
					{
						Next.Index = _index + 1;
					}
				}
			}
		}

		private DepTreeItem _first;
		private DepTreeItem _last;
		private readonly Dictionary<IPlanActivity, DepTreeItem> _dict = new Dictionary<IPlanActivity, DepTreeItem>();
		private readonly DependenciesCollection _deps;
		private readonly HashSet<IPlanActivityDependency> _processedDependencies;

		public OrderedDependencyList(DependenciesCollection deps)
		{
			_deps = deps;
			_processedDependencies = new HashSet<IPlanActivityDependency>();
			foreach (var dep in deps)
			{
				ProcessDependency(dep);
				_processedDependencies.Clear();
			}
		}

		private void ProcessDependency(IPlanActivityDependency dep)
		{
			// Also guards the recursive reprocessing of predecessors below against revisiting the
			// same dependency.
			if (_processedDependencies.Contains(dep))
			{
				return;
			}
			_processedDependencies.Add(dep);           
			DepTreeItem fromItem = null;
			if (_dict.ContainsKey(dep.FromActivity))
			{
				fromItem = _dict[dep.FromActivity];
			}
			DepTreeItem toItem = null;
			if (_dict.ContainsKey(dep.ToActivity))
			{
				toItem = _dict[dep.ToActivity];
			}
			if (fromItem == null)
			{
				if (toItem == null)
				{
					// neither one is hooked up... just hook up on the tail (they're in a row by themselves)
					var newItem = new DepTreeItem(dep.FromActivity);
					_dict[dep.FromActivity] = newItem;
					Append(newItem);
					newItem = new DepTreeItem(dep.ToActivity);
					_dict[dep.ToActivity] = newItem;
					Append(newItem);
				}
				else
				{
					// okay, add this before it
					var newItem = new DepTreeItem(dep.FromActivity);
					_dict[dep.FromActivity] = newItem;
					InsertBefore(newItem, toItem);
				}
			}
			else
			{
				if (toItem == null)
				{
					var newItem = new DepTreeItem(dep.ToActivity);
					_dict[dep.ToActivity] = newItem;
					InsertAfter(newItem, fromItem);
				}
				else
				{
					// both are non-null... 
					// if the toItem is already after the fromItem, then no work needed
					if (toItem.Index >= fromItem.Index)
					{
						return;
					}

					// otherwise, we need to pull the toItem up
					InsertBefore(fromItem, toItem);

					// recursively add predecessors of fromItem
                    foreach (var pred in _deps.GetPredecessors(fromItem.Activity))
					{
						if (pred == dep)
						{
							continue; // we know, this is what we just added..
						}
						ProcessDependency(pred);
					}
				}
			}
		}

		/// <summary>
		/// Unlinks item from its current place, then links it directly before insertItem. Its
		/// index, and through the setter all later indexes, are then recomputed.
		/// </summary>
		public void InsertBefore(DepTreeItem item, DepTreeItem insertItem)
		{
			// remove item from the list
			if (item.Previous != null)
			{
				item.Previous.Next = item.Next;
			}
			if (item.Next != null)
			{
				item.Next.Previous = item.Previous;
			}
			if (item == _last)
			{
				_last = item.Previous;
			}
			// now add it before insertItem
			item.Next = insertItem;
			item.Previous = insertItem.Previous;
			if (insertItem.Previous != null)
			{
				insertItem.Previous.Next = item;
			}
			insertItem.Previous = item;
			// now, set the index
			if (item.Previous != null)
			{
				item.Index = item.Previous.Index + 1;
			}
			else
			{
				// it is the first one
				_first = item;
				item.Index = 0;
			}
		}

		/// <summary>
		/// Requires insertItem to already have a valid index. The new item takes the next one, and
		/// later items are renumbered.
		/// </summary>
		public void InsertAfter(DepTreeItem item, DepTreeItem insertItem)
		{
			// link the previous of our new element to the previous of insertItem
			item.Next = insertItem.Next;
			item.Previous = insertItem;
			// link next of the insertItem to the new item if insertItem.Next is non-null
			if (insertItem.Next != null)
			{
				insertItem.Next.Previous = item;
			}
			insertItem.Next = item;
			if (item.Next == null)
			{
				_last = item;
			}
			item.Index = item.Previous.Index + 1;
		}

		// simple method to append an item to the tail of the list
		public void Append(DepTreeItem item)
		{
			if (_first == null)
			{
				_first = _last = item;
				item.Index = 0;
				return;
			}
			_last.Next = item;
			item.Previous = _last;
			item.Index = _last.Index + 1;
			_last = item;
		}

		public IEnumerator GetEnumerator()
		{
			return new MyEnumerator(this);
		}

		private class MyEnumerator : IEnumerator
		{
			private readonly OrderedDependencyList _list;
			private DepTreeItem _current;

			public MyEnumerator(OrderedDependencyList list)
			{
				_list = list;
			}

			public object Current { get { return _current.Activity; } }

			public bool MoveNext()
			{
				// The first call starts at the head; later calls follow Next until null.
				_current = _current == null ? _list._first : _current.Next;
				return _current != null;
			}

			public void Reset()
			{
				_current = null;
			}
		}
	}
}
