using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MelleRa.GanttControls.ModelsUtils
{
    /// <summary>
    /// Read-only view over a LookUpList that keeps keyed lookup; changes made to the wrapped list
    /// show through.
    /// </summary>
    public class ReadOnlyLookUpList<T1, T2> : ReadOnlyObservableCollection<T2>
    {
        LookUpList<T1, T2> list;

        public ReadOnlyLookUpList(LookUpList<T1, T2> list)
            : base(list)
        {
            this.list = list;
        }

        internal LookUpList<T1, T2> GetLookUpList()
        {
            return list;
        }

        /// <summary>
        /// Returns default(T2) for a missing key instead of throwing, so callers test for null on
        /// reference types.
        /// </summary>
        public virtual T2 this[T1 key]
        {
            get
            {
                if (list.ContainsKey(key))
                    return list[key];
                else
                    return default(T2);
            }
        }
        public bool ContainsKey(T1 key)
        {
            if (list.ContainsKey(key))
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// A generic lookup list class.
    /// </summary>
    /// <typeparam name="T1">The type of the key in the lookup list.</typeparam>
    /// <typeparam name="T2">The type of the values in the lookup list.</typeparam>
    public abstract class LookUpList<T1, T2>: ObservableCollection<T2>
    {
        /// <summary>
        /// Index kept in step with the collection by OnCollectionChanged; holds one entry per key.
        /// </summary>
        Dictionary<T1, T2> dict;

        protected abstract T1 GetKeyFromValue(T2 value);

        public LookUpList()
        {
            dict = new Dictionary<T1, T2>();
        }

        protected Dictionary<T1, T2> Dictionary
        {
            get { return dict; }
        }

        public T1 GetKeyOf(T2 value)
        {
            return GetKeyFromValue(value);
        }

        /// <summary>
        /// Updates the index before raising the event, so handlers already see it current. A
        /// replace or a move carries both new and old items: the old keys are removed first, so
        /// replacing an item with one of the same key, or moving an item, keeps its key.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (T2 t2 in e.OldItems)
                {
                    dict.Remove(GetKeyFromValue(t2));
                }
            }
            if (e.NewItems != null)
            {
                foreach (T2 t2 in e.NewItems)
                {
                    T1 key = GetKeyFromValue(t2);

                    if (dict.ContainsKey(key))
                    {
                        // A duplicate key throws after ObservableCollection has already stored the
                        // item, leaving the item in the collection but not in the index.
                        throw new Exception("Found duplicate key for newly added object in LookUpList.");
                    }

                    dict.Add(key, t2);
                }
            }
            // Clear raises Reset with no OldItems, so the index must be emptied here.
            if(e.Action == NotifyCollectionChangedAction.Reset)
            {
                dict.Clear();
            }

            base.OnCollectionChanged(e);
        }

        public bool ContainsKey(T1 key)
        {
            if (dict.ContainsKey(key))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Missing key yields default(T2) rather than an exception.
        /// </summary>
        public virtual T2 this[T1 key]
        {
            get
            {
                if (dict.ContainsKey(key))
                    return dict[key];
                else
                    return default(T2);
            }
        }
    }
}
