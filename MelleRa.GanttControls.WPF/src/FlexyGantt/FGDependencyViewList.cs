/*
 * Keeps a list of dependency views in step with a dependency source collection, one
 * FGDependencyView per source item, keyed by that item. Assigning the source unhooks change events
 * from the old collection, hooks the new one if it raises INotifyCollectionChanged, and rebuilds
 * the list. Add and Remove notifications are applied item by item, Reset rebuilds everything, and
 * Replace throws. Every view dropped from the list is disposed, and Dispose clears the source so
 * that all views are disposed and the handler is detached.
 */
using MelleRa.GanttControls.ModelsUtils;
using MelleRa.Windows.Controls.Gantt.View;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace MelleRa.Windows.Controls.FlexyGantt {
    /// <summary>
    /// The lookup key for each view is its DataSource, so this[item] gives back the view built for
    /// that source item.
    /// </summary>
    public class DependencyViewList : LookUpList<object, IDependencyView> {
        protected override object GetKeyFromValue(IDependencyView value) {
            return value.DataSource;
        }
    }

    public class FGDependencyViewList : DependencyViewList, IDisposable {

        private FlexyGantt _fg;

        /// <summary>
        /// _fg is assigned first because setting DataSource builds the views at once, and each new
        /// FGDependencyView is given _fg.
        /// </summary>
        public FGDependencyViewList(IEnumerable dependencyListSource, FlexyGantt fg) {
            _fg = fg;
            DataSource = dependencyListSource;
        }


        //Providing wrapper to handle internal DataSource , updating events etc.
        IEnumerable _dataSource;
        private IEnumerable DataSource {
            get { return _dataSource; }
            set {
                // Assigning the same collection again does nothing, so the views are not rebuilt.
                if (_dataSource != value) {
                    if (_dataSource != null)
                        UnwireDataSourceEvents();
                    _dataSource = value;
                    if (_dataSource != null)
                        WireDataSourceEvents();
                    // Runs even when the new value is null, which disposes and clears all current
                    // views.
                    UpdateList();
                }
            }
        }

        private void UnwireDataSourceEvents() {
            INotifyCollectionChanged oc = DataSource as INotifyCollectionChanged;
            if (oc != null)
                oc.CollectionChanged -= NotifyingDataSource_CollectionChanged;
        }

        private void WireDataSourceEvents() {
            INotifyCollectionChanged oc = DataSource as INotifyCollectionChanged;
            if (oc != null)
                oc.CollectionChanged += NotifyingDataSource_CollectionChanged;
        }

        public void Dispose() {
            DataSource = null;
        }

        //event handler on charts data source collection changed
        private void NotifyingDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Move notifications match no case and leave the list unchanged.
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:
                    OnItemsAdded(e.NewItems);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    OnItemsRemoved(e.OldItems);
                    break;

                case NotifyCollectionChangedAction.Replace:
                    throw new NotSupportedException();
                case NotifyCollectionChangedAction.Reset:
                    UpdateList();
                    break;
            }
        }

        // ************************************* //
        // ************************************* //
        // Local List event handler methods and utilities
        // ************************************* //
        // ************************************* //

        private void UpdateList() {
            //when DataSource is changed
            foreach (IDependencyView view in this) {
                // Views are disposed before Clear drops them, since nothing in this class can
                // reach them once they leave the list.
                view.Dispose();
            }
            this.Clear();

            if(DataSource == null) return;

            foreach (object item in DataSource) {
                //when items are added or overall update is requested
                OnAddItem(item);
            }
        }

        private void OnItemsAdded(IList newItems) {
            foreach (object item in newItems) {
                //when items are added
                OnAddItem(item);
            }
        }

        private void OnAddItem(object item) {
            FGDependencyView fgDependencyView = new FGDependencyView(item, _fg);
            this.Add(fgDependencyView);
        }

        private void OnItemsRemoved(IList oldItems) {
            foreach (object item in oldItems) {
                //when items are removed
                OnRemoveItem(item);
            }
        }

        private void OnRemoveItem(object item) {
            // Looks the view up by the removed source item; if the lookup gives null, the item is
            // skipped.
            IDependencyView dependencyView = this[item];
            if (dependencyView != null) {
                this.Remove(dependencyView);
                dependencyView.Dispose();
            }
        }
    }
}
