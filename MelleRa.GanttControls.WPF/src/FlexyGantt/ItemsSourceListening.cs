/*
 * Serves as a base collection that follows a source items collection. It stores the gantt, the
 * source, and the start and end time bindings, and it forwards each change notification from the
 * source to a virtual hook. The base hook does nothing, so subclasses decide what the collection
 * holds and how it reacts. Because it is an ObservableCollection, their own adds and removes raise
 * change notifications for whatever binds to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.GanttControls.ModelsUtils;

namespace MelleRa.Windows.Controls.FlexyGantt {
    internal class ItemsSourceListening : ObservableCollection<object>, IDisposable {
        private FlexyGantt _fg;
        private IEnumerable _sourceItems;

        private Binding _startTimeBinding;

        private Binding _endTimeBinding;

        protected FlexyGantt FlexyGantt {
            get { return _fg; }
        }

        protected IEnumerable SourceItems {
            get { return _sourceItems; }
        }

        protected Binding StartTimeBinding {
            get {
                return _startTimeBinding;
            }
        }

        protected Binding EndTimeBinding {
            get {
                return _endTimeBinding;
            }
        }

        public ItemsSourceListening(FlexyGantt gantt, IEnumerable sourceItems, Binding startTimeBinding, Binding endTimeBinding) {
            _fg = gantt;
            _sourceItems = sourceItems;

            _startTimeBinding = startTimeBinding;
            _endTimeBinding = endTimeBinding;

            // Only sources that implement INotifyCollectionChanged are followed; later changes to
            // any other source never reach the hook.
            if(_sourceItems is INotifyCollectionChanged) {
                (_sourceItems as INotifyCollectionChanged).CollectionChanged += TimeRangeBasedItemsFilter_CollectionChanged;
            }
        }

        private void TimeRangeBasedItemsFilter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            OnSourceItemsCollectionChanged(e);
        }

        protected virtual void OnSourceItemsCollectionChanged(NotifyCollectionChangedEventArgs e) {
        }



        /// <summary>
        /// Virtual so that subclasses can detach their own handlers before calling this.
        /// </summary>
        public virtual void Dispose() {
            if(_sourceItems != null && _sourceItems is INotifyCollectionChanged) {
                (_sourceItems as INotifyCollectionChanged).CollectionChanged -= TimeRangeBasedItemsFilter_CollectionChanged;
            }
        }
    }
}
