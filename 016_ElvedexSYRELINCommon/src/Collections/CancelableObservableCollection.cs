using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Common.Collections
{
    /// <summary>
    /// ObservableCollection whose changes can be vetoed by a BeforeCollectionChanging handler that
    /// calls Cancel.
    /// </summary>
    public class CancelableObservableCollection<T> : ObservableCollection<T>
    {
        public event EventHandler<CancelableCollectionChangeEventArgs> BeforeCollectionChanging;

        public CancelableObservableCollection()
        { }

        public CancelableObservableCollection([NotNull] IEnumerable<T> collection) : base(collection)
        { }

        /// <summary>
        /// A veto cancels the whole range. Items are added to Items directly, so InsertItem does
        /// not ask again for each item and subclass ordering is bypassed. One Add notification is
        /// raised for the whole range.
        /// </summary>
        public void AddRange([NotNull] IEnumerable<T> collection)
        {
            if (!RaiseBeforeCollectionChange(NotifyCollectionChangedAction.Add, collection))
            {
                return;
            }

            foreach (var o in collection)
            {
                Items.Add(o);
            }

            // A multi-item Add event with no start index is not accepted by WPF collection views,
            // which support only single-item changes.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, collection));
        }

        public void RemoveRange([NotNull] IEnumerable<T> collection)
        {
            if (!RaiseBeforeCollectionChange(NotifyCollectionChangedAction.Remove, collection))
            {
                return;
            }

            foreach (T o in collection)
            {
                // Items that are not present are skipped silently, but they are still listed in
                // the Remove event.
                Items.Remove(o);
            }

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, collection));
        }


        protected override void InsertItem(int index, T item)
        {
            if (RaiseBeforeCollectionChange(NotifyCollectionChangedAction.Add, item))
            {
                base.InsertItem(index, item);
            }
        }
        protected bool RaiseBeforeCollectionChange(NotifyCollectionChangedAction action, object changedItem)
        {
            return RaiseBeforeCollectionChange(action, new[] { changedItem });
        }
        protected bool RaiseBeforeCollectionChange(NotifyCollectionChangedAction action, IList changedItems)
        {
            var arg = new CancelableCollectionChangeEventArgs(action, changedItems);
            EventHandler<CancelableCollectionChangeEventArgs> handler = BeforeCollectionChanging;
            if (handler != null)
            {
                handler(this, arg);
            }
            // If there are no handlers, the change is allowed. Any handler that cancels vetoes the
            // change for all handlers.
            return !arg.IsCanceled;
        }

        /// <summary>
        /// The item is read before the veto check, so an invalid index throws before any handler
        /// runs.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (RaiseBeforeCollectionChange(NotifyCollectionChangedAction.Remove, this[index]))
            {
                base.RemoveItem(index);
            }
        }
    }
}
