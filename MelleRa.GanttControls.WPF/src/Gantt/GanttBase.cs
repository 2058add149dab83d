/*
 * Holds the shared base for a WPF Gantt control that pairs a task table with a time-scaled chart,
 * and keeps the scale, zoom, read-only, drawing and printing settings as dependency properties.
 * The time scale headers are the core state: whenever the header list or BaseTimeUnitWidth
 * changes, OnHeadersChanged works out the base time scale type and the two finest headers wide
 * enough to show. Zooming runs from the mouse wheel or ZoomBySteps through
 * ValidateAndSetBaseTimeUnitWidth, which clamps the width before BeforeZooming may cancel it.
 * Subclasses supply the table and the row lookups, while this class keeps table and chart
 * scrolling and row hover in step and rounds edited times.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.XPath;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt {
    /// <summary>
    /// Subclasses must supply the table through GetGanttTable, a row lookup for the chart, display
    /// index refreshing and the template-applied gate. Most members here tolerate a null table but
    /// assume GanttChart exists once the template is applied.
    /// </summary>
    public abstract class GanttBase : ItemsControl {
        /// <summary>
        /// Kept as a field so UpdateLocalizedStrings reaches the today line wherever it sits in
        /// SpecialLineInfos later on.
        /// </summary>
        SpecialLineInfo todayLine;
        /// <summary>
        /// Set by RefreshDisplayIndex and consumed on the next LayoutUpdated pass, so many refresh
        /// requests between layout passes collapse into one refresh.
        /// </summary>
        bool _refreshDisplayIndexOnLayoutUpdated;
        /// <summary>
        /// One-shot suppression flag: setting it true before scrolling the chart makes the next
        /// chart scroll bar ValueChanged skip syncing the grid. chartVertSB_ValueChanged clears it
        /// either way.
        /// </summary>
        internal bool ignoreChartScroll;
        /// <summary>
        /// One-shot suppression flag for table scroll changes, cleared by
        /// VerticalScrollBarChangedCommon after each call whether or not it synced.
        /// </summary>
        internal bool ignoreGridScroll;

        public static readonly DependencyProperty UseChartVirtualizationProperty =
            DependencyProperty.Register("UseChartVirtualization", typeof(bool), typeof(GanttBase),
            new PropertyMetadata(false));

        /// <summary>
        /// Attached property read per table column when printing. Each column defaults to a width
        /// of 100.
        /// </summary>
        public static readonly DependencyProperty DataGridColumnPrintWidthProperty =
            DependencyProperty.RegisterAttached("DataGridColumnPrintWidth", typeof(DataGridLength), typeof(GanttBase),
            new PropertyMetadata(new DataGridLength(100)));

        public static readonly DependencyProperty RowHeightProperty =
           DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttBase),
           new PropertyMetadata(20d));

        public static readonly DependencyProperty ScrollBarStyleProperty =
           DependencyProperty.Register("ScrollBarStyle", typeof(Style), typeof(GanttBase),
              new PropertyMetadata(null));

        public static readonly DependencyProperty GanttChartHeaderBackgroundProperty =
           DependencyProperty.Register("GanttChartHeaderBackground", typeof(Brush), typeof(GanttBase),
                      new PropertyMetadata(null));

        public static readonly DependencyProperty ChartItemsContainerTemplateProperty =
         DependencyProperty.Register("ChartItemsContainerTemplate",
         typeof(ControlTemplate), typeof(GanttBase),
         new PropertyMetadata(null));

        public static readonly DependencyProperty TaskBarBrowseToCueLeftTemplateProperty =
           DependencyProperty.Register("TaskBarBrowseToCueLeftTemplate",
           typeof(ControlTemplate), typeof(GanttBase),
           new PropertyMetadata(null));

        public static readonly DependencyProperty TaskBarBrowseToCueRightTemplateProperty =
        DependencyProperty.Register("TaskBarBrowseToCueRightTemplate",
        typeof(ControlTemplate), typeof(GanttBase),
        new PropertyMetadata(null));


        /// <summary>
        /// The public setter is private; OnHeadersChanged sets this from the finest header, and the
        /// callback only raises BaseTimeScaleTypeChanged.
        /// </summary>
        public static readonly DependencyProperty BaseTimeScaleTypeProperty =
               DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(GanttBase),
               new PropertyMetadata(TimeScaleType.Hours, BaseTimeScaleType_Changed));

        /// <summary>
        /// The callback moves the CollectionChanged subscription from the old header collection to
        /// the new one, then recomputes the header state.
        /// </summary>
        public static readonly DependencyProperty TimeScaleHeadersProperty =
             DependencyProperty.Register("TimeScaleHeaders", typeof(TimeScaleHeaderDefinitions), typeof(GanttBase),
             new PropertyMetadata(null, HeadersChangedCallback));

        /// <summary>
        /// The default is taken from the DataGrid column header height default, so the chart header
        /// starts matching an unstyled grid header.
        /// </summary>
        public static readonly DependencyProperty ComputedGridHeaderHeightProperty =
           DependencyProperty.Register("ComputedGridHeaderHeight", typeof(double), typeof(GanttBase),
           new PropertyMetadata((double)DataGrid.ColumnHeaderHeightProperty.GetMetadata(typeof(DataGrid)).DefaultValue));

        public static readonly DependencyProperty SpecialLineInfosProperty =
               DependencyProperty.Register("SpecialLineInfos", typeof(ObservableCollection<SpecialLineInfo>), typeof(GanttBase),
               new PropertyMetadata(null));

        /// <summary>
        /// Written only through SetValue inside OnHeadersChanged. It holds up to two headers,
        /// finest first.
        /// </summary>
        public static readonly DependencyProperty BottomTwoHeadersProperty =
            DependencyProperty.Register("BottomTwoHeaders", typeof(TimeScaleHeaderDefinitions), typeof(GanttBase),
            new PropertyMetadata(null));

        public static readonly DependencyProperty CustomChartBackgroundRangesProperty =
               DependencyProperty.Register("CustomChartBackgroundRanges", typeof(CustomRangesInfos), typeof(GanttBase),
               new PropertyMetadata(null));

        public static readonly DependencyProperty WorkingTimeBackgroundProperty =
                    DependencyProperty.Register("WorkingTimeBackground", typeof(Brush), typeof(GanttBase),
                    new PropertyMetadata(new SolidColorBrush(Colors.Transparent)));

        public static readonly DependencyProperty NonWorkingTimeBackgroundProperty =
            DependencyProperty.Register("NonWorkingTimeBackground", typeof(Brush), typeof(GanttBase),
            new PropertyMetadata(new SolidColorBrush(Color.FromArgb(170, 234, 239, 244))));

        /// <summary>
        /// The minimum, maximum and width callbacks validate against each other. Each throws
        /// instead of coercing, so callers must keep Minimum &lt;= Width &lt;= Maximum when
        /// changing them in sequence.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthMinimumProperty =
               DependencyProperty.Register("BaseTimeUnitWidthMinimum", typeof(double), typeof(GanttBase),
               new PropertyMetadata(10d, BaseTimeUnitWidthMinimumChangedStatic));

        public static readonly DependencyProperty BaseTimeUnitWidthMaximumProperty =
              DependencyProperty.Register("BaseTimeUnitWidthMaximum", typeof(double), typeof(GanttBase),
              new PropertyMetadata(100d, BaseTimeUnitWidthMaximumChangedStatic));

        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
              DependencyProperty.Register("BaseTimeUnitWidth", typeof(double),
              typeof(GanttBase), new PropertyMetadata(25d, BaseTimeUnitWidthChangedStatic));

        /// 
        /// DependencyProperty - WorkTimeSchedule
        /// 
        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttBase), new PropertyMetadata(WorkTimeSchedule.Schedule8X5, WorkTimeScheduleChangedCallback));

        public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
            DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttBase),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttBase),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsEffortReadOnlyProperty =
        DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttBase),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
        DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttBase),
            new PropertyMetadata(false));

        /// <summary>
        /// The callback rejects values below 10, which is why ZoomUIByFactor floors this property
        /// at 10.
        /// </summary>
        public static readonly DependencyProperty MinTimeUnitWidthForHeaderVisibilityProperty =
                 DependencyProperty.Register("MinTimeUnitWidthForHeaderVisibility", typeof(double), typeof(GanttBase),
                 new PropertyMetadata(10d, MinTimeUnitWidthForHeaderVisibilityChangedStatic));

        public static readonly DependencyProperty DependencyLineBarStrokeProperty =
               DependencyProperty.Register("DependencyLineBarStroke", typeof(Brush), typeof(GanttBase), new PropertyMetadata(null));

        public static readonly DependencyProperty DependencyLookBindingProperty =
             DependencyProperty.Register("DependencyLookBinding", typeof(Binding), typeof(GanttBase), new PropertyMetadata(null));

        public static readonly DependencyProperty RoundTimeEditsToProperty =
            DependencyProperty.Register("RoundTimeEditsTo", typeof(RoundToOptions),
                typeof(GanttBase),
                new PropertyMetadata(RoundToOptions.Auto));

        bool _templateAppliedRaised;
        
        /// <summary>
        /// Created on first read of EnglishCulture and reused afterwards.
        /// </summary>
        static CultureInfo _englishCulture;

        /// <summary>
        /// Returns the table half of the control, or null when there is none. Almost every
        /// table-related member here checks for null before use.
        /// </summary>
        protected internal abstract IGanttTableBase GetGanttTable();

        /// <summary>
        /// A collection default in dependency property metadata would be shared by every instance,
        /// so SpecialLineInfos is created per instance here, seeded with a line at today's date.
        /// </summary>
        public GanttBase() {
            SpecialLineInfos = new ObservableCollection<SpecialLineInfo>();
            SpecialLineInfos.Add(new SpecialLineInfo() {
                LineDateTime = DateTime.Today,
                LineBrush = new SolidColorBrush(Color.FromArgb(255, 201, 202, 202)),
                ToolTipText = LocalizedStrings.GetLocalizedString("TodayString")
            });
            todayLine = SpecialLineInfos[0];
            // Freezing makes the brush immutable and shareable. The check avoids the exception
            // Freeze throws on a brush that cannot be frozen.
            if (todayLine.LineBrush.CanFreeze) {
                todayLine.LineBrush.Freeze();
            }

            // Default scale: a Weeks header above a Days header. With the default width of 25 and
            // visibility minimum of 10, the Days header passes IsHeaderViewable (one base unit ×
            // 25 ≥ 10), and the base scale becomes Days.
            TimeScaleHeaders = new TimeScaleHeaderDefinitions(new[] { 
                new TimeScaleHeaderDefinition { 
                    Type = TimeScaleType.Weeks
                }, 
                new TimeScaleHeaderDefinition { 
                    Type = TimeScaleType.Days
                } 
            });

            TimeScaleHeaders.CollectionChanged += headers_CollectionChanged;
            OnHeadersChanged();
            // By default, the wheel zooms over the headers, Ctrl+wheel zooms over the chart, and
            // left-drag is enabled. Panning needs Ctrl plus a left-button drag.
            ZoomOptions = ChartZoomOptions.MouseWheelZoomOnTimeScaleHeaders | ChartZoomOptions.MouseWheelZoomOnGanttChart | ChartZoomOptions.LeftMouseButtonDownDrag;
            ApplyBarWidthOptimization = true;
            HighlightBehavior = GanttHighlightBehavior.None;
            ScrollOptions = ChartScrollOptions.CtrlAndLeftMouseButtonDownDrag;
            // Deferred display index refreshes run from this handler; see RefreshDisplayIndex.
            LayoutUpdated += GanttBase_LayoutUpdated;
        }

        public static GanttBase OneInstance { get; set; }

        /// <summary>
        /// Re-reads the localized today tooltip and asks the table and chart to refresh their own
        /// strings. Either may be null before the template is applied, and is then skipped.
        /// </summary>
        public void UpdateLocalizedStrings() {
            if (todayLine != null) {
                todayLine.ToolTipText = LocalizedStrings.GetLocalizedString("TodayString");
            }
            if (GetGanttTable() != null) {
                GetGanttTable().UpdateLocalizedStrings();
            }
            if (GanttChart != null) {
                GanttChart.UpdateLocalizedStrings();
            }
        }

        public GanttHighlightBehavior HighlightBehavior { get; set; }

        public bool ApplyBarWidthOptimization { get; set; }

        public bool UseChartVirtualization {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        internal double VirtualizationHeightOffset { get; set; }

        /// <summary>
        /// Scales every size setting by one factor, rounding each up to a whole pixel. For example,
        /// factor 1.5 on the defaults gives RowHeight 20→30, the visibility minimum 10→15, maximum
        /// 100→150, minimum 10→15 and width 25→38 (37.5 rounded up).
        /// </summary>
        public void ZoomUIByFactor(double factor) {
            if (factor <= 0) {
                throw new NotSupportedException("ZoomUIFactor has to be called with a factor > 0");
            }
            // A factor of 1 would change nothing, so it returns early and avoids firing the width
            // callback, which re-runs OnHeadersChanged and raises Zoomed.
            if (factor == 1) {
                return;
            }

            RowHeight = Math.Ceiling(factor * RowHeight);
            MinTimeUnitWidthForHeaderVisibility = Math.Max(10d, Math.Ceiling(factor * MinTimeUnitWidthForHeaderVisibility));
            // Order matters. The maximum callback checks against the current minimum and the width
            // callback checks against both, so the bounds are moved before the width is validated
            // against them.
            BaseTimeUnitWidthMaximum = Math.Ceiling(factor * BaseTimeUnitWidthMaximum);
            BaseTimeUnitWidthMinimum = Math.Ceiling(factor * BaseTimeUnitWidthMinimum);
            BaseTimeUnitWidth = Math.Ceiling(factor * BaseTimeUnitWidth);
        }

        void CheckLicensing() {
        }

        /// <summary>
        /// Pass-through to the chart. Before the template supplies GanttChart, the getter returns
        /// null and the setter drops the value.
        /// </summary>
        public UserControl ChartScaleControl {
            get {
                return GanttChart?.ChartScaleControl;
            }
            set {
                if (GanttChart != null) {
                    GanttChart.ChartScaleControl = value;
                }
            }
        }

        /// <summary>
        /// When true, mouse moves and leaves over the chart are replayed on the table so both
        /// halves highlight the same row; see Chart_MouseMove.
        /// </summary>
        public bool SyncRowBackgrounds {
            get;
            set;
        }

        public static DataGridLength GetDataGridColumnPrintWidth(DependencyObject obj) {
            return (DataGridLength)obj.GetValue(DataGridColumnPrintWidthProperty);
        }

        public static void SetDataGridColumnPrintWidth(DependencyObject obj, DataGridLength value) {
            obj.SetValue(DataGridColumnPrintWidthProperty, value);
        }

        public double RowHeight {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public Style ScrollBarStyle {
            get { return (Style)GetValue(ScrollBarStyleProperty); }
            set { SetValue(ScrollBarStyleProperty, value); }
        }

        public Brush GanttChartHeaderBackground {
            get { return (Brush)GetValue(GanttChartHeaderBackgroundProperty); }
            set { SetValue(GanttChartHeaderBackgroundProperty, value); }
        }


        public ControlTemplate ChartItemsContainerTemplate {
            get { return (ControlTemplate)GetValue(ChartItemsContainerTemplateProperty); }
            set { SetValue(ChartItemsContainerTemplateProperty, value); }
        }


        public ControlTemplate TaskBarBrowseToCueLeftTemplate {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueLeftTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueLeftTemplateProperty, value); }
        }

        public ControlTemplate TaskBarBrowseToCueRightTemplate {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueRightTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueRightTemplateProperty, value); }
        }
        
        public TimeScaleType BaseTimeScaleType {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            // Public set is private; the value always comes from the headers via OnHeadersChanged.
            private set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        static void BaseTimeScaleType_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as GanttBase).OnBaseTimeScaleTypeChanged();
        }

        public event EventHandler<System.EventArgs> BaseTimeScaleTypeChanged;

        protected void OnBaseTimeScaleTypeChanged() {
            if (BaseTimeScaleTypeChanged != null) {
                BaseTimeScaleTypeChanged(this, System.EventArgs.Empty);
            }
        }

        public TimeScaleHeaderDefinitions TimeScaleHeaders {
            get { return (TimeScaleHeaderDefinitions)GetValue(TimeScaleHeadersProperty); }
            set { SetValue(TimeScaleHeadersProperty, value); }
        }

        /// <summary>
        /// Only assembly code may set this. It is exposed so templates can bind the chart header
        /// height to the table header height.
        /// </summary>
        public double ComputedGridHeaderHeight {
            get { return (double)GetValue(ComputedGridHeaderHeightProperty); }
            internal set { SetValue(ComputedGridHeaderHeightProperty, value); }
        }

        public ObservableCollection<SpecialLineInfo> SpecialLineInfos {
            get { return (ObservableCollection<SpecialLineInfo>)GetValue(SpecialLineInfosProperty); }
            set { SetValue(SpecialLineInfosProperty, value); }
        }

        /// <summary>
        /// No public setter: the value is derived from TimeScaleHeaders and BaseTimeUnitWidth in
        /// OnHeadersChanged, and is null when there are no headers.
        /// </summary>
        public TimeScaleHeaderDefinitions BottomTwoHeaders {
            get { return (TimeScaleHeaderDefinitions)GetValue(BottomTwoHeadersProperty); }
        }

        public CustomRangesInfos CustomChartBackgroundRanges {
            get { return (CustomRangesInfos)GetValue(CustomChartBackgroundRangesProperty); }
            set { SetValue(CustomChartBackgroundRangesProperty, value); }
        }

        /// <summary>
        /// Brush used to represent working time in the Gantt Chart background.
        /// </summary>
        public Brush WorkingTimeBackground {
            get { return (Brush)GetValue(WorkingTimeBackgroundProperty); }
            set { SetValue(WorkingTimeBackgroundProperty, value); }
        }

        /// <summary>
        /// Brush used to represent non-working time in the Gantt Chart background.
        /// </summary>
        public Brush NonWorkingTimeBackground {
            get { return (Brush)GetValue(NonWorkingTimeBackgroundProperty); }
            set { SetValue(NonWorkingTimeBackgroundProperty, value); }
        }

        /// <summary>
        /// Width in pixels for the smallest unit of <see cref="BaseTimeScaleType">BaseTimeScaleType</see>.
        /// </summary>
        public double BaseTimeUnitWidth {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            // The SetValue runs inside a DelayUpdates scope, so the change callback, and the
            // header recomputation it triggers, execute before the scope is disposed.
            set {
                using (new DelayUpdates()) {
                    SetValue(BaseTimeUnitWidthProperty, value);
                }
            }
        }

        /// <summary>
        /// Minimum width in pixels for the smallest unit of <see cref="BaseTimeScaleType">BaseTimeScaleType</see>.
        /// </summary>
        public double BaseTimeUnitWidthMinimum {
            get { return (double)GetValue(BaseTimeUnitWidthMinimumProperty); }
            // Checked here and again in the change callback. Bindings and styles set the
            // dependency property directly without passing through this setter.
            set {
                if (value <= 0) {
                    throw new Exception("GanttBase.BaseTimeUnitWidthMinimum cannot be less than or equal to 0.");
                }
                using (new DelayUpdates()) {
                    SetValue(BaseTimeUnitWidthMinimumProperty, value);
                }
            }
        }

        /// <summary>
        /// Maximum width in pixels for the smallest unit of <see cref="BaseTimeScaleType">BaseTimeScaleType</see>.
        /// </summary>
        public double BaseTimeUnitWidthMaximum {
            get { return (double)GetValue(BaseTimeUnitWidthMaximumProperty); }
            set {
                using (new DelayUpdates()) {
                    SetValue(BaseTimeUnitWidthMaximumProperty, value);
                }
            }
        }

        /// <summary>
        /// Runs after the value is stored. Out-of-range values throw to the caller of SetValue.
        /// Valid changes recompute the viewable headers, which depend on the width, then raise
        /// Zoomed with zoomedIn true when the width grew, e.g. 25→30.
        /// </summary>
        static void BaseTimeUnitWidthChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GanttBase chart = d as GanttBase;
            if ((double)e.NewValue < chart.BaseTimeUnitWidthMinimum) {
                throw new Exception("GanttBase.BaseTimeUnitWidth cannot be less than " + chart.BaseTimeUnitWidthMinimum + ".");
            }
            if ((double)e.NewValue > chart.BaseTimeUnitWidthMaximum) {
                throw new Exception("GanttBase.BaseTimeUnitWidth cannot be greater than " + chart.BaseTimeUnitWidthMaximum + ".");
            }
            chart.OnHeadersChanged();
            chart.OnZoomed((double)e.OldValue > (double)e.NewValue);
        }

        /// <summary>
        /// Only the lower bound is enforced here. Lowering the maximum below the current width is
        /// not checked until the width itself changes.
        /// </summary>
        static void BaseTimeUnitWidthMaximumChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GanttBase chart = d as GanttBase;
            if ((double)e.NewValue < chart.BaseTimeUnitWidthMinimum) {
                throw new Exception("GanttBase.BaseTimeUnitWidthMaximum cannot be less than the BaseTimeUnitWidthMinimum value.");
            }
        }

        static void BaseTimeUnitWidthMinimumChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if ((double)e.NewValue <= 0) {
                throw new Exception("GanttBase.BaseTimeUnitWidthMinimum cannot be less than or equal to 0.");
            }
        }

        public bool IsStartTimesReadOnly {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }

        public bool IsReadOnly {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool IsEffortReadOnly {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }

        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }

        /// <summary>
        /// Retrieves or sets the WorkTimeSchedule object specifying the working schedule.
        /// </summary>
        public WorkTimeSchedule WorkTimeSchedule {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        private static void WorkTimeScheduleChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as GanttBase).OnWorkTimeScheduleChanged();
        }

        /// <summary>
        /// Each header carries its own schedule property, so a new schedule must be copied to every
        /// header definition.
        /// </summary>
        protected virtual void OnWorkTimeScheduleChanged() {
            UpdateCalendarSettingInScaleHeaders();
        }

        /// <summary>
        /// Unhooking the old collection stops edits to a detached header list from still
        /// recomputing this control's headers.
        /// </summary>
        static void HeadersChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            GanttBase chart = d as GanttBase;
            var x = e.OldValue as TimeScaleHeaderDefinitions;
            if (x != null) {
                x.CollectionChanged -= chart.headers_CollectionChanged;
            }
            x = e.NewValue as TimeScaleHeaderDefinitions;
            if (x != null) {
                x.CollectionChanged += chart.headers_CollectionChanged;
            }
            chart.OnHeadersChanged();
        }

        void headers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            OnHeadersChanged();
        }

        /// <summary>
        /// Overwrites each header's WorkTimeSchedule with the control's value. Any schedule set on
        /// a single header is replaced whenever headers or the schedule change.
        /// </summary>
        void UpdateCalendarSettingInScaleHeaders() {
            if (TimeScaleHeaders != null) {
                foreach (var header in TimeScaleHeaders) {
                    WorkTimeSchedule x = (WorkTimeSchedule)header.GetValue(TimeScaleHeaderDefinition.WorkTimeScheduleProperty);
                    header.SetValue(TimeScaleHeaderDefinition.WorkTimeScheduleProperty, WorkTimeSchedule);
                }
            }
        }

        /// <summary>
        /// Chart zooming options.
        /// </summary>
        public ChartZoomOptions ZoomOptions { get; set; }

        public ChartScrollOptions ScrollOptions { get; set; }

        public double MinTimeUnitWidthForHeaderVisibility {
            get { return (double)GetValue(MinTimeUnitWidthForHeaderVisibilityProperty); }
            set { SetValue(MinTimeUnitWidthForHeaderVisibilityProperty, value); }
        }

        static void MinTimeUnitWidthForHeaderVisibilityChangedStatic(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if ((double)e.NewValue < 10.0) {
                throw new Exception("MinTimeUnitWidthForHeaderVisibility cannot be less than 10.");
            }
        }

        /// <summary>
        /// Handles the chart's PreviewMouseWheel and the headers' MouseWheel. It zooms with a plain
        /// wheel over the header strip, or with Ctrl+wheel over the chart, each only if that
        /// ZoomOptions flag is set; otherwise, with the table shown, the wheel scrolls the table
        /// one small step.
        /// </summary>
        void Chart_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e) {
            bool doZoom = false;
            // FindAncestor must return this control's own header strip, so a plain wheel elsewhere
            // in the chart does not zoom.
            if (Keyboard.Modifiers == ModifierKeys.None && (e.OriginalSource as DependencyObject).FindAncestor<TimeSpanHeaders>() == TimeSpanHeaders &&
                (ZoomOptions & ChartZoomOptions.MouseWheelZoomOnTimeScaleHeaders) == ChartZoomOptions.MouseWheelZoomOnTimeScaleHeaders) {
                doZoom = true;
            }
            if (!doZoom && Keyboard.Modifiers == ModifierKeys.Control &&
                sender == GanttChart &&
                (ZoomOptions & ChartZoomOptions.MouseWheelZoomOnGanttChart) == ChartZoomOptions.MouseWheelZoomOnGanttChart) {
                doZoom = true;
            }
            if (doZoom) {
                e.Handled = true;
                // Mouse.MouseWheelDeltaForOneLine is 120, so one notch (±120) is one zoom step.
                // High-resolution wheels sending smaller deltas divide to 0 steps, leaving the
                // width unchanged while the event is still marked handled.
                int delta = e.Delta / Mouse.MouseWheelDeltaForOneLine;
                ZoomBySteps(delta);
            }

            // The chart is not scrolled directly here. Scrolling the table raises its scroll bar
            // change, and the chart follows through the table-to-chart sync path.
            if (!doZoom && GanttChart.IsGridVisible && GetGanttTable() != null) {
                var table = GetGanttTable().AsControl as GanttTableBase;
                if (table.GetScrollProvider().VerticallyScrollable) {
                    if (e.Delta > 0) {
                        table.GetScrollProvider().Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
                    } else {
                        table.GetScrollProvider().Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
                    }
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Each step changes the width by 10% of the running value, so steps compound. From 25, two
        /// steps in give 27.5 then 30.25, and two steps out give 22.5 then 20.25. Zero steps
        /// re-validate the current width.
        /// </summary>
        public void ZoomBySteps(int steps) {
            bool zoomOut = steps < 0;
            steps = Math.Abs(steps);
            double next = BaseTimeUnitWidth;
            for (int i = 0; i < steps; i++) {
                if (zoomOut) {
                    next -= next * 0.1;
                } else {
                    next += next * 0.1;
                }
            }
            ValidateAndSetBaseTimeUnitWidth(next);
        }

        /// <summary>
        /// Clamps in three stages, then lets BeforeZooming cancel. First the coarsest header is
        /// kept wide enough to be shown, then the width is held between the configured minimum and
        /// maximum, which override the first stage. Setting the width directly would throw on
        /// out-of-range values, which this path avoids.
        /// </summary>
        internal void ValidateAndSetBaseTimeUnitWidth(double newWidth) {
            // The coarsest header is the first one. Its span in base units times the width gives
            // its on-screen width. An empty TimeScaleHeaders makes First throw.
            double oneUnit = GetCurrentTimeUnitsForBaseType(TimeScaleHeaders.First());
            if (oneUnit * newWidth < MinTimeUnitWidthForHeaderVisibility) {
                // A CanAllowBTUW handler may set Allow to true to permit the narrower width. With
                // no handler attached, the width is always raised. With oneUnit 1 and a minimum of
                // 10, a requested 8 becomes 10.
                var allow = true;
                if (CanAllowBTUW != null) {
                    var args = new CanAllowBTUWEventArgs(newWidth) { Allow = false };
                    CanAllowBTUW(this, args);
                    allow = !args.Allow;
                }
                if (allow) {
                    newWidth = MinTimeUnitWidthForHeaderVisibility / oneUnit;
                }
            }

            if (newWidth < BaseTimeUnitWidthMinimum) {
                newWidth = BaseTimeUnitWidthMinimum;
            }
            if (newWidth > BaseTimeUnitWidthMaximum) {
                newWidth = BaseTimeUnitWidthMaximum;
            }

            if (OnBeforeZooming(newWidth)) {
                BaseTimeUnitWidth = newWidth;
            }
        }

        /// <summary>
        /// Returns the equivalent time units of the passed header definition's time unit for the baseTimeScaleType.
        /// </summary>
        /// <param name="headerDef">
        /// </param>
        /// <returns>
        /// Equivalent time units of the passed header definition's time unit for the baseTimeScaleType.
        /// </returns>
        internal double GetCurrentTimeUnitsForBaseType(TimeScaleHeaderDefinition headerDef) {
            TimeScaleType type = headerDef.Type;
            int units = 1;
            if (type == TimeScaleType.Custom) {
                if (headerDef.CustomTimeScaleTypeHint == null) {
                    throw new Exception("CustomTimeScaleTypeHint is not set in TimeScaleHeaderDefinition of TimeScaleType.Custom.");
                }

                type = headerDef.CustomTimeScaleTypeHint.EquivalentType;
                units = headerDef.CustomTimeScaleTypeHint.EquivalentUnits;
            }
            return TimeComputingUtils.ConvertToApproxUnitsOfBaseType(BaseTimeScaleType, type, units);
        }

        internal event CanAllowUserSettingBTUWEventHandler CanAllowBTUW;

        /// <summary>
        /// Returns false when any handler set Cancel. All handlers share one args object, so the
        /// last one to write Cancel decides.
        /// </summary>
        protected virtual bool OnBeforeZooming(double newBTUW) {
            if (BeforeZooming != null) {
                BeforeZoomEventArgs device = new BeforeZoomEventArgs(newBTUW);
                BeforeZooming(this, device);
                return !device.Cancel;
            }
            return true;
        }

        public event EventHandler<BeforeZoomEventArgs> BeforeZooming;

        public event ZoomedEventHandler Zoomed;

        protected void OnZoomed(bool zoomedIn) {
            if (Zoomed != null) {
                Zoomed(this, new ZoomedEventArgs(zoomedIn));
            }
        }

        /// <summary>
        /// Recomputes the derived scale state from the headers: the schedule is pushed to each
        /// header, then headers are walked from last (finest) to first, collecting up to two that
        /// are viewable at the current width. The finest header decides the base scale type, which
        /// is also copied into every header.
        /// </summary>
        internal virtual void OnHeadersChanged() {
            UpdateCalendarSettingInScaleHeaders();
            var headers = TimeScaleHeaders;
            var bottomTwo = new BottomTwoHeaderDefinitions();
            if (headers != null && headers.Count > 0) {
                int lastIndex = headers.Count - 1;
                // The base type comes from the finest header even when that header is too narrow
                // to be shown.
                TimeScaleType lcd = GetBaseScaleTypeLCD(headers[lastIndex]);
                if (headers != null) {
                    for (int i = headers.Count - 1; i >= 0; i--) {
                        if (IsHeaderViewable(headers[i], lcd)) {
                            bottomTwo.Add(headers[i]);
                            if (bottomTwo.Count == 2) {
                                break;
                            }
                        }
                    }
                }

                // Skipping the set when the content matches avoids a change notification, and the
                // rebinding it would cause, on every zoom step that leaves the visible header pair
                // unchanged.
                if (!TimeScaleHeaderDefinitions.IsContentEqual((TimeScaleHeaderDefinitions)GetValue(BottomTwoHeadersProperty), bottomTwo)) {
                    SetValue(BottomTwoHeadersProperty, bottomTwo);
                }
                BaseTimeScaleType = lcd;

                foreach (var header in headers) {
                    header.BaseTimeScaleType = lcd;
                }
            } else {
                SetValue(BottomTwoHeadersProperty, null);
            }
        }

        /// <summary>
        /// A Custom finest header without a hint falls back to Days here, whereas IsHeaderViewable
        /// and GetCurrentTimeUnitsForBaseType throw for the same header.
        /// </summary>
        TimeScaleType GetBaseScaleTypeLCD(TimeScaleHeaderDefinition lastHeader) {
            TimeScaleType units = lastHeader.Type;
            if (units == TimeScaleType.Custom) {
                units = TimeScaleType.Days;
                if (lastHeader.CustomTimeScaleTypeHint != null) {
                    units = lastHeader.CustomTimeScaleTypeHint.EquivalentType;
                }
            }
            units = AdjustBaseScaleType(units);
            return units;
        }

        /// <summary>
        /// Any type whose enum value is above Days is clamped to Days, so the base scale is never
        /// coarser than Days.
        /// </summary>
        internal static TimeScaleType AdjustBaseScaleType(TimeScaleType type) {
            if (type > TimeScaleType.Days) {
                return TimeScaleType.Days;
            }
            return type;
        }

        /// <summary>
        /// A header is viewable when its span in base units times BaseTimeUnitWidth reaches
        /// MinTimeUnitWidthForHeaderVisibility. For example, with an Hours base, an Hours header at
        /// width 8 and a minimum of 10, 1 × 8 &lt; 10, so it is hidden.
        /// </summary>
        public bool IsHeaderViewable(TimeScaleHeaderDefinition def, TimeScaleType baseScaleType) {
            TimeScaleType type = def.Type;
            int units = 1;
            if (type == TimeScaleType.Custom) {
                if (def.CustomTimeScaleTypeHint == null) {
                    throw new Exception("CustomTimeScaleTypeHint is not set in TimeScaleHeaderDefinition of TimeScaleType.Custom.");
                }
                type = def.CustomTimeScaleTypeHint.EquivalentType;
                units = def.CustomTimeScaleTypeHint.EquivalentUnits;
            }
            if (TimeComputingUtils.ConvertToApproxUnitsOfBaseType(baseScaleType, type, units) * BaseTimeUnitWidth < MinTimeUnitWidthForHeaderVisibility) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// When the base is finer than Days but the finest viewable header is Days, the chart
        /// renders against Days instead of the base type.
        /// </summary>
        public virtual TimeScaleType GetBTSTToRenderAgainst() {
            if (BaseTimeScaleType < TimeScaleType.Days) {
                if (BottomTwoHeaders != null && BottomTwoHeaders.Count > 0 && BottomTwoHeaders[0].Type == TimeScaleType.Days) {
                    return TimeScaleType.Days;
                }
                return BaseTimeScaleType;
            }
            return BaseTimeScaleType;
        }

        /// <summary>
        /// Matches GetBTSTToRenderAgainst: rendering against Days turns the per-unit width into a
        /// per-day width, which is ×24 for an Hours base and ×1440 for a Minutes base. With an
        /// Hours base at 25, that is 600 per day. The product is computed in decimal and converted
        /// back to double.
        /// </summary>
        public virtual double GetBTUWToRenderAgainst() {
            if (BaseTimeScaleType < TimeScaleType.Days) {
                if (BottomTwoHeaders != null && BottomTwoHeaders.Count > 0 && BottomTwoHeaders[0].Type == TimeScaleType.Days) {
                    if (BaseTimeScaleType == TimeScaleType.Hours) {
                        return (double)((decimal)BaseTimeUnitWidth * 24);
                    }
                    return (double)((decimal)BaseTimeUnitWidth * 1440);
                }
                return BaseTimeUnitWidth;
            }
            return BaseTimeUnitWidth;
        }

        public GanttChart GanttChart { get; protected set; }

        /// <summary>
        /// Taken from the chart on its first Loaded, and used to tell wheel events over the header
        /// strip apart from others.
        /// </summary>
        TimeSpanHeaders TimeSpanHeaders { get; set; }

        public GridSplitter GanttSplitter { get; protected set; }

        public Grid TopGridContainer { get; protected set; }

        internal Canvas PrintCanvas { get; set; }

        internal Canvas PrintCanvas2 { get; set; }

        public event EventHandler<DependencyLineEventArgs> DependencyLineAdded;

        protected internal void OnDependencyLineAdded(DependencyLineEventArgs args) {
            if (DependencyLineAdded != null) {
                DependencyLineAdded(this, args);
            }
        }

        public event EventHandler<DependencyLineEventArgs> DependencyLineRemoved;

        protected internal void OnDependencyLineRemoved(DependencyLineEventArgs args) {
            if (DependencyLineRemoved != null) {
                DependencyLineRemoved(this, args);
            }
        }

        public Brush DependencyLineBarStroke {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set {
                SetValue(DependencyLineBarStrokeProperty, value);
            }
        }

        public Binding DependencyLookBinding {
            get { return (Binding)GetValue(DependencyLookBindingProperty); }
            set {
                SetValue(DependencyLookBindingProperty, value);
            }
        }

        bool _isPrinting;
        internal bool IsPrinting {
            get { return _isPrinting; }
            set { _isPrinting = value; }
        }



        /// <summary>
        /// Builds print visuals with unbounded size and captures them at 96 DPI. VisibleChart is
        /// cropped horizontally from 0 to the chart's current width. Any option not listed returns
        /// null, and the visuals are disposed before returning.
        /// </summary>
        public BitmapSource ExportAsImage(PrintOptions printOptions) {
            double w = GanttChart.ActualWidth;
            GanttPrintVisuals g = new GanttPrintVisuals(this, printOptions,
                new Size(double.MaxValue, double.MaxValue));

            BitmapSource bs = null;
            switch (printOptions) {
                case PrintOptions.WYSIWYG:
                case PrintOptions.Full:
                case PrintOptions.Full2:
                case PrintOptions.Chart:
                case PrintOptions.Grid:
                    bs = GanttPrintVisuals.CaptureScreen(g.GetVisual(0, double.MaxValue, double.MaxValue), 96, 96);
                    break;
                case PrintOptions.VisibleChart:
                    bs = GanttPrintVisuals.CaptureScreen(g.GetVisual(0, double.MaxValue, double.MaxValue), 96, 96, 0, GanttChart.ActualWidth);
                    break;
            }

            g.Dispose();
            return bs;
        }

        internal void AppendAsImageToCanvas(Canvas canvas, BitmapSource bs, double canvasLeft) {
            AppendAsImageToCanvas(canvas, bs, canvasLeft, 0);
        }

        /// <summary>
        /// Places a captured bitmap as an Image child at the given canvas position. The canvas owns
        /// the Image afterwards.
        /// </summary>
        internal void AppendAsImageToCanvas(Canvas canvas, BitmapSource bs, double canvasLeft, double canvasTop) {
            Image image = new Image();
            image.Source = bs;

            Canvas.SetLeft(image, canvasLeft);
            Canvas.SetTop(image, canvasTop);
            canvas.Children.Add(image);
        }

        protected internal virtual void OnBeforePrint(PrintEventArgs args) {
            if (BeforePrint != null) {
                BeforePrint(this, args);
            }
        }

        public event EventHandler<PrintEventArgs> BeforePrint;

        /// <summary>
        /// Numbers items by their position in the table's ItemsSource. The counter advances for
        /// every item, including those without the display index interface, so indices always equal
        /// list positions. It also resets the virtualization height offset.
        /// </summary>
        internal void RefreshDisplayIndexOfTableChildrenDirect() {
            VirtualizationHeightOffset = 0;
            int index = 0;
            foreach (var item in GetGanttTable().ItemsSource) {
                if (item is IHasDisplayIndexInfo) {
                    (item as IHasDisplayIndexInfo).DisplayIndex = index;
                }
                index++;
            }
        }

        protected abstract void RefreshDisplayIndexOfChildren();

        /// <summary>
        /// Only marks the refresh as pending. The work runs on the next LayoutUpdated pass.
        /// </summary>
        internal void RefreshDisplayIndex() {
            _refreshDisplayIndexOnLayoutUpdated = true;
        }

        /// <summary>
        /// While the chart is missing or not loaded, the flag stays set so a later layout pass
        /// retries. Once attempted, the finally clears it even if the refresh throws.
        /// </summary>
        void GanttBase_LayoutUpdated(object sender, System.EventArgs e) {
            if (_refreshDisplayIndexOnLayoutUpdated) {
                if (GanttChart == null || !GanttChart.IsLoaded) {
                    return;
                }
                try {
                    RefreshDisplayIndexOfChildren();
                } finally {
                    _refreshDisplayIndexOnLayoutUpdated = false;
                }
            }
        }

        /// <summary>
        /// When neither this control nor the chart has a background, the chart area is given white
        /// so the captured image is not transparent.
        /// </summary>
        void OnBeforePrintingChart() {
            if (Background == null && GanttChart.Background == null) {
                GanttChart.TopContainerGrid.Background = new SolidColorBrush(Colors.White);
            }
        }

        /// <summary>
        /// Records print mode flags in the state object, creating one if null. For a full print of
        /// a chart that does not resize to fit, it saves the horizontal scroll offset in the state
        /// and scrolls to 0 so capture starts at the chart's beginning.
        /// </summary>
        internal virtual GanttPrintVisuals.OriginalState PrepareChartForPrinting(GanttPrintVisuals.OriginalState originalState, bool full) {
            if (originalState == null) {
                originalState = new GanttPrintVisuals.OriginalState();
            }

            if (full) {
                originalState.IsPrintingChart = true;
                originalState.IsPrintingVisibleChart = false;
            } else {
                originalState.IsPrintingChart = false;
                originalState.IsPrintingVisibleChart = true;
            }

            if (full && !GanttChart.ResizeToFit && GanttChart.ScrollViewerElement != null) {
                originalState.ChartScrollPos = GanttChart.ScrollViewerElement.HorizontalOffset;
                GanttChart.ScrollViewerElement.ScrollToHorizontalOffset(0);
            }

            OnBeforePrintingChart();
            GanttChart.BeforePrint();

            return originalState;
        }

        public event EventHandler GanttChartLoaded;

        public bool IsGanttChartLoaded { get; private set; }

        /// <summary>
        /// Template parts are looked up by name, and any missing part stays null. This must run
        /// before anything relying on GanttChart, since that property is only assigned here.
        /// </summary>
        public override void OnApplyTemplate() {
            PrintCanvas = GetTemplateChild("printCanvas1") as Canvas;
            PrintCanvas2 = GetTemplateChild("printCanvas2") as Canvas;
            GanttChart = GetTemplateChild("GanttChart") as GanttChart;
            GanttSplitter = GetTemplateChild("GanttSplitter") as GridSplitter;
            TopGridContainer = GetTemplateChild("TopGridContainer") as Grid;

            // The template-applied notification is attempted after the parts are assigned, so its
            // handlers can use GanttChart.
            base.OnApplyTemplate();
            RaiseTemplateApplied();
            if (GanttChart != null) {
                GanttChart.ApplyBarWidthOptimization = ApplyBarWidthOptimization;
                // A new Loaded handler is attached on each template application. The header strip
                // is wired only once because of the null check, and GanttChartLoaded is raised
                // only on the first load.
                GanttChart.Loaded += (sender, args) => {
                    if (TimeSpanHeaders == null) {
                        TimeSpanHeaders = GanttChart.TimeSpanHeaders;
                        if (TimeSpanHeaders != null) {
                            TimeSpanHeaders.MouseWheel += Chart_PreviewMouseWheel;
                        }
                    }

                    var vert = GanttChart.GetNonVirtualizedVerticalScrollBar();
                    if (vert != null) {
                        vert.ValueChanged += chartVertSB_ValueChanged;
                    }
                    vert = GanttChart.GetVirtualizedVerticalScrollBar();
                    if (vert != null) {
                        vert.ValueChanged += chartVertSB_ValueChanged;
                    }

                    if (!IsGanttChartLoaded) {
                        IsGanttChartLoaded = true;
                        GanttChartLoaded?.Invoke(this, System.EventArgs.Empty);
                    }
                };


                // Preview routing lets this handler zoom or scroll before the chart's own scroll
                // viewer consumes the wheel.
                GanttChart.PreviewMouseWheel += Chart_PreviewMouseWheel;
            }
        }

        /// <summary>
        /// Syncs the grid to the chart's scroll percentage only when the chart reports
        /// IsGridVisible as false and the table is a DataGrid, unless the one-shot
        /// ignoreChartScroll flag is set.
        /// </summary>
        void chartVertSB_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            try {
                if (!ignoreChartScroll && GanttChart != null && !GanttChart.IsGridVisible && GetGanttTable() != null && GetGanttTable().AsControl is DataGrid) {
                    SyncGridWithChartScrollPosition();
                }
            } finally {
                ignoreChartScroll = false;
            }
        }

        /// <summary>
        /// Table-to-chart sync by proportion: the DataGrid's vertical position is applied to the
        /// chart as a scroll percentage.
        /// </summary>
        void SyncChartWithGridScrollPosition() {
            if (GetGanttTable() != null && GetGanttTable().AsControl is DataGrid) {
                double scrollValue = ((DataGrid)GetGanttTable().AsControl).GetVerticalScrollPosition();
                GanttChart.SetVerticalScrollPercent(scrollValue);
            }
        }

        /// <summary>
        /// Chart-to-table counterpart of SyncChartWithGridScrollPosition, driving the DataGrid by
        /// the chart's scroll percentage.
        /// </summary>
        void SyncGridWithChartScrollPosition() {
            if (GetGanttTable() != null && GetGanttTable().AsControl is DataGrid) {
                double scrollPercent = GanttChart.GetVerticalScrollPercent();
                ((DataGrid)GetGanttTable().AsControl).ScrollToPercent(ScrollDirection.Up, scrollPercent);
            }
        }

        public event EventHandler TemplateApplied;

        /// <summary>
        /// Raises TemplateApplied at most once per instance, and only when the subclass reports it
        /// is ready. Subclasses can call this again later if CanRaiseTemplateApplied was false
        /// during OnApplyTemplate.
        /// </summary>
        protected void RaiseTemplateApplied() {
            if (_templateAppliedRaised || !CanRaiseTemplateApplied()) {
                return;
            }
            _templateAppliedRaised = true;
            OnTempalteApplied();
        }

        /// <summary>
        /// Hooks the chart's Loaded event so that the mouse row hover sync is attached when the
        /// chart loads.
        /// </summary>
        void OnTempalteApplied() {
            if (GanttChart != null) {
                GanttChart.Loaded += GanttChart_Loaded;
            }
            if (TemplateApplied != null) {
                TemplateApplied(this, System.EventArgs.Empty);
            }
        }

        protected abstract bool CanRaiseTemplateApplied();
        
        public RoundToOptions RoundTimeEditsTo {
            get { return (RoundToOptions)GetValue(RoundTimeEditsToProperty); }
            set {
                SetValue(RoundTimeEditsToProperty, value);
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public static CultureInfo EnglishCulture {
            get {
                if (_englishCulture == null) {
                    _englishCulture = new CultureInfo("en-us");
                }
                return _englishCulture;
            }
        }

        /// <summary>
        /// Rounds a duration by anchoring it at today's UTC midnight, rounding the resulting time,
        /// and subtracting the anchor. With FifteenMinutes, 1:20 becomes 1:30. Durations over a day
        /// work because the anchor moves across dates.
        /// </summary>
        public TimeSpan RoundUp(TimeSpan ts) {
            DateTime d = DateTime.UtcNow.Date;
            DateTime x = d + ts;
            x = RoundTime(x, GetActualRoundToOption());
            return x - d;
        }

        public DateTime RoundUp(DateTime date) {
            return RoundTime(date, GetActualRoundToOption());
        }

        public TimeSpan RoundDown(TimeSpan ts) {
            DateTime d = DateTime.UtcNow.Date;
            DateTime x = d + ts;
            x = RoundTimeDown(x, GetActualRoundToOption());
            return x - d;
        }

        public DateTime RoundDown(DateTime date) {
            return RoundTimeDown(date, GetActualRoundToOption());
        }

        /// <summary>
        /// If RoundTimeEditsTo is Auto, It just computes the RoundToOptions depending
        /// on the base time scale type.
        /// </summary>
        /// <returns></returns>
        public RoundToOptions GetActualRoundToOption() {
            // An explicit option always wins. Auto maps the base scale to a grain: Days gives
            // FifteenMinutes, Hours gives Minute, Minutes gives none, and Weeks, Months or Years
            // give Day. Any other base type stays Auto, which the rounding methods treat as no
            // rounding.
            if (RoundTimeEditsTo != RoundToOptions.Auto) {
                return RoundTimeEditsTo;
            }

            RoundToOptions value = RoundTimeEditsTo;
            switch (BaseTimeScaleType) {
                case TimeScaleType.Days:
                    value = RoundToOptions.FifteenMinutes;
                    break;
                case TimeScaleType.Minutes:
                    value = RoundToOptions.None;
                    break;
                case TimeScaleType.Hours:
                    value = RoundToOptions.Minute;
                    break;
                case TimeScaleType.Months:
                    value = RoundToOptions.Day;
                    break;
                case TimeScaleType.Weeks:
                    value = RoundToOptions.Day;
                    break;
                case TimeScaleType.Years:
                    value = RoundToOptions.Day;
                    break;
            }
            return value;
        }

        /// <summary>
        /// Rounds up to the next boundary of the chosen grain; values already on a boundary are
        /// kept. Except for Day and HalfDay, the result is rebuilt from its fields with
        /// DateTimeKind.Utc whatever the input's kind, and seconds and smaller parts are dropped in
        /// the minute-based cases.
        /// </summary>
        protected virtual DateTime RoundTime(DateTime dateTime, RoundToOptions roundTo) {
            int h = dateTime.Hour;
            switch (roundTo) {
                case RoundToOptions.None:
                case RoundToOptions.Auto:
                    return dateTime;
                // Values exactly at midnight or noon are kept. Before noon, a value goes to noon,
                // e.g. 09:00→12:00; after noon, it goes to the next midnight, e.g. 15:00→00:00 the
                // next day.
                case RoundToOptions.HalfDay:
                    if (dateTime.Date == dateTime || dateTime.Date + TimeSpan.FromHours(12) == dateTime) {
                        return dateTime;
                    } else if (h < 12) {
                        return dateTime.Date + TimeSpan.FromHours(12);
                    } else {
                        return dateTime.Date + TimeSpan.FromDays(1);
                    }
                case RoundToOptions.Day:
                    // Day rounding goes up to the next midnight; a value already at midnight
                    // stays on the same date.
                    if (dateTime.Date < dateTime) {
                        return dateTime.Date + TimeSpan.FromDays(1);
                    }
                    return dateTime.Date;
                case RoundToOptions.Hour:
                    // Truncates to the hour and adds an hour if anything was cut off: 10:20→11:00,
                    // and 23:20→00:00 the next day through DateTime addition.
                    var roundedH = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, h, 0, 0, DateTimeKind.Utc);
                    if (roundedH < dateTime) {
                        roundedH += TimeSpan.FromHours(1);
                    }
                    return roundedH;
                case RoundToOptions.ThirtyMinutes:
                    // Minutes 1–30 go to :30 and 31–59 to the next hour. 10:45 becomes 11:00. At
                    // 23:50, the hour becomes 24, so it wraps to 0 and the date advances a day.
                    int m = dateTime.Minute;
                    if (m == 0) {
                        m = 0;
                    } else if (m <= 30) {
                        m = 30;
                    } else if (m <= 59) {
                        m = 0;
                        h++;
                    }
                    if (h > 23) {
                        h = 0;
                        dateTime += TimeSpan.FromDays(1);
                    }
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, h, m, 0, DateTimeKind.Utc);
                case RoundToOptions.FifteenMinutes:
                    // Minutes round up to the next quarter, e.g. 10:07→10:15 and 10:52→11:00. An
                    // hour pushed past 23 wraps to 0 on the following date.
                    int m2 = dateTime.Minute;
                    if (m2 == 0) {
                        m2 = 0;
                    } else if (m2 <= 15) {
                        m2 = 15;
                    } else if (m2 <= 30) {
                        m2 = 30;
                    } else if (m2 <= 45) {
                        m2 = 45;
                    } else if (m2 <= 59) {
                        m2 = 0;
                        h++;
                    }
                    if (h > 23) {
                        h = 0;
                        dateTime += TimeSpan.FromDays(1);
                    }
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, h, m2, 0, DateTimeKind.Utc);
                case RoundToOptions.Minute:
                    // Truncates seconds and adds a minute if any were cut off: 10:20:30→10:21:00,
                    // while 10:20:00 is kept.
                    var roundedM = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, h, dateTime.Minute, 0, DateTimeKind.Utc);
                    if (roundedM < dateTime) {
                        roundedM += TimeSpan.FromMinutes(1);
                    }
                    return roundedM;
                default:
                    return dateTime;
            }
        }

        /// <summary>
        /// Mirror of RoundTime that truncates to the start of the grain instead. Apart from Day and
        /// HalfDay, results are rebuilt with DateTimeKind.Utc.
        /// </summary>
        protected virtual DateTime RoundTimeDown(DateTime dateTime, RoundToOptions roundTo) {
            int h = dateTime.Hour;
            switch (roundTo) {
                case RoundToOptions.None:
                case RoundToOptions.Auto:
                    return dateTime;
                case RoundToOptions.HalfDay:
                    // Midnight and noon are kept. 09:00 goes to 00:00 and 15:00 goes to 12:00 on
                    // the same date.
                    if (dateTime.Date == dateTime || dateTime.Date + TimeSpan.FromHours(12) == dateTime) {
                        return dateTime;
                    } else if (h < 12) {
                        return dateTime.Date;
                    } else {
                        return dateTime.Date + TimeSpan.FromHours(12);
                    }
                case RoundToOptions.Day:
                    return dateTime.Date;
                case RoundToOptions.Hour:
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, h, 0, 0, DateTimeKind.Utc);
                case RoundToOptions.ThirtyMinutes:
                    // Minutes below 30 become :00 and 30–59 become :30, so 10:47 becomes 10:30.
                    int m = dateTime.Minute;
                    if (m == 0 || m < 30) {
                        m = 0;
                    } else if (m == 30 || m <= 59) {
                        m = 30;
                    }
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, h, m, 0, DateTimeKind.Utc);
                case RoundToOptions.FifteenMinutes:
                    // Each minute falls to the start of its quarter, so 10:44 becomes 10:30 and
                    // 10:59 becomes 10:45.
                    int m2 = dateTime.Minute;
                    if (m2 == 0 || m2 < 15) {
                        m2 = 0;
                    } else if (m2 == 15 || m2 < 30) {
                        m2 = 15;
                    } else if (m2 == 30 || m2 < 45) {
                        m2 = 30;
                    } else if (m2 == 45 || m2 <= 59) {
                        m2 = 45;
                    }
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, h, m2, 0, DateTimeKind.Utc);
                case RoundToOptions.Minute:
                    return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, h, dateTime.Minute, 0, DateTimeKind.Utc);
                default:
                    return dateTime;
            }
        }

        /// <summary>
        /// The row hover handlers go on the Grid inside the chart's scroll content presenter.
        /// Removing them before adding keeps one subscription when Loaded fires again.
        /// </summary>
        void GanttChart_Loaded(object sender, RoutedEventArgs e) {
            // Reattach mouse/leave events for the chart
            if (GanttChart != null && GanttChart.ScrollViewerElement != null) {
                Grid grid = GanttChart.ScrollViewerElement.GetChild<ScrollContentPresenter>(false).GetChild<Grid>(false);
                grid.MouseMove -= Chart_MouseMove;
                grid.MouseLeave -= Chart_MouseLeave;
                grid.MouseMove += Chart_MouseMove;
                grid.MouseLeave += Chart_MouseLeave;
            }
        }

        void Chart_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            if (SyncRowBackgrounds) {
                var grid = GetGanttTable();
                if (grid != null) {
                    grid.SimulateMouseLeave();
                }
            }
        }

        /// <summary>
        /// Maps the pointer's vertical position into table coordinates and fixes x at 10 pixels
        /// inside the table, so the simulated move lands on the row level with the pointer in the
        /// chart.
        /// </summary>
        void Chart_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            if (SyncRowBackgrounds) {
                var grid = GetGanttTable();
                if (grid != null) {
                    var y = e.GetPosition(grid as FrameworkElement);
                    y = new Point(10, y.Y);
                    grid.SimulateMouseMoveAt(y);
                }
            }
        }

        /// <summary>
        /// Keeps the table scroll range matched to the chart content height minus the table scroll
        /// bar's height. With content 1000 and bar 300, max is 700: a Maximum of 690 is raised to
        /// 700, 704 is left alone (within a 5 px tolerance), and 710 is lowered to 700.
        /// </summary>
        protected void ValidateGridVerticalScrollBarMax(ScrollBar gridVertScrollBar) {
            if (GetGanttTable() == null || !GetGanttTable().ValidateGridVerticalScrollBarMax) {
                return;
            }
            if (GanttChart.UnvirtualizedContentControl == null) {
                return;
            }

            var max = GanttChart.UnvirtualizedContentControl.ActualHeight - GetGanttTable().VerticalScrollBar.ActualHeight;
            if (gridVertScrollBar.Maximum < max) {
                gridVertScrollBar.Maximum = max;
            }
            if (gridVertScrollBar.Maximum > max + 5) {
                gridVertScrollBar.Maximum = max;
            }
        }

        /// <summary>
        /// Entry point for subclasses when the table's vertical scroll bar moves. It drives the
        /// chart only while the table is shown, choosing the sync by virtualization mode, and
        /// always clears the one-shot ignoreGridScroll flag.
        /// </summary>
        protected void VerticalScrollBarChangedCommon(ScrollBar sbar, double newValue) {
            try {
                if (!ignoreGridScroll && GanttChart != null && GanttChart.IsGridVisible) {

                    if (!UseChartVirtualization) {
                        SyncScrollBarsForNonVirtualizedMode(sbar, newValue);
                    } else {
                        SyncScrollBarsForVirtualizedMode(newValue);
                    }
                }
            } finally {
                ignoreGridScroll = false;
            }
        }

        /// <summary>
        /// With a table, the table's scroll value is passed through as is. Without one, the pixel
        /// value is divided by RowHeight into rows, e.g. 100 / 20 gives 5.
        /// </summary>
        void SyncScrollBarsForVirtualizedMode(double newValue) {
            if (GanttChart != null && GanttChart.VirtualizingPanel != null) {
                if (GetGanttTable() != null) {
                    GanttChart.VerticalScrollViewerElementVirtualized.ScrollToVerticalOffset(newValue);
                } else {
                    var delta = newValue / RowHeight;
                    GanttChart.VerticalScrollViewerElementVirtualized.ScrollToVerticalOffset(delta);
                }
            }
        }

        /// <summary>
        /// Uses the same pixel offset when there is no table or the table syncs by scroll position.
        /// Otherwise it aligns rows via SyncChartToTableByRowPosition if the subclass allows it.
        /// </summary>
        void SyncScrollBarsForNonVirtualizedMode(ScrollBar scrollbar, double newValue) {
            if (GanttChart != null && GanttChart.VerticalScrollViewerElementUnVirtualized != null) {
                if (GetGanttTable() == null || GetGanttTable().SyncChartByScrollPosition) {
                    GanttChart.VerticalScrollViewerElementUnVirtualized.ScrollToVerticalOffset(newValue);
                } else {
                    if (GetGanttTable() != null && ShouldSyncChartToTableByRowPosition()) {
                        SyncChartToTableByRowPosition();
                    }
                }
            }
        }

        protected abstract bool ShouldSyncChartToTableByRowPosition();

        internal void VerticalScrollBar_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {

        }

        /// <summary>
        /// Defers a row alignment by about 100 ms: the one-shot timer (period Infinite) fires on a
        /// thread-pool thread, so the work is marshalled back to the UI dispatcher.
        /// </summary>
        void SyncAsynchronously() {
            if (GetGanttTable() == null) {
                return;
            }

            new Timer(state => {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(() => {
                        SyncChartToTableByRowPosition();
                        return;
                    }));
                return;
            }, null, 100, Timeout.Infinite);
        }

        protected abstract Visual GetMatchingChartRow(int index);

        /// <summary>
        /// Aligns a loaded table row with its chart row by scrolling the chart by the difference of
        /// their tops relative to this control. A grid row at y=40 and chart row at y=55 give an
        /// offset of 15, and the chart scrolls 15 further down.
        /// </summary>
        protected void SyncChartToTableByRowPosition() {
            // A zero height means the control is not laid out, so transforms would not give
            // meaningful positions.
            if (ActualHeight == 0) {
                return;
            }
            var gridRow = GetGanttTable().ALoadedRow as FrameworkElement;
            if (gridRow == null) {
                return;
            }
            // A null table here falls back to row index 0.
            int index = GetGanttTable()?.GetRowIndex(gridRow) ?? 0;
            double gridRowTop, chartRowTop;
            gridRowTop = gridRow.TransformToVisual(this).Transform(new Point(0, 0)).Y;
            chartRowTop = GetMatchingChartRow(index).TransformToVisual(this).Transform(new Point(0, 0)).Y;

            var chartOffset = chartRowTop - gridRowTop;
            if (chartOffset != 0) {
                var sv = GanttChart?.VerticalScrollViewerElementUnVirtualized;
                sv?.ScrollToVerticalOffset(sv.VerticalOffset + chartOffset);
            }
        }
    }
}
