/*
 * An ObservableCollection that also keeps a dictionary from a subclass-derived key to each item,
 * so items can be found by key as well as by position. The dictionary is updated inside
 * OnCollectionChanged, which every list change raises. Keys must stay unique, and must not change
 * while an item is stored, or removal will look up the wrong key.
 */
namespace MelleRa.Windows.Controls.Gantt.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public abstract class LookUpList<T1, T2> : ObservableCollection<T2>
    {
        private Dictionary<T1, T2> dict;

        protected abstract T1 GetKeyFromValue(T2 value);
        
        public LookUpList()
        {
            this.dict = new Dictionary<T1, T2>();
        }

        protected Dictionary<T1, T2> Dictionary
        {
            get
            {
                return dict;
            }
        }

        public T1 GetKeyOf(T2 value)
        {
            return GetKeyFromValue(value);
        }

        /// <summary>
        /// Runs after the item list has changed and before subscribers are notified, so handlers
        /// see a matching index. Clear raises Reset without old items, hence the separate
        /// dictionary clear.
        /// </summary>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {   
            // Old keys go first, so a move, or a replace by an item of the same key, keeps its key.
            if (e.OldItems != null)
            {
                foreach (T2 oldExp in e.OldItems)
                {
                    dict.Remove(GetKeyFromValue(oldExp));
                }
            }

            if (e.NewItems != null)
            {
                foreach (T2 newExp in e.NewItems)
                {
                    T1 key = GetKeyFromValue(newExp);

                    if (dict.ContainsKey(key))
                    {
                        throw new Exception("Found duplicate key for newly added object in LookUpList.");
                    }

                    dict.Add(key, newExp);
                }
            }

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                dict.Clear();
            }

            base.OnCollectionChanged(e);
        }

        public bool ContainsKey(T1 key)
        {
            if (dict.ContainsKey(key))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A missing key yields default(T2), null for reference items, instead of throwing.
        /// </summary>
        public virtual T2 this[T1 key]
        {
            get
            {
                if (dict.ContainsKey(key))
                {
                    return dict[key];
                }
                else
                {
                    return default(T2);
                }
            }
        }
    }
}
