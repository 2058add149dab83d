/*
 * Draws one dependency arrow of a Gantt chart as a polyline between a start item and an end item,
 * and recomputes its points when the bound view reports a vertical position change or, for
 * finish-to-start lines, an end item duration change. Content set on the control becomes its
 * IDependencyView, and bindings on that view supply the times, visibility and related-item
 * highlight. Updates flow from OnUpdateUI through the IUIUpdateable methods into
 * OnRecomputeLocation, which queues UpdatePosition on the dispatcher, or runs it at once while
 * printing. UpdatePosition classifies scrolled-out ends under chart virtualization, then one of
 * four routines, chosen by dependency type, builds the points, clamping x and moving off-screen
 * ends just outside the visible height. Each new PointCollection feeds converters that produce the
 * line and arrow geometries, while hover flips a flag that drives the highlight effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.Windows.Threading;
using MelleRa.Windows.Controls.Gantt.UIConverters;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Takes the default stroke from its parent GanttDependenciesControl and the row height from
    /// the parent's chart; item times, visibility and highlight come from DependencyView.
    /// </summary>
    public class GanttDependencyLine : GanttChartViewItemBase, IUIUpdateable
    {
        #region Data

        /// <summary>
        /// The parent control; UpdatePosition uses its ActualHeight as the visible height
        /// (cntHeight) when placing ends of scrolled-out items.
        /// </summary>
        private GanttDependenciesControl _gdc;
        /// <summary>
        /// True between OnMouseEnter and OnMouseLeave.
        /// </summary>
        internal bool _mouseHover;
        /// <summary>
        /// Set by every mouse move over the line and cleared after each right button down, so
        /// processUp is set only when a move came before the press.
        /// </summary>
        private bool processDown = false;
        private bool processUp = false;
        public GanttDependenciesControl GDC
        {
            get { return _gdc; }
        }

        #endregion

        private const bool RoundDown = true;
        private const bool RoundUp = false;

        /// <summary>
        /// Where one end item of the dependency lies relative to the visible rows, as worked out by
        /// DetermineActVisStates.
        /// </summary>
        private enum DepActivityVisState
        {
            Visible,
            ScrolledOutUp,
            ScrolledOutDown,
            Unknown
        }

        /// <summary>
        /// Visibility of both end items, passed by ref through the adjustment helpers; when both
        /// are Visible, GetAdjustedStartY and GetAdjustedEndY leave y values unchanged.
        /// </summary>
        private struct ActStates
        {
            public DepActivityVisState StartActState;
            public DepActivityVisState EndActState;

            public ActStates(DepActivityVisState startActState, DepActivityVisState endActState)
            {
                StartActState = startActState;
                EndActState = endActState;
            }

            /// <summary>
            /// True when either end lies above or below the visible rows; UpdatePosition stores
            /// this as the view's IsShowingPartialLine.
            /// </summary>
            public bool IsScrolledOut()
            {
                return (StartActState == DepActivityVisState.ScrolledOutUp ||
                    StartActState == DepActivityVisState.ScrolledOutDown ||
                    EndActState == DepActivityVisState.ScrolledOutDown ||
                    EndActState == DepActivityVisState.ScrolledOutUp);
            }

            /// <summary>
            /// True when either end is Unknown or both ends are scrolled out to the same side; for
            /// example Start and End both ScrolledOutUp gives true, while Start ScrolledOutUp with
            /// End ScrolledOutDown gives false because that line crosses the view.
            /// </summary>
            public bool IsOutOfView()
            {
                return (StartActState == DepActivityVisState.Unknown ||
                    EndActState == DepActivityVisState.Unknown ||
                    (StartActState != DepActivityVisState.Visible && StartActState == EndActState));
            }
        }

        public GanttDependencyLine(GanttDependenciesControl parent)
            : base(parent)
        {
            DefaultStyleKey = typeof(GanttDependencyLine);
            _gdc = parent;
            PolylinePoints = new PointCollection();
            // The parent's DependencyLineBarStroke is the stroke UpdateColors falls back to when
            // no item-specific line brush is set.
            SetBinding(DependencyLineBarStrokeProperty, new Binding("DependencyLineBarStroke") { Source = parent });
            SetBinding(CustomColorBindingProperty, new Binding("DependencyLookBinding") { Source = GanttBase });
            // These self-relative bindings go through DependencyView, so they stay empty until
            // OnContentChanged sets the view and then pick up its start time, end time and
            // visibility.
            SetBinding(StartTimeProperty, new Binding("DependencyView.StartTime") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
            SetBinding(EndTimeProperty, new Binding("DependencyView.EndTime") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
            SetBinding(RowHeightProperty, new Binding("RowHeight") { Source = ((GanttChartRows)parent).GC });
            SetBinding(VisibilityProperty, new Binding("DependencyView.Visibility") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
            // Both geometries are derived from PolylinePoints by converters; the update routines
            // always assign a new collection, and each assignment re-runs both converters.
            SetBinding(PolylineGeometryProperty, new Binding("PolylinePoints")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Converter = new PointsToArrowLinePathConverter()
            });
            SetBinding(ArrowGeometryProperty, new Binding("PolylinePoints")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Converter = new PointsToArrowGeometryConverter()
            });
            // Highlight chain: HighlightChanged feeds IsHighlighted through a converter that gets
            // this line, and IsHighlighted feeds HighlightEffect; flipping HighlightChanged forces
            // a value change, so the converter re-evaluates every time.
            SetBinding(IsHighlightedProperty, new Binding("HighlightChanged")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Converter = new DepLineHighlightChangedToBoolConverter(this)
            });
            SetBinding(HighlightEffectProperty, new Binding("IsHighlighted")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Converter = new BoolToHighlightEffectConverter()
            });
            SetBinding(IsRelatedItemHighlightedProperty, new Binding("DependencyView.IsRelatedItemHighlighted") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });

            // Keeps OnRecomputeLocation from running until OnApplyTemplate has set this to true.
            IsTemplateApplied = false;
            // Built now with a null view, so GetDataSourceForColorBinding returns null;
            // OnContentChanged rebuilds it once a view exists.
            UpdateColorBinding();
        }

        #region overridden methods

        protected override DependencyProperty GetItemSpecificLookProperty()
        {
            return DependencySpecificLookProperty;
        }

        /// <summary>
        /// The color binding reads the view's DataSource, and there is no source while the line has
        /// no view.
        /// </summary>
        protected override object GetDataSourceForColorBinding()
        {
            if (DependencyView == null)
                return null;
            return DependencyView.DataSource;
        }

        /// <summary>
        /// The converter parameter is the same DataSource object that serves as the binding source.
        /// </summary>
        protected override object GetConverterParamForColorBinding()
        {
            if (DependencyView == null)
                return null;
            return DependencyView.DataSource;
        }

        #endregion

        #region Highlight

        public Effect HighlightEffect
        {
            get { return (Effect)GetValue(HighlightEffectProperty); }
            set { SetValue(HighlightEffectProperty, value); }
        }

        public static readonly DependencyProperty HighlightEffectProperty =
           DependencyProperty.Register("HighlightEffect", typeof(Effect), typeof(GanttDependencyLine),
           new PropertyMetadata(null));

        /// <summary>
        /// Only the flipping of this value matters: every flip re-runs the IsHighlighted converter.
        /// </summary>
        public bool HighlightChanged
        {
            get { return (bool)GetValue(HighlightChangedProperty); }
            set { SetValue(HighlightChangedProperty, value); }
        }

        public static readonly DependencyProperty HighlightChangedProperty =
           DependencyProperty.Register("HighlightChanged", typeof(bool), typeof(GanttDependencyLine), new PropertyMetadata(true) );

        public bool IsHighlighted
        {
          get { return (bool)GetValue(IsHighlightedProperty); }
          set { SetValue(IsHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsHighlightedProperty =
          DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttDependencyLine),
          new PropertyMetadata(false));

        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), 
            typeof(GanttDependencyLine), new UIPropertyMetadata(false, IsRelatedItemHighlightedChanged));

        /// <summary>
        /// IsRelatedItemHighlighted exists on underlying dependency view and dependency line is the one
        /// bindings. Dependency line uses this call back to update hightlight effect.
        /// </summary>
        private static void IsRelatedItemHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // dependency line to keep track of the highlight changed so that it can update the highlight effect properly
            ((GanttDependencyLine)d).HighlightChanged = !((GanttDependencyLine)d).HighlightChanged;
        }

        #endregion

        public Style PathStyle
        {
            get { return (Style)GetValue(PathStyleProperty); }
            set { SetValue(PathStyleProperty, value); }
        }

        public static readonly DependencyProperty PathStyleProperty =
          DependencyProperty.Register("PathStyle", typeof(Style), typeof(GanttDependencyLine),
          new PropertyMetadata(null));

        /// <summary>
        /// this is the driving dependency between two tasks/markers/rows
        /// </summary>
        public PointCollection PolylinePoints
        {
            get { return (PointCollection)GetValue(PolylinePointsProperty); }
            set { SetValue(PolylinePointsProperty, value); }
        }

        /// <summary>
        /// The metadata default is one PointCollection instance shared by every line, so the
        /// constructor gives each line its own collection.
        /// </summary>
        public static readonly DependencyProperty PolylinePointsProperty =
            DependencyProperty.Register("PolylinePoints", typeof(PointCollection), typeof(GanttDependencyLine),
            new PropertyMetadata(new PointCollection()));

        /// <summary>
        /// data bound to PolylinePoints (driving dependency)
        /// </summary>
        public Geometry PolylineGeometry
        {
            get { return (Geometry)GetValue(PolylineGeometryProperty); }
            set { SetValue(PolylineGeometryProperty, value); }
        }

        public static readonly DependencyProperty PolylineGeometryProperty =
            DependencyProperty.Register("PolylineGeometry", typeof(Geometry), typeof(GanttDependencyLine),
            new PropertyMetadata(null));

        /// <summary>
        /// data bound to PolylinePoints (driving dependency)
        /// </summary>
        public Geometry ArrowGeometry
        {
            get { return (Geometry)GetValue(ArrowGeometryProperty); }
            set { SetValue(ArrowGeometryProperty, value); }
        }

        public static readonly DependencyProperty ArrowGeometryProperty =
            DependencyProperty.Register("ArrowGeometry", typeof(Geometry), typeof(GanttDependencyLine),
            new PropertyMetadata(null));

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        /// <summary>
        /// Bound to the chart's row height; every y coordinate below is built from whole and half
        /// multiples of it.
        /// </summary>
        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register("RowHeight", typeof(double), typeof(GanttDependencyLine),
            new PropertyMetadata(0.0, PropertyChangedCallback));

        public IDependencyView DependencyView
        {
            get { return (IDependencyView)GetValue(DependencyViewProperty); }
            set { SetValue(DependencyViewProperty, value); }
        }

        public static readonly DependencyProperty DependencyViewProperty =
            DependencyProperty.Register("DependencyView", typeof(IDependencyView), typeof(GanttDependencyLine),
            new PropertyMetadata(null, DependencyViewChanged));

        /// <summary>
        /// Moves the event handlers from the old view to the new one, so the line reacts only to
        /// the view it currently shows.
        /// </summary>
        private static void DependencyViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
                ((GanttDependencyLine)d).UnsubscribeToEvents(e.OldValue as IDependencyView);
            if (e.NewValue != null)
                ((GanttDependencyLine)d).SubscribeToEvents(e.NewValue as IDependencyView);
        }

        protected DependencySpecificLook DependencySpecificLook
        {
            get { return (DependencySpecificLook)GetValue(DependencySpecificLookProperty); }
            set { SetValue(DependencySpecificLookProperty, value); }
        }

        /// <summary>
        /// Handed to the base class by GetItemSpecificLookProperty, which lets item-specific looks
        /// reach UpdateColors.
        /// </summary>
        private static readonly DependencyProperty DependencySpecificLookProperty =
          DependencyProperty.Register("DependencySpecificLook", typeof(DependencySpecificLook), typeof(GanttDependencyLine),
          new PropertyMetadata(null, ItemSpecificColorsChanged));

        /// <summary>
        /// A brush or path style from the item-specific look wins over the defaults; clearing
        /// PathStyle removes any style set by an earlier look, so the property returns to its
        /// default value.
        /// </summary>
        protected override void UpdateColors()
        {
            if (DependencySpecificLook != null && DependencySpecificLook.LineBrush != null)
                ResolvedBarStroke = DependencySpecificLook.LineBrush;
            else
                ResolvedBarStroke = DependencyLineBarStroke;            

            if (DependencySpecificLook != null && DependencySpecificLook.DependencyLinePathStyle != null)
                PathStyle = DependencySpecificLook.DependencyLinePathStyle;
            else
                ClearValue(PathStyleProperty);            
        }

        private void SubscribeToEvents(IDependencyView view)
        {
            view.VerticalPositionChanged += view_VerticalPositionChanged;
            // Only finish-to-start lines subscribe to duration changes, because UpdateLineFS is
            // the only routine that reads the end item's duration.
            if (view.DependencyType == DependencyType.FinishToStart)
                view.EndItemDurationChanged += view_EndItemDurationChanged;
        }

        void view_EndItemDurationChanged(object sender, EventArgs e)
        {
            OnUpdateUI();
        }

        /// <summary>
        /// Removes both handlers whatever the dependency type, matching the widest set that
        /// SubscribeToEvents can add.
        /// </summary>
        private void UnsubscribeToEvents(IDependencyView view)
        {
            view.VerticalPositionChanged -= view_VerticalPositionChanged;
            view.EndItemDurationChanged -= view_EndItemDurationChanged;
        }

        private void view_VerticalPositionChanged(object sender, EventArgs e)
        {
            OnUpdateUI();
        }

        /// <summary>
        /// Content that is not an IDependencyView clears the view, which unsubscribes from the old
        /// one; the color binding is rebuilt afterwards because its source depends on the view.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            using (new DelayUpdates())
            {
                if (newContent != null && newContent is IDependencyView)
                    DependencyView = newContent as IDependencyView;
                else
                    DependencyView = null;
            }

            UpdateColorBinding();
        }

        #region mouse respond handlers

        /// <summary>
        /// Marks the view as highlighted, then flips HighlightChanged so the line's own effect is
        /// recomputed at once.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            _mouseHover = true;
            base.OnMouseEnter(e);

            if (DependencyView != null)
                DependencyView.IsHighlighted = true;

            HighlightChanged = !HighlightChanged;
        }

        /// <summary>
        /// Mirrors OnMouseEnter: clears the view's highlight and flips the flag again so the effect
        /// is re-evaluated.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _mouseHover = false;
            base.OnMouseLeave(e);

            if (DependencyView != null)
                DependencyView.IsHighlighted = false;

            HighlightChanged = !HighlightChanged;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // dependency line does not have mouse-up so use the OnMouseDown only when mouse is moved over the dependency line.
            processDown = true;
            base.OnMouseMove(e);
        }

        /// <summary>
        /// The event is marked handled before the base call, and the finally block resets
        /// processDown even if the base handler throws.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                if (processDown == true)
                    processUp = true;
                e.Handled = true;
                base.OnMouseRightButtonDown(e);
            }
            finally
            {
                processDown = false;
            }
        }
        #endregion

        private bool IsTemplateApplied
        {
            get;
            set;
        }

        /// <summary>
        /// The first position computation happens here because OnRecomputeLocation returns early
        /// until IsTemplateApplied is true; the template part named DependencyToolTip gets its
        /// custom content only when the line sits inside a GanttControl.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            IsTemplateApplied = true;
            OnUpdateUI();
            GanttControl gc = this.FindAncestor<GanttControl>();
            if (gc != null)
            {
                ToolTip ttDepLine = this.GetTemplateChild("DependencyToolTip") as ToolTip;
                GanttControl.InitCustomToolTip(ttDepLine, gc.DependencyToolTipContentBinding, DependencyView);
            }
        }

        /// <summary>
        /// compute the visibility states of the activities
        /// </summary>
        private void DetermineActVisStates(ref ActStates actStates)
        {
            // A row index of -2 makes the start Unknown; -1 falls back to comparing the start
            // task's sort order with the top and bottom visible sort orders. Any other index
            // leaves the state unchanged, so it stays Visible from UpdatePosition's initializer.
            if (DependencyView.StartRowIndex == -2)
                actStates.StartActState = DepActivityVisState.Unknown;
            else if (DependencyView.StartRowIndex == -1)
            {
                // A sort order of -1 means no position can be derived. Example: top 10, bottom 30,
                // start sort order 5 gives ScrolledOutUp, 40 gives ScrolledOutDown and 20 gives
                // Visible.
                if (DependencyView.StartTaskSortOrder == -1)
                    actStates.StartActState = DepActivityVisState.Unknown;
                else if (DependencyView.StartTaskSortOrder < DependencyView.TopRowSortOrder)
                    actStates.StartActState = DepActivityVisState.ScrolledOutUp;
                else if (DependencyView.StartTaskSortOrder > DependencyView.BottomRowSortOrder)
                    actStates.StartActState = DepActivityVisState.ScrolledOutDown;
                else if (DependencyView.StartTaskSortOrder >= DependencyView.TopRowSortOrder &&
                    DependencyView.StartTaskSortOrder <= DependencyView.BottomRowSortOrder)
                    actStates.StartActState = DepActivityVisState.Visible;
                else
                    actStates.StartActState = DepActivityVisState.Unknown;
            }

            // Same classification for the end item, using its row index and sort order.
            if (DependencyView.EndRowIndex == -2)
                actStates.EndActState = DepActivityVisState.Unknown;
            else if (DependencyView.EndRowIndex == -1)
            {
                if (DependencyView.EndTaskSortOrder == -1)
                    actStates.EndActState = DepActivityVisState.Unknown;
                else if (DependencyView.EndTaskSortOrder < DependencyView.TopRowSortOrder)
                    actStates.EndActState = DepActivityVisState.ScrolledOutUp;
                else if (DependencyView.EndTaskSortOrder > DependencyView.BottomRowSortOrder)
                    actStates.EndActState = DepActivityVisState.ScrolledOutDown;
                else if (DependencyView.EndTaskSortOrder >= DependencyView.TopRowSortOrder &&
                    DependencyView.EndTaskSortOrder <= DependencyView.BottomRowSortOrder)
                    actStates.EndActState = DepActivityVisState.Visible;
                else
                    actStates.EndActState = DepActivityVisState.Unknown;
            }
        }

        /// <summary>
        /// Changes startY only when it is negative and the start item is not Visible. A start
        /// scrolled out upward sits 20 above the top, or 20 above endY when endY is also at or
        /// above the top (endY -60 gives -80). A start scrolled out downward goes 20 below
        /// cntHeight, and an Unknown start takes endY.
        /// </summary>
        private double GetAdjustedStartY(double startY, double cntHeight, double endY, ref ActStates actStates)
        {
            if ((startY < 0) && (actStates.StartActState != DepActivityVisState.Visible))
            {
                if (actStates.StartActState == DepActivityVisState.ScrolledOutUp)
                    startY = endY <= 0 ? endY - 20 : -20;
                else if (actStates.StartActState == DepActivityVisState.ScrolledOutDown)
                    startY = cntHeight + 20;
                else
                    startY = endY;
            }
            return startY;
        }

        private double GetAdjustedEndY(double endY, double cntHeight, double startY, ref ActStates actStates)
        {
            // Changes endY only when it is at or above the top edge and the end item is not
            // Visible. With cntHeight 400 and RowHeight 20, a ScrolledOutDown end with startY 100
            // goes to 420, and with startY 450 it goes to 470; a ScrolledOutUp end goes to -20,
            // and an Unknown end takes startY.
            if ((endY <= 0) && (actStates.EndActState != DepActivityVisState.Visible))
            {
                if (actStates.EndActState == DepActivityVisState.ScrolledOutUp)
                    endY = -20;
                else if (actStates.EndActState == DepActivityVisState.ScrolledOutDown)
                    endY = startY < cntHeight ? cntHeight + RowHeight : startY + RowHeight;
                else
                    endY = startY;
            }
            return endY;
        }

        /// <summary>
        /// Adds a four-point detour for a finish-to-start line whose end lies left of its start:
        /// out 5 past the start, half a row vertically, back left, then to the end row. endX and
        /// endY are passed by ref, so the caller draws its final point at the shifted end. Example:
        /// startX 300, startY 50, endX 200, endY 50, RowHeight 20 gives (305,50), (305,60),
        /// (191,60), (191,50).
        /// </summary>
        private void InsertPointsToGoAroundBarForFS(PointCollection pc, double startX, double startY, ref double endX, ref double endY)
        {
            if (endY == startY)
            {
                pc.Add(new Point(OptimizedX(startX + 5), startY));
                pc.Add(new Point(OptimizedX(startX + 5), startY + RowHeight / 2));
                pc.Add(new Point(OptimizedX(endX - 9), startY + RowHeight / 2));
                pc.Add(new Point(OptimizedX(endX - 9), endY));
            }
            else if (endY < startY)
            {
                // For an end above the start, the end point moves 7 left and half a row up, and
                // the detour runs half a row above the start row.
                endX -= 7;
                endY -= RowHeight / 2;
                pc.Add(new Point(OptimizedX(startX + 5), startY));
                pc.Add(new Point(OptimizedX(startX + 5), startY - RowHeight / 2));
                pc.Add(new Point(OptimizedX(endX - 14), startY - RowHeight / 2));
                pc.Add(new Point(OptimizedX(endX - 14), endY));
            }
            else if (endY > startY)
            {
                // For an end below the start, the end point moves 7 left and half a row down, and
                // the detour runs half a row below the start row.
                endX -= 7;
                endY += (RowHeight / 2);
                pc.Add(new Point(OptimizedX(startX + 5), startY));
                pc.Add(new Point(OptimizedX(startX + 5), startY + RowHeight / 2));
                pc.Add(new Point(OptimizedX(endX - 14), startY + RowHeight / 2));
                pc.Add(new Point(OptimizedX(endX - 14), endY));
            }
        }

        #region Refresh Location

        /// <summary>
        /// True while an UpdatePosition call is queued on the dispatcher and has not run yet.
        /// </summary>
        private bool onRefreshIsInCue = false;

        public void OnRecomputeLocation()
        {
            // Nothing is computed without a view, while collapsed, before the template exists,
            // while either time is unset, or when the view range has zero width.
            if (DependencyView == null
                || Visibility == Visibility.Collapsed
                || !IsTemplateApplied
                || StartTime == DateTime.MinValue || EndTime == DateTime.MinValue
                || ViewStartTime == ViewEndTime)
                return;

            // Several refresh requests made before the queued update runs collapse into that
            // single update.
            if (onRefreshIsInCue) return; // avoid spawning of delegates for the dispatcher

            // Under virtualization the old points are dropped at once, so a line whose rows were
            // recycled does not show stale coordinates before the queued update runs.
            if (GanttChart.UseChartVirtualization)
                PolylinePoints = new PointCollection(); // avoids staleness ..

            // While printing, the position is computed synchronously so the points are ready when
            // the printing code uses them; otherwise the work is deferred at Normal priority.
            if (!GanttBase.IsPrinting)
            {
                onRefreshIsInCue = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    UpdatePosition();
                    onRefreshIsInCue = false;
                }));
            }
            else
                UpdatePosition();
        }

        /// <summary>
        /// Reads DependencyView once into a local so every step below works on the same view.
        /// </summary>
        private void UpdatePosition()
        {
            IDependencyView dependencyView = DependencyView;

            if (dependencyView == null)
                return;

            // When neither end has a row index of its own, the old points are discarded before the
            // routines rebuild them.
            if (dependencyView.StartRowIndex == -1 && dependencyView.EndRowIndex == -1)
                PolylinePoints = new PointCollection();

            // Both ends start as Visible, so outside the virtualization branch the adjustment
            // helpers leave y values unchanged.
            ActStates actStates = new ActStates(DepActivityVisState.Visible, DepActivityVisState.Visible);
            double actualHeight = GDC.ActualHeight;
            // Under virtualization a negative row index means an end may lie outside the rendered
            // rows; its state is classified, and a line that is out of view is cleared and reports
            // no partial line.
            if (GanttChart.UseChartVirtualization && (dependencyView.StartRowIndex < 0 || dependencyView.EndRowIndex < 0))
            {
                PolylinePoints = new PointCollection();
                DetermineActVisStates(ref actStates);
                dependencyView.IsShowingPartialLine = actStates.IsScrolledOut();
                if (actStates.IsOutOfView())
                {
                    dependencyView.IsShowingPartialLine = false;
                    return;
                }
            }
            UpdatePolylinePoints(dependencyView.DependencyType, actualHeight, ref actStates);
        }

        /// <summary>
        /// compute FS, SS, FF or SF dependency lines
        /// FS-- finish to start
        /// SS-- start to start
        /// FF-- finish to finish
        /// SF-- start to finish (opposite convention)
        /// </summary>
        private void UpdatePolylinePoints(DependencyType dependencyType, double cntHeight, ref ActStates actStates)
        {
            // Any type not named below is drawn as finish-to-start.
            switch (dependencyType)
            {
                case DependencyType.StartToStart: PolylinePoints = UpdateLineSS(cntHeight, ref actStates); break;
                case DependencyType.FinishToFinish: PolylinePoints = UpdateLineFF(cntHeight, ref actStates); break;
                case DependencyType.StartToFinish: PolylinePoints = UpdateLineSF(cntHeight, ref actStates); break;
                case DependencyType.FinishToStart:
                default: PolylinePoints = UpdateLineFS(cntHeight, ref actStates); break;
            }
        }

        /// <summary>
        /// Builds a finish-to-start line from the start item's time position to the end item,
        /// turning at one corner, or going around the bar when the end lies left of the start.
        /// </summary>
        private PointCollection UpdateLineFS(double cntHeight, ref ActStates actStates)
        {
            int startRowIndex = DependencyView.StartRowIndex;
            int endRowIndex = DependencyView.EndRowIndex;

            WorkTimeSchedule startSched = DependencyView.GetStartItemScheduleToPlotWith(WorkTimeSchedule);
            WorkTimeSchedule endSched = DependencyView.GetEndItemScheduleToPlotWith(WorkTimeSchedule);

            TimeScaleType baseTimeScaleTypeToRenderAgainst = GanttBase.GetBTSTToRenderAgainst();
            double baseTimeUnitToRenderAgainstWidth = GanttBase.GetBTUWToRenderAgainst();

            double startX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(baseTimeScaleTypeToRenderAgainst,
                ViewStartTime, StartTime, startSched) * baseTimeUnitToRenderAgainstWidth;
            // The start point is the vertical middle of its row, for example row 3 with RowHeight
            // 20 and a zero offset gives 3 * 20 + 10 = 70.
            double startYBase = startRowIndex * RowHeight + (RowHeight / 2) + GanttBase.VirtualizationHeightOffset;
            double startY = startYBase + DependencyView.StartItemYPosAdjustment;

            PointCollection pc = new PointCollection();

            // when showing partial line, the pattern of start and end y-positions change; compensate for it
            double relEndY;
            // A line within one row ends level with the start; otherwise the end is offset whole
            // rows plus 4 extra pixels away from the start. Example: start row 3, end row 5,
            // RowHeight 20 gives 70 + 40 + 4 = 114.
            if (startRowIndex == endRowIndex && startRowIndex >= 0)
                relEndY = startYBase;
            else if (startRowIndex >= endRowIndex)
                relEndY = startYBase + (endRowIndex - startRowIndex) * RowHeight - 4;
            else
                relEndY = startYBase + (endRowIndex - startRowIndex) * RowHeight + 4;

            // The start is adjusted first because the end adjustment reads the adjusted startY;
            // the end row is adjusted here only when it has index -1.
            startY = GetAdjustedStartY(startY, cntHeight, relEndY, ref actStates);
            if (endRowIndex == -1)
                relEndY = GetAdjustedEndY(relEndY, cntHeight, startY, ref actStates);

            #region seed poly-line points...

            pc.Add(new Point(OptimizedX(startX), startY));

            double endX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(baseTimeScaleTypeToRenderAgainst,
                ViewStartTime, EndTime, endSched) * baseTimeUnitToRenderAgainstWidth;
            // Pulls the end half a row toward the start row so the arrow reaches the edge of the
            // end item rather than its middle; continuing the example, 114 becomes 104.
            if (relEndY > startY)
                relEndY -= RowHeight / 2;
            else if (relEndY < startY)
                relEndY += RowHeight / 2;
            double endY = relEndY + DependencyView.EndItemYPosAdjustment;

            if (endY != startY)
            {
                // A non-fixed end shape moves the end 7 to the right; adderX is subtracted again
                // in the test below, so the test uses the unshifted end.
                double adderX = 0;
                if (!DependencyView.IsEndFixedShape)
                {
                    adderX = 7;
                    endX += adderX;
                }

                // An end left of the start needs the detour; otherwise one corner point level with
                // the start is added.
                if (endX - adderX < startX)
                    InsertPointsToGoAroundBarForFS(pc, startX, startY, ref endX, ref endY);
                else
                {
                    if (!DependencyView.IsEndFixedShape)
                    {
                        // End items no longer than the duration of 14 / BaseTimeUnitWidth base
                        // units give back part of the 7 offset in proportion to their length; for
                        // a ratio of 0.5, endX ends up 3.5 right of its computed time position
                        // instead of 7.
                        TimeSpan endItemDuration = DependencyView.GetEndItemDuration();
                        TimeSpan weekDuration = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(BaseTimeScaleType, 14 / BaseTimeUnitWidth);
                        if (endItemDuration <= weekDuration)
                        {
                            double endItemDurationRatio = (double)endItemDuration.Ticks / weekDuration.Ticks;
                            endX -= adderX * (1 - endItemDurationRatio);
                        }
                    }
                    pc.Add(new Point(OptimizedX(endX), startY));
                }
            }
            else
            {
                // On the same y, a straight segment suffices unless the end lies left of the
                // start.
                if (endX < startX)
                    InsertPointsToGoAroundBarForFS(pc, startX, startY, ref endX, ref endY);
            }
            #endregion

            // The final end point is adjusted after the corner points are placed, so it may lie
            // off-screen while the corners stay where they were computed.
            endY = GetAdjustedEndY(endY, cntHeight, startY, ref actStates);
            pc.Add(new Point(OptimizedX(endX), endY));

            return pc;
        }

        /// <summary>
        /// Builds a start-to-start line: a vertical connector 10 left of the start position, then
        /// across to the end item's position.
        /// </summary>
        private PointCollection UpdateLineSS(double cntHeight, ref ActStates actStates)
        {
            int startRowIndex = DependencyView.StartRowIndex;
            int endRowIndex = DependencyView.EndRowIndex;

            WorkTimeSchedule startSched = DependencyView.GetStartItemScheduleToPlotWith(WorkTimeSchedule);
            WorkTimeSchedule endSched = DependencyView.GetEndItemScheduleToPlotWith(WorkTimeSchedule);

            TimeScaleType baseTimeScaleTypeToRenderAgainst = GanttBase.GetBTSTToRenderAgainst();
            double baseTimeUnitToRenderAgainstWidth = GanttBase.GetBTUWToRenderAgainst();

            double startX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(baseTimeScaleTypeToRenderAgainst,
                ViewStartTime, StartTime, startSched) * baseTimeUnitToRenderAgainstWidth;
            double startYBase = startRowIndex * RowHeight + RowHeight / 2 + GanttBase.VirtualizationHeightOffset;
            double startY = startYBase + DependencyView.StartItemYPosAdjustment;

            PointCollection pc = new PointCollection();
            double relEndY = startYBase + (endRowIndex - startRowIndex) * RowHeight;
            double endY = relEndY + DependencyView.EndItemYPosAdjustment;
            // Unlike UpdateLineFS, the start adjustment here compares against endY including the
            // end item's y adjustment.
            startY = GetAdjustedStartY(startY, cntHeight, endY, ref actStates);

            #region seed polyline points...

            pc.Add(new Point(OptimizedX(startX), startY));

            double endX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(baseTimeScaleTypeToRenderAgainst,
                ViewStartTime, EndTime, endSched) * baseTimeUnitToRenderAgainstWidth;

            endY = GetAdjustedEndY(endY, cntHeight, startY, ref actStates);

            // Only a level change needs the connector; with equal y the line is one straight
            // segment.
            if (endY != startY)
            {
                if (DependencyView.IsEndFixedShape)
                {
                    // For a fixed end shape both x values shift 7 left after the first point is
                    // placed, which moves only the connector and the final point.
                    endX -= 7;
                    startX -=7;
                }
                pc.Add(new Point(OptimizedX(startX - 10), startY));
                pc.Add(new Point(OptimizedX(startX - 10), endY));
            }

            #endregion

            pc.Add(new Point(OptimizedX(endX), endY));
            return pc;
        }

        /// <summary>
        /// Builds a finish-to-finish line: a vertical connector 10 right of whichever of the two
        /// positions lies further right, then back to the end position.
        /// </summary>
        private PointCollection UpdateLineFF(double cntHeight, ref ActStates actStates)
        {
            int startRowIndex = DependencyView.StartRowIndex;
            int endRowIndex = DependencyView.EndRowIndex;

            WorkTimeSchedule startSched = DependencyView.GetStartItemScheduleToPlotWith(WorkTimeSchedule);
            WorkTimeSchedule endSched = DependencyView.GetEndItemScheduleToPlotWith(WorkTimeSchedule);

            TimeScaleType baseTimeScaleTypeToRenderAgainst = GanttBase.GetBTSTToRenderAgainst();
            double baseTimeUnitToRenderAgainstWidth = GanttBase.GetBTUWToRenderAgainst();

            double startX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(baseTimeScaleTypeToRenderAgainst,
                ViewStartTime, StartTime, startSched) * baseTimeUnitToRenderAgainstWidth;
            double startYBase = startRowIndex * RowHeight + RowHeight / 2 + GanttBase.VirtualizationHeightOffset;
            double startY = startYBase + DependencyView.StartItemYPosAdjustment;

            PointCollection pc = new PointCollection();
            double relEndY = startYBase + (endRowIndex - startRowIndex) * RowHeight;
            double endY = relEndY + DependencyView.EndItemYPosAdjustment;
            startY = GetAdjustedStartY(startY, cntHeight, endY, ref actStates);

            #region seed polyline points

            pc.Add(new Point(OptimizedX(startX), startY));

            double endX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(baseTimeScaleTypeToRenderAgainst,
                ViewStartTime, EndTime, endSched) * baseTimeUnitToRenderAgainstWidth;

            endY = GetAdjustedEndY(endY, cntHeight, startY, ref actStates);

            if (endY != startY)
            {
                // Example: startX 300 and endX 200 put the connector at x 310; startX 200 and endX
                // 300 put it at 310 too, plus 7 more when the end shape is fixed.
                if (endX < startX)
                {
                    pc.Add(new Point(OptimizedX(startX + 10), startY));
                    pc.Add(new Point(OptimizedX(startX + 10), endY));
                }
                else
                {
                    if (DependencyView.IsEndFixedShape)
                        endX += 7;
                    pc.Add(new Point(OptimizedX(endX + 10), startY));
                    pc.Add(new Point(OptimizedX(endX + 10), endY));
                }
            }
            #endregion

            pc.Add(new Point(OptimizedX(endX), endY));
            return pc;
        }

        /// <summary>
        /// Builds a start-to-finish line; the end is reached at one corner when it lies at or left
        /// of the start, otherwise through a five-point detour around the start.
        /// </summary>
        private PointCollection UpdateLineSF(double cntHeight, ref ActStates actStates)
        {
            int startRowIndex = DependencyView.StartRowIndex;
            int endRowIndex = DependencyView.EndRowIndex;

            WorkTimeSchedule startSched = DependencyView.GetStartItemScheduleToPlotWith(WorkTimeSchedule);
            WorkTimeSchedule endSched = DependencyView.GetEndItemScheduleToPlotWith(WorkTimeSchedule);

            TimeScaleType baseTimeScaleTypeToRenderAgainst = GanttBase.GetBTSTToRenderAgainst();
            double baseTimeUnitToRenderAgainstWidth = GanttBase.GetBTUWToRenderAgainst();

            double startX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(baseTimeScaleTypeToRenderAgainst,
                ViewStartTime, StartTime, startSched) * baseTimeUnitToRenderAgainstWidth;
            double startYBase = startRowIndex * RowHeight + RowHeight / 2 + GanttBase.VirtualizationHeightOffset;
            double startY = startYBase + DependencyView.StartItemYPosAdjustment;

            PointCollection pc = new PointCollection();
            double relEndY = startYBase + (endRowIndex - startRowIndex) * RowHeight;
            double endY = relEndY + DependencyView.EndItemYPosAdjustment;
            startY = GetAdjustedStartY(startY, cntHeight, endY, ref actStates);

            #region seed polyline points

            pc.Add(new Point(OptimizedX(startX), startY));
            double endX = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(baseTimeScaleTypeToRenderAgainst,
                ViewStartTime, EndTime, endSched) * baseTimeUnitToRenderAgainstWidth;

            endY = GetAdjustedEndY(endY, cntHeight, startY, ref actStates);

            if (endY != startY)
            {
                // A corner is placed at the end position on the start row, then the end y is
                // pulled toward the start by RowHeight / 2 - 4, which is 6 for RowHeight 20.
                if (endX <= startX)
                {
                    pc.Add(new Point(OptimizedX(endX), startY));
                    if (startY < endY)
                        endY -= RowHeight / 2 - 4;
                    else    
                        endY += RowHeight / 2 - 4;
                    pc.Add(new Point(OptimizedX(endX), endY));
                }
                else
                {
                    // The detour runs 10 left of the start, half a row down, across to 10 right of
                    // the end, to the end row and back to the end position, which it adds itself.
                    if (DependencyView.IsEndFixedShape)
                        endX += 7;
                    pc.Add(new Point(OptimizedX(startX - 10), startY));
                    pc.Add(new Point(OptimizedX(startX - 10), startY + RowHeight/2));
                    pc.Add(new Point(OptimizedX(endX + 10), startY + RowHeight/2));
                    pc.Add(new Point(OptimizedX(endX + 10), endY));
                    pc.Add(new Point(OptimizedX(endX), endY));
                }                
            }
            #endregion

            else
            {
                // With equal y values, the line is a single straight segment to the end position.
                pc.Add(new Point(OptimizedX(endX), endY));
            }


            return pc;
        }

        /// <summary>
        /// Clamps x to a band from 50 left of the view to 50 right of ViewWidth; with ViewWidth
        /// 800, x 900 becomes 850 and x -120 becomes -50, so far-away points stay near the view.
        /// </summary>
        private double OptimizedX(double x)
        {
            if (x < -50)
                return -50;
            if (x > GanttChart.ViewWidth + 50)
                return GanttChart.ViewWidth + 50;
            return x;
        }
        #endregion

        /// <summary>
        /// Hands the request to DelayUpdateUtil with a null tag instead of recomputing at once.
        /// </summary>
        public override void OnUpdateUI()
        {
            DelayUpdateUtil.TryDelayedUpdate(this, null);
        }

        /// <summary>
        /// The tag is ignored: a partial update does the same full recompute as TotalUpdate.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            ((IUIUpdateable)this).TotalUpdate();
        }

        /// <summary>
        /// Every update path ends here, so the guards and the dispatcher queuing in
        /// OnRecomputeLocation apply to all of them.
        /// </summary>
        void IUIUpdateable.TotalUpdate()
        {
            OnRecomputeLocation();
        }
    }
}
