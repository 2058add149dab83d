/*
 * Draws a task's time span inside a Grid that sits in a TaskItemControl within a GanttChart: one
 * rounded rectangle per working period, plus one thinner full-length rectangle behind them. After
 * Loaded it keeps the DataContext as the task object and listens to the task item's
 * LocationRecomputed event. From then on, every size change, relocation or brush change runs
 * UpdateUI, which clears the children and rebuilds them from the task item's start and end times.
 * The work schedule is read by reflection from a named property on the task object, or else taken
 * from the chart. Horizontal positions are pixel offsets from the task start: a time span
 * converted to base scale units, multiplied by the chart's base unit width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Used to show the working hours on a gantt task bar.
    /// </summary>
    public class FGWorkingHoursBar : Grid
    {
        /// <summary>
        /// These ancestors are found on first use and cached. taskObject stays null until Loaded,
        /// which makes UpdateUI do nothing before then.
        /// </summary>
        private GanttChart ganttChart;
        private object taskObject;
        private TaskItemControl tic;

        public FGWorkingHoursBar()
        {
            this.UseAssignedResourcesSchedule = false;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // Size changes must redraw because the non-working bar's height is derived from
            // ActualHeight.
            this.SizeChanged += new SizeChangedEventHandler(WorkTimesBarContainer_SizeChanged);
            this.Loaded += new RoutedEventHandler(WorkTimesBarContainer_Loaded);
        }               

        /// <summary>
        /// Percentage of the control's height used by the non-working bar; AddNonWorkingBars clamps
        /// it to 10–50. It has no change callback, so a new value shows only on the next redraw.
        /// </summary>
        public static readonly DependencyProperty NonWorkingBarHeightProportionProperty =
            DependencyProperty.Register("NonWorkingBarHeightProportion", typeof(int), typeof(FGWorkingHoursBar), new PropertyMetadata(25));

        public static readonly DependencyProperty TaskBrushProperty =
            DependencyProperty.Register("TaskBrush", typeof(Brush), typeof(FGWorkingHoursBar), new PropertyMetadata(null, LookChangedCallback));

        public static readonly DependencyProperty TaskStrokeBrushProperty =
                    DependencyProperty.Register("TaskStrokeBrush", typeof(Brush), typeof(FGWorkingHoursBar), new PropertyMetadata(null, LookChangedCallback));

        public static readonly DependencyProperty NonWorkingTimeTaskBrushProperty =
            DependencyProperty.Register("NonWorkingTimeTaskBrush", typeof(Brush), typeof(FGWorkingHoursBar), new PropertyMetadata(null, LookChangedCallback));

        public static readonly DependencyProperty NonWorkingTimeTaskStrokeBrushProperty =
                    DependencyProperty.Register("NonWorkingTimeTaskStrokeBrush", typeof(Brush), typeof(FGWorkingHoursBar), new PropertyMetadata(null, LookChangedCallback));

        public bool UseAssignedResourcesSchedule { get; set; }
        
        /// <summary>
        /// Non working time bar height
        /// </summary>
        public int NonWorkingBarHeightProportion
        {
            get { return (int)GetValue(NonWorkingBarHeightProportionProperty); }
            set { SetValue(NonWorkingBarHeightProportionProperty, value); }
        }
        /// <summary>
        /// Task time bar background
        /// </summary>
        public Brush TaskBrush
        {
            get { return (Brush)GetValue(TaskBrushProperty); }
            set { SetValue(TaskBrushProperty, value); }
        }
        /// <summary>
        /// Task border brush
        /// </summary>
        public Brush TaskStrokeBrush
        {
            get { return (Brush)GetValue(TaskStrokeBrushProperty); }
            set { SetValue(TaskStrokeBrushProperty, value); }
        }
        /// <summary>
        /// Non working hours task background
        /// </summary>
        public Brush NonWorkingTimeTaskBrush
        {
            get { return (Brush)GetValue(NonWorkingTimeTaskBrushProperty); }
            set { SetValue(NonWorkingTimeTaskBrushProperty, value); }
        }
        /// <summary>
        /// Non working hours task border brush
        /// </summary>
        public Brush NonWorkingTimeTaskStrokeBrush
        {
            get { return (Brush)GetValue(NonWorkingTimeTaskStrokeBrushProperty); }
            set { SetValue(NonWorkingTimeTaskStrokeBrushProperty, value); }
        }
        /// <summary>
        /// Name of the working time schedule property
        /// </summary>
        public string SchedulePropertyName { get; set; }
        /// <summary>
        /// Gantt chart
        /// </summary>
        private GanttChart GanttChart
        {
            // Searches the visual ancestors once and caches the result; while no ancestor is
            // found, the search runs again on each access.
            get
            {
                if (ganttChart == null)
                {
                    ganttChart = this.FindAncestor<GanttChart>();
                }
                return ganttChart;
            }
        }
        /// <summary>
        /// Task item control
        /// </summary>
        private TaskItemControl TaskItemControl
        {
            get
            {
                if( tic == null)
                {
                    tic = this.FindAncestor<TaskItemControl>();
                }
                return tic;
            }
        }

        void WorkTimesBarContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking first means that a second load adds no second LocationRecomputed
            // subscription.
            this.Loaded -= new RoutedEventHandler(WorkTimesBarContainer_Loaded);
            // DataContext is read only here, so a later DataContext change is not picked up.
            taskObject = DataContext;
            if (this.TaskItemControl != null)
            {
                this.TaskItemControl.LocationRecomputed += new EventHandler(TaskItemControl_LocationRecomputed);
            }
            UpdateUI();
        }

        private void TaskItemControl_LocationRecomputed(object sender, EventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// All four brush properties share this callback, so changing any brush rebuilds the bars
        /// at once.
        /// </summary>
        private static void LookChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((sender as FGWorkingHoursBar)).UpdateUI();
        }

        void WorkTimesBarContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateUI();
        }

        /// <summary>
        /// Update the control
        /// </summary>
        void UpdateUI()
        {
            // Needs both the task object set on Loaded and the ancestor TaskItemControl; without
            // them the existing children are left untouched.
            if (this.taskObject != null && TaskItemControl != null)
            {
                // Every redraw starts from an empty Grid, so bars never pile up. The early return
                // below therefore leaves the control empty when the task is outside the visible
                // range.
                Children.Clear();
                var gc = this.GanttChart;
                {
                    DateTime start = TaskItemControl.StartTime;
                    DateTime end = TaskItemControl.EndTime;

                    // The task is skipped when it ends before the view starts or starts after the
                    // view ends.
                    if (end < TaskItemControl.ViewStartTime || start > TaskItemControl.ViewEndTime)
                    {
                        return;
                    }

                    WorkTimeSchedule schedule = GetSchedule();
                    // Working bars get corner radius 4 and a NaN height, which means automatic, so
                    // with Stretch they fill the Grid's height.
                    AddWorkingBars(start, end, this.TaskBrush, this.TaskStrokeBrush, 4, 4, Double.NaN, VerticalAlignment.Stretch, schedule);
                    AddNonWorkingBars(start, end, schedule);
                }
            }
        }

        /// <summary>
        /// If SchedulePropertyName names a public property of the task object, that property's
        /// value is returned as is. This is null when the value is null or is not a
        /// WorkTimeSchedule. The chart's schedule is used only when the name is empty or no such
        /// property exists.
        /// </summary>
        private WorkTimeSchedule GetSchedule()
        {
            if (this.taskObject != null && !string.IsNullOrEmpty(this.SchedulePropertyName))
            {
                PropertyInfo pi = taskObject.GetType().GetProperty(SchedulePropertyName);
                if (pi != null)
                {
                    return pi.GetValue(taskObject, null) as WorkTimeSchedule;
                }
            }

            return this.GanttChart.WorkTimeSchedule;
        }

        /// <summary>
        /// Time breaks are used in consecutive pairs starting at startIndex, and each pair becomes
        /// one bar. With breaks t0..t4 and startIsBreak true, the pairs are (t0,t1) and (t2,t3);
        /// with it false they are (t1,t2) and (t3,t4). Fewer than two breaks draws nothing.
        /// </summary>
        private void AddWorkingBars(DateTime startTime, DateTime endTime, Brush brush, Brush stroke, double radiusX, double radiusY, double height, VerticalAlignment vAlignment, WorkTimeSchedule schedule)
        {
            //find time breaks
            List<DateTime> timeBreaks = new List<DateTime>();
            bool startIsBreak = TimeComputingUtils.GetTimeBreaks(startTime, endTime, schedule, ref timeBreaks);
            if (timeBreaks.Count > 1)
            {
                int startIndex = 0;
                if (!startIsBreak)
                {
                    startIndex = 1;
                }

                Rectangle previousBar = null;
                for (int i = startIndex; i < timeBreaks.Count - 1; i += 2)
                {
                    // Left alignment makes the left margin act as an offset from the Grid's left
                    // edge.
                    Rectangle bar = new Rectangle()
                    {
                        Fill = brush,
                        Stroke = stroke,
                        RadiusX = radiusX,
                        RadiusY = radiusY,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Height = height,
                        VerticalAlignment = vAlignment
                    };

                    WorkTimeSchedule resourceSchedule = null;

                    // left and right are pixel offsets from the task start: the span from
                    // startTime to the break in base scale units, times the width of one unit.
                    double left = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(GanttChart.BaseTimeScaleType, startTime, timeBreaks[i], resourceSchedule) * GanttChart.BaseTimeUnitWidth;
                    double right = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(GanttChart.BaseTimeScaleType, startTime, timeBreaks[i + 1], resourceSchedule) * GanttChart.BaseTimeUnitWidth;
                    bool isInMerging = false;
                    // A span whose rounded left edge meets the previous bar's rounded right edge
                    // is folded into that bar. For example, a previous bar at 0 with width 40 and
                    // a new span 40.3–80 become one bar of width 80. previousBar is not replaced,
                    // so a run of touching spans keeps widening one rectangle.
                    if (previousBar != null)
                    {
                        var prevRight = previousBar.Margin.Left + previousBar.Width;

                        // round left and prevRight to handle "0%-break bug" from faulty calendar schedules
                        if (Math.Round(left, 0) == Math.Round(prevRight, 0))
                        {
                            previousBar.Width += right - left;
                            isInMerging = true;
                        }
                    }
                    if (!isInMerging)
                    {
                        bar.Margin = new Thickness(left, 0, 0, 0);
                        bar.Width = right - left;
                        previousBar = bar;
                        Children.Add(bar);
                        // The hook runs once per rectangle, right after it is positioned and
                        // added; a later merge can still widen that rectangle.
                        OnAfterWorkingHoursBarCreated(bar);
                    }
                }
            }
        }

        /// <summary>
        /// Called after a working hours bar has been completely created
        /// </summary>
        /// <param name="workingHoursRectangle"></param>
        protected virtual void OnAfterWorkingHoursBarCreated(Rectangle workingHoursRectangle)
        {
            // do nothing.
        }

        /// <summary>
        /// Draws one rectangle covering the whole task, from startTime to endTime with no margin,
        /// centered vertically.
        /// </summary>
        private void AddNonWorkingBars(DateTime startTime, DateTime endTime, WorkTimeSchedule schedule)
        {
            if (endTime < startTime)
            {
                return;
            }

            // Check non working hours
            int nonWorkHeightProportion = this.NonWorkingBarHeightProportion;
            // For example, the default 25 on a 40 px high control gives a 10 px bar; a value of 5
            // becomes 10, and 80 becomes 50.
            if (nonWorkHeightProportion < 10)
            {
                nonWorkHeightProportion = 10;
            }
            else if (nonWorkHeightProportion > 50)
            {
                nonWorkHeightProportion = 50;
            }
            Brush nonWorkingTimeTaskBrush = this.NonWorkingTimeTaskBrush;

            Rectangle bar = new Rectangle()
            {
                Height = this.ActualHeight * (nonWorkHeightProportion / 100.0),
                Fill = nonWorkingTimeTaskBrush,
                Stroke = this.NonWorkingTimeTaskStrokeBrush,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };

            WorkTimeSchedule resourceSchedule = null;

            bar.Width = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(GanttChart.BaseTimeScaleType, startTime, endTime, resourceSchedule) * GanttChart.BaseTimeUnitWidth;

            Children.Add(bar);
            // ZIndex -1 draws this bar under the working bars, which keep the default 0, even
            // though it is added after them.
            bar.SetValue(ZIndexProperty, -1);
        }
    }
}
