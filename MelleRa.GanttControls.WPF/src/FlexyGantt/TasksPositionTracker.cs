/*
 * Tracks the distinct start times of a source's tasks in sorted order, so callers can find the
 * nearest task start to the left or right of a given time. TasksPositionTracker reads each item's
 * start time through the start time binding and fills a StartTimesList on construction. It then
 * keeps the list current from the source's Add and Remove notifications and rebuilds it from
 * scratch for any other change. StartTimesList stores each distinct time once in a sorted list and
 * keeps a count per time in a dictionary, so a time leaves the list only when its last item is
 * removed. Every lookup goes through one binary search that returns an index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.FlexyGantt {
    public class TasksPositionTracker {
        private FlexyGantt _fg;
        private IEnumerable _sourceItems;

        private Binding _startTimeBinding;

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

        private StartTimesList _startTimesList;

        /// <summary>
        /// sourceItems must not be null, since InitOrderedList enumerates it here.
        /// </summary>
        public TasksPositionTracker(FlexyGantt gantt, IEnumerable sourceItems, Binding startTimeBinding) {
            _fg = gantt;
            _sourceItems = sourceItems;

            _startTimeBinding = startTimeBinding;

            
            if(_sourceItems is INotifyCollectionChanged) {
                (_sourceItems as INotifyCollectionChanged).CollectionChanged += TimeRangeBasedItemsFilter_CollectionChanged;
            }

            _startTimesList = new StartTimesList();

            InitOrderedList();
        }

        /// <summary>
        /// Moves one item's start time; removing an old value that is not in the list changes
        /// nothing.
        /// </summary>
        public void UpdateTimes(DateTime newValue, DateTime oldValue) {
            _startTimesList.RemoveStartTimeFromList(oldValue);
            _startTimesList.AddStartTimeToList(newValue);
        }

        public bool AreTasksAvailableBefore(DateTime time) {
            int index = _startTimesList.GetMatchingEntry(time);
            if (index == -1) return false;

            // The index is the first entry at or after time, so a non-zero index means an earlier
            // start exists, and a time beyond the last entry also means one exists. Only index 0,
            // with time at or before the first start, gives false.
            if (time <= _startTimesList.GetTimeAtIndex(index) && index > 0) {
                return true;
            } else if (time > _startTimesList.GetTimeAtIndex(index)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the latest start strictly before time, or DateTime.MinValue if there is none.
        /// With starts 10, 20, 30: time 20 gives index 1 and returns 10, time 35 gives index 2 and
        /// returns 30, and time 5 gives index 0 and returns MinValue.
        /// </summary>
        public DateTime GetNextTaskStartTimeLeft(DateTime time) {
            int index = _startTimesList.GetMatchingEntry(time);
            if(index == -1) return DateTime.MinValue;


            if (time <= _startTimesList.GetTimeAtIndex(index) && index > 0) {
                return _startTimesList.GetTimeAtIndex(index - 1);
            } else if(time > _startTimesList.GetTimeAtIndex(index)) {
                return _startTimesList.GetTimeAtIndex(index);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// True when some start is at or after time, an equal start included.
        /// </summary>
        public bool AreTasksAvailableAfter(DateTime time) {
            int index = _startTimesList.GetMatchingEntry(time);
            if (index == -1) return false;

            if (time <= _startTimesList.GetTimeAtIndex(index)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the earliest start at or after time, or DateTime.MinValue if there is none. With
        /// starts 10, 20, 30: time 20 returns 20, time 25 returns 30, and time 35 returns MinValue
        /// because the search stops at the last entry, 30.
        /// </summary>
        public DateTime GetNextTaskStartTimeRight(DateTime time) {
            int index = _startTimesList.GetMatchingEntry(time);
            if (index == -1) return DateTime.MinValue;

            if (time <= _startTimesList.GetTimeAtIndex(index)) {
                return _startTimesList.GetTimeAtIndex(index);
            }
            return DateTime.MinValue;
        }

        private DateTime GetStartTime(object item) {
            // A null item counts as DateTime.MinValue, so it is tracked as an entry at that time.
            if (item == null) return DateTime.MinValue;

            ValueBinder<DateTime> valueBinder = new ValueBinder<DateTime>(item, StartTimeBinding);
            return valueBinder.Value;
        }

        private void TimeRangeBasedItemsFilter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            OnSourceItemsCollectionChanged(e);
        }

        protected virtual void OnSourceItemsCollectionChanged(NotifyCollectionChangedEventArgs e) {
            switch (e.Action) {
                case NotifyCollectionChangedAction.Add:

                    foreach (object item in e.NewItems) {
                        _startTimesList.AddStartTimeToList(GetStartTime(item));
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:

                    foreach (object item in e.OldItems) {
                        _startTimesList.RemoveStartTimeFromList(GetStartTime(item));
                    }

                    break;
                // Replace, Move and Reset all rebuild the list from the whole source.
                default:
                    InitOrderedList();
                    break;
            }
        }

        private void InitOrderedList() {
            _startTimesList.Clear();

            foreach (object item in SourceItems) {
               _startTimesList.AddStartTimeToList(GetStartTime(item));
            }
        }

        internal void Dispose() {
            if (_sourceItems is INotifyCollectionChanged) {
                (_sourceItems as INotifyCollectionChanged).CollectionChanged -= TimeRangeBasedItemsFilter_CollectionChanged;
            }
            _startTimesList.Clear();
        }
    }

    internal class StartTimesList {
        private List<DateTime> _orderedStartTimes;
        private Dictionary<DateTime, int> _timeVsEntries;

        public StartTimesList() {
            _orderedStartTimes = new List<DateTime>();
            _timeVsEntries = new Dictionary<DateTime, int>();
        }

        /// <summary>
        /// An index past the end yields DateTime.MinValue instead of throwing.
        /// </summary>
        public DateTime GetTimeAtIndex(int index) {
            if(_orderedStartTimes.Count <= index) {
                return DateTime.MinValue;
            }
            return _orderedStartTimes[index];
        }


        public void AddStartTimeToList(DateTime st) {
            if (_orderedStartTimes.Count == 0) {
                _orderedStartTimes.Add(st);
                _timeVsEntries[st] = 1;
                return;
            }

            // Example: with 10, 20, 30, adding 25 searches to index 2 (value 30), which is
            // greater, so 25 is inserted before it, giving 10, 20, 25, 30. Adding 20 again only
            // raises its count to 2.
            int index = GetMatchingEntryRecursively(0, _orderedStartTimes.Count - 1, st);
            if (_orderedStartTimes[index] == st) {
                _timeVsEntries[st]++;
            } else if (_orderedStartTimes[index] < st) {
                _orderedStartTimes.Insert(index + 1, st);
                _timeVsEntries[st] = 1;
            } else if (_orderedStartTimes[index] > st) {
                _orderedStartTimes.Insert(index, st);
                _timeVsEntries[st] = 1;
            }
        }

        public void RemoveStartTimeFromList(DateTime st) {
            if (_orderedStartTimes.Count == 0) {
                return;
            }

            int index = GetMatchingEntryRecursively(0, _orderedStartTimes.Count - 1, st);
            if (_orderedStartTimes[index] == st) {
                // Each call removes one item's share of the time; the entry leaves both
                // collections only when no item holds that time.
                _timeVsEntries[st]--;
                if (_timeVsEntries[st] == 0) {
                    _orderedStartTimes.RemoveAt(index);
                    _timeVsEntries.Remove(st);
                }
            }
        }

        public void Clear() {
            _timeVsEntries.Clear();
            _orderedStartTimes.Clear();
        }

        public int GetMatchingEntry(DateTime time) {
            if (_orderedStartTimes.Count == 0) {
                return -1;
            }

            return GetMatchingEntryRecursively(0, _orderedStartTimes.Count - 1, time);

        }

        /// <summary>
        /// Returns the index of an entry equal to time, else the first entry greater than time,
        /// else lastPos when time is beyond every entry. When the middle entry is greater, pos
        /// stays in the range because it may be the answer; when it is smaller, the search moves
        /// past it. A range of one entry always ends at the four checks at the top.
        /// </summary>
        private int GetMatchingEntryRecursively(int startPos, int lastPos, DateTime time) {

            if (time < _orderedStartTimes[startPos]) {
                return startPos;
            } else if (_orderedStartTimes[lastPos] < time) {
                return lastPos;
            } else if (time == _orderedStartTimes[startPos]) {
                return startPos;
            } else if (time == _orderedStartTimes[lastPos]) {
                return lastPos;
            }

            int pos = (lastPos + startPos) / 2;
            if(_orderedStartTimes[pos] == time) {
                return pos;
            } else if(_orderedStartTimes[pos] < time) {
                return GetMatchingEntryRecursively(pos + 1, lastPos, time);
            } else {
                return GetMatchingEntryRecursively(startPos, pos, time);
            }
        }

    }
}
