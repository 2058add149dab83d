/*
 * Keeps a cancelable observable collection ordered by a comparer, and defines the event arguments
 * through which a BeforeCollectionChanging handler can veto a change. Single inserts and AddRange
 * both place each item by the same linear scan, and the veto is still asked in the base
 * InsertItem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Common.Collections
{
    /// <summary>
    /// Сортированный список на базе CancelableObservableCollection.
    /// Компаратор по умолчанию.
    /// </summary>
    /// <typeparam name="T">Тип элементов</typeparam>
    public class SortedCancelableObservableCollection<T> : CancelableObservableCollection<T>
    {
        private readonly IComparer<T> _comparer;
        public SortedCancelableObservableCollection(
            [CanBeNull] IComparer<T> comparer = null)
        {
            _comparer = comparer ?? Comparer<T>.Default;
        }

        /// <summary>
        /// The base constructor copies these items without passing through InsertItem, so they keep
        /// the order given and are not sorted.
        /// </summary>
        public SortedCancelableObservableCollection(
            [NotNull] IEnumerable<T> collection,
            [CanBeNull] IComparer<T> comparer = null)
            : base(collection)
        {
            _comparer = comparer ?? Comparer<T>.Default;
        }

        protected override void InsertItem(int index, T item)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            // The caller's index is ignored; the item goes before the first element that is not
            // less than it, so in [1, 3, 3, 5] a new 3 lands at index 1, ahead of equal items.
            index = 0;
            while (index < Items.Count && _comparer.Compare(Items[index], item) < 0)
                index++;

            base.InsertItem(index, item);
        }

        /// <summary>
        /// AddRange puts each item where InsertItem would.
        /// </summary>
        protected override int IndexOfNewItem(T item)
        {
            var index = 0;
            while (index < Items.Count && _comparer.Compare(Items[index], item) < 0)
                index++;
            return index;
        }
    }

    /// <summary>
    /// Аргументы события before collection changed
    /// В случае если нужно отменить изменение - нужно вызвать метод Cancel()
    /// </summary>
    public class CancelableCollectionChangeEventArgs : NotifyCollectionChangedEventArgs
    {
        public CancelableCollectionChangeEventArgs(NotifyCollectionChangedAction action, IList changedItems)
          : base(action, changedItems)
        {
        }

        /// <summary>
        /// Once any handler sets it, it stays set, so a later handler in the chain cannot undo a
        /// cancel.
        /// </summary>
        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            IsCanceled = true;
        }
    }
}
