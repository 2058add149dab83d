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
        /// not ask again for each item; each goes where IndexOfNewItem puts it, which keeps a
        /// subclass's order. One Add notification is raised for each item.
        /// </summary>
        public void AddRange([NotNull] IEnumerable<T> collection)
        {
            var items = new List<T>(collection);
            if (!RaiseBeforeCollectionChange(NotifyCollectionChangedAction.Add, items))
            {
                return;
            }

            // A multi-item Add event is not accepted by WPF collection views, which support only
            // single-item changes, so each item is announced on its own.
            foreach (var o in items)
            {
                var index = IndexOfNewItem(o);
                Items.Insert(index, o);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, o, index));
            }
        }

        /// <summary>
        /// Where AddRange puts an item: at the end.
        /// </summary>
        protected virtual int IndexOfNewItem(T item)
        {
            return Items.Count;
        }

        public void RemoveRange([NotNull] IEnumerable<T> collection)
        {
            var items = new List<T>(collection);
            if (!RaiseBeforeCollectionChange(NotifyCollectionChangedAction.Remove, items))
            {
                return;
            }

            foreach (T o in items)
            {
                // Items that are not present are skipped silently, but they are still listed in
                // the BeforeCollectionChanging arguments.
                var index = Items.IndexOf(o);
                if (index >= 0)
                {
                    Items.RemoveAt(index);
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, o, index));
                }
            }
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
