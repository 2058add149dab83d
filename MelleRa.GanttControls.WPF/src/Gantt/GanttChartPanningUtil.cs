/*
 * Turns horizontal drag distances into a rounded anchor time for the chart. Each delta is added to
 * an unrounded running time, which is then rounded to the base time scale, and AnchorTimeChanged
 * is raised only when that rounded value differs from the last one.
 */
using System;
using System.Windows;

using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt
{
    internal class GanttChartPanningUtil
    {
        /// <summary>
        /// Keeps the unrounded sum, so several small drags can add up to a whole unit instead of
        /// each being rounded away.
        /// </summary>
        private DateTime IntermediateAnchorTime { get; set; }

        public DateTime CurAnchorTime { get; set; }

        private TimeScaleType BaseTimeScaleType { get; set; }
        private Double BaseTimeUnitWidth { get; set; }

        public GanttChartPanningUtil(DateTime anchorTime, TimeScaleType baseScaleType, Double baseTimeUnitWidth)
        {
            this.IntermediateAnchorTime = anchorTime;
            this.CurAnchorTime = anchorTime;

            this.BaseTimeScaleType = baseScaleType;
            this.BaseTimeUnitWidth = baseTimeUnitWidth;

        }

        /// <summary>
        /// Dividing pixels by unit width gives time units: x = 30 with a width of 60 is half a
        /// unit.
        /// </summary>
        public void ApplyXChange(Double x)
        {
            TimeSpan span = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(
                BaseTimeScaleType,
                x / BaseTimeUnitWidth);

            IntermediateAnchorTime += span;
            
            DateTime newAnchorTime = AnchorTimeToStartTimeConverter.RoundAnchorTime(
                IntermediateAnchorTime, BaseTimeScaleType);

            // Comparing rounded values means moves inside one unit raise no event.
            if (newAnchorTime != CurAnchorTime)
            {
                CurAnchorTime = newAnchorTime;
                if (AnchorTimeChanged != null)
                {
                    AnchorTimeChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler AnchorTimeChanged;
    }
}
