using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// The container of one task item in a FlexyGantt row. Its start and end come from the task
    /// through the FlexyGantt's time bindings, and it places itself on the row's canvas by them.
    /// </summary>
    public class TaskItemControl : ContentControl, IDisposable
    {
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(TaskItemControl),
                new PropertyMetadata(DateTime.MinValue, TimesChanged));

        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(TaskItemControl),
                new PropertyMetadata(DateTime.MinValue, TimesChanged));

        public static readonly DependencyProperty ViewStartTimeProperty =
            DependencyProperty.Register("ViewStartTime", typeof(DateTime), typeof(TaskItemControl),
                new PropertyMetadata(DateTime.MinValue, TimesChanged));

        public static readonly DependencyProperty ViewEndTimeProperty =
            DependencyProperty.Register("ViewEndTime", typeof(DateTime), typeof(TaskItemControl),
                new PropertyMetadata(DateTime.MinValue, TimesChanged));

        private readonly TasksListControl _tasksList;

        public TaskItemControl(TasksListControl tasksList)
        {
            _tasksList = tasksList;
            FlexyGantt gantt = tasksList.FlexyGantt;
            if (gantt != null)
            {
                SetTimeBinding(StartTimeProperty, gantt.TaskStartTimeBinding);
                SetTimeBinding(EndTimeProperty, gantt.TaskEndTimeBinding);
                if (gantt.GanttChart != null)
                {
                    SetBinding(ViewStartTimeProperty, new Binding("ComputedStartTime") { Source = gantt.GanttChart });
                    SetBinding(ViewEndTimeProperty, new Binding("ComputedEndTime") { Source = gantt.GanttChart });
                }
            }
        }

        /// <summary>
        /// The data item being shifted or resized, if any; the time filter keeps it while it is
        /// dragged out of the visible range.
        /// </summary>
        public static object CurrentShiftingOrResizingItem { get; internal set; }

        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        public DateTime ViewStartTime
        {
            get { return (DateTime)GetValue(ViewStartTimeProperty); }
            set { SetValue(ViewStartTimeProperty, value); }
        }

        public DateTime ViewEndTime
        {
            get { return (DateTime)GetValue(ViewEndTimeProperty); }
            set { SetValue(ViewEndTimeProperty, value); }
        }

        /// <summary>
        /// Raised after the item has been placed again on its row.
        /// </summary>
        public event EventHandler LocationRecomputed;

        public void Dispose()
        {
            BindingOperations.ClearAllBindings(this);
        }

        private void SetTimeBinding(DependencyProperty property, Binding taskBinding)
        {
            if (taskBinding == null)
                return;

            // The path of the FlexyGantt's binding is read from the item in DataContext.
            SetBinding(property, new Binding { Path = taskBinding.Path, Converter = taskBinding.Converter, Mode = BindingMode.OneWay });
        }

        private static void TimesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TaskItemControl)d).RecomputeLocation();
        }

        private void RecomputeLocation()
        {
            FlexyGantt gantt = _tasksList.FlexyGantt;
            if (gantt == null || gantt.GanttChart == null || EndTime < StartTime)
                return;

            double left = gantt.GanttChart.ConvertTimeToX(StartTime);
            Canvas.SetLeft(this, left);
            Width = Math.Max(0.0, gantt.GanttChart.ConvertTimeToX(EndTime) - left);

            var handler = LocationRecomputed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
