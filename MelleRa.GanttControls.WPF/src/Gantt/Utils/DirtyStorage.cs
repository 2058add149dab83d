/*
 * Ordered set of IUIUpdateable elements: the list keeps queue order and allows insertion at a
 * position, while the hash set answers Contains quickly. Every method that changes contents
 * changes both collections together.
 */
using System;
using System.Collections.Generic;


namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class DirtyStorage
    {
        private List<IUIUpdateable> _list = new List<IUIUpdateable>();
        private HashSet<IUIUpdateable> _hash = new HashSet<IUIUpdateable>();

        /// <summary>
        /// A negative index appends; otherwise ui is inserted at that position, shifting later
        /// entries. Duplicates aren't rejected here; DelayUpdate checks Contains first.
        /// </summary>
        public void Add(IUIUpdateable ui, int index = -1)
        {
            if (index >= 0)
            {
                _list.Insert(index, ui);
            }
            else
            {
                _list.Add(ui);
            }

            _hash.Add(ui);
        }

        public void Clear()
        {
            _list.Clear();
            _hash.Clear();
        }

        public bool Contains(IUIUpdateable ui)
        {
            return _hash.Contains(ui);
        }

        public int Count()
        {
            return _list.Count;
        }

        public IUIUpdateable GetAt(int index)
        {
            return _list[index];
        }

        public void Remove(IUIUpdateable ui)
        {
            _hash.Remove(ui);
            // List.Remove removes only the first matching entry.
            _list.Remove(ui);
        }

        public IUIUpdateable[] ToArray()
        {
            IUIUpdateable[] arr = new IUIUpdateable[_list.Count];
            _list.CopyTo(arr);
            return arr;
        }
    }
}
