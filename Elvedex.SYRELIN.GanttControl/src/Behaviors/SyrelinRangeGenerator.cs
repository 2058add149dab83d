/*
 * Produces the date ranges to mark as non-working days in the visible Gantt range. A day counts
 * when the WorkTimeSchedule gives it no effort. With no schedule, the fallback of 8.0 means no day
 * counts, and with ShowWeekEnd off none do. Results are cached per date. Consecutive such days
 * merge into one range, so a zero-effort Saturday and Sunday yield Saturday 00:00 to one tick
 * before Monday.
 */
using System;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Scheduling;
using MelleRa.GanttControls.HierarchicalModel;

namespace Elvedex.SYRELIN.GanttControl.Behaviors
{
	public class SyrelinRangeGenerator : IRangeGenerator
	{
		public bool ShowWeekEnd { get; set; } = true;
		private readonly WorkTimeSchedule _workTimeSchedule;

		private readonly Dictionary<DateTime, bool> _weekEndCache = new Dictionary<DateTime, bool>();

		public SyrelinRangeGenerator(WorkTimeSchedule workTimeSchedule)
		{
			_workTimeSchedule = workTimeSchedule;
		}

		private bool IsWeekEnd(DateTime day)
		{
			if (!ShowWeekEnd) return false;

			DateTime date = day.Date;
			if (_weekEndCache.TryGetValue(date, out bool value))
				return value;
			value = (_workTimeSchedule?.GetEffort(date) ?? 8.0) <= 0;
			_weekEndCache[date] = value;
			return value;
		}

		private DateTime GetEndWeekEnd(DateTime day, DateTime maxDay)
		{
			var result = day;
			// Returns the last non-working day of the run that lies before maxDay, or day itself
			// when day is a working day.
			for (var i = day; IsWeekEnd(i) && i < maxDay; i = i.AddDays(1.0))
				result = i;

			return result;
		}

		public IEnumerable<IDateRange> GetRanges(IDateRange visibleRange)
		{
			var current = visibleRange.Start.Date;
			while (current < visibleRange.End)
			{
				if (IsWeekEnd(current))
				{
					var start = current;
					var end = GetEndWeekEnd(current, visibleRange.End);
					// Continues from the last day of the run, and the increment below steps past
					// it.
					current = end.Date;
					yield return new DateRange(start, end.AddDays(1.0).Subtract(TimeSpan.FromTicks(1)));
				}
				current += TimeSpan.FromDays(1);
			}
			yield break;
		}
	}
}
