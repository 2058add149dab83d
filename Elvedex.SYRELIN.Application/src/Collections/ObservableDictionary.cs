/*
 * Wraps a Dictionary and raises a collection-change event for each change made through the indexer
 * setter, Add, Remove and Clear. Each event is followed by property-change events for Count, the
 * indexer, Keys and Values. Lookups, copying and enumeration go straight to the inner dictionary.
 * Event items are key-value pairs, and no index is reported.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Elvedex.SYRELIN.Common.Collections
{
    /// <summary>
    /// Словарь, оповещающий об изменениях состава, чтобы привязанные к нему представления
    /// обновлялись.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds every entry. Keys and Values return its collections directly, so they reflect
        /// later changes.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get => _dictionary[key];
            set
            {
                // The old value is read before overwriting so the Replace event can carry both
                // pairs; a new key gives an Add event instead. For example, setting key 1 to "b"
                // when it held "a" reports new (1, "b") and old (1, "a").
                bool exists = _dictionary.TryGetValue(key, out TValue oldValue);
                _dictionary[key] = value;
                if (exists)
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue)));
                }
                else
                {
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                        new KeyValuePair<TKey, TValue>(key, value)));
                }
            }
        }

        public ICollection<TKey> Keys => _dictionary.Keys;

        public ICollection<TValue> Values => _dictionary.Values;

        public int Count => _dictionary.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // The inner Add throws on a duplicate key before any event is raised.
            _dictionary.Add(key, value);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new KeyValuePair<TKey, TValue>(key, value)));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            // A missing key returns false and raises no event. The value is fetched first because
            // the Remove event reports the removed pair.
            if (!_dictionary.TryGetValue(key, out TValue value))
            {
                return false;
            }

            _dictionary.Remove(key);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                new KeyValuePair<TKey, TValue>(key, value)));
            return true;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes only when both the key and the value match, with the value compared by the
            // inner dictionary's default equality.
            return Contains(item) && Remove(item.Key);
        }

        public void Clear()
        {
            _dictionary.Clear();
            // Reset is raised even when the dictionary was already empty.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            // "Item[]" is the name WPF bindings use for the indexer, so bindings on indexed paths
            // refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Keys)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Values)));
        }
    }
}
