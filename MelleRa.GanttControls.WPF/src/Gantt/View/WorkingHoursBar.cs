/*
 * Draws a task bar as rectangles that follow a work-time schedule: rounded segments for working
 * periods, a thinner bar behind them across the whole span, and a centered progress strip up to
 * the activity's progress end. Its data context is expected to be a GanttTaskItemBar; converters
 * bound to that context position and size the grid from the activity's start and end, and
 * Visibility follows IsRegularTask. On first load it makes the task bar's own rectangles
 * transparent, then rebuilds its children on every size change and whenever one of the brush
 * properties changes. UpdateUI skips activities that have child activities.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Shapes;
using System.Windows.Data;

using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.View
{
    public class WorkingHoursBar : Grid
    {
        public WorkingHoursBar()
        {
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.SizeChanged += new SizeChangedEventHandler(WorkTimesBarContainer_SizeChanged);
            this.Loaded += new RoutedEventHandler(WorkTimesBarContainer_Loaded);

            // This margin is only a starting value; the binding below replaces it with the
            // converter result.
            this.Margin = new Thickness(0, 2, 0, 2);
            // A path-less binding hands the whole DataContext to the converter, which turns the
            // activity's start into an x offset.
            Binding converterBinding = new Binding();
            converterBinding.Converter = new MarginConverter();
            this.SetBinding(FrameworkElement.MarginProperty, converterBinding);

            converterBinding = new Binding();
            converterBinding.Converter = new WidthConverter();
            this.SetBinding(FrameworkElement.WidthProperty, converterBinding);

            // Non-regular tasks collapse the bar; both converters also return zero for them.
            converterBinding = new Binding("IsRegularTask");
            converterBinding.Converter = new BoolToVisibilityConverter();
            this.SetBinding(UIElement.VisibilityProperty, converterBinding);
        }

        /// <summary>
        /// Height of the background bar as a percentage of ActualHeight; UpdateUI clamps it to
        /// 10–50, default 25.
        /// </summary>
        public static readonly DependencyProperty NonWorkingBarHeightProportionProperty
            = DependencyProperty.Register("NonWorkingBarHeightProportion",
                                   typeof(int),
                                   typeof(WorkingHoursBar),
                                   new PropertyMetadata(25));
        public int NonWorkingBarHeightProportion
        {
            get
            {
                return (int)GetValue(NonWorkingBarHeightProportionProperty);
            }
            set
            {
                SetValue(NonWorkingBarHeightProportionProperty, value);
            }
        }

        /// <summary>
        /// Height of the progress strip, clamped to 10–50 with default 35: at an ActualHeight of 20
        /// the default gives a 7-pixel strip, and a value of 80 is treated as 50, giving 10.
        /// </summary>
        public static readonly DependencyProperty ProgressBarHeightProportionProperty
            = DependencyProperty.Register("ProgressBarHeightProportion",
                                   typeof(int),
                                   typeof(WorkingHoursBar),
                                   new PropertyMetadata(35));
        public int ProgressBarHeightProportion
        {
            get
            {
                return (int)GetValue(ProgressBarHeightProportionProperty);
            }
            set
            {
                SetValue(ProgressBarHeightProportionProperty, value);
            }
        }

        /// <summary>
        /// Fill for the working segments and the background bar; a change to this or either other
        /// brush rebuilds the children.
        /// </summary>
        public static readonly DependencyProperty TaskBrushProperty =
        DependencyProperty.Register("TaskBrush", typeof(Brush), typeof(WorkingHoursBar),
            new PropertyMetadata(null, LookChangedCallback));
        public Brush TaskBrush
        {
            get
            {
                return (Brush)GetValue(TaskBrushProperty);
            }
            set
            {
                SetValue(TaskBrushProperty, value);
            }
        }

        public static readonly DependencyProperty TaskStrokeBrushProperty =
        DependencyProperty.Register("TaskStrokeBrush", typeof(Brush), typeof(WorkingHoursBar),
            new PropertyMetadata(null, LookChangedCallback));
        public Brush TaskStrokeBrush
        {
            get
            {
                return (Brush)GetValue(TaskStrokeBrushProperty);
            }
            set
            {
                SetValue(TaskStrokeBrushProperty, value);
            }
        }

        public static readonly DependencyProperty ProgressBarBrushProperty =
        DependencyProperty.Register("ProgressBarBrush", typeof(Brush), typeof(WorkingHoursBar),
            new PropertyMetadata(null, LookChangedCallback));
        public Brush ProgressBarBrush
        {
            get
            {
                return (Brush)GetValue(ProgressBarBrushProperty);
            }
            set
            {
                SetValue(ProgressBarBrushProperty, value);
            }
        }

        /// <summary>
        /// Looked up through FindAncestor on first use and cached once non-null; while none is
        /// found the lookup repeats on every read.
        /// </summary>
        private GanttChart ganttChart;
        private GanttChart GanttChart
        {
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
        /// Both are filled in by the Loaded handler; until then UpdateUI does nothing because
        /// activity is null.
        /// </summary>
        private IActivity activity;
        private GanttTaskItemBar taskBar;

        private void WorkTimesBarContainer_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once: the handler detaches itself, so later reloads keep the first data
            // context.
            this.Loaded -= new RoutedEventHandler(WorkTimesBarContainer_Loaded);

            taskBar = this.DataContext as GanttTaskItemBar;
            if (taskBar == null) { return; }

            // Making the task bar's own rectangles transparent leaves only the rectangles drawn
            // here visible.
            if (taskBar.BarRectangle != null)
            {
                taskBar.BarRectangle.Fill = new SolidColorBrush(Colors.Transparent);
                taskBar.BarRectangle.Stroke = new SolidColorBrush(Colors.Transparent);
            }
            if (taskBar.ProgressRect != null)
            {
                taskBar.ProgressRect.Fill = new SolidColorBrush(Colors.Transparent);
                taskBar.ProgressRect.Stroke = new SolidColorBrush(Colors.Transparent);
            }
            // The task bar's own DataContext must be an IActivityView here.
            activity = (taskBar.DataContext as IActivityView).Activity;
            UpdateUI();
        }

        private static void LookChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as WorkingHoursBar).UpdateUI();
        }

        private void WorkTimesBarContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateUI();
        }

        private void UpdateUI()
        {
            // Needs a loaded activity and a positive Width; an unset Width is NaN and fails the
            // test.
            if (activity != null && this.Width > 0)
            {
                // Returns before Clear, so anything drawn earlier stays in place.
                if (activity.ChildActivities.Count > 0)
                {
                    return;
                }
                // Children are rebuilt from scratch; the range check that follows leaves the grid
                // empty for bars outside ViewStartTime–ViewEndTime.
                this.Children.Clear();

                GanttChart tt = this.GanttChart;
                DateTime startTime = taskBar.StartTime;
                DateTime endTime = taskBar.EndTime;
                DateTime progressEndTime = activity.ProgressEndTime;
                if (endTime < taskBar.ViewStartTime || startTime > taskBar.ViewEndTime) { return; }
                WorkTimeSchedule workTimeSchedule = GetSchedule();

                // Order matters: working segments, then the background bar, then progress, because
                // AddWorkingBars merges into whichever rectangle was added last.
                AddWorkingBars(startTime, endTime, TaskBrush, TaskStrokeBrush, 4, 4, double.NaN, VerticalAlignment.Stretch, workTimeSchedule);
                AddNonWorkingBars(startTime, endTime, workTimeSchedule);
                int height = this.ProgressBarHeightProportion;
                if (height < 10)
                {
                    height = 10;
                }
                if (height > 50)
                {
                    height = 50;
                }
                // Progress reuses the segment logic from the bar's start to ProgressEndTime, with
                // no stroke and no corner radius.
                AddWorkingBars(startTime, progressEndTime, ProgressBarBrush, null, 0, 0, this.ActualHeight * (height / 100.0), VerticalAlignment.Center, workTimeSchedule);
            }
        }

        /// <summary>
        /// Passes the chart's WorkTimeSchedule to the activity as the default and uses whatever
        /// schedule it returns.
        /// </summary>
        private WorkTimeSchedule GetSchedule()
        {
            if (activity != null)
            {
                return activity.GetScheduleToPlotWith(this.GanttChart.WorkTimeSchedule);
            }

            return null;
        }
 
        /// <summary>
        /// Splits start–end into schedule breaks and draws one rectangle per pair of entries (j,
        /// j+1), stepping by two; fewer than two entries draw nothing.
        /// </summary>
        private void AddWorkingBars(DateTime startTime, DateTime endTime, Brush brush, Brush stroke, double radiusX, double radiusY, double height, VerticalAlignment vAlignment, WorkTimeSchedule schedule)
        {
            List<DateTime> tList = new List<DateTime>();
            bool isNonShiftSchedule = TimeComputingUtils.GetTimeBreaks(startTime, endTime, schedule, ref tList);
            if (tList.Count > 1)
            {
                int j = 0;
                // When GetTimeBreaks returns false, pairing starts at the second entry, so the
                // first entry does not open a segment.
                if (!isNonShiftSchedule)
                {
                    j = 1;
                }
                for (; j < tList.Count - 1; j = j + 2)
                {
                    Rectangle tempBar = new Rectangle()
                    {
                        Fill = brush,
                        Stroke = stroke,
                        RadiusX = radiusX,
                        RadiusY = radiusY,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Height = height,
                        VerticalAlignment = vAlignment
                    };

                    // Both edges are measured from startTime, the bar's left edge, in base-scale
                    // units times the unit width: with a unit width of 20, breaks 2 and 5 units in
                    // give left 40 and right 100, a 60-pixel segment.
                    double left = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(taskBar.BaseTimeScaleType, startTime, tList[j], schedule) * this.GanttChart.BaseTimeUnitWidth;
                    double right = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(taskBar.BaseTimeScaleType, startTime, tList[j + 1], schedule) * this.GanttChart.BaseTimeUnitWidth;

                    // A segment whose left edge rounds to the same whole pixel as the last
                    // rectangle's right edge widens that rectangle instead: a bar at 0 with width
                    // 40 and a new segment from 40.3 to 100 become one bar 99.7 wide.
                    bool merge = false;
                    if (this.Children.Count > 0)
                    {
                        // Every child added by this class is a Rectangle, so the cast finds one.
                        Rectangle lastBar = this.Children[this.Children.Count - 1] as Rectangle;
                        double lastRight = lastBar.Margin.Left + lastBar.Width;
                        if (Math.Round(left, 0) == Math.Round(lastRight, 0))
                        {
                            lastBar.Width = lastBar.Width + (right - left);
                            merge = true;
                        }
                    }
                    if (!merge)
                    {
                        tempBar.Margin = new Thickness(left, 0, 0, 0);
                        tempBar.Width = right - left;
                        this.Children.Add(tempBar);
                    }
                }
            }
        }

        private void AddNonWorkingBars(DateTime startTime, DateTime endTime, WorkTimeSchedule schedule)
        {
            // Same 10–50 percent clamp as the progress strip.
            int height = this.NonWorkingBarHeightProportion;
            if (height < 10)
            {
                height = 10;
            }
            if (height > 50)
            {
                height = 50;
            }

            var brush = this.TaskBrush;

            // One rectangle over the whole span with no left margin, vertically centered and using
            // the task brushes.
            Rectangle nonWorkingtempBar = new Rectangle()
            {
                Height = this.ActualHeight * (height / 100.0),
                Fill = brush,
                Stroke = this.TaskStrokeBrush,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };

            // Uses the same unit conversion as the working segments, so its width runs from
            // startTime to endTime on the same scale.
            double nonWorkingWidth = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(taskBar.BaseTimeScaleType, startTime, endTime, schedule) * this.GanttChart.BaseTimeUnitWidth;
            nonWorkingtempBar.Width = nonWorkingWidth;

            this.Children.Add(nonWorkingtempBar);
            // A z-index of -1 puts it behind the working segments, which keep the default 0, so it
            // shows only in the gaps between them.
            Panel.SetZIndex(nonWorkingtempBar, -1);
        }

        private class MarginConverter : IValueConverter
        {
            /// <summary>
            /// Places the grid at the x position of the activity's start with 2-pixel top and
            /// bottom margins; a null context or a non-regular task gives zero margins.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null) { return new Thickness(0); }
                DateTime start = DateTime.MinValue;
                GanttTaskItemBar ttb = value as GanttTaskItemBar;
                start = ttb.ActivityView.Activity.StartTime;
                var new_left = ttb.ConvertTimeToX(start);

                if (ttb.IsRegularTask == false)
                {
                    return new Thickness(0);
                }
                else
                {
                    return new Thickness(new_left, 2, 0, 2);
                }

            }

            /// <summary>
            /// Only the source-to-target direction is used; converting back is not supported.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
        private class WidthConverter : IValueConverter
        {
            /// <summary>
            /// Width is the x distance between the activity's end and start as computed by the task
            /// bar, so a task from x 50 to x 170 gives 120; a null context or a non-regular task
            /// gives 0.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value == null) { return 0; }
                var ttb = value as GanttTaskItemBar;
                DateTime start = DateTime.MinValue;
                DateTime end = DateTime.MinValue;
                if (ttb.IsRegularTask)
                {
                    start = ttb.ActivityView.Activity.StartTime;
                    end = ttb.ActivityView.Activity.EndTime;
                    var right = ttb.ConvertTimeToX(end);
                    var left = ttb.ConvertTimeToX(start);
                    return right - left;
                }
                else
                {
                    return 0;
                }

            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
