/*
 * Works out the visible date range of a Gantt chart from its anchor time, for use in bindings. The
 * end converter calls the start converter's static GetStartTime and then adds the full view width
 * in time units, so both converters share the same rounded start. Each converter wraps one
 * GanttChart and lazily finds the enclosing GanttBase, which chooses the scale that the start is
 * rounded to.
 */
using System;
using MelleRa.Windows.Controls.Gantt;
using System.Windows.Data;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    public class AnchorTimeToStartTimeConverter : IValueConverter
    {
        private GanttChart chart;
        private GanttBase gantt;

        /// <summary>
        /// The visual ancestors are searched until one is found; while none is found, the search
        /// repeats on every read.
        /// </summary>
        private GanttBase Gantt
        {
            get
            {
                if (gantt == null)
                {
                    gantt = chart.FindAncestor<GanttBase>();
                }
                return gantt;
            }
        }
        public AnchorTimeToStartTimeConverter(GanttChart chart)
        {
            this.chart = chart;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetStartTime(chart, this.Gantt);
        }

        /// <summary>
        /// When ResizeToFit is off, the anchor is the centre of the view, so half the view width in
        /// base units is subtracted from it. Example: ViewWidth 900 and BaseTimeUnitWidth 40 give
        /// 11.25 units, which is ceiled to 12 unless a header drag is in progress.
        /// </summary>
        public static DateTime GetStartTime(GanttChart chart, GanttBase gantt)
        {
			DateTime value;
			TimeScaleType tst = chart.BaseTimeScaleType;
			TimeScaleType rndTime;
			if (chart.ResizeToFit)
            {
                value = chart.AnchorTime;
			}
			else
			{
				DateTime time = chart.AnchorTime;
				// while dragging the header the unit count is not rounded up, to keep precision

				double unitcount = 0;
				if (TimeSpanHeaderMouseTracker.IsDraggingGlobal)
				{
					unitcount = chart.ViewWidth / 2 / chart.BaseTimeUnitWidth;					
				}
				else
					unitcount = Math.Ceiling(chart.ViewWidth / 2 / chart.BaseTimeUnitWidth);

				value = time - TimeComputingUtils.ConvertTimeUnitsToTimeSpan(tst, unitcount);
			}
			
			// Without an enclosing GanttBase, the chart's own base scale decides the rounding.
			if (gantt == null)
			{
				rndTime = tst;
			}
			else
			{
				rndTime = gantt.GetBTSTToRenderAgainst();
			}
			value = RoundAnchorTime(value, rndTime);
			return value;
        }

		/// <summary>
		/// Truncates toward the past according to where the scale falls in the enum order. Scales
		/// above Hours drop the time of day, scales above Minutes keep only the hour, and Minutes
		/// drops the seconds. Scales ordered below Minutes return the time unchanged, and Kind is
		/// kept in every case.
		/// </summary>
		public static DateTime RoundAnchorTime(DateTime time, TimeScaleType baseTimeScaleType)
		{
			if (baseTimeScaleType > TimeScaleType.Hours)
			{
				time = time.Date;
			}
			else if (baseTimeScaleType > TimeScaleType.Minutes)
			{
				time = new DateTime(time.Year, time.Month, time.Day, time.Hour, 0, 0, time.Kind);
			}
			else if (baseTimeScaleType == TimeScaleType.Minutes)
			{
				time = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, 0, time.Kind);
			}
			return time;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Not Implemented");
        }
    }

    public class AnchorTimeToEndTimeConverter : IValueConverter
    {
        private GanttChart chart;
        private GanttBase gantt;

        private GanttBase Gantt
        {
            get
            {
                if (gantt == null)
                {
                    gantt = chart.FindAncestor<GanttBase>();
                }
                return gantt;
            }
        }
        public AnchorTimeToEndTimeConverter(GanttChart chart)
        {
            this.chart = chart;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return GetEndTime(chart, this.Gantt);
        }

        /// <summary>
        /// Example: ViewWidth 900 and unit width 40 give 22.5, which is ceiled to 23 units added to
        /// the start. The sum is then ceiled to a minute, hour or day boundary by the chart's base
        /// scale, and every scale other than Minutes and Hours uses the day.
        /// </summary>
        public static DateTime GetEndTime(GanttChart chart, GanttBase gantt)
        {
			DateTime dt = AnchorTimeToStartTimeConverter.GetStartTime(chart, gantt);
			var tst = chart.BaseTimeScaleType;

			double n = Math.Ceiling(chart.ViewWidth / chart.BaseTimeUnitWidth);
			var val = dt + TimeComputingUtils.ConvertTimeUnitsToTimeSpan(tst, n);
			if (tst == TimeScaleType.Minutes)
			{
				val = TimeComputingUtils.CeilToNextMinute(val);
			}
			else if (tst == TimeScaleType.Hours)
			{
				val = TimeComputingUtils.CeilToNextHour(val);
			}
			else
			{
				val = TimeComputingUtils.CeilToNextDay(val);
			}
			return val;
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
