/*
 * Computes the pixel width of the completed part of a Gantt task bar from the bar, a work-time
 * schedule, a start time and an end time. If the start falls on a moment with no scheduled working
 * time, it is first moved to the next working time. Both ends are then mapped to x coordinates on
 * the bar.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace Elvedex.SYRELIN.Application.View.Converters
{
	public class CompletedWorkWidthConverter : IMultiValueConverter
	{
		#region Implementation of IMultiValueConverter

		public object Convert(
			object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// The values are expected in this order: task bar, schedule, start time, end time. Any
			// one that is unset or null gives a width of 0.
			if (values[0] == DependencyProperty.UnsetValue) { return 0.0; }
			if (values[0] == null) { return 0.0; }

			if (values[1] == DependencyProperty.UnsetValue) { return 0.0; }
			if (values[1] == null) { return 0.0; }

			if (values[2] == DependencyProperty.UnsetValue) { return 0.0; }
			if (values[2] == null) { return 0.0; }

			if (values[3] == DependencyProperty.UnsetValue) { return 0.0; }
			if (values[3] == null) { return 0.0; }

			var taskBar = values[0] as GanttTaskItemBar;
			var calendar = values[1] as WorkTimeSchedule;
			var startTime = values[2] as DateTime?;
			var endTime = values[3] as DateTime?;

			if (taskBar is null ||
				calendar is null ||
				startTime is null ||
				endTime is null) { return 0.0; }

			// A zero-length schedule entry at the start moment means non-working time, so the
			// start is converted to UTC kind and shifted forward.
			if (calendar.WorkTimeScheduleProvider(startTime.Value).Duration == TimeSpan.Zero)
			{
				var convertedTime =
					TimeComputingUtils.ToUtcKind(startTime.Value);

				startTime = calendar.ConvertToNextWorkingTime(convertedTime);
			}

			// A start at or after the end gives 0, so the width is never negative; for example, an
			// end at x 120 and a start at x 40 give 80.
			return startTime >= endTime ? 0.0 :
				taskBar.ConvertTimeToX((DateTime)endTime) -
				taskBar.ConvertTimeToX((DateTime)startTime);
		}

		public object[] ConvertBack(
			object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
