using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Automation.Provider;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The one control that combines all the timeline details required to set up a gantt chart.
    /// This control usually gets instantiated by the GanttBase control. Although the ganttchart itself
    /// can be used as an isolated control if required.
    /// </summary>
    public class GanttChart : ItemsControl
    {
        /// <summary>
        /// Maximum time scale headers count
        /// </summary>
        public const int MaximumTimeScaleHeadersCount = 2;
     
        private GanttChartPanningUtil panningUtil;

        Popup _resizeInfoPopup;
        Popup _progressResizePopup;
        Popup _movingInfoPopup;
        Popup _connectingInfoPopup;

        private bool _isGridVisible = true;

        /// <summary>
        /// Creates a new chart instance.
        /// </summary>
        public GanttChart()
        {
            this.DefaultStyleKey = typeof(GanttChart);
            // Self lets template bindings reach the chart itself as a source.
            Self = this;
            ShowAssignedResourcesText = true;
            // This is the default hover brush. A style or a later assignment can replace it.
            TimeUnitHighlightFill = new SolidColorBrush(Color.FromArgb(255, 186, 221, 233));

            // ComputedStartTime and ComputedEndTime are not stored directly. They are bound to the
            // ViewSpanChanged flag on this same control, and the converters work out the times
            // from the chart's current anchor time and layout whenever that flag flips.
            Binding b = new Binding("ViewSpanChanged");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new AnchorTimeToStartTimeConverter(this);
            this.SetBinding(ComputedStartTimeProperty, b);

            b = new Binding("ViewSpanChanged");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new AnchorTimeToEndTimeConverter(this);
            this.SetBinding(ComputedEndTimeProperty, b);

            this.Loaded += new RoutedEventHandler(GanttChartView_Loaded);
        }

        public bool IsGridVisible
        {
            get
            {
                return _isGridVisible;
            }
            set
            {
                // The scroll viewers are updated only on a real change. Loaded also applies the
                // current value, for viewers that are found later.
                if (_isGridVisible != value)
                {
                    _isGridVisible = value;
                    SetBehaviorForGridVisibility();
                }
            }
        }

        private void SetBehaviorForGridVisibility()
        {
            SetScrollViewerBehaviorForGridVisibility(VerticalScrollViewerElementUnVirtualized);
            SetScrollViewerBehaviorForGridVisibility(VerticalScrollViewerElementVirtualized);
        }


        private void SetScrollViewerBehaviorForGridVisibility(ScrollViewer verticalScrollViewerElement)
        {
            if (verticalScrollViewerElement != null)
            {
                // When the grid is hidden, its vertical scrollbar is hidden too. A transparent
                // brush, unlike a null background, makes the empty area respond to the mouse.
                verticalScrollViewerElement.VerticalScrollBarVisibility = IsGridVisible ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden;
                if (IsGridVisible)
                {
                    verticalScrollViewerElement.Background = null;
                }
                else
                {
                    verticalScrollViewerElement.Background = new SolidColorBrush(Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// DependencyProperty for <see cref="TimeUnitHighlightFill"/> property.
        /// </summary>
        public static readonly DependencyProperty TimeUnitHighlightFillProperty = DependencyProperty.Register("TimeUnitHighlightFill", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// The brush used for highliting "time units" in the chart as the mouse hover's over various areas of the chart.
        /// </summary>
        public Brush TimeUnitHighlightFill
        {
            get { return (Brush)GetValue(TimeUnitHighlightFillProperty); }
            set { SetValue(TimeUnitHighlightFillProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="TaskItemBarFill"/> property.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarFillProperty = DependencyProperty.Register("TaskItemBarFill", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// The brush used for filling a task item's bar
        /// </summary>
        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="SummaryItemBarFill"/> property.
        /// </summary>
        public static readonly DependencyProperty SummaryItemBarFillProperty = DependencyProperty.Register("SummaryItemBarFill", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// The brush used for filling a summary item's bar
        /// </summary>
        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="TaskItemBarStroke"/> property.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarStrokeProperty = DependencyProperty.Register("TaskItemBarStroke", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// The brush used for drawing the stroke of a task item bar
        /// </summary>
        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="SummaryItemBarStroke"/> property.
        /// </summary>
        public static readonly DependencyProperty SummaryItemBarStrokeProperty = DependencyProperty.Register("SummaryItemBarStroke", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// The brush used for drawing the stroke of a summary item bar.
        /// </summary>
        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="DependencyLineBarStroke"/> property.
        /// </summary>
        public static readonly DependencyProperty DependencyLineBarStrokeProperty = DependencyProperty.Register("DependencyLineBarStroke", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// The brush used for drawing dependency lines.
        /// </summary>
        public Brush DependencyLineBarStroke
        {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="TaskItemProgressFill"/> property.
        /// </summary>
        public static readonly DependencyProperty TaskItemProgressFillProperty = DependencyProperty.Register("TaskItemProgressFill", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// The brush used for drawing the progress part of a task item's bar.
        /// </summary>
        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }

       

        /// <summary>
        /// DependencyProperty for <see cref="NonWorkingTimeBackground"/> property.
        /// </summary>
        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty = DependencyProperty.Register("NonWorkingTimeBackground", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// The brush used for filling the time range that is set as "non working" in the chart.
        /// </summary>
        public Brush NonWorkingTimeBackground
        {
            get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
            set { SetValue(NonWorkingTimeBackgroundProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="WorkingTimeBackground"/> property.
        /// </summary>
        public static readonly DependencyProperty WorkingTimeBackgroundProperty = DependencyProperty.Register("WorkingTimeBackground", typeof(Brush), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// The brush used for drawing the time range that is set as "working" in the chart.
        /// </summary>
        public Brush WorkingTimeBackground
        {
            get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
            set { SetValue(WorkingTimeBackgroundProperty, value); }
        }

        /// <summary>
        /// A bool property to indicate if assigned resource texts are to be shown in the chart at the end of the right of the bar.
        /// </summary>
        public bool ShowAssignedResourcesText { get; set; }

        /// <summary>
        /// DependencyProperty for <see cref="DependencyViews"/> property.
        /// </summary>
        public static readonly DependencyProperty DependencyViewsProperty = DependencyProperty.Register("DependencyViews", typeof(ObservableCollection<IDependencyView>), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// A collection of dependency views that can be used by the chart's dependency line renderer.
        /// </summary>
        public ObservableCollection<IDependencyView> DependencyViews
        {
            get { return (ObservableCollection<IDependencyView>)GetValue(DependencyViewsProperty); }
            set { SetValue(DependencyViewsProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="IsReadOnly"/> property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));

        /// <summary>
        /// A bool value which indicates if the chart can be interacted with by the user.
        /// When IsReadOnly is "True", the user cannot move/resize task bars, move the time line etc.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="IsEffortReadOnly"/> property.
        /// </summary>
        public static readonly DependencyProperty IsEffortReadOnlyProperty =
           DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));

        /// <summary>
        /// A bool value to indicate if the duration of the task bars can be altered by the user at runtime.
        /// When this is "True", the user cannot alter the duration.
        /// </summary>
        public bool IsEffortReadOnly
        {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="IsProgressPercentReadOnly"/> property.
        /// </summary>
        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
           DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));

        /// <summary>
        /// A bool value to indicate if the progress percent of task bars can be altered by the user by interacting with the chart.
        /// </summary>
        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="IsStartTimesReadOnly"/> property.
        /// </summary>
        public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
           DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));

        /// <summary>
        /// A bool value which indicates if the start time and consequently also the end time of a task bar can be altered by the user by interacting with the chart.
        /// </summary>
        public bool IsStartTimesReadOnly
        {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="IsDepLinesReadOnly"/> property.
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
           DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));

        /// <summary>
        /// A bool flag that indicates if dependency links can be added or deleted by the user by interacting with the chart.
        /// </summary>
        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="SpecialLineInfos"/> property.
        /// </summary>
        public static readonly DependencyProperty SpecialLineInfosProperty = DependencyProperty.Register("SpecialLineInfos", typeof(ObservableCollection<SpecialLineInfo>), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// A collection of SpecialLineInfo items that indicate the special lines that have to be rendered at specific datetime values.
        /// </summary>
        public ObservableCollection<SpecialLineInfo> SpecialLineInfos
        {
            get { return (ObservableCollection<SpecialLineInfo>)GetValue(SpecialLineInfosProperty); }
            set { SetValue(SpecialLineInfosProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="TimeScaleHeaders"/> property.
        /// </summary>
        public static readonly DependencyProperty TimeScaleHeadersProperty =
            DependencyProperty.Register("TimeScaleHeaders", typeof(TimeScaleHeaderDefinitions), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// A collection of TimeScaleHeaderDefinition instances that indicate how the time scaling of the chart gets renderd in header tracks below the chart.
        /// </summary>
        public TimeScaleHeaderDefinitions TimeScaleHeaders
        {
            get { return (TimeScaleHeaderDefinitions)GetValue(TimeScaleHeadersProperty); }
            set { SetValue(TimeScaleHeadersProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="ComputedStartTime"/> property.
        /// </summary>
        public static readonly DependencyProperty ComputedStartTimeProperty = DependencyProperty.Register("ComputedStartTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(new DateTime((DateTime.Today - TimeSpan.FromDays(30)).Ticks, DateTimeKind.Utc)));
        /// <summary>
        /// The start time of the displayed chart region. This is a readonly property. To set the start time use the SetStartTime method.
        /// </summary>
        public DateTime ComputedStartTime
        {
            get { return (DateTime)GetValue(ComputedStartTimeProperty); }
            private set { SetValue(ComputedStartTimeProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="ComputedEndTime"/> property.
        /// </summary>
        public static readonly DependencyProperty ComputedEndTimeProperty = DependencyProperty.Register("ComputedEndTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(new DateTime((DateTime.Today + TimeSpan.FromDays(30)).Ticks, DateTimeKind.Utc)));
        /// <summary>
        /// The end time of the displayed chart region. This is a readonly property. To set the end time use the TrySetEndTime method.
        /// </summary>
        public DateTime ComputedEndTime
        {
            get { return (DateTime)GetValue(ComputedEndTimeProperty); }
            private set { SetValue(ComputedEndTimeProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="VisualStartTime"/> property.
        /// </summary>
        public static readonly DependencyProperty VisualStartTimeProperty = DependencyProperty.Register("VisualStartTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(new DateTime((DateTime.Today - TimeSpan.FromDays(30)).Ticks, DateTimeKind.Utc)));

        /// <summary>
        /// The start time of the left most region of the chart.
        /// </summary>
        public DateTime VisualStartTime
        {
            get { return (DateTime)GetValue(VisualStartTimeProperty); }
            private set { SetValue(VisualStartTimeProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="VisualEndTime"/> property.
        /// </summary>
        public static readonly DependencyProperty VisualEndTimeProperty = DependencyProperty.Register("VisualEndTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(new DateTime((DateTime.Today + TimeSpan.FromDays(30)).Ticks, DateTimeKind.Utc)));

        /// <summary>
        /// The end time of the right most region of the chart.
        /// </summary>
        public DateTime VisualEndTime
        {
            get { return (DateTime)GetValue(VisualEndTimeProperty); }
            private set { SetValue(VisualEndTimeProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="BaseTimeUnitWidth"/> property.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(GanttChart), new PropertyMetadata((double)25, new PropertyChangedCallback(ViewSpanChangedAffected)));

        /// <summary>
        /// the width reserved for the lowest time scale (one triple from the Time Scale property) unit.
        /// </summary>
        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="BaseTimeScaleType"/> property.
        /// </summary>
        public static readonly DependencyProperty BaseTimeScaleTypeProperty =
            DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(GanttChart), new PropertyMetadata(TimeScaleType.Hours, new PropertyChangedCallback(ViewSpanChangedAffected)));

        /// <summary>
        /// A TimeScale enum type  which indicates the lowest scale that the chart can render. (usually Hours or Days)
        /// </summary>
        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="BottomTwoHeaders"/> property.
        /// </summary>
        public static readonly DependencyProperty BottomTwoHeadersProperty =
           DependencyProperty.Register("BottomTwoHeaders", typeof(TimeScaleHeaderDefinitions), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// A collection of <see cref="TimeScaleHeaderDefinition">TimeScaleHeaderDefinition</see> items which indicate the stacked timescale headers that have to be displayed at the top of the chart.
        /// </summary>
        public TimeScaleHeaderDefinitions BottomTwoHeaders
        {
            get { return (TimeScaleHeaderDefinitions)GetValue(BottomTwoHeadersProperty); }
            set { SetValue(BottomTwoHeadersProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="CustomChartBackgroundRanges"/> property.
        /// </summary>
        public static readonly DependencyProperty CustomChartBackgroundRangesProperty =
          DependencyProperty.Register("CustomChartBackgroundRanges", typeof(CustomRangesInfos), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// A collection of Timespan items that will be rendered as shaded areas in the background of the gantt rows. Examples: weekly holidays, holiday season periods etc.
        /// </summary>
        public CustomRangesInfos CustomChartBackgroundRanges
        {
            get { return (CustomRangesInfos)GetValue(CustomChartBackgroundRangesProperty); }
            set { SetValue(CustomChartBackgroundRangesProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="RowHeight"/> property.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty = DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttChart), new PropertyMetadata((double)20));

        /// <summary>
        /// Height (in device independent pixels) for each row in the chart
        /// </summary>
        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

       
      

        /// <summary>
        /// DependencyProperty for <see cref="ResizeToFit"/> property.
        /// </summary>
        public static readonly DependencyProperty ResizeToFitProperty =
            DependencyProperty.Register("ResizeToFit", typeof(bool), typeof(GanttChart), new PropertyMetadata(false, new PropertyChangedCallback(ResizeToFitChanged)));

        /// <summary>
        /// A boolean flag which indicates if the chart has to try to resize the timline to fit the available width. When ResizeToFit is True, BaseTimeUnitWidth and ViewWidth are ignored.
        /// </summary>
        public bool ResizeToFit
        {
            get { return (bool)GetValue(ResizeToFitProperty); }
            set { SetValue(ResizeToFitProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="UseChartVirtualization"/> property.
        /// </summary>
        public static readonly DependencyProperty UseChartVirtualizationProperty =
            DependencyProperty.Register("UseChartVirtualization", typeof(bool), typeof(GanttChart), new PropertyMetadata(false));

        /// <summary>
        /// If true, chart virtualization support is used. Included only for the sake of completeness. Does not yield much advantages when the grid itself isn't virtualized.
        /// </summary>
        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        static void ResizeToFitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GanttChart).OnResizeToFitChanged(true);
            // The scrollbar mode and fitted width are updated first, and then the span is
            // recomputed from them.
            ViewSpanChangedAffected(d, e);
        }

        void OnResizeToFitChanged(bool clearValue)
        {
            // Before the template is applied there is no scroll viewer. OnApplyTemplate calls this
            // method again afterwards.
            if (ScrollViewerElement == null)
                return;

            if (ResizeToFit == true)
            {
                // In fit mode the timeline always matches the control width, so horizontal
                // scrolling is turned off.
                ScrollViewerElement.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

                UpdateViewWidth();
            }
            else
            {

                ScrollViewerElement.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                // When fit mode is turned off, the local ViewWidth is cleared, so the width goes
                // back to its default or to any style or binding value, and no longer stays at the
                // fitted width.
                if (clearValue)
                    this.ClearValue(ViewWidthProperty);
            }
        }

        /// <summary>
        /// DependencyProperty for <see cref="AnchorTime"/> property.
        /// </summary>
        public static readonly DependencyProperty AnchorTimeProperty = DependencyProperty.Register("AnchorTime", typeof(DateTime), typeof(GanttChart), new PropertyMetadata(DateTime.UtcNow.Date, new PropertyChangedCallback(AnchorTimeChangedHandler)));

        /// <summary>
        /// The reference time that is significant when Resize to fit is True. Moves the timeline left right while the one span of time remains fixed. Changing AnchorTime only moves the timeline.
        /// Changing StartTime adjusts the zoom level and possibly also resizes the timeline to fill the available space.
        /// </summary>
        public DateTime AnchorTime
        {
            get { return (DateTime)GetValue(AnchorTimeProperty); }
            set { SetValue(AnchorTimeProperty, value); }
        }

        static void AnchorTimeChangedHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The span is recomputed before listeners are told, so handlers already see the new
            // computed times.
            ViewSpanChangedAffected(d, e);
            ((GanttChart)d).OnAnchorTimeChanged();
        }

        static void ViewSpanChangedAffected(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttChart chart = (GanttChart)d;

            // The width range is only checked when ViewWidth changes with ResizeToFit off. With
            // ResizeToFit on, the width comes from ActualWidth and is not checked here.
            if (e.Property == ViewWidthProperty && !chart.ResizeToFit)
            {
                bool outOfRange = false;

                // Widths below 300 are allowed only while an ancestor GanttBase is printing, and
                // even then the width must be at least 10. Outside printing, anything below 300 or
                // above 12000 throws.
                if ((double)e.NewValue < 300)
                {
                    var gb = chart.FindAncestor<GanttBase>();
                    if (gb != null && gb.IsPrinting)
                    {
                        if ((double)e.NewValue < 10)
                            throw new Exception("GanttChart.ViewWidth cannot be < 10 while printing.");
                    }
                    else
                    {
                        outOfRange = true;
                    }
                }
                else if ((double)e.NewValue > 12000)
                {
                    outOfRange = true;
                }

                if (outOfRange)
                    throw new Exception("GanttChart.ViewWidth has to be in the range 300 to 12000");
            }

            // Flipping this flag is the only purpose of the toggle. Its value means nothing, but
            // both computed-time bindings from the constructor watch it. Each flip makes their
            // converters run again, so ComputedStartTime and ComputedEndTime follow every change
            // to anchor time, width or scale.
            chart.ViewSpanChanged = !chart.ViewSpanChanged;
            chart.OnViewTimeRangeChanged();
        }

        internal void StartPanning()
        {
            // The old helper's handler is detached before it is replaced, so a previous pan can no
            // longer move the anchor.
            if (panningUtil != null)
            {
                panningUtil.AnchorTimeChanged -= new EventHandler(panningUtil_AnchorTimeChanged);
            }
            // The helper takes a snapshot of the anchor, scale and unit width at the moment
            // panning starts. Changes made to them during the pan are not seen until StartPanning
            // is called again.
            panningUtil = new GanttChartPanningUtil(AnchorTime, BaseTimeScaleType, BaseTimeUnitWidth);
            panningUtil.AnchorTimeChanged += new EventHandler(panningUtil_AnchorTimeChanged);
        }

        void panningUtil_AnchorTimeChanged(object sender, EventArgs e)
        {
            AnchorTime = panningUtil.CurAnchorTime;
        }

        /// <summary>
        /// DependencyProperty for <see cref="WorkTimeSchedule"/> property.
        /// </summary>
        public static readonly DependencyProperty WorkTimeScheduleProperty =
          DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// Workday schedule can be set on the chart to change non working and working days.
        /// It will override the non work schedule set on GanttBase control.
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }


        /// <summary>
        /// Scroll the chart by a certain amount.
        /// </summary>
        /// <param name="x">Amount to scroll.</param>
        public void ScrollBy(double x)
        {
            if (!ResizeToFit)
            {
                // Without ResizeToFit, scrolling is purely visual and the time window is not
                // changed. UpdateLayout makes the new offset take effect before the method
                // returns.
                var xOff = ScrollViewerElement.HorizontalOffset;
                xOff += x;
                ScrollViewerElement.ScrollToHorizontalOffset(xOff);
                ScrollViewerElement.UpdateLayout();
            }
            else
            {

                // While a pan is in progress, the pixel change goes to the panning helper, which
                // sets AnchorTime through its own event. Otherwise the pixels are turned straight
                // into time. For example, 50 px at a width of 25 with the Hours scale moves the
                // anchor 2 hours.
                if (panningUtil != null)
                {
                    panningUtil.ApplyXChange(x);
                }
                else
                {
                    TimeSpan panningVal = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(BaseTimeScaleType, (x / BaseTimeUnitWidth));
                    AnchorTime = AnchorTime + panningVal;
                }
            }
        }


        internal void RefreshComputedStartTime()
        {
            // UpdateTarget makes the start converter run again even when the ViewSpanChanged flag
            // has not flipped.
            var be = GetBindingExpression(ComputedStartTimeProperty);
            be.UpdateTarget();
        }

        /// <summary>
        /// Set the start time of the chart by adjusting the AnchorTime corresponding to the current display width.
        /// </summary>
        /// <param name="startTime">Start time to set.</param>
        public void SetStartTime(DateTime startTime)
        {
            DateTime cstart = ComputedStartTime;

            // Returning early when the start already matches avoids setting AnchorTime, which
            // would raise AnchorTimeChanged and another span recomputation.
            if (startTime == cstart)
                return;

            // The gap between the anchor and the start is kept, and the whole window moves with
            // it. For example, if the anchor is 10 days after the current start and the new start
            // is the 1st, the anchor becomes the 11th.
            TimeSpan diff = AnchorTime - cstart;

            //set new anchor time
            AnchorTime = startTime + diff;
        }

        /// <summary>
        /// Bring a time into the current visible window of the chart.
        /// </summary>
        /// <param name="time">Time to bring into view.</param>
        public void BringTimeIntoView(DateTime time)
        {
            // A time already inside the visible window leaves the view unchanged.
            if (!(time < GetCurrentLeftMostVisibleTime() || time > GetCurrentRightMostVisibleTime()))
                return;

            if (!ResizeToFit)
            {
                AnchorTime = time;
                var s = ScrollViewerElement;

                // This offset is half the scrollable width plus half the control width, minus 20.
                // For example, a scrollable width of 1000 and an actual width of 800 give 880. It
                // uses the same formula as ScrollToAnchorTime.
                s.ScrollToHorizontalOffset(s.ScrollableWidth / 2 + s.ActualWidth / 2 - 20);
            }
            else
            {
                TimeSpan offset = TimeSpan.Zero;

                var gb = this.FindAncestor<GanttBase>();
                if (gb != null && gb.BottomTwoHeaders != null)
                {
                    // In fit mode, the time is placed one unit of the lowest header type after the
                    // left edge, so it is not drawn hard against the border. If there is no
                    // GanttBase or no headers, it goes exactly at the left edge.
                    offset = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(gb.BottomTwoHeaders[0].Type, 1);
                }

                SetStartTime(time - offset);
            }
        }

        /// <summary>
        /// Calculates the ticks per pixel based on the total gantt task duration displayed and the actual width covered. Useful
        /// for converting a drag movement in pixels into a TimeSpan duration.
        /// </summary>
        public double TicksPerPixel
        {
            // This is the time range divided by the scrollable extent. It is only meaningful after
            // layout, because an ExtentWidth of 0 gives a division by zero. ScrollViewerElement
            // must also be set.
            get { return ((double)(this.ComputedEndTime - this.ComputedStartTime).Ticks) / ScrollViewerElement.ExtentWidth; }
        }

        /// <summary>
        /// Gets or sets the datetime value corresponding to the center of the chart view.
        /// </summary>
        public DateTime ChartCenterDate
        {
            get
            {
                if ((ScrollViewerElement != null) && ScrollViewerElement.ExtentWidth > 0)
                {
                    // The centre is the horizontal offset plus half the viewport. For example, an
                    // offset of 400 and a viewport of 800 give x = 800, which is converted to time
                    // using ticks per pixel.
                    double centreX = ScrollViewerElement.HorizontalOffset + ScrollViewerElement.ViewportWidth / 2;

                    TimeSpan ts = new TimeSpan((long)(centreX * TicksPerPixel));
                    DateTime chartCentreTime = this.ComputedStartTime + ts;
                    return chartCentreTime;
                }

                // Before the scroll viewer exists or has an extent, the current local time is
                // returned as the centre.
                return DateTime.Now;
            }
            set
            {
                // Setting the anchor first recomputes ComputedStartTime, and the offset below is
                // measured from that new start.
                this.AnchorTime = value;

                if (ScrollViewerElement != null)
                {
                    TimeSpan ts = value - ComputedStartTime;
                    // This reverses the getter: the pixel distance from the start, minus half the
                    // viewport, so that the value lands in the middle of the view.
                    double offset = ((double)ts.Ticks) / TicksPerPixel - ScrollViewerElement.ViewportWidth / 2;
                    this.ScrollViewerElement.ScrollToHorizontalOffset(offset);
                }

            }
        }

        /// <summary>
        /// Set the endtime of the chart after adjusting the "BaseTimeUnitWidth" property so that the timeline fits the available width. May throw an exception if it is not possible to adjust the timeline to fit the given endtime while honoring the "BaseTimeUnitWidthMaximum" and "BaseTimeUnitWidthMinimum" limits set at GanttBase level.
        /// </summary>
        /// <param name="endTime">The endtime that has to be achieved.</param>
        public void TrySetEndTime(DateTime endTime)
        {
            DateTime cstart = ComputedStartTime;
            DateTime cend = ComputedEndTime;

            // Once the control is loaded, the current end is taken from the pixel width of the
            // view instead of from the bound ComputedEndTime.
            if (this.IsLoaded)
                cend = ConvertXToTime(ViewWidth);

            if (endTime == cend)
                return;

            // An end before the start throws. An end equal to the start does nothing, because
            // neither branch below runs.
            if (endTime < cstart)
                throw new Exception("Specified endTime cannot be less that the current stat time of the chart view.");

            if (endTime > cstart)
            {
                var g = this.FindAncestor<GanttBase>();

                if (g == null)
                    throw new Exception("SetEndTime can be called only when GanttChart is inside a GanttBase instance.");

                TimeScaleType type = this.BaseTimeScaleType;

                double spanInUnits1 = TimeComputingUtils.ConvertTimeSpanToTimeUnits(type, cend - cstart);
                double spanInUnits2 = TimeComputingUtils.ConvertTimeSpanToTimeUnits(type, endTime - cstart);

                double baseWidth = this.BaseTimeUnitWidth;

                // The unit width is scaled so the span that now fits the view covers the requested
                // span instead. For example, with 40 units currently visible at width 25 and a
                // target of 50 units, the new width is 40 * 25 / 50 = 20.
                double newWidth = spanInUnits1 * baseWidth / spanInUnits2;

                // The new width is clamped to the GanttBase limits, so the end time reached may
                // differ from the one requested.
                if (newWidth < g.BaseTimeUnitWidthMinimum)
                    newWidth = g.BaseTimeUnitWidthMinimum;

                if (newWidth > g.BaseTimeUnitWidthMaximum)
                    newWidth = g.BaseTimeUnitWidthMaximum;

                // The width is set on GanttBase rather than on this chart, so the new value
                // reaches the chart through GanttBase.
                g.BaseTimeUnitWidth = newWidth;

                // Changing the width moves the computed start around the anchor. Setting the start
                // again puts the saved start back in place.
                SetStartTime(cstart);
            }
        }

        /// <summary>
        /// Aligns the current anchor time with a midpoint of the chart display region. Not applicable when resize to fit is True.
        /// </summary>
        public void ScrollToAnchorTime()
        {
            //set scroll position
            if (ScrollViewerElement != null)
                ScrollViewerElement.ScrollToHorizontalOffset(ScrollViewerElement.ScrollableWidth / 2 + ScrollViewerElement.ActualWidth / 2 - 20);
        }

        /// <summary>
        /// DependencyProperty for <see cref="ContentGridHeight"/> property.
        /// </summary>
        public static readonly DependencyProperty ContentGridHeightProperty =
             DependencyProperty.Register("ContentGridHeight", typeof(double), typeof(GanttChart), new PropertyMetadata((double)0));

        /// <summary>
        /// Read only. Computes the height of the table body of the gantt chart.
        /// </summary>
        public double ContentGridHeight
        {
            get { return (double)GetValue(ContentGridHeightProperty); }
            private set { SetValue(ContentGridHeightProperty, value); }
        }

        internal void BeforePrint()
        {
            // For printing, the grid is given a fixed height covering all rows plus the headers.
            // This replaces its ContentGridHeight binding until AfterPrint.
            TopContainerGrid.Height = GetDesiredHeightBeforePrint();

            TopContainerGrid.UpdateLayout();

        }

        internal double GetDesiredHeightBeforePrint()
        {
            double desiredHeight = double.NaN;
            if (!UseChartVirtualization)
            {
                var scp = VerticalScrollViewerElementUnVirtualized.GetChild<ScrollContentPresenter>();

                var c = scp.GetChild<Grid>();

                // Without virtualization, all rows are realized, so the inner grid's desired
                // height is already the full height of the rows.
                desiredHeight = c.DesiredSize.Height + TimeSpanHeaders.DesiredSize.Height;
            }
            else
            {
                desiredHeight = this.GetVirtualizedExtentHeight() + TimeSpanHeaders.DesiredSize.Height;
            }

            return desiredHeight;
        }

        private double GetVirtualizedExtentHeight()
        {
            if ((ItemsSource is System.Collections.IList))
            {
                // A list source gives the height as the row count times RowHeight. For example, 50
                // rows at 20 give 1000 before the headers are added. Other sources fall back to
                // the panel's scroll extent.
                return ((System.Collections.IList)ItemsSource).Count * RowHeight;
            }
            else
            {
                return this.VirtualizedVerticalUIScrollInfo.ExtentHeight;
            }
        }

        internal void AfterPrint()
        {
            //reset it back;
            Binding b = new Binding("ContentGridHeight");
            b.Source = this;

            TopContainerGrid.SetBinding(Grid.HeightProperty, b);

            TopContainerGrid.UpdateLayout();
        }

        /// <summary>
        /// DependencyProperty for <see cref="Self"/> property.
        /// </summary>
        public static readonly DependencyProperty SelfProperty = DependencyProperty.Register("Self", typeof(GanttChart), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// Internal property.
        /// </summary>
        public GanttChart Self
        {
            get { return (GanttChart)GetValue(SelfProperty); }
            set { SetValue(SelfProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="ItemsContainerTemplate"/> property.
        /// </summary>
        public static readonly DependencyProperty ItemsContainerTemplateProperty =
            DependencyProperty.Register("ItemsContainerTemplate", typeof(ControlTemplate), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// Template for the rows in the gantt chart.
        /// </summary>
        public ControlTemplate ItemsContainerTemplate
        {
            get { return (ControlTemplate)GetValue(ItemsContainerTemplateProperty); }
            set { SetValue(ItemsContainerTemplateProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="ScrollBarStyle"/> property.
        /// </summary>
        public static readonly DependencyProperty ScrollBarStyleProperty =
           DependencyProperty.Register("ScrollBarStyle", typeof(Style), typeof(GanttChart), new PropertyMetadata(null));

        /// <summary>
        /// Style for the horizontal scrollbar on the chart.
        /// </summary>
        public Style ScrollBarStyle
        {
            get { return (Style)GetValue(ScrollBarStyleProperty); }
            set { SetValue(ScrollBarStyleProperty, value); }
        }
            
        /// <summary>
        /// Gets the scroll viewer instance for the ganttchart;
        /// </summary>
        public ScrollViewer ScrollViewerElement { get; private set; }

        internal ScrollViewer VerticalScrollViewerElementUnVirtualized { get; private set; }
        internal ScrollViewer VerticalScrollViewerElementVirtualized { get; private set; }

        /// <summary>
        /// Get the vertical scroll viewer element of the "one" that is used.
        /// </summary>
        public ScrollViewer VerticalScrollViewerElement
        {
            get
            {
                if (UseChartVirtualization)
                    return VerticalScrollViewerElementVirtualized;
                else
                    return VerticalScrollViewerElementUnVirtualized;
            }
        }

        /// <summary>
        /// Get the virtualized panel instance for the ganttchart.
        /// </summary>
        public VirtualizingPanel VirtualizingPanel { get; private set; }

        /// <summary>
        /// Get the non virtualized panel instance for the ganttchart.
        /// </summary>
        public Panel NonVirtualizingPanel { get; private set; }

        /// <summary>
        /// Get the vertical scroll panel used to integrate virtual scroll support.
        /// </summary>
        public IScrollInfo VirtualizedVerticalUIScrollInfo
        {
            get { return VirtualizingPanel as IScrollInfo; }
        }

        /// <summary>
        /// internal property used to detect scrollviewer changes
        /// </summary>
        public ChartContentControl TopContentControl
        {
            get
            {
                if (!UseChartVirtualization)
                    return UnvirtualizedContentControl;
                else
                    return VirtualizedContentControl;
            }
        }

        internal ChartContentControl UnvirtualizedContentControl { get; private set; }
        internal ChartContentControl VirtualizedContentControl { get; private set; }

        /// <summary>
        /// Gets the ui element for mouse scroll handling.
        /// </summary>
        public UIElement MouseWheelHandlingUIElement
        {
            get
            {
                // With virtualization, wheel input goes to the first child of the virtualized
                // scroll viewer. Otherwise it goes to the unvirtualized content control.
                if (UseChartVirtualization)
                    return VerticalScrollViewerElementVirtualized.GetChild<UIElement>();

                return UnvirtualizedContentControl;
            }
        }

        /// <summary>
        /// Gets the scrolling content control for handling scroll events.
        /// </summary>
        public ContentControl ScrollingContentControl { get; private set; }

        /// <summary>
        /// Get the time span page shift right button.
        /// </summary>
        public RepeatButton TimeScaleShiftRightButton { get; private set; }

        /// <summary>
        /// Get the time span page shift left button.
        /// </summary>
        public RepeatButton TimeScaleShiftLeftButton { get; private set; }

        /// <summary>
        /// Get the time span header control.
        /// </summary>
        public TimeSpanHeaders TimeSpanHeaders { get; private set; }

        /// <summary>
        /// Get the top grid.
        /// </summary>
        public Grid TopGrid { get; set; }

        /// <summary>
        /// The assigned popup for resizing information(if any). This is important for us to tag it into the visual tree of the ChartView or else it wont show up properly.
        /// </summary>
        public Popup ResizeInfoPopup
        {
            get
            {
                return _resizeInfoPopup;
            }
            set
            {
                if (_resizeInfoPopup != value)
                {
                    _resizeInfoPopup = value;
                    if (_resizeInfoPopup != null)
                    {
                        // A popup may belong only to TopGrid. A popup already under TopGrid is
                        // kept without being added again, and any other parent throws. TopGrid
                        // must already be set whenever a popup that is not null is assigned.
                        if ((_resizeInfoPopup.Parent != null) && ((_resizeInfoPopup.Parent != TopGrid)))
                            throw new Exception("The assigned ResizeInfoPopup is already parented, which is not supported.");

                        if (_resizeInfoPopup.Parent != TopGrid)
                            TopGrid.Children.Add(_resizeInfoPopup);
                    }
                }
            }
        }

        /// <summary>
        /// The assigned popup for progress resizing information.This is important for us to tag it into the visual tree of the ChartView or else it wont show up properly.
        /// </summary>
        public Popup ProgressResizePopup
        {
            get
            {
                return _progressResizePopup;
            }
            set
            {
                if (_progressResizePopup != value)
                {
                    _progressResizePopup = value;
                    if (_progressResizePopup != null)
                    {
                        if ((_progressResizePopup.Parent != null) && ((_progressResizePopup.Parent != TopGrid)))
                            throw new Exception("The assigned ProgressResizePopup is already parented, which is not supported.");

                        if (_progressResizePopup.Parent != TopGrid)
                            TopGrid.Children.Add(_progressResizePopup);
                    }
                }
            }
        }

        /// <summary>
        /// The assigned popup for moving information(if any). This is important for us to tag it into the visual tree of the ChartView or else it wont show up properly.
        /// </summary>
        public Popup MovingInfoPopup
        {
            get
            {
                return _movingInfoPopup;
            }
            set
            {
                if (_movingInfoPopup != value)
                {
                    _movingInfoPopup = value;
                    if (_movingInfoPopup != null)
                    {
                        if ((_movingInfoPopup.Parent != null) && ((_movingInfoPopup.Parent != TopGrid)))
                            throw new Exception("The assigned MovingInfoPopup is already parented, which is not supported.");

                        if (_movingInfoPopup.Parent != TopGrid)
                            TopGrid.Children.Add(_movingInfoPopup);
                    }
                }
            }
        }

        /// <summary>
        /// The assigned popup for connecting information(if any). This is important for us to tag it into the visual tree of the ChartView or else it wont show up properly.
        /// </summary>
        public Popup ConnectingInfoPopup
        {
            get
            {
                return _connectingInfoPopup;
            }
            set
            {
                if (_connectingInfoPopup != value)
                {
                    _connectingInfoPopup = value;
                    if (_connectingInfoPopup != null)
                    {
                        if ((_connectingInfoPopup.Parent != null) && ((_connectingInfoPopup.Parent != TopGrid)))
                            throw new Exception("The assigned ConnectingInfoPopup is already parented, which is not supported.");

                        if (_connectingInfoPopup.Parent != TopGrid)
                            TopGrid.Children.Add(_connectingInfoPopup);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the background control of the chart.
        /// </summary>
        public Control BackgroundControl { get; set; }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {

            base.OnPreviewKeyDown(e);
        }

        #region Gantt Chart Control

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ScrollViewerElement = this.GetTemplateChild("ScrollViewerElement") as ScrollViewer;

            if (ScrollViewerElement != null)
            {
                ScrollViewerElement.LayoutUpdated += new EventHandler(ScrollViewerElement_LayoutUpdated);
                ScrollViewerElement.Loaded += new RoutedEventHandler(ScrollViewerElement_Loaded);

                // Bindings inside the scroll viewer resolve against the chart rather than against
                // the items' data.
                ScrollViewerElement.DataContext = this;

                //set up endless scroll
                this.SetEndlessScrollEnabled(true);
            }

            // TopGrid is fetched before the popup properties below are set, because their setters
            // add the popups to TopGrid.
            this.TopGrid = this.GetTemplateChild("TopGrid") as Grid;

            VerticalScrollViewerElementUnVirtualized = this.GetTemplateChild("VerticalScrollViewerElement") as ScrollViewer;

            if (VerticalScrollViewerElementUnVirtualized != null)
            {
                VerticalScrollViewerElementUnVirtualized.PreviewKeyDown += new KeyEventHandler(VerticalScrollViewerElement_PreviewKeyDown);
            }

            UnvirtualizedContentControl = this.GetTemplateChild("UnvirtualizedContentControl") as ChartContentControl;

            VirtualizedContentControl = this.GetTemplateChild("VirtualizedContentControl") as ChartContentControl;

            TimeSpanHeaders = this.GetTemplateChild("TimeSpanHeaders") as MelleRa.Windows.Controls.Gantt.View.TimeSpanHeaders;

            ProgressResizePopup = this.GetTemplateChild("ProgressResizePopup") as Popup;

            MovingInfoPopup = this.GetTemplateChild("MovingInfoPopup") as Popup;

            ResizeInfoPopup = this.GetTemplateChild("ResizeInfoPopup") as Popup;

            ConnectingInfoPopup = this.GetTemplateChild("ConnectingInfoPopup") as Popup;

            //custom popup content
            var g = this.FindAncestor<GanttControl>();

            if (g != null)
            {
                GanttControl.InitCustomPopup(MovingInfoPopup, this.GetTemplateChild("MovingInfoPopupContentControl") as ContentControl, g.ActivityMovingPopupContentBinding);

                GanttControl.InitCustomPopup(ResizeInfoPopup, this.GetTemplateChild("ResizeInfoPopupContentControl") as ContentControl, g.ActivityResizePopupContentBinding);

                GanttControl.InitCustomPopup(ConnectingInfoPopup, this.GetTemplateChild("ConnectingInfoPopupContentControl") as ContentControl, g.ActivityConnectingPopupContentBinding);
            }

            // The same template popup is fetched again, so the setter does nothing. The step only
            // clears its DataContext, and it has to follow the InitCustomPopup calls above.
            ConnectingInfoPopup = this.GetTemplateChild("ConnectingInfoPopup") as Popup;
            if (ConnectingInfoPopup != null)
            {
                ConnectingInfoPopup.DataContext = null;
            }

            OnTempalteApplied();

            // Passing false keeps any ViewWidth set before the template was applied. Only a real
            // change to ResizeToFit resets ViewWidth to its default.
            OnResizeToFitChanged(false);
        }

        /// <summary>
        /// Turn endless scrolling on or off on the gantt chart scroll viewer.
        /// </summary>
        public void SetEndlessScrollEnabled(bool enable)
        {
            if (enable)
                ScrollViewerElement.ScrollChanged += new ScrollChangedEventHandler(ScrollViewerElement_OnScrollChanged);
            else
                ScrollViewerElement.ScrollChanged -= ScrollViewerElement_OnScrollChanged;
        }

        void ScrollViewerElement_OnScrollChanged(object sender, ScrollChangedEventArgs args)
        {
            // Scroll events with no horizontal movement, such as vertical-only scrolling, never
            // shift the time window.
            if (Math.Abs(args.HorizontalChange) < 0.00001)
                return;

            var sv = (ScrollViewer)sender;

            // The timeline must stay wider than the viewport by at least the 160 px shift margin,
            // otherwise there would be no room for the edge jumps below. For example, a 1000 px
            // viewport makes ViewWidth 1260.
            if (args.ViewportWidth + 160 > this.ViewWidth)
                this.ViewWidth = args.ViewportWidth + 160 + 100;

            //move forward or backwards
            if (Math.Abs(args.HorizontalOffset) < 0.00001)
            {
                // When the view reaches the left edge, the start moves back by the time that 160
                // px represents. Scrolling to 160 then keeps the same dates on screen. For
                // example, with Hours as the scale and a unit width of 25, the shift is 160 / 25 =
                // 6.4 hours.
                TimeSpan adjustment = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(this.BaseTimeScaleType, 160d / this.BaseTimeUnitWidth);

                SetStartTime(ComputedStartTime - adjustment); // move backwards

                sv.ScrollToHorizontalOffset(160d);
            }
            else if (Math.Abs(args.ExtentWidth) - Math.Abs(args.HorizontalOffset + args.ViewportWidth) < 0.00001)
            {
                TimeSpan adjustment = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(this.BaseTimeScaleType, 160.0 / this.BaseTimeUnitWidth);

                SetStartTime(ComputedStartTime + adjustment); //move forward

                sv.ScrollToHorizontalOffset(args.HorizontalOffset - 160);
            }         
        }

        void VerticalScrollViewerElement_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //disable up down because it scrolls the TimeSpan headers
            if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;
        }

        internal ScrollContentPresenter ScrollContentPresenter { get; set; }
        internal Grid TopContainerGrid { get; private set; }

        void ScrollViewerElement_Loaded(object sender, RoutedEventArgs e)
        {
            // The presenter lookup runs only once, even when the viewer is loaded again.
            if (ScrollContentPresenter == null)
            {
                ScrollContentPresenter = ScrollViewerElement.GetChild<ScrollContentPresenter>();
                TopContainerGrid = ScrollContentPresenter.GetChild<Grid>();
                var sv = TopContainerGrid.GetChild<ScrollViewer>();
                // The key handler goes on the first ScrollViewer inside the top container grid,
                // not on the outer viewer.
                sv.KeyDown += new KeyEventHandler(scp_KeyDown);

                ScrollContentPresenter.SizeChanged += ScrollContentPresenter_SizeChanged;
            }

        }

        void scp_KeyDown(object sender, KeyEventArgs e)
        {

            // Ctrl+Left is swallowed in the inner scroll viewer, so it does not scroll or move
            // focus within the chart rows.
            if (e.Key == Key.Left && Keyboard.Modifiers == ModifierKeys.Control)
                e.Handled = true;
        }

        /// <summary>
        /// Event for notifying anchor time changes.
        /// </summary>
        public event EventHandler AnchorTimeChanged;

        /// <summary>
        /// Handler to raise anchor time changed event.
        /// </summary>
        protected virtual void OnAnchorTimeChanged()
        {
            if (AnchorTimeChanged != null)
                AnchorTimeChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// Event for notifying view span adjusting events.
        /// </summary>
        public event EventHandler ViewTimeRangeChanged;

        /// <summary>
        /// Event handler to raise view time ramge changed.
        /// </summary>
        protected virtual void OnViewTimeRangeChanged()
        {
            if (ViewTimeRangeChanged != null)
                ViewTimeRangeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event for notifying when the visible time viewport changes (i.e for the time  range that is displayed at the left most side of the GanttChart instance irrespective of if the entire generated timeline fits the ViewWidth.)
        /// </summary>
        public event EventHandler ViewportTimeRangeChanged;

        /// <summary>
        /// Event handler to raise view time ramge changed.
        /// </summary>
        protected virtual void OnViewportTimeRangeChanged()
        {
            if (ViewportTimeRangeChanged != null)
                ViewportTimeRangeChanged(this, EventArgs.Empty);
        }


        /// <summary>
        /// Event is raised when the template of the control completes loading.
        /// </summary>
        public event EventHandler TemplateApplied;

        /// <summary>
        /// Event raiser to notify when teh control template has completed loading.
        /// </summary>
        protected virtual void OnTempalteApplied()
        {
            if (TemplateApplied != null)
                TemplateApplied(this, EventArgs.Empty);
        }

        public event EventHandler<GanttChartRowEventArgs> LoadingRow;

        public event EventHandler<GanttChartRowEventArgs> UnloadingRow;

        internal void OnLoadingRow(GanttChartRowEventArgs args)
        {
            if (LoadingRow != null)
            {
                LoadingRow(this, args);
            }
        }

        internal void OnUnloadingRow(GanttChartRowEventArgs args)
        {
            if (UnloadingRow != null)
            {
                UnloadingRow(this, args);
            }
        }

        void GanttChartView_Loaded(object sender, RoutedEventArgs e)
        {
            if (ScrollViewerElement != null)
            {
                // The page buttons are looked up by name and wired only once. Later Loaded events
                // skip this block.
                if (TimeScaleShiftLeftButton == null)
                {
                    List<RepeatButton> repeatButtons = new List<RepeatButton>();
                    this.ScrollViewerElement.GetChildren<RepeatButton>(ref repeatButtons, false, true);

                    foreach (var button in repeatButtons)
                    {
                        if (button.Name == "TimeScaleShiftLeftPageButton")
                            TimeScaleShiftLeftButton = button;

                        if (button.Name == "TimeScaleShiftRightPageButton")
                            TimeScaleShiftRightButton = button;
                    }

                    if (TimeScaleShiftLeftButton != null)
                    {
                        TimeScaleShiftLeftButton.Click += new RoutedEventHandler(TimeScaleShiftLeftButton_Click);
                        TimeScaleShiftLeftButton.ToolTip = new ToolTip() { Content = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("TimeScaleLeftButtonTooltipString") };
                    }

                    if (TimeScaleShiftRightButton != null)
                    {
                        TimeScaleShiftRightButton.Click += new RoutedEventHandler(TimeScaleShiftRightButton_Click);
                        TimeScaleShiftRightButton.ToolTip = new ToolTip() { Content = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("TimeScaleRightButtonTooltipString") };
                    }

                }

                // Loaded can fire more than once, for example after the control is re-parented.
                // Removing the handler before adding it keeps a single subscription.
                ScrollViewerElement.SizeChanged -= ScrollViewerElement_SizeChanged;
                ScrollViewerElement.SizeChanged += ScrollViewerElement_SizeChanged;

                // Calling the handler once with null arguments sets the content height right away,
                // without waiting for a size change. The handler ignores its arguments.
                ScrollViewerElement_SizeChanged(null, null);
            }


            if (VirtualizedContentControl != null)
            {
                var g = VirtualizedContentControl.GetChild<Grid>(true);

                // Only the first GanttChartRows in the virtualized grid supplies the vertical
                // scroll viewer and the virtualizing panel.
                foreach (var v in g.Children)
                {
                    if (v is GanttChartRows)
                    {
                        // These references stay null until the first Loaded, so members that use
                        // the virtualized viewer depend on Loaded having run.
                        VerticalScrollViewerElementVirtualized = (v as GanttChartRows).GetChild<ScrollViewer>();
                        VirtualizingPanel = (v as GanttChartRows).GetChild<VirtualizingStackPanel>();
                        break;
                    }
                }
            }

            if (VerticalScrollViewerElementUnVirtualized != null)
            {
                // The unvirtualized panel is found through the presenter, the rows control and a
                // nested panel. This chain must match the template.
                var result = VerticalScrollViewerElementUnVirtualized.GetChild<ScrollContentPresenter>().GetChild<GanttChartRows>().GetChild<Panel>(true);

                if (result != null)
                    NonVirtualizingPanel = result.GetChild<Panel>();
            }

            if (TopGrid != null)
            {
                foreach (var v in TopGrid.Children)
                {
                    // The first GanttChartBackground in TopGrid becomes BackgroundControl.
                    if (v is GanttChartBackground)
                    {
                        this.BackgroundControl = (v as GanttChartBackground);
                        break;
                    }
                }
            }

            this.SizeChanged += new SizeChangedEventHandler(GanttChart_SizeChanged);

            SetBehaviorForGridVisibility();

            // This call happens after Loaded, so the IsLoaded check in UpdateViewWidth passes and
            // a fitted width is applied the first time.
            UpdateViewWidth();
        }

        internal ScrollBar GetNonVirtualizedVerticalScrollBar()
        {
            return GetScrollBarFromScrollViewerElement(VerticalScrollViewerElementUnVirtualized);
        }

        internal ScrollBar GetVirtualizedVerticalScrollBar()
        {
            return GetScrollBarFromScrollViewerElement(VerticalScrollViewerElementVirtualized);
        }

        internal double GetVerticalScrollOffset()
        {
            if (!UseChartVirtualization)
                return VerticalScrollViewerElementUnVirtualized.VerticalOffset;

            return VerticalScrollViewerElementVirtualized.VerticalOffset;
        }

        internal void SetVerticalScrollOffset(double offset)
        {
            if (!UseChartVirtualization)
                VerticalScrollViewerElementUnVirtualized.ScrollToVerticalOffset(offset);
            else
                VerticalScrollViewerElementVirtualized.ScrollToVerticalOffset(offset);   
        }

        internal double GetVerticalScrollPercent()
        {
            AutomationPeer peer;
            if (UseChartVirtualization)
                peer = UIElementAutomationPeer.FromElement(VerticalScrollViewerElementVirtualized) ?? UIElementAutomationPeer.CreatePeerForElement(VerticalScrollViewerElementVirtualized);
            else
                peer = UIElementAutomationPeer.FromElement(VerticalScrollViewerElementUnVirtualized) ?? UIElementAutomationPeer.CreatePeerForElement(VerticalScrollViewerElementUnVirtualized);
            // The vertical scroll position is read through the automation scroll pattern. A peer
            // is created if the viewer does not have one yet.
            return ((IScrollProvider)peer.GetPattern(PatternInterface.Scroll)).VerticalScrollPercent;
        }

        internal void SetVerticalScrollPercent(double verticalPercent)
        {
            AutomationPeer peer;
            if (UseChartVirtualization)
                peer = UIElementAutomationPeer.FromElement(VerticalScrollViewerElementVirtualized) ?? UIElementAutomationPeer.CreatePeerForElement(VerticalScrollViewerElementVirtualized);
            else
                peer = UIElementAutomationPeer.FromElement(VerticalScrollViewerElementUnVirtualized) ?? UIElementAutomationPeer.CreatePeerForElement(VerticalScrollViewerElementUnVirtualized);
            IScrollProvider scrollInterface = (IScrollProvider)peer.GetPattern(PatternInterface.Scroll);
            // When the content fits vertically, nothing is changed.
            if (scrollInterface.VerticallyScrollable)
            {
                scrollInterface.SetScrollPercent(0, verticalPercent);
            }
        }

        ScrollBar GetScrollBarFromScrollViewerElement(ScrollViewer scrollViewer)
        {
            ScrollBar scrollBar = null;
            if (scrollViewer != null)
            {
                var g = scrollViewer.GetChild<Grid>();
                foreach (var v in g.Children)
                {
                    if (v is ScrollBar && (v as ScrollBar).Orientation == Orientation.Vertical)
                    {
                        scrollBar = (v as ScrollBar);
                        break;
                    }
                }
            }
            return scrollBar;
        }

        /// <summary>
        /// Get the FrameworkElement from the chart corresponding to a chart item
        /// </summary>
        /// <param name="item">The item corresponding to the required FrameworkElement.</param>
        public FrameworkElement GetRowVisualForItem(object item)
        {
            // Rows are matched by reference against their DataContext. With virtualization on,
            // only realized rows can be found, and anything else returns null.
            foreach (FrameworkElement v in UseChartVirtualization ? VirtualizingPanel.Children : NonVirtualizingPanel.Children)
            {
                if (v.DataContext == item)
                {
                    return v;
                }
            }

            return null;
        }

        void GanttChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateViewWidth();
        }

        void UpdateViewWidth()
        {

            // Before the control is loaded, ActualWidth is not meaningful, so nothing is fitted.
            if (!this.IsLoaded)
                return;

            if (ResizeToFit)
            {
                ViewWidth = this.ActualWidth;
            }


        }

        void ScrollContentPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChartContentHeight();
        }

        void ScrollViewerElement_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateChartContentHeight();
        }

        void UpdateChartContentHeight()
        {
            // The height conversion is done by the provider using this chart. It runs again
            // whenever either the presenter or the outer viewer changes size.
            ContentGridHeight = GanttChartViewGridContentHeightProvider.ConvertSVHeightToGanttChartGridContentHeight(this);
        }

        void TimeScaleShiftRightButton_Click(object sender, RoutedEventArgs e)
        {
            PageRight();
        }

        void TimeScaleShiftLeftButton_Click(object sender, RoutedEventArgs e)
        {
            PageLeft();
        }

        /// <summary>
        /// Flag to be set to True when endless scroll has to trigger a paging action, rather than chart shifting by startTime endTime quantum. This only affect day and hour values as min or second paging does not need to adjust start time and end time so dramatically.
        /// </summary>
        public bool EnablePagingOnAutoScroll { get; set; }

     

        /// <summary>
        /// Visually scrolls the chart one page left.
        /// </summary>
        public void PageLeft()
        {
            // At the far left, paging moves the whole window back by one computed span and jumps
            // to the right end, so the dates just before the old start come into view. A
            // BeforePaging handler that cancels stops this.
            if (ScrollViewerElement.HorizontalOffset == 0)
            {
                if (!OnBeforePaging(false))
                {
                    AnchorTime -= (ComputedEndTime - ComputedStartTime);
                    ScrollViewerElement.ScrollToHorizontalOffset(ScrollViewerElement.ScrollableWidth);
                }
            }
            else
            {
                // Inside the timeline, the view moves left by one viewport's worth of time. The
                // left-most visible time minus the visible span becomes the new left edge.
                var leftDate = GetCurrentLeftMostVisibleTime();
                var ts = GetCurrentRightMostVisibleTime() - leftDate;
                DateTime d = leftDate - ts;

                double off = ConvertTimeToX(d);

                ScrollViewerElement.ScrollToHorizontalOffset(off);
            }
        }

        /// <summary>
        /// Visually scrolls teh chart one step to the right side.
        /// </summary>
        public void PageRight()
        {
            // This mirrors PageLeft. At the far right, the window moves forward by one span and
            // the view returns to offset 0.
            if (ScrollViewerElement.HorizontalOffset == ScrollViewerElement.ScrollableWidth)
            {
                if (!OnBeforePaging(true))
                {
                    AnchorTime += (ComputedEndTime - ComputedStartTime);
                    ScrollViewerElement.ScrollToHorizontalOffset(0);
                }
            }
            else
            {
                var rightDate = GetCurrentRightMostVisibleTime();

                // The current right-most visible time becomes the new left edge.
                double off = ConvertTimeToX(rightDate);

                ScrollViewerElement.ScrollToHorizontalOffset(off);
            }
        }
        /// <summary>
        /// Event fired before a scroll left/right action that is initiated inside the chart.
        /// </summary>
        public event EventHandler<System.ComponentModel.CancelEventArgs> BeforePaging;

        /// <summary>
        /// Protected method to be subclassed which should return false unless if sender manually handles paging in the delegate handler or wants to cancel paging altogether.
        /// </summary>
        protected virtual bool OnBeforePaging(bool pagingRight)
        {
            if (BeforePaging != null)
            {
                BeforePagingEventArgs e = new BeforePagingEventArgs(pagingRight, false);
                BeforePaging(this, e);
                // A handler sets Cancel to true to stop the built-in paging, either to page in its
                // own way or to block paging. Without any handler, paging always goes ahead.
                return e.Cancel;
            }
            return false;
        }

        void ScrollViewerElement_LayoutUpdated(object sender, EventArgs e)
        {
            var startTime = VisualStartTime;
            var endTime = VisualEndTime;

            // In fit mode there is no horizontal scrolling, so the visible range is the whole
            // computed range.
            if (ResizeToFit)
            {
                VisualStartTime = ComputedStartTime;
                VisualEndTime = ComputedEndTime;
            }
            else
            {
                VisualStartTime = ConvertXToTime(ScrollViewerElement.HorizontalOffset);
                VisualEndTime = ConvertXToTime(ScrollViewerElement.HorizontalOffset + ScrollViewerElement.ViewportWidth);
            }

            // The event is raised only when either end actually moves. LayoutUpdated fires often,
            // so this keeps listeners from being flooded.
            if (startTime != VisualStartTime || endTime != VisualEndTime)
                OnViewportTimeRangeChanged();
        }

        /// <summary>
        /// Converts a datetime value into the X distance in the chart's time bar display width.
        /// </summary>
        /// <param name="time">The datetime value to convert.</param>
        public double ConvertTimeToX(DateTime time)
        {
            // The work schedule is passed here, but ConvertXToTime does not use it, so round trips
            // through the two conversions are not guaranteed to give back the same value.
            double units = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(BaseTimeScaleType, ComputedStartTime, time, WorkTimeSchedule);
            return units * BaseTimeUnitWidth;
        }

        /// <summary>
        /// Returns the datetime corresponding to the leftmost point of the current visible area in the chart.
        /// </summary>
        public DateTime GetCurrentLeftMostVisibleTime()
        {
            return ConvertXToTime(ScrollViewerElement.HorizontalOffset);
        }

        /// <summary>
        /// Returns the datetime corresponding to the rightmost point of the current visible area in the chart.
        /// </summary>
        public DateTime GetCurrentRightMostVisibleTime()
        {
            return ConvertXToTime(ScrollViewerElement.HorizontalOffset + ScrollViewerElement.ViewportWidth);
        }

        /// <summary>
        /// An option that can be used to improve heavy scroll performance in wpf. Apply the optimization by clipping tasks with a startTime outside the current visible time range. Projects that have a extented duration of 1 month or more and span above 2000 rows will perform better scroll actions with this enabled.
        /// </summary>
        public bool ApplyBarWidthOptimization { get; set; }

        /// <summary>
        /// Returns an optimized time value that can be used as the rendering starttime value.
        /// </summary>
        public DateTime GetBarRenderStartTime(DateTime actualStartTime)
        {
            if (ApplyBarWidthOptimization)
            {
                // The clip point sits 10 px to the left of the timeline start, so clipped bars
                // still begin just off the drawn area.
                DateTime optimizedStartTime = ConvertXToTime(-10);

                if (actualStartTime < optimizedStartTime)
                    return optimizedStartTime;
            }

            return actualStartTime;
        }

        /// <summary>
        /// Returns an optimized time value that can be used as the rendering endtime value.
        /// </summary>
        public DateTime GetBarRenderEndTime(DateTime actualEndTime)
        {
            if (ApplyBarWidthOptimization)
            {
                // The end is clipped 10 px past the timeline's pixel width.
                DateTime optimizedEndTime = ConvertXToTime(ViewWidth + 10);

                if (actualEndTime > optimizedEndTime)
                    return optimizedEndTime;
            }

            return actualEndTime;
        }

        /// <summary>
        /// Converts an X distance value into a corresponding datetime value.
        /// </summary>
        public DateTime ConvertXToTime(double xPos)
        {
            // X is divided by the unit width to give base units from the computed start. For
            // example, x = 100 at a width of 25 with the Hours scale gives 4 hours after the
            // start.
            double unitsFromBase = xPos / BaseTimeUnitWidth;
            TimeSpan diff = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(this.BaseTimeScaleType, unitsFromBase);
            return ComputedStartTime + diff;
        }


        #endregion Gantt Chart Control

        #region DependencyProperties

        /// <summary>
        /// DependencyProperty for <see cref="ViewWidth"/> property.
        /// </summary>
        public static readonly DependencyProperty ViewWidthProperty = DependencyProperty.Register("ViewWidth", typeof(double), typeof(GanttChart), new PropertyMetadata((double)2000, new PropertyChangedCallback(ViewSpanChangedAffected)));

        /// <summary>
        /// The width of the chart timeline region in pixels. This is ignored when ResizeToFit is true.
        /// </summary>
        public double ViewWidth
        {
            get { return (double)GetValue(ViewWidthProperty); }
            set { SetValue(ViewWidthProperty, value); }
        }

        internal static readonly DependencyProperty ViewSpanChangedProperty = DependencyProperty.Register("ViewSpanChanged", typeof(bool), typeof(GanttChart), new PropertyMetadata(true));
        internal bool ViewSpanChanged
        {
            get { return (bool)GetValue(ViewSpanChangedProperty); }
            set { SetValue(ViewSpanChangedProperty, value); }
        }

        /// <summary>
        /// DependencyProperty for <see cref="ChartScaleControl"/> property.
        /// </summary>
        public static readonly DependencyProperty ChartScaleControlProperty = DependencyProperty.Register("ChartScaleControl", typeof(UserControl), typeof(GanttChart));

        /// <summary>
        /// The chart scaling control is the slider control to enable zooming in and out of the chart.
        /// </summary>
        public UserControl ChartScaleControl
        {
            get { return (UserControl)GetValue(ChartScaleControlProperty); }
            set { SetValue(ChartScaleControlProperty, value); }
        }

        #endregion DependencyProperties

        #region Paging Section

        /// <summary>
        /// DependencyProperty for <see cref="TimeScalePagerButtonsVisibility"/> property.
        /// </summary>
        public static readonly DependencyProperty TimeScalePagerButtonsVisibilityProperty =
          DependencyProperty.Register("TimeScalePagerButtonsVisibility", typeof(Visibility), typeof(GanttChart), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// A visibility property which controls the visibility of the "page left" and "page right" buttons shown at the top of the chart.
        /// </summary>
        public Visibility TimeScalePagerButtonsVisibility
        {
            get { return (Visibility)GetValue(TimeScalePagerButtonsVisibilityProperty); }
            set { SetValue(TimeScalePagerButtonsVisibilityProperty, value); }
        }

        #endregion Paging Section

        /// <summary>
        /// The one-time centring on the anchor runs only after layout has produced a nonzero
        /// scrollable width. Before that, scrolling would have no effect.
        /// </summary>
        bool adjustedScrollPos = false;
        protected override Size ArrangeOverride(Size finalSize)
        {
            var sizeToUse = base.ArrangeOverride(finalSize);

            if (!adjustedScrollPos)
            {
                // A scrollable width of 0 means layout has not yet made an extent, so the attempt
                // is made again on the next arrange.
                if (ScrollViewerElement.ScrollableWidth != 0)
                {
                    ScrollToAnchorTime();
                    adjustedScrollPos = true;
                }
            }

            return sizeToUse;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Only Shift with the mouse wheel pans sideways. Marking the event handled keeps the
            // inner scroll viewers from also scrolling vertically.
            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                double xOff = ScrollViewerElement.HorizontalOffset;
                // e.Delta is an int, so the division by 120 is done in whole numbers first. Each
                // full notch of 120 moves the view by 100 px, a delta of -240 scrolls 200 px
                // right, and any delta smaller than 120 in size scrolls nothing.
                xOff += ((-1 * e.Delta) / Mouse.MouseWheelDeltaForOneLine * 100);
                ScrollViewerElement.ScrollToHorizontalOffset(xOff);
                e.Handled = true;
            }

            base.OnPreviewMouseWheel(e);
        }

        internal void UpdateLocalizedStrings()
        {
            // Tooltips are created again so that a language change shows the new text.
            if (TimeSpanHeaders != null)
                TimeSpanHeaders.UpdateLocalizedStrings();

            if (TimeScaleShiftLeftButton != null)
                TimeScaleShiftLeftButton.ToolTip = new ToolTip() { Content = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("TimeScaleLeftButtonTooltipString") };

            if (TimeScaleShiftRightButton != null)
                TimeScaleShiftRightButton.ToolTip = new ToolTip() { Content = MelleRa.Windows.Controls.Gantt.Resources.LocalizedStrings.GetLocalizedString("TimeScaleRightButtonTooltipString") };
        }
    }
}
