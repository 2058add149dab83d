using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace MelleRa.GanttControls.HierarchicalModel
{
	/// <summary>
	/// Represents the list of time periods.
	/// </summary>
	public class TimePeriodCollection : IEnumerable<TimePeriod> {
		#region Fields
		#region private static TimePeriod[] EmptyArray = new TimePeriod[0];
		/// <summary>
		/// This one shared empty array is returned for every empty set, so no new array is
		/// allocated per call.
		/// </summary>
		private static TimePeriod[] EmptyArray = new TimePeriod[0];
		#endregion
		#region private List<TimePeriod> _intervals;
		private List<TimePeriod> _intervals;
		#endregion
		#region private DateTime _start;
		private DateTime _start;
		#endregion
		#region private TimeSpan _duration;
		private TimeSpan _duration;
		#endregion
		#region private DateTime _end;
		private DateTime _end;
		#endregion
		#endregion
		#region Constructors
		#region TimePeriodCollection() 
		/// <summary>
		/// Initializes a new instance of the <see cref="TimePeriodCollection"/> class.
		/// </summary>
		public TimePeriodCollection() {
			_intervals = new List<TimePeriod>();
			Initialize();
		}
		#endregion TimePeriodCollection() 
		#endregion Constructors
		#region Methods
		private void Initialize() {
			// The sentinels make the first added period always replace both bounds. While the set
			// is empty, Start reports MaxValue and Finish reports MinValue.
			_start = DateTime.MaxValue;
			_duration = TimeSpan.Zero;
			_end = DateTime.MinValue;
		}
		#region TimePeriodCollection(ICollection<TimePeriod> initialValues) 
		/// <summary>
		/// Initializes a new instance of the <see cref="TimePeriodCollection"/> class.
		/// </summary>
		/// <param name="initialValues">The initial values.</param>
		public TimePeriodCollection(ICollection<TimePeriod> initialValues) {
			// This must run before AddRange, because Add compares each period against the start
			// and finish sentinels.
			Initialize();
			if (initialValues != null) {
				// Capacity equals the input count, and merging can leave fewer intervals than
				// that.
				this._intervals = new List<TimePeriod>(initialValues.Count);
				AddRange(initialValues);
			}
			else {
				this._intervals = new List<TimePeriod>();
			}
		}
		#endregion TimePeriodCollection(ICollection<TimePeriod> initialValues) 	
		#region public void Add(TimePeriod timePeriod) 
		/// <summary>
		/// Adds specified <paramref name="timePeriod"/> to the list.
		/// </summary>
		/// <param name="timePeriod">The time interval.</param>
		public void Add(TimePeriod timePeriod) {
			timePeriod.IsReadOnly = true;
			// A period whose end precedes its start is stored reversed, so 10:00→8:00 becomes
			// 8:00–10:00 and its duration is positive.
			if (timePeriod.Duration < TimeSpan.Zero) {
				timePeriod = new TimePeriod(timePeriod.End, timePeriod.Start, true);
			}
			// A period starting at or after the current finish cannot touch any stored interval,
			// so it skips the scan and is appended.
			if (timePeriod.Start < _end) {
				for (int index = 0; index < Count; index++) {
					TimePeriod timeInterval = _intervals[index];
					// The period ends before this interval begins, so it is inserted in front of
					// it to keep the list ordered by start. The finish is unchanged because an
					// interval still follows it.
					if (timePeriod.End < timeInterval.Start) {
						_intervals.Insert(index, timePeriod);
						if (timePeriod.Start < _start) {
							_start = timePeriod.Start;
						}
						_duration += timePeriod.Duration;
						return;
					}
					else if (timePeriod.Start < timeInterval.Start) {
						TimePeriod? previous = index > 0 ? _intervals[index - 1] : new TimePeriod?();
						// The period does not reach back into the previous interval, so it is
						// merged with this interval and any later ones it reaches.
						if (!previous.HasValue || timePeriod.Start > previous.Value.End) {
							TimePeriod union = timeInterval.Union(timePeriod);
							if (index < Count - 1 && union.End >= _intervals[index + 1].Start) {
								_intervals.RemoveAt(index);
								_duration -= timeInterval.Duration;
								Add(union);
								return;
							}
							_intervals[index] = union;
							if (union.Start < _start) {
								_start = union.Start;
							}
							// Duration grows only by the newly covered time. For example, interval
							// 9:00–12:00 (3 h) merged with 8:00–10:00 gives 8:00–12:00, adding 1 h
							// rather than 2 h.
							_duration += union.Duration - timeInterval.Duration;

							if (union.End > _end) {
								_end = union.End;
							}
							return;
						}
						else {
							TimePeriod timeInterval2 = previous.Value;
							TimePeriod union = timeInterval2.Union(timePeriod);
							_intervals.RemoveAt(index - 1); //Remove collapsed interval
							_duration -= timeInterval2.Duration;
							Add(union);
							return;
						}
					}
					else if (timePeriod.Start < timeInterval.End) {
						TimePeriod? next = index < Count - 1 ? _intervals[index + 1] : new TimePeriod?();
						// The period stays short of the next interval, so only this one is
						// extended. Its start cannot move earlier, so Start is not touched.
						if (!next.HasValue || timePeriod.End < next.Value.Start) {
							TimePeriod union = timeInterval.Union(timePeriod);
							_intervals[index] = union;
							_duration += union.Duration - timeInterval.Duration;
							if (union.End > _end) {
								_end = union.End;
							}
							return;
						}
						else {
							TimePeriod timeInterval2 = next.Value;
							TimePeriod union = timeInterval.Union(timePeriod);
							// Removing this interval and adding the union again merges it with the
							// next interval and any later ones it reaches.
							_intervals.RemoveAt(index); //Remove collapsed interval
							_duration -= timeInterval.Duration;
							Add(union);
							return;
						}
					}
				}
			}
			_intervals.Add(timePeriod);
			if (timePeriod.Start < _start) {
				_start = timePeriod.Start;
			}
			_duration = _duration + timePeriod.Duration;
			// Once the start is at or past the old finish, the end is too, so the new end always
			// becomes the finish.
			_end = timePeriod.End;
		}
		#endregion	public void Add(TimePeriod timePeriod) 			
		#region public void AddRange(IEnumerable<TimePeriod> timeIntervals) 
		/// <summary>
		/// Adds the range.
		/// </summary>
		/// <param name="timeIntervals">The time intervals.</param>
		public void AddRange(IEnumerable<TimePeriod> timeIntervals) {
			// A null sequence throws here, and each period goes through Add's merging in turn.
			foreach (TimePeriod timeInterval in timeIntervals) {
				Add(timeInterval);
			}
		}
		#endregion public void AddRange(IEnumerable<TimePeriod> timeIntervals)
		#region public IEnumerator<TimePeriod> GetEnumerator()
		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A <see cref="T:System.Collections.Generic.IEnumerator"></see> that can be used to iterate through the collection.</returns>
		[SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Implements IEnumerator<T>")]
		public IEnumerator<TimePeriod> GetEnumerator() {
			// Enumerates in stored order. Adding while enumerating makes the List enumerator
			// throw.
			return _intervals.GetEnumerator();
		}
		#endregion public IEnumerator<TimePeriod> GetEnumerator()	
		#region IEnumerator IEnumerable.GetEnumerator()	
		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>A <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.</returns>
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		#endregion IEnumerator IEnumerable.GetEnumerator()
		#endregion Methods

		#region Properties
		#region public IEnumerable<TimePeriod> Ascending 
		/// <summary>
		/// Gets the ascending <see cref="IEnumerable&lt;TimePeriod&gt;"/>.
		/// </summary>
		/// <value>The ascending <see cref="IEnumerable&lt;TimePeriod&gt;"/></value>
		public IEnumerable<TimePeriod> Ascending {
			get {
				int count = _intervals.Count;
				if (count == 1) {
					// A single interval reads the same in either order, so no sort is made.
					return _intervals;
				}
				if (count == 0) {
					return EmptyArray;
				}
				// OrderBy is deferred, so the sort runs each time the result is enumerated and
				// reflects the list at that moment.
				return _intervals.OrderBy(interval => interval.Start);
			}
		}
		#endregion  public IEnumerable<TimePeriod> Ascending 
		#region public int Count 
		/// <summary>
		/// Gets the number of time intervals in the current collection.
		/// </summary>
		/// <value>The count.</value>
		public int Count {
			get { return _intervals.Count; }
		}
		#endregion public int Count  
		#region public IEnumerable<TimePeriod> Descending 
		/// <summary>
		/// Gets the descending.
		/// </summary>
		/// <value>The descending.</value>
		public IEnumerable<TimePeriod> Descending {
			get {
				int count = _intervals.Count;
				if (count == 1) {
					// A single interval reads the same in either order, so no sort is made.
					return _intervals;
				}
				if (count == 0) {
					return EmptyArray;
				}
				return _intervals.OrderByDescending(interval => interval.Start);
			}
		}
		#endregion public IEnumerable<TimePeriod> Descending 
		#region public TimeSpan Duration 
		/// <summary>
		/// Gets the duration.
		/// </summary>
		/// <value>The duration.</value>
		public TimeSpan Duration {
			get { return _duration; }
		}
		#endregion public TimeSpan Duration	
		#region public DateTime Finish 
		/// <summary>
		/// Gets the finish.
		/// </summary>
		/// <value>The finish.</value>
		public DateTime Finish {
			get { return _end; }
		}
		#endregion public DateTime Finish 
		#region public TimePeriod this[int index] 
		/// <summary>
		/// Gets the <see cref="TimePeriod"/> with the specified index.
		/// </summary>
		public TimePeriod this[int index] {
			get { return _intervals[index]; }
		}
		#endregion	
		#region public DateTime Start 
		/// <summary>
		/// Gets the start.
		/// </summary>
		/// <value>The start.</value>
		public DateTime Start {
			get {
				return _start;
			}
		}
		#endregion 
		#endregion Properties

	}
}
