/*
 * Holds the subset of a source's task items that should be shown for the chart's current view time
 * range. Filtering first asks the FlexyGantt to supply the filtered items. When it supplies none,
 * the code keeps the items whose start and end fall within the computed view range widened by
 * Buffer. Filtering runs once the chart is loaded and again through DelayUpdateUtil whenever the
 * view time range changes. Source Add and Remove notifications are applied item by item, while
 * Replace or Reset refilter.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.GanttControls.ModelsUtils;

namespace MelleRa.Windows.Controls.FlexyGantt {
    internal class TimeRangeFilteredItems : ItemsSourceListening, IUIUpdateable {

        /// <summary>
        /// Holds the last filter result when it was a LookUpList, used to diff the next result by
        /// key; it is set to null whenever the collection is changed some other way.
        /// </summary>
        private LookUpList<string, object> _cachedFilteredList;

        public TimeSpan Buffer {
            get { return FlexyGantt.TimeRangeFilteredTasksTimeBuffer; }
        }

        public TimeRangeFilteredItems(FlexyGantt gantt, IEnumerable sourceItems, Binding startTimeBinding, Binding endTimeBinding) : base(gantt, sourceItems, startTimeBinding, endTimeBinding) {
            FlexyGantt.GanttChart.ViewTimeRangeChanged += _gc_ViewTimeRangeChanged;
            // If the chart is not loaded yet, filtering waits for its Loaded event, whose handler
            // detaches itself so that it runs once.
            if (FlexyGantt.GanttChart.IsLoaded) {
                Filter();
            } else {
                FlexyGantt.GanttChart.Loaded += GanttChart_Loaded;
            }

        }

        public override void Dispose() {
            FlexyGantt.GanttChart.ViewTimeRangeChanged -= _gc_ViewTimeRangeChanged;
            _cachedFilteredList = null;
            base.Dispose();
        }

        void GanttChart_Loaded(object sender, RoutedEventArgs e) {
            FlexyGantt.GanttChart.Loaded -= GanttChart_Loaded;
            Filter();
        }

        private void _gc_ViewTimeRangeChanged(object sender, EventArgs e) {
            DelayUpdateUtil.TryDelayedUpdate(this, null);
        }

        public void PartialUpdate(object tag) {
            TotalUpdate();
        }

        public void TotalUpdate() {
            Filter();
        }

        private void Filter() {
            IEnumerable newItems = FlexyGantt.RaiseFilterTasksByTimeRange(SourceItems);

            if(newItems != null) {
                // When both results are keyed, items whose old key is missing from the new list
                // are removed, then new items whose key was not in the old one are added, so items
                // present in both stay in place. Removal runs backwards so that RemoveAt does not
                // shift indexes still to be visited.
                if(_cachedFilteredList != null && newItems is LookUpList<string, object>) {
                    LookUpList<string, object> newList = newItems as LookUpList<string, object>;
                    for (int x = Count - 1; x >= 0; x--) {
                        object item = this[x];
                        string key = _cachedFilteredList.GetKeyOf(item);
                        if(!newList.ContainsKey(key)) {
                            RemoveAt(x);
                        }
                    }

                    foreach (object item in newList) {
                        string key = newList.GetKeyOf(item);
                        if (!_cachedFilteredList.ContainsKey(key)) {
                            Add(item);
                        }
                    }
                } else {
                    // Otherwise everything is rebuilt, except that the item currently being
                    // shifted or resized stays in the collection and is not added a second time.
                    bool isCurrentShiftingOrResizingItem = false;
                    for (int x = Count - 1; x >= 0; x--) {
                        if(this[x] == TaskItemControl.CurrentShiftingOrResizingItem) {
                            isCurrentShiftingOrResizingItem = true;
                        } else {
                            RemoveAt(x);
                        }
                    }

                    foreach (object item in newItems) { //check to see if previously resized items should be kept or removed
                        if (item == TaskItemControl.CurrentShiftingOrResizingItem && isCurrentShiftingOrResizingItem == true) {
                            continue;
                        }
                        Add(item);
                    }
                }
               
            } else {
				Clear();
                foreach (object item in SourceItems) { 
                    if(IsInTimeRange(item)) {
                        Add(item);
                    }
                }
            }

            // The cache matches the collection only when this result was a LookUpList; any other
            // result forces the full rebuild next time.
            _cachedFilteredList = null;
            if(newItems is LookUpList<string, object>) {
                _cachedFilteredList = newItems as LookUpList<string, object>;
            }
        }

        private bool IsInTimeRange(object item) {
            ValueBinder<DateTime> startTimeValueBinder = new ValueBinder<DateTime>(item, StartTimeBinding);
            DateTime itemStartTime = startTimeValueBinder.Value;

            ValueBinder<DateTime> endTimeValueBinder = new ValueBinder<DateTime>(item, EndTimeBinding);
            DateTime itemEndTime = endTimeValueBinder.Value;

            // Items with DateTime.MinValue as start or end are never shown. Otherwise an item is
            // dropped only when it lies wholly before or wholly after the widened range. For a
            // view of 10:00 to 12:00 with a one hour buffer, 08:00 to 08:30 is dropped but 08:00
            // to 09:30 is kept.
            if (itemStartTime != DateTime.MinValue && itemEndTime != DateTime.MinValue) {
                if ((itemStartTime < FlexyGantt.GanttChart.ComputedStartTime - Buffer && itemEndTime < FlexyGantt.GanttChart.ComputedStartTime - Buffer) ||
                    (itemStartTime > FlexyGantt.GanttChart.ComputedEndTime + Buffer && itemEndTime > FlexyGantt.GanttChart.ComputedEndTime + Buffer)) {
                    return false;
                }
                return true;
            }
            return false;
        }

        protected override void OnSourceItemsCollectionChanged(NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:

                    // New items in range are appended, and the cache is cleared because the
                    // collection no longer matches it.
                    foreach (object item in e.NewItems) {
                        if (IsInTimeRange(item)) {
                            Add(item);
                        }
                    }
                    _cachedFilteredList = null;
                    break;

                case NotifyCollectionChangedAction.Remove:

                    foreach (object item in e.OldItems) {
                            // Remove does nothing for items that were filtered out.
                            Remove(item);
                    }
                    _cachedFilteredList = null;
                    break;
                case NotifyCollectionChangedAction.Replace:
                // Move is not handled and leaves the collection as it is.
                case NotifyCollectionChangedAction.Reset:
                    Filter();
                    break;
            }
        }
    }
}
