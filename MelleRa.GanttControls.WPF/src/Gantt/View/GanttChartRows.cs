/*
 * Hosts Gantt chart rows as an ItemsControl whose time window and scale live in dependency
 * properties, so they can be bound or styled. StartTime, EndTime, BaseTimeScaleType and
 * BaseTimeUnitWidth all send changes through one static callback into an instance handler.
 * WorkTimeSchedule and RowHeight change without any callback. GC finds the GanttBase ancestor on
 * first use and caches it.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class GanttChartRows : ItemsControl
    {
        public GanttChartRows()
        {
        }

        /// <summary>
        /// Cache for the ancestor lookup; stays null until a GanttBase ancestor has been found.
        /// </summary>
        private GanttBase _gc = null;
        public GanttBase GC
        {
            get
            {
                // While no ancestor is found, for example before the control is in a tree, the
                // lookup repeats on every access. Once one is found it is kept, even if the
                // control later moves.
                if (_gc == null)
                {
                    _gc = Utils.Extensions.FindAncestor<GanttBase>(this);
                }
                return _gc;
            }
        }

        // Using a DependencyProperty as the backing store for StartTime.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(GanttChartRows), new PropertyMetadata(DateTime.UtcNow, ViewRangeChanged));

        /// <summary>
        /// The default DateTime.UtcNow is read once, when the property is registered. Every
        /// instance without a set value therefore shares that moment, not the time the instance was
        /// created.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return (DateTime)GetValue(StartTimeProperty);
            }

            set { SetValue(StartTimeProperty, value); }
        }


        // Using a DependencyProperty as the backing store for EndTime.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(GanttChartRows), new PropertyMetadata(DateTime.UtcNow, ViewRangeChanged));

        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }


        // Using a DependencyProperty as the backing store for BaseTimeScaleType.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BaseTimeScaleTypeProperty =
            DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType),
            typeof(GanttChartRows), new PropertyMetadata(TimeScaleType.Hours, ViewRangeChanged));

        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            // The setter is internal, so outside code cannot assign through this property, though
            // SetValue on the public BaseTimeScaleTypeProperty still works.
            internal set { SetValue(BaseTimeScaleTypeProperty, value); }
        }


        // Using a DependencyProperty as the backing store for BaseTimeUnitWidth.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(GanttChartRows), new PropertyMetadata(25d, ViewRangeChanged));

        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChartRows), new PropertyMetadata(null));

        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }


        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttChartRows), new PropertyMetadata(20d));

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        /// <summary>
        /// Shared by the four view-range properties: it casts the owner and forwards, so a change
        /// to any one of them leads to one OnViewRangeChanged call.
        /// </summary>
        private static void ViewRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttChartRows)d).OnViewRangeChanged();
        }

        private void OnViewRangeChanged()
        {
            // Window length: StartTime 08:00 and EndTime 17:00 on the same day give 9 hours, and
            // the span is negative when EndTime is earlier.
            var span = EndTime - StartTime;
        }
    }
}
