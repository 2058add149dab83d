/*
 * Draws one Gantt activity as a bar, summary polygon or milestone diamond inside a chart row, and
 * turns drags on its template thumbs into recorded edits. The constructor binds most display
 * properties to the activity view that later arrives as content. OnApplyTemplate collects the
 * named template parts, hooks the thumb drag handlers and adds bindings to the parent items
 * control and the enclosing GanttControl. OnRecomputeLocation, reached through OnUpdateUI and the
 * IUIUpdateable updates, converts start and end times to pixels and sets the canvas positions,
 * polygon points, progress width and thumb visibility. Drag handlers pass the result to the
 * control's action manager only when the drag is not canceled, and Escape cancels a drag in
 * progress.
 */
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.UIConverters;
using MelleRa.Windows.Controls.Gantt.Resources;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Chart view item bar
    /// </summary>
    public class GanttTaskItemBar : GanttChartViewItemBase, IUIUpdateable, IDisposable
    {
        #region Fields

        /// <summary>
        /// Filled by the GC getter. The constructor reads GC, so code that uses _gc directly later
        /// sees whatever was resolved then, which is null if no GanttControl ancestor existed at
        /// that moment.
        /// </summary>
        private GanttControl _gc;
        /// <summary>
        /// Cache for the GanttChartRows ancestor, filled lazily by the GanttChartRows property and
        /// left null until an ancestor is found.
        /// </summary>
        private GanttChartRows _gcRows;
        /// <summary>
        /// Items control passed to the constructor. It is the starting point of the GC ancestor
        /// search and the source object for the stroke, fill and read-only bindings created in
        /// OnApplyTemplateDelayed.
        /// </summary>
        private GanttTaskItemsControl _parent;
        /// <summary>
        /// True between OnMouseEnter and OnMouseLeave. It is internal so collaborating classes can
        /// tell whether the pointer is over this bar.
        /// </summary>
        internal bool _mouseHover;
        /// <summary>
        /// Set by every mouse move and cleared at the end of each right button press, so it records
        /// whether the pointer moved since the last right press.
        /// </summary>
        private bool processDown = false;
        /// <summary>
        /// Set when a right button press follows a mouse move. It is never cleared by this class.
        /// </summary>
        private bool processUp = false;
        /// <summary>
        /// Progress percent proposed during a progress drag. It is rounded to a whole number and
        /// committed as an action when the drag completes without cancellation.
        /// </summary>
        private double _proposedProgress;
        /// <summary>
        /// Exists only between the start and completion of a start-edge or end-edge resize drag.
        /// Both completion handlers return at once when it is null.
        /// </summary>
        private TaskResizeTracker _resizeTracker;
        /// <summary>
        /// Horizontal drag offset of the current thumb drag. Each drag start resets it to zero.
        /// During connector shifting it accumulates accepted moves.
        /// </summary>
        private double currentDelta;
        /// <summary>
        /// Vertical offset reported by the latest connector drag delta, used to place the end of
        /// the connector cue line.
        /// </summary>
        private double currentDeltaY;
        /// <summary>
        /// Stays false until the first activity view is visualized. Before that,
        /// UpdateProgressPercent does nothing, even though bound property changes already call it.
        /// </summary>
        private bool _ppSetup;
        /// <summary>
        /// A bottom border request made before the template existed is stored here and in
        /// tempBottomBorderColor. OnApplyTemplateDelayed replays it when the value is above zero. A
        /// later request overwrites an earlier one.
        /// </summary>
        private double tempBottomBorderThickness;
        private System.Windows.Media.Color tempBottomBorderColor;

        /// <summary>
        /// Resolves the GanttControl lazily, walking up from the parent items control rather than
        /// from this bar. A null result is not cached, so every read retries until an ancestor is
        /// found.
        /// </summary>
        protected GanttControl GC
        {
            get
            {
                if (this._gc == null)
                {
                    this._gc = _parent.FindAncestor<GanttControl>();
                }
                return _gc;
            }
        }

        /// <summary>
        /// Unlike GC, the search starts from this bar itself, so the result stays null until the
        /// bar sits below a GanttChartRows. Each read retries while it is null.
        /// </summary>
        protected internal GanttChartRows GanttChartRows
        {
            get
            {
                if (this._gcRows == null)
                {
                    this._gcRows = this.FindAncestor<GanttChartRows>();
                }
                return this._gcRows;
            }
        }

        #endregion


        #region CachedControlTemplate
        /// <summary>
        /// CachedControlTemplate Dependency Property
        /// </summary>
        
        public static readonly DependencyProperty CachedControlTemplateProperty =
            DependencyProperty.Register("CachedControlTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        /// <summary>
        /// Template held back until the content is an activity view. OnContentChanged then assigns
        /// it to Template once and clears it, so a later content change does not assign it again.
        /// </summary>
        public ControlTemplate CachedControlTemplate
        {
            get { return (ControlTemplate)GetValue(CachedControlTemplateProperty); }
            set { SetValue(CachedControlTemplateProperty, value); }
        }

        #endregion

        private double m_barHeight;

        /// <summary>
        /// Almost every binding here uses RelativeSource Self with a path that starts at
        /// ActivityView. These bindings stay empty until OnContentChanged sets ActivityView, and
        /// they follow the activity afterwards. Bindings whose source is the parent or GC are
        /// created later in OnApplyTemplateDelayed. The cue template and view width bindings
        /// created here read GanttChart and GC immediately.
        /// </summary>
        public GanttTaskItemBar(GanttTaskItemsControl parent)
            : base(parent)
        {
            // Lets the theme style registered for this type supply the control template that
            // OnApplyTemplateDelayed searches for named parts.
            this.DefaultStyleKey = typeof(GanttTaskItemBar);
            // Publishes the instance itself as a dependency property value, so bindings in the
            // template can reach the bar object.
            Self = this;
            _parent = parent;
            // Default milestone shape is a 14 by 14 diamond with its centre at (7,7).
            // OnRecomputeLocation gives milestones a BarWidth of 14 and a CanvasLeft of left minus
            // 7, which puts the centre on the start pixel. UpdateColors replaces these points when
            // a task-specific look supplies its own.
            ResolvedMilestonePoints = new PointCollection
            {
                new Point(0, 7),
                new Point(7, 0),
                new Point(14, 7),
                new Point(7, 14)
            };

            // Escape during a drag does not depend on this bar having focus. ListenToEscape
            // attaches a preview handler to the nearest ancestor that holds keyboard focus.
            Focusable = false;
            // Bound once here. OnRecomputeLocation clears and recreates this binding whenever the
            // GanttControl has an adorner template.
            SetTaskBarAdornerTemplateBinding();

            // StartTime, EndTime and ProgressPercent changes reach OnBoundPropertyChanged, which
            // refreshes the stored progress end time. OnRecomputeLocation reads StartTime and
            // EndTime to place the bar.
            Binding bindingStartTimes = new Binding("ActivityView.Activity.StartTime");
            bindingStartTimes.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(StartTimeProperty, bindingStartTimes);

            Binding bindingEndTimes = new Binding("ActivityView.Activity.EndTime");
            bindingEndTimes.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(EndTimeProperty, bindingEndTimes);

            Binding bindingEffort = new Binding("ActivityView.Activity.Effort");
            bindingEffort.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(EffortProperty, bindingEffort);

            // IsParent and IsMilestone changes make OnBoundPropertyChanged call UpdateColors, and
            // they select the polygon or rectangle branch in OnRecomputeLocation.
            Binding bindingIsParent = new Binding("ActivityView.IsParent");
            bindingIsParent.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(IsParentProperty, bindingIsParent);

            Binding bindingCollapsedIndicatorVisibility = new Binding("ActivityView.IsExpanded");
            bindingCollapsedIndicatorVisibility.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bindingCollapsedIndicatorVisibility.Converter = new ReverseBoolToVisibilityConverter();
            SetBinding(CollapsedIndicatorVisibilityProperty, bindingCollapsedIndicatorVisibility);

            Binding bindingIsMilestone = new Binding("ActivityView.Activity.IsMilestone");
            bindingIsMilestone.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(IsMilestoneProperty, bindingIsMilestone);

            Binding bindingIsRegularTask = new Binding("ActivityView.IsRegularTask");
            bindingIsRegularTask.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(IsRegularTaskProperty, bindingIsRegularTask);

            Binding bindingProgressPercent = new Binding("ActivityView.Activity.ProgressPercent");
            bindingProgressPercent.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(ProgressPercentProperty, bindingProgressPercent);

            // The assignments collection is turned into display text by ResourcesToTextConverter.
            // OnApplyTemplateDelayed collapses the ResourceNameText element when the chart turns
            // ShowAssignedResourcesText off.
            Binding bindingResourceText = new Binding("ActivityView.Activity.Assignments");
            bindingResourceText.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bindingResourceText.Converter = new ResourcesToTextConverter();
            SetBinding(ResourceTextProperty, bindingResourceText);

            // Left alignment keeps the bar from stretching across its container, so only the
            // canvas positions set in OnRecomputeLocation decide where parts appear.
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            // Chain of derived heights: Height feeds TaskItemHeight through a converter, and
            // TaskItemHeight feeds both margin bindings below. OnRecomputeLocation also uses
            // TaskItemHeight for the summary polygon points and the connector thumb height.
            Binding bindingRendererHeight = new Binding("Height");
            bindingRendererHeight.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bindingRendererHeight.Converter = new RendererHeightToListViewItemHeightConverter();
            SetBinding(TaskItemHeightProperty, bindingRendererHeight);

            // The converter receives this bar, so the margin it returns can depend on the bar's
            // own state as well as on the bound height.
            Binding bindingResolvedBarMargin = new Binding("TaskItemHeight");
            bindingResolvedBarMargin.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bindingResolvedBarMargin.Converter = new TaskItemHeightToResolvedBarMarginConverter(this);
            SetBinding(ResolvedBarMarginProperty, bindingResolvedBarMargin);

            Binding bindingProgressBarMargin = new Binding("TaskItemHeight");
            bindingProgressBarMargin.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bindingProgressBarMargin.Converter = new TaskItemHeightToCompletedMarginConverter();
            SetBinding(ProgressBarMarginProperty, bindingProgressBarMargin);

            // HighlightChanged carries no meaning in its value. Code flips it to force this
            // binding to run HighlightChangedToBoolConverter again. The converter is given this
            // bar and produces IsHighlighted, and the next binding turns IsHighlighted into
            // HighlightEffect.
            Binding bindingHighlightChanged = new Binding("HighlightChanged");
            bindingHighlightChanged.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bindingHighlightChanged.Converter = new HighlightChangedToBoolConverter(this);
            SetBinding(IsHighlightedProperty, bindingHighlightChanged);

            Binding bindingHighlightEffect = new Binding("IsHighlighted");
            bindingHighlightEffect.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            bindingHighlightEffect.Converter = new BoolToHighlightEffectConverter();
            SetBinding(HighlightEffectProperty, bindingHighlightEffect);

            // A change here reaches IsRelatedItemHighlightedChanged, which flips HighlightChanged
            // and so re-evaluates the highlight chain above.
            Binding isRelatedItemHighlightedBinding = new Binding("ActivityView.IsRelatedItemHighlighted");
            isRelatedItemHighlightedBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(IsRelatedItemHighlightedProperty, isRelatedItemHighlightedBinding);

            // ViewWidth comes from the chart. OnRecomputeLocation hides bars that start past it,
            // GetShiftRectBounds clamps against it, and the optional bottom border takes it as its
            // width.
            Binding viewWidthBinding = new Binding("ViewWidth");
            viewWidthBinding.Source = GanttChart;
            SetBinding(ViewWidthProperty, viewWidthBinding);

            // Both cue templates come from the GanttControl. A change to the left template runs
            // BroseToCueTemplateChanged, which recomputes cue visibility and positions.
            Binding taskBarBrowseToCueLeftTemplateBinding = new Binding("TaskBarBrowseToCueLeftTemplate");
            taskBarBrowseToCueLeftTemplateBinding.Source = GC;
            SetBinding(TaskBarBrowseToCueLeftTemplateProperty, taskBarBrowseToCueLeftTemplateBinding);

            Binding taskBarBrowseToCueRightTemplateBinding = new Binding("TaskBarBrowseToCueRightTemplate");
            taskBarBrowseToCueRightTemplateBinding.Source = GC;
            SetBinding(TaskBarBrowseToCueRightTemplateProperty, taskBarBrowseToCueRightTemplateBinding);

            // Left presses on the bar and right presses, seen in the preview phase, select this
            // activity in the GanttControl. The thumbs get the same handler in
            // OnApplyTemplateDelayed.
            MouseLeftButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
            PreviewMouseRightButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
            // Keeps the browse-to-task cues in step with scrolling. Dispose removes this
            // subscription again.
            GanttChart.ViewportTimeRangeChanged += new EventHandler(GanttChart_ViewportTimeRangeChanged);
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor and in OnApplyTemplateDelayed.
        /// Removing a newly built delegate works because delegates compare equal by target and
        /// method. Each template part is checked first because the template may never have been
        /// applied.
        /// </summary>
        public void Dispose()
        {
            MouseLeftButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
            MouseRightButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
            if (GanttChart != null)
            {
                GanttChart.ViewportTimeRangeChanged -= new EventHandler(GanttChart_ViewportTimeRangeChanged);
            }
            if (TaskStartResizeThumb != null)
            {
                TaskStartResizeThumb.DragStarted -= new DragStartedEventHandler(TaskStartResizeThumb_DragStarted);
                TaskStartResizeThumb.DragDelta -= new DragDeltaEventHandler(TaskStartResizeThumb_DragDelta);
                TaskStartResizeThumb.DragCompleted -= new DragCompletedEventHandler(TaskStartResizeThumb_DragCompleted);
                TaskStartResizeThumb.MouseLeftButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
                TaskStartResizeThumb.MouseRightButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
            }

            if (TaskResizeThumb != null)
            {
                TaskResizeThumb.DragStarted -= new DragStartedEventHandler(TaskResizeThumb_DragStarted);
                TaskResizeThumb.DragDelta -= new DragDeltaEventHandler(TaskResizeThumb_DragDelta);
                TaskResizeThumb.DragCompleted -= new DragCompletedEventHandler(TaskResizeThumb_DragCompleted);
                TaskResizeThumb.MouseLeftButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
                TaskResizeThumb.MouseRightButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
            }

            if (ProgressPercentResizeThumb != null)
            {
                ProgressPercentResizeThumb.DragStarted -= new DragStartedEventHandler(ProgressPercentResizeThumb_DragStarted);
                ProgressPercentResizeThumb.DragDelta -= new DragDeltaEventHandler(ProgressPercentResizeThumb_DragDelta);
                ProgressPercentResizeThumb.DragCompleted -= new DragCompletedEventHandler(ProgressPercentResizeThumb_DragCompleted);
                ProgressPercentResizeThumb.MouseLeftButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
                ProgressPercentResizeThumb.MouseRightButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
            }

            if (DepConnectorThumb != null)
            {
                DepConnectorThumb.DragStarted -= new DragStartedEventHandler(DepConnectorThumb_DragStarted);
                DepConnectorThumb.DragDelta -= new DragDeltaEventHandler(DepConnectorThumb_DragDelta);
                DepConnectorThumb.DragCompleted -= new DragCompletedEventHandler(DepConnectorThumb_DragCompleted);
                DepConnectorThumb.MouseLeftButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
                DepConnectorThumb.MouseRightButtonDown -= new MouseButtonEventHandler(Common_MouseButtonDown);
            }

            if (BrowseToTaskCueLeft != null)
            {
                BrowseToTaskCueLeft.Click -= new RoutedEventHandler(BrowseToTaskCue_Click);
            }
            if (BrowseToTaskCueRight != null)
            {
                BrowseToTaskCueRight.Click -= new RoutedEventHandler(BrowseToTaskCue_Click);
            }
        }

        /// <summary>
        /// Called from the constructor and again from OnRecomputeLocation after ClearValue, which
        /// rebuilds the binding to the GanttControl's adorner template.
        /// </summary>
        private void SetTaskBarAdornerTemplateBinding()
        {
            Binding taskBarAdornerBgTemplateBinding = new Binding("TaskBarAdornerTemplate");
            taskBarAdornerBgTemplateBinding.Source = GC;
            SetBinding(TaskBarAdornerTemplateProperty, taskBarAdornerBgTemplateBinding);
        }

        /// <summary>
        /// Only OnRecomputeLocation calls this, and only when the GanttControl has a background
        /// template. The property's change callback then recomputes the browse cues.
        /// </summary>
        private void SetTaskBarBackgroundTemplateBinding()
        {
            Binding taskBarBackgroundTemplateBinding = new Binding("TaskBarBackgroundTemplate");
            taskBarBackgroundTemplateBinding.Source = GC;
            SetBinding(TaskBarBackgroundTemplateProperty, taskBarBackgroundTemplateBinding);
        }

        /// <summary>
        /// Copy of the activity's ProgressEndTime, refreshed by UpdateProgressPercent once _ppSetup
        /// is true.
        /// </summary>
        private DateTime ProgressEndTime { get; set; }

        #region Properties

        #region ViewWidth
        /// <summary>
        /// ViewWidth Dependency Property
        /// </summary>
        /// 
        public static readonly DependencyProperty ViewWidthProperty =
            DependencyProperty.Register("ViewWidth", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata(0d, PropertyChangedCallback));

        /// <summary>
        /// Pixel width of the chart view, bound from GanttChart. A bar whose unclipped extent lies
        /// entirely before zero or starts beyond this width is collapsed.
        /// </summary>
        public double ViewWidth
        {
            get { return (double)GetValue(ViewWidthProperty); }
            set { SetValue(ViewWidthProperty, value); }
        }

        #endregion

        #region SelectionFillOpacity
        /// <summary>
        /// SelectionFillOpacity Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelectionFillOpacityProperty =
            DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata(0d));

        public double SelectionFillOpacity
        {
            get { return (double)GetValue(SelectionFillOpacityProperty); }
            set { SetValue(SelectionFillOpacityProperty, value); }
        }

        #endregion

        #region SelectionFill
        /// <summary>
        /// SelectionFill Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelectionFillProperty =
            DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        public Brush SelectionFill
        {
            get { return (Brush)GetValue(SelectionFillProperty); }
            set { SetValue(SelectionFillProperty, value); }
        }

        #endregion


        #region TaskSpecificLook
        /// <summary>
        /// TaskSpecificLook Dependency Property
        /// </summary>
        private static readonly DependencyProperty TaskSpecificLookProperty =
            DependencyProperty.Register("TaskSpecificLook", typeof(TaskSpecificLook), typeof(GanttTaskItemBar),
                new PropertyMetadata(null, ItemSpecificColorsChanged));

        /// <summary>
        /// Holds per-task overrides. The base class reaches it through GetItemSpecificLookProperty,
        /// and UpdateColors checks each override here before falling back to the defaults from the
        /// parent.
        /// </summary>
        protected TaskSpecificLook TaskSpecificLook
        {
            get { return (TaskSpecificLook)GetValue(TaskSpecificLookProperty); }
            set { SetValue(TaskSpecificLookProperty, value); }
        }
        #endregion

        /// <summary>
        /// Supplies the activity as the source of the base class's custom colour binding. Without
        /// an activity view it returns null, so that binding has no source.
        /// </summary>
        protected override object GetDataSourceForColorBinding()
        {
            if (ActivityView == null)
            {
                return null;
            }

            return ActivityView.Activity;
        }

        /// <summary>
        /// Passes the same activity object as the converter parameter, so a colour converter can
        /// read the activity even if it is given a different value.
        /// </summary>
        protected override object GetConverterParamForColorBinding()
        {
            if (ActivityView == null)
            {
                return null;
            }

            return ActivityView.Activity;
        }

        protected override DependencyProperty GetItemSpecificLookProperty()
        {
            return TaskSpecificLookProperty;
        }

        /// <summary>
        /// Picks each brush in priority order: the task-specific look first, then the defaults. For
        /// the fill only, summaries and milestones fall back to SummaryItemBarFill. For example, a
        /// milestone whose look has a null TaskItemBarFill gets SummaryItemBarFill, while a regular
        /// task in the same case gets TaskItemBarFill.
        /// </summary>
        protected override void UpdateColors()
        {
            if (TaskSpecificLook != null && TaskSpecificLook.TaskItemBarFill != null)
            {
                ResolvedBarFill = TaskSpecificLook.TaskItemBarFill;
            }
            else if (IsParent || IsMilestone)
            {
                ResolvedBarFill = SummaryItemBarFill;
            }
            else
            {
                ResolvedBarFill = TaskItemBarFill;
            }

            if (TaskSpecificLook != null && TaskSpecificLook.TaskItemProgressFill != null)
            {
                ResolvedProgressFill = TaskSpecificLook.TaskItemProgressFill;
            }
            else
            {
                ResolvedProgressFill = TaskItemProgressFill;
            }

            // With a look present, a null stroke in the look falls back to the shared
            // TaskItemBarStroke. Without a look the shared stroke is used directly.
            if (TaskSpecificLook != null)
            {
                ResolvedBarStroke = TaskSpecificLook.TaskItemBarStroke != null
                    ? TaskSpecificLook.TaskItemBarStroke : TaskItemBarStroke;
            }
            else
            {
                ResolvedBarStroke = TaskItemBarStroke;
            }

            if (TaskSpecificLook != null)
            {
                ResolvedSummaryItemBarStroke = TaskSpecificLook.SummaryItemBarStroke != null
                    ? TaskSpecificLook.SummaryItemBarStroke : SummaryItemBarStroke;
            }
            else
            {
                ResolvedSummaryItemBarStroke = SummaryItemBarStroke;
            }

            // Milestone points are replaced only when the look supplies them, so otherwise the
            // previous points stay in effect. A delayed update is requested, the same request
            // OnUpdateUI makes, because OnRecomputeLocation copies these points into
            // ParentItemPoints.
            if (TaskSpecificLook != null && TaskSpecificLook.MilestonePoints != null)
            {
                ResolvedMilestonePoints = TaskSpecificLook.MilestonePoints;
                DelayUpdateUtil.TryDelayedUpdate(this, null);
            }
        }

        /// <summary>
        /// Shape used for milestones. The constructor sets the 14 by 14 diamond, and UpdateColors
        /// may overwrite it. OnRecomputeLocation assigns this same collection object to
        /// ParentItemPoints.
        /// </summary>
        private PointCollection ResolvedMilestonePoints { get; set; }

        /// <summary>
        /// Runs inside a DelayUpdates scope that is disposed after the block. Only IActivityView
        /// content becomes ActivityView. Any other content, including null, clears ActivityView,
        /// which empties every binding whose path starts at ActivityView.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            using (new DelayUpdates())
            {
                if (newContent != null && newContent is IActivityView)
                {
                    ActivityView = newContent as IActivityView;
                    if (CachedControlTemplate != null)
                    {
                        // The cached template is applied only once real activity content is
                        // present, and then cleared so later content changes keep the current
                        // template.
                        this.Template = CachedControlTemplate;
                        CachedControlTemplate = null;
                    }
                    // Starts colour and progress tracking for the new activity. This sets
                    // _ppSetup, after which progress-related property changes update
                    // ProgressEndTime.
                    OnActivityViewVisualized();
                }
                else
                {
                    ActivityView = null;
                }
            }
        }

        /// <summary>
        /// Order matters only in that both steps need ActivityView, which the caller has just set.
        /// </summary>
        private void OnActivityViewVisualized()
        {
            UpdateColorBinding();
            SetupAndUpdateProgressPercent();
        }

        private static readonly Size PopupSize = new Size(250, 50);

        #region TaskItemBarFill
        /// <summary>
        /// TaskItemBarFill Dependency Property
        /// </summary>
        public static readonly DependencyProperty TaskItemBarFillProperty =
            DependencyProperty.Register("TaskItemBarFill", typeof(Brush), typeof(GanttTaskItemBar),
                new PropertyMetadata(null, DefaultColorsChanged));

        /// <summary>
        /// Default task fill, bound from the parent items control in OnApplyTemplateDelayed. Its
        /// change callback is DefaultColorsChanged.
        /// </summary>
        public Brush TaskItemBarFill
        {
            get { return (Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }
        #endregion

        #region SummaryItemBarFill
        /// <summary>
        /// SummaryItemBarFill Dependency Property
        /// </summary>
        public static readonly DependencyProperty SummaryItemBarFillProperty =
            DependencyProperty.Register("SummaryItemBarFill", typeof(Brush), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        /// <summary>
        /// No change callback is registered here, so a new value is picked up the next time
        /// UpdateColors runs.
        /// </summary>
        public Brush SummaryItemBarFill
        {
            get { return (Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }
        #endregion

        #region ResolvedBarFill
        /// <summary>
        /// ResolvedBarFill Dependency Property
        /// </summary>
        public static readonly DependencyProperty ResolvedBarFillProperty =
            DependencyProperty.Register("ResolvedBarFill", typeof(Brush), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        /// <summary>
        /// Result of UpdateColors that the template draws with. It holds a task-specific, summary
        /// or task fill depending on the rules there.
        /// </summary>
        public Brush ResolvedBarFill
        {
            get { return (Brush)GetValue(ResolvedBarFillProperty); }
            set { SetValue(ResolvedBarFillProperty, value); }
        }
        #endregion

        #region ResolvedProgressFill
        /// <summary>
        /// ResolvedProgressFill Dependency Property
        /// </summary>
        public static readonly DependencyProperty ResolvedProgressFillProperty =
            DependencyProperty.Register("ResolvedProgressFill", typeof(Brush), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        /// <summary>
        /// Result of UpdateColors for the progress area: the look's progress fill if set, otherwise
        /// TaskItemProgressFill.
        /// </summary>
        public Brush ResolvedProgressFill
        {
            get { return (Brush)GetValue(ResolvedProgressFillProperty); }
            set { SetValue(ResolvedProgressFillProperty, value); }
        }
        #endregion

        #region TaskItemProgressFill
        /// <summary>
        /// TaskItemProgressFill Dependency Property
        /// </summary>
        public static readonly DependencyProperty TaskItemProgressFillProperty =
            DependencyProperty.Register("TaskItemProgressFill", typeof(Brush), typeof(GanttTaskItemBar),
                new PropertyMetadata(null, DefaultColorsChanged));

        public Brush TaskItemProgressFill
        {
            get { return (Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }
        #endregion


        #region TaskBarAdornerTemplate
        /// <summary>
        /// TaskBarAdornerTemplate Dependency Property
        /// </summary>
        public static readonly DependencyProperty TaskBarAdornerTemplateProperty =
            DependencyProperty.Register("TaskBarAdornerTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        public ControlTemplate TaskBarAdornerTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarAdornerTemplateProperty); }
            set { SetValue(TaskBarAdornerTemplateProperty, value); }
        }
        #endregion

        #region TaskBarBackgroundTemplate
        /// <summary>
        /// TaskBarBackgroundTemplate Dependency Property
        /// </summary>
        public static readonly DependencyProperty TaskBarBackgroundTemplateProperty =
            DependencyProperty.Register("TaskBarBackgroundTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar),
                new PropertyMetadata(BroseToCueTemplateChanged));

        public ControlTemplate TaskBarBackgroundTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBackgroundTemplateProperty); }
            set { SetValue(TaskBarBackgroundTemplateProperty, value); }
        }
        #endregion

        #region TaskBarBrowseToCueLeftTemplate
        /// <summary>
        /// TaskBarBrowseToCueLeftTemplate Dependency Property
        /// </summary>
        public static readonly DependencyProperty TaskBarBrowseToCueLeftTemplateProperty =
            DependencyProperty.Register("TaskBarBrowseToCueLeftTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar),
                new PropertyMetadata(BroseToCueTemplateChanged));

        /// <summary>
        /// Reruns the viewport handler so cue visibility and the cue button positions reflect a
        /// newly set template. This needs GanttChart and its scroll viewer to be available.
        /// </summary>
        private static void BroseToCueTemplateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((GanttTaskItemBar)sender).GanttChart_ViewportTimeRangeChanged(null, EventArgs.Empty);
        }

        public ControlTemplate TaskBarBrowseToCueLeftTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueLeftTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueLeftTemplateProperty, value); }
        }
        #endregion

        #region TaskBarBrowseToCueRightTemplate
        /// <summary>
        /// TaskBarBrowseToCueRightTemplate Dependency Property
        /// </summary>
        public static readonly DependencyProperty TaskBarBrowseToCueRightTemplateProperty =
            DependencyProperty.Register("TaskBarBrowseToCueRightTemplate", typeof(ControlTemplate), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        public ControlTemplate TaskBarBrowseToCueRightTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBrowseToCueRightTemplateProperty); }
            set { SetValue(TaskBarBrowseToCueRightTemplateProperty, value); }
        }
        #endregion

        #region IsDepLinesReadOnly
        /// <summary>
        /// IsDepLinesReadOnly Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
            DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        /// <summary>
        /// Every read-only flag registers ReadOnlyStateChangedCallback, so any change recomputes
        /// which thumbs are enabled.
        /// </summary>
        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }
        #endregion

        #region IsEffortReadOnly
        /// <summary>
        /// IsEffortReadOnly Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsEffortReadOnlyProperty =
            DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public bool IsEffortReadOnly
        {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }
        #endregion

        #region IsTaskReadOnly
        /// <summary>
        /// IsTaskReadOnly Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsTaskReadOnlyProperty =
            DependencyProperty.Register("IsTaskReadOnly", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public bool IsTaskReadOnly
        {
            get { return (bool)GetValue(IsTaskReadOnlyProperty); }
            set { SetValue(IsTaskReadOnlyProperty, value); }
        }
        #endregion

        #region IsProgressPercentReadOnly
        /// <summary>
        /// IsProgressPercentReadOnly Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty =
            DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }
        #endregion

        #region IsStartTimesReadOnly
        /// <summary>
        /// IsStartTimesReadOnly Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsStartTimesReadOnlyProperty =
            DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public bool IsStartTimesReadOnly
        {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }
        #endregion

        #region IsReadOnly
        /// <summary>
        /// IsReadOnly Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(false, ReadOnlyStateChangedCallback));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Shared by all six read-only flags.
        /// </summary>
        private static void ReadOnlyStateChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as GanttTaskItemBar).UpdateThumbsReadOnlyStates();
        }

        /// <summary>
        /// Derives thumb enabled states from the read-only flags and the blocked-for-correction
        /// flags. It runs from the read-only callbacks, from OnBoundPropertyChanged, at template
        /// application and at the end of every layout pass. Missing template parts are skipped.
        /// </summary>
        private void UpdateThumbsReadOnlyStates()
        {
            if (ProgressPercentResizeThumb != null)
            {
                // The progress thumb ignores the effort flag. Only the global, per-task and
                // progress-specific flags disable it.
                ProgressPercentResizeThumb.IsEnabled = !IsReadOnly && !IsTaskReadOnly && !IsProgressPercentReadOnly;
            }
            if (TaskStartResizeThumb != null)
            {
                // A start time blocked for correction disables the start thumb and shows the start
                // blocked icon instead.
                TaskStartResizeThumb.IsEnabled = !IsReadOnly && !IsTaskReadOnly
                    && !IsEffortReadOnly && !IsStartTimeBlockedForCorrection;
            }
            if (TaskStartResizeBlockedIcon != null)
            {
                TaskStartResizeBlockedIcon.Visibility = IsStartTimeBlockedForCorrection
                     ? Visibility.Visible : Visibility.Collapsed;
            }
            if (TaskResizeThumb != null)
            {
                TaskResizeThumb.IsEnabled = !IsReadOnly && !IsTaskReadOnly
                     && !IsEffortReadOnly && !IsEndTimeBlockedForCorrection;
            }
            if (TaskResizeBlockedIcon != null)
            {
                TaskResizeBlockedIcon.Visibility = IsEndTimeBlockedForCorrection
                     ? Visibility.Visible : Visibility.Collapsed;
            }
            if (DepConnectorThumb != null)
            {
                // The connector stays enabled unless both start times and dependency lines are
                // read-only. For example, with IsStartTimesReadOnly true and IsDepLinesReadOnly
                // false, and the other flags false, it stays enabled.
                DepConnectorThumb.IsEnabled = !IsReadOnly && !IsTaskReadOnly
                     && (!IsStartTimesReadOnly || !IsDepLinesReadOnly);
            }
        }
        #endregion
        #region HighlightEffect
        /// <summary>
        /// HighlightEffect Dependency Property
        /// </summary>
        public static readonly DependencyProperty HighlightEffectProperty =
            DependencyProperty.Register("HighlightEffect", typeof(Effect), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        /// <summary>
        /// Bound from IsHighlighted through BoolToHighlightEffectConverter in the constructor.
        /// </summary>
        public Effect HighlightEffect
        {
            get { return (Effect)GetValue(HighlightEffectProperty); }
            set { SetValue(HighlightEffectProperty, value); }
        }
        #endregion

        #region Self
        /// <summary>
        /// Self Dependency Property
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(GanttTaskItemBar), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        /// <summary>
        /// The setter is private. The constructor assigns the bar itself once.
        /// </summary>
        public GanttTaskItemBar Self
        {
            get { return (GanttTaskItemBar)GetValue(SelfProperty); }
            private set { SetValue(SelfProperty, value); }
        }
        #endregion

        #region IsHighlighted
        /// <summary>
        /// IsHighlighted Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(false));

        /// <summary>
        /// Produced by the HighlightChanged binding. Mouse enter and leave, drags and related-item
        /// changes all reach it by flipping HighlightChanged.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
        #endregion

        #region IsRelatedItemHighlighted
        /// <summary>
        /// IsRelatedItemHighlighted Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttTaskItemBar),
                new UIPropertyMetadata(false, IsRelatedItemHighlightedChanged));

        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        /// <summary>
        /// Flips the toggle whatever the new value is. Both true and false transitions re-run the
        /// highlight converter.
        /// </summary>
        private static void IsRelatedItemHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GanttTaskItemBar).HighlightChanged = !(d as GanttTaskItemBar).HighlightChanged;
        }
        #endregion

        #region HighlightChanged
        /// <summary>
        /// HighlightChanged Dependency Property
        /// </summary>
        public static readonly DependencyProperty HighlightChangedProperty =
            DependencyProperty.Register("HighlightChanged", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(true));

        /// <summary>
        /// Only its changes matter. Each flip forces the IsHighlighted binding to re-evaluate. The
        /// initial value is true.
        /// </summary>
        public bool HighlightChanged
        {
            get { return (bool)GetValue(HighlightChangedProperty); }
            set { SetValue(HighlightChangedProperty, value); }
        }
        #endregion


        #region CollapsedIndicatorVisibility
        /// <summary>
        /// CollapsedIndicatorVisibility Dependency Property
        /// </summary>
        public static readonly DependencyProperty CollapsedIndicatorVisibilityProperty =
            DependencyProperty.Register("CollapsedIndicatorVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
                new PropertyMetadata(Visibility.Collapsed, PropertyChangedCallback));

        /// <summary>
        /// Bound from ActivityView.IsExpanded through ReverseBoolToVisibilityConverter.
        /// </summary>
        public Visibility CollapsedIndicatorVisibility
        {
            get { return (Visibility)GetValue(CollapsedIndicatorVisibilityProperty); }
            set { SetValue(CollapsedIndicatorVisibilityProperty, value); }
        }
        #endregion


        #region IsParent
        /// <summary>
        /// IsParent Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsParentProperty =
            DependencyProperty.Register("IsParent", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(false, PropertyChangedCallback));

        /// <summary>
        /// Selects the summary polygon branch in OnRecomputeLocation, adds 14 to the visual
        /// bounding width, and moves the blocked icons 4 pixels inward.
        /// </summary>
        public bool IsParent
        {
            get { return (bool)GetValue(IsParentProperty); }
            set { SetValue(IsParentProperty, value); }
        }
        #endregion

        #region IsMilestone
        /// <summary>
        /// IsMilestone Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsMilestoneProperty =
            DependencyProperty.Register("IsMilestone", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(false, PropertyChangedCallback));

        /// <summary>
        /// Alone it gives the diamond shape. Together with IsParent, the summary polygon is drawn
        /// with a fixed width of 14.
        /// </summary>
        public bool IsMilestone
        {
            get { return (bool)GetValue(IsMilestoneProperty); }
            set { SetValue(IsMilestoneProperty, value); }
        }
        #endregion

        #region IsRegularTask
        /// <summary>
        /// IsRegularTask Dependency Property
        /// </summary>
        public static readonly DependencyProperty IsRegularTaskProperty =
            DependencyProperty.Register("IsRegularTask", typeof(bool), typeof(GanttTaskItemBar),
                new PropertyMetadata(true, PropertyChangedCallback));

        /// <summary>
        /// Bound from ActivityView.IsRegularTask with a default of true. Layout here branches on
        /// IsParent and IsMilestone only.
        /// </summary>
        public bool IsRegularTask
        {
            get { return (bool)GetValue(IsRegularTaskProperty); }
            set { SetValue(IsRegularTaskProperty, value); }
        }
        #endregion

        #region Effort
        /// <summary>
        /// Effort Dependency Property
        /// </summary>
        public static readonly DependencyProperty EffortProperty =
            DependencyProperty.Register("Effort", typeof(TimeSpan), typeof(GanttTaskItemBar),
                new PropertyMetadata(TimeSpan.Zero, PropertyChangedCallback));

        /// <summary>
        /// Bound from the activity's Effort. Its change goes through the shared
        /// PropertyChangedCallback.
        /// </summary>
        public TimeSpan Effort
        {
            get { return (TimeSpan)GetValue(EffortProperty); }
            set { SetValue(EffortProperty, value); }
        }
        #endregion

        #region ProgressPercent
        /// <summary>
        /// ProgressPercent Dependency Property
        /// </summary>
        public static readonly DependencyProperty ProgressPercentProperty =
            DependencyProperty.Register("ProgressPercent", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata((double)0, PropertyChangedCallback));

        /// <summary>
        /// Percent of the unclipped bar width that counts as completed. For example, 40 on a 200
        /// pixel bar gives a completed width of 80 before clipping.
        /// </summary>
        public double ProgressPercent
        {
            get { return (double)GetValue(ProgressPercentProperty); }
            set { SetValue(ProgressPercentProperty, value); }
        }
        #endregion

        /// <summary>
        /// Read once at type initialization for the ResolvedBarMargin default, because static
        /// initializers run in textual order. That default is therefore Thickness(0, 2, 0, 2), and
        /// later changes here do not alter it.
        /// </summary>
        private static double marginForBars = 2;

        /// <summary>
        /// A negative value is ignored and the previous margin kept.
        /// </summary>
        public static double MarginForBars
        {
            get { return marginForBars; }
            set
            {
                if (value < 0) return;
                marginForBars = value;
            }
        }

        #region ResolvedBarMargin
        /// <summary>
        /// ResolvedBarMargin Dependency Property
        /// </summary>
        public static readonly DependencyProperty ResolvedBarMarginProperty =
            DependencyProperty.Register("ResolvedBarMargin", typeof(Thickness), typeof(GanttTaskItemBar),
                new PropertyMetadata(new Thickness(0, GanttTaskItemBar.MarginForBars, 0, GanttTaskItemBar.MarginForBars)));

        /// <summary>
        /// Normally supplied by the TaskItemHeight binding and its converter. The metadata default
        /// applies only when no value is produced.
        /// </summary>
        public Thickness ResolvedBarMargin
        {
            get { return (Thickness)GetValue(ResolvedBarMarginProperty); }
            set { SetValue(ResolvedBarMarginProperty, value); }
        }
        #endregion

        #region TaskItemHeight
        /// <summary>
        /// TaskItemHeight Dependency Property
        /// </summary>
        public static readonly DependencyProperty TaskItemHeightProperty =
            DependencyProperty.Register("TaskItemHeight", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata(0d));

        /// <summary>
        /// Height derived from Height through RendererHeightToListViewItemHeightConverter. It sets
        /// the summary polygon depth, where the bottom tips sit at this value and the shoulders 7
        /// pixels above it.
        /// </summary>
        public double TaskItemHeight
        {
            get { return (double)GetValue(TaskItemHeightProperty); }
            set { SetValue(TaskItemHeightProperty, value); }
        }
        #endregion

        /// <summary>
        /// Completed width measured against the full, unclipped bar. The progress drag adds its
        /// delta to this to work out the proposed percent.
        /// </summary>
        public double OriginalCompletedWidth { get; private set; }

        #region CompletedWidth
        /// <summary>
        /// CompletedWidth Dependency Property
        /// </summary>
        public static readonly DependencyProperty CompletedWidthProperty =
            DependencyProperty.Register("CompletedWidth", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata(0d));

        /// <summary>
        /// Completed width actually drawn. It is OriginalCompletedWidth minus the pixels cut off at
        /// the left by render clipping, and never below zero.
        /// </summary>
        public double CompletedWidth
        {
            get { return (double)GetValue(CompletedWidthProperty); }
            set { SetValue(CompletedWidthProperty, value); }
        }
        #endregion

        #region BarWidth
        /// <summary>
        /// BarWidth Dependency Property
        /// </summary>
        public static readonly DependencyProperty BarWidthProperty =
            DependencyProperty.Register("BarWidth", typeof(double), typeof(GanttTaskItemBar),
                new UIPropertyMetadata(0d));

        /// <summary>
        /// Drawn width in pixels: the possibly clipped time span for regular and summary bars, and
        /// 14 for milestones. It is 0 for a regular bar parked off screen.
        /// </summary>
        public double BarWidth
        {
            get { return (double)GetValue(BarWidthProperty); }
            private set { SetValue(BarWidthProperty, value); }
        }
        #endregion

        #region ResourceText
        /// <summary>
        /// ResourceText Dependency Property
        /// </summary>
        public static readonly DependencyProperty ResourceTextProperty =
            DependencyProperty.Register("ResourceText", typeof(string), typeof(GanttTaskItemBar),
                new PropertyMetadata(string.Empty));

        public string ResourceText
        {
            get { return (string)GetValue(ResourceTextProperty); }
            set { SetValue(ResourceTextProperty, value); }
        }
        #endregion

        #region ContentVisibility
        /// <summary>
        /// ContentVisibility Dependency Property
        /// </summary>
        public static readonly DependencyProperty ContentVisibilityProperty =
            DependencyProperty.Register("ContentVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
                new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Collapsed when the bar lies completely outside the view, visible otherwise.
        /// </summary>
        public Visibility ContentVisibility
        {
            get { return (Visibility)GetValue(ContentVisibilityProperty); }
            set { SetValue(ContentVisibilityProperty, value); }
        }
        #endregion

        #region CanvasRight
        /// <summary>
        /// CanvasRight Dependency Property
        /// </summary>
        public static readonly DependencyProperty CanvasRightProperty =
            DependencyProperty.Register("CanvasRight", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata((double)0));

        /// <summary>
        /// Set at the end of each layout pass to CanvasLeft plus BarWidth. GetRenderEndTime
        /// converts it back to a time.
        /// </summary>
        public double CanvasRight
        {
            get { return (double)GetValue(CanvasRightProperty); }
            set { SetValue(CanvasRightProperty, value); }
        }
        #endregion

        #region CanvasLeft
        /// <summary>
        /// CanvasLeft Dependency Property
        /// </summary>
        public static readonly DependencyProperty CanvasLeftProperty =
            DependencyProperty.Register("CanvasLeft", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata((double)0));

        /// <summary>
        /// Left pixel where the bar is drawn. For summaries and milestones it is 7 pixels left of
        /// the start pixel, so their shape can overhang the start.
        /// </summary>
        public double CanvasLeft
        {
            get { return (double)GetValue(CanvasLeftProperty); }
            set { SetValue(CanvasLeftProperty, value); }
        }
        #endregion

        /// <summary>
        /// Unclipped left pixel of StartTime and unclipped pixel width of the span, stored before
        /// render clipping or off-screen parking so progress and shift calculations use the real
        /// geometry.
        /// </summary>
        public double OriginalLeft { get; private set; }
        public double OriginalWidth { get; private set; }

        #region CueBorderCanvasLeft
        /// <summary>
        /// CueBorderCanvasLeft Dependency Property
        /// </summary>
        public static readonly DependencyProperty CueBorderCanvasLeftProperty =
            DependencyProperty.Register("CueBorderCanvasLeft", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata((double)0));

        /// <summary>
        /// Left edge of the cue border, taken from GetShiftRectBounds by InitCueBorderBounds.
        /// </summary>
        public double CueBorderCanvasLeft
        {
            get { return (double)GetValue(CueBorderCanvasLeftProperty); }
            set { SetValue(CueBorderCanvasLeftProperty, value); }
        }
        #endregion

        #region CueBorderWidth
        /// <summary>
        /// CueBorderWidth Dependency Property
        /// </summary>
        public static readonly DependencyProperty CueBorderWidthProperty =
            DependencyProperty.Register("CueBorderWidth", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata((double)0));

        /// <summary>
        /// Width of the cue border, taken from GetShiftRectBounds by InitCueBorderBounds.
        /// </summary>
        public double CueBorderWidth
        {
            get { return (double)GetValue(CueBorderWidthProperty); }
            set { SetValue(CueBorderWidthProperty, value); }
        }
        #endregion


        #region ActivityView
        /// <summary>
        /// ActivityView Dependency Property
        /// </summary>
        public static readonly DependencyProperty ActivityViewProperty =
            DependencyProperty.Register("ActivityView", typeof(IActivityView), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        /// <summary>
        /// Set only by OnContentChanged. It is the root of most bindings in the constructor and
        /// OnApplyTemplateDelayed.
        /// </summary>
        public IActivityView ActivityView
        {
            get { return (IActivityView)GetValue(ActivityViewProperty); }
            set { SetValue(ActivityViewProperty, value); }
        }
        #endregion


        #region ParentItemPoints
        /// <summary>
        /// ParentItemPoints Dependency Property
        /// </summary>
        public static readonly DependencyProperty ParentItemPointsProperty =
            DependencyProperty.Register("ParentItemPoints", typeof(PointCollection), typeof(GanttTaskItemBar),
                new PropertyMetadata(null));

        /// <summary>
        /// Points drawn by the bar polygon: either the summary outline built in OnRecomputeLocation
        /// or the milestone points.
        /// </summary>
        public PointCollection ParentItemPoints
        {
            get { return (PointCollection)GetValue(ParentItemPointsProperty); }
            set { SetValue(ParentItemPointsProperty, value); }
        }
        #endregion

        #region ResizeCueVisibility
        /// <summary>
        /// ResizeCueVisibility Dependency Property
        /// </summary>
        public static readonly DependencyProperty ResizeCueVisibilityProperty =
            DependencyProperty.Register("ResizeCueVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Visible only while a start, end or progress drag is running.
        /// </summary>
        public Visibility ResizeCueVisibility
        {
            get { return (Visibility)GetValue(ResizeCueVisibilityProperty); }
            set { SetValue(ResizeCueVisibilityProperty, value); }
        }
        #endregion

        #region ProgressBarMargin
        /// <summary>
        /// ProgressBarMargin Dependency Property
        /// </summary>
        public static readonly DependencyProperty ProgressBarMarginProperty =
            DependencyProperty.Register("ProgressBarMargin", typeof(Thickness), typeof(GanttTaskItemBar),
            new PropertyMetadata(null));

        /// <summary>
        /// Bound from TaskItemHeight through TaskItemHeightToCompletedMarginConverter.
        /// </summary>
        public Thickness ProgressBarMargin
        {
            get { return (Thickness)GetValue(ProgressBarMarginProperty); }
            set { SetValue(ProgressBarMarginProperty, value); }
        }
        #endregion

        public static readonly DependencyProperty DepConnectorThumbHeightProperty =
                DependencyProperty.Register("DepConnectorThumbHeight", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata(0d));

        /// <summary>
        /// Set to TaskItemHeight minus 2 for regular bars only. Summaries and milestones keep their
        /// last value.
        /// </summary>
        public double DepConnectorThumbHeight
        {
            get { return (double)GetValue(DepConnectorThumbHeightProperty); }
            set { SetValue(DepConnectorThumbHeightProperty, value); }
        }

        public static readonly DependencyProperty ConnectorCueBorderVisibilityProperty =
                DependencyProperty.Register("ConnectorCueBorderVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
                new PropertyMetadata(Visibility.Collapsed));

        public Visibility ConnectorCueBorderVisibility
        {
            get { return (Visibility)GetValue(ConnectorCueBorderVisibilityProperty); }
            set { SetValue(ConnectorCueBorderVisibilityProperty, value); }
        }
        #region ConnectorCueVisibility
        /// <summary>
        /// ConnectorCueVisibility Dependency Property
        /// </summary>
        public static readonly DependencyProperty ConnectorCueVisibilityProperty =
            DependencyProperty.Register("ConnectorCueVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
                new PropertyMetadata(Visibility.Collapsed));

        public Visibility ConnectorCueVisibility
        {
            get { return (Visibility)GetValue(ConnectorCueVisibilityProperty); }
            set { SetValue(ConnectorCueVisibilityProperty, value); }
        }
        #endregion
        #region DepConnectorThumbWidth
        /// <summary>
        /// DepConnectorThumbWidth Dependency Property
        /// </summary>
        public static readonly DependencyProperty DepConnectorThumbWidthProperty =
            DependencyProperty.Register("DepConnectorThumbWidth", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata(0d));

        /// <summary>
        /// Set to BarWidth minus 2 for regular bars only.
        /// </summary>
        public double DepConnectorThumbWidth
        {
            get { return (double)GetValue(DepConnectorThumbWidthProperty); }
            set { SetValue(DepConnectorThumbWidthProperty, value); }
        }
        #endregion

        #region BrowseToCueLeft
        /// <summary>
        /// BrowseToCueLeft Dependency Property
        /// </summary>
        public static readonly DependencyProperty BrowseToCueLeftProperty =
            DependencyProperty.Register("BrowseToCueLeft", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata((double)0));

        /// <summary>
        /// Pinned to the current horizontal scroll offset so the left cue button stays at the
        /// visible left edge.
        /// </summary>
        public double BrowseToCueLeft
        {
            get { return (double)GetValue(BrowseToCueLeftProperty); }
            set { SetValue(BrowseToCueLeftProperty, value); }
        }
        #endregion

        #region BrowseToCueRight
        /// <summary>
        /// BrowseToCueRight Dependency Property
        /// </summary>
        public static readonly DependencyProperty BrowseToCueRightProperty =
            DependencyProperty.Register("BrowseToCueRight", typeof(double), typeof(GanttTaskItemBar),
                new PropertyMetadata((double)0));

        /// <summary>
        /// Sits 30 pixels inside the visible right edge. For example, offset 400 and viewport width
        /// 800 give 1170.
        /// </summary>
        public double BrowseToCueRight
        {
            get { return (double)GetValue(BrowseToCueRightProperty); }
            set { SetValue(BrowseToCueRightProperty, value); }
        }
        #endregion

        #region BrowseToTaskCueRightVisibility
        /// <summary>
        /// BrowseToTaskCueRightVisibility Dependency Property
        /// </summary>
        public static readonly DependencyProperty BrowseToTaskCueRightVisibilityProperty =
            DependencyProperty.Register("BrowseToTaskCueRightVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Private, so only UpdateBrowseToTaskCuesStates sets it. The template can still read it
        /// through the public property identifier.
        /// </summary>
        private Visibility BrowseToTaskCueRightVisibility
        {
            get { return (Visibility)GetValue(BrowseToTaskCueRightVisibilityProperty); }
            set { SetValue(BrowseToTaskCueRightVisibilityProperty, value); }
        }
        #endregion

        #region BrowseToTaskCueLeftVisibility
        /// <summary>
        /// BrowseToTaskCueLeftVisibility Dependency Property
        /// </summary>
        public static readonly DependencyProperty BrowseToTaskCueLeftVisibilityProperty =
            DependencyProperty.Register("BrowseToTaskCueLeftVisibility", typeof(Visibility), typeof(GanttTaskItemBar),
                new PropertyMetadata(Visibility.Collapsed));

        private Visibility BrowseToTaskCueLeftVisibility
        {
            get { return (Visibility)GetValue(BrowseToTaskCueLeftVisibilityProperty); }
            set { SetValue(BrowseToTaskCueLeftVisibilityProperty, value); }
        }
        #endregion


        #endregion

        #region Mouse events

        /// <summary>
        /// Highlights the activity view and flips HighlightChanged so the bar's own highlight
        /// converter runs. The tooltip content is refreshed from its binding, except while a shift
        /// or connection is being tracked, so the tooltip shows current activity values.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            _mouseHover = true;
            base.OnMouseEnter(e);


            if (ActivityView != null)
            {
                ActivityView.IsHighlighted = true;
            }
            HighlightChanged = !HighlightChanged;

            if (!ShiftAndConnectionTracker.Global.IsTracking)
            {
                ActivityToolTip.GetBindingExpression(ContentControl.ContentProperty)?.UpdateTarget();
            }
        }

        private System.Windows.Controls.ToolTip ActivityToolTip { get; set; }
        private System.Windows.Controls.Button BrowseToTaskCueLeft { get; set; }
        private System.Windows.Controls.Button BrowseToTaskCueRight { get; set; }

        /// <summary>
        /// Reverses the enter handler's highlight and flips HighlightChanged again. The tooltip is
        /// not touched.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _mouseHover = false;
            base.OnMouseLeave(e);
            if (ActivityView != null)
            {
                ActivityView.IsHighlighted = false;
            }
            HighlightChanged = !HighlightChanged;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Every move marks that the pointer moved before the next right button press.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            processDown = true;
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Marks right presses handled so they stop bubbling to ancestor elements. The finally
        /// block resets processDown even if the base call throws.
        /// </summary>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            try
            {
                if (processDown) processUp = true;
                e.Handled = true;
                base.OnMouseRightButtonDown(e);
            }
            finally
            {
                processDown = false;
            }
        }

        #endregion

        #region Template Parts
        /// <summary>
        /// Gate for OnRecomputeLocation and AddBottomBorder. It becomes true near the end of
        /// OnApplyTemplateDelayed.
        /// </summary>
        private bool IsTemplateApplied { get; set; }
        internal System.Windows.Shapes.Rectangle ProgressRect { get; set; }
        internal System.Windows.Controls.Border ResizeCueBorder { get; set; }
        internal Rectangle BarRectangle { get; set; }
        internal Polygon BarPolygon { get; set; }
        private FrameworkElement TaskStartResizeBlockedIcon { get; set; }
        private Thumb TaskStartResizeThumb { get; set; }
        private FrameworkElement TaskResizeBlockedIcon { get; set; }
        private Thumb TaskResizeThumb { get; set; }
        private Thumb ProgressPercentResizeThumb { get; set; }
        private Thumb DepConnectorThumb { get; set; }
        /// <summary>
        /// The chart owns the popups. Every bar shares one instance of each, and the getter returns
        /// null without a chart.
        /// </summary>
        internal Popup MovingInfoPopup
        {
            get
            {
                return (GanttChart != null) ? GanttChart.MovingInfoPopup : null;
            }
        }
        internal Popup ResizeInfoPopup
        {
            get
            {
                return (GanttChart != null) ? GanttChart.ResizeInfoPopup : null;
            }
        }
        internal Popup ConnectingInfoPopup
        {
            get
            {
                return (GanttChart != null) ? GanttChart.ConnectingInfoPopup : null;
            }
        }
        private Popup ProgressResizePopup
        {
            get
            {
                return (GanttChart != null) ? GanttChart.ProgressResizePopup : null;
            }
        }
        /// <summary>
        /// Line drawn from the connector start during a dependency drag. Its X2 and Y2 follow the
        /// drag offsets.
        /// </summary>
        internal Line ConnectorCueLine { get; set; }

        #endregion

        /// <summary>
        /// The named parts are looked up immediately after the base template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            OnApplyTemplateDelayed();
        }

        /// <summary>
        /// All parts are looked up with as-casts, so a template that lacks a part simply skips its
        /// feature. Bindings to the parent items control and the GanttControl are created here
        /// rather than in the constructor. The method ends by replaying a deferred bottom border,
        /// requesting a layout update and refreshing the browse cues.
        /// </summary>
        private void OnApplyTemplateDelayed()
        {
            BarPolygon = this.GetTemplateChild("BarPolygon") as Polygon;
            BarRectangle = this.GetTemplateChild("BarRectangle") as Rectangle;
            ProgressRect = this.GetTemplateChild("ProgressRect") as Rectangle;
            ResizeCueBorder = this.GetTemplateChild("ResizeCueBorder") as Border;
            TaskStartResizeBlockedIcon = this.GetTemplateChild("TaskStartResizeBlockedIcon") as FrameworkElement;
            TaskStartResizeThumb = this.GetTemplateChild("TaskStartResizeThumb") as Thumb;
            TaskResizeBlockedIcon = this.GetTemplateChild("TaskResizeBlockedIcon") as FrameworkElement;
            TaskResizeThumb = this.GetTemplateChild("TaskResizeThumb") as Thumb;
            ProgressPercentResizeThumb = this.GetTemplateChild("ProgressPercentResizeThumb") as Thumb;
            DepConnectorThumb = this.GetTemplateChild("DepConnectorThumb") as Thumb;
            ConnectorCueLine = this.GetTemplateChild("ConnectorCueLine") as Line;
            BrowseToTaskCueLeft = this.GetTemplateChild("BrowseToTaskCueLeft") as Button;
            BrowseToTaskCueRight = this.GetTemplateChild("BrowseToTaskCueRight") as Button;

            // This only ever collapses the resource text. A template that collapses it by itself
            // is not made visible here.
            if (!GanttChart.ShowAssignedResourcesText)
            {
                var textBlock = this.GetTemplateChild("ResourceNameText") as TextBlock;
                if (textBlock != null)
                {
                    textBlock.Visibility = Visibility.Collapsed;
                }
            }

            // Each thumb gets the three drag handlers plus both mouse press handlers, so pressing
            // a thumb also selects the activity.
            if (TaskStartResizeThumb != null)
            {
                TaskStartResizeThumb.DragStarted += new DragStartedEventHandler(TaskStartResizeThumb_DragStarted);
                TaskStartResizeThumb.DragDelta += new DragDeltaEventHandler(TaskStartResizeThumb_DragDelta);
                TaskStartResizeThumb.DragCompleted += new DragCompletedEventHandler(TaskStartResizeThumb_DragCompleted);
                TaskStartResizeThumb.MouseLeftButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
                TaskStartResizeThumb.MouseRightButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
            }

            if (TaskResizeThumb != null)
            {
                TaskResizeThumb.DragStarted += new DragStartedEventHandler(TaskResizeThumb_DragStarted);
                TaskResizeThumb.DragDelta += new DragDeltaEventHandler(TaskResizeThumb_DragDelta);
                TaskResizeThumb.DragCompleted += new DragCompletedEventHandler(TaskResizeThumb_DragCompleted);
                TaskResizeThumb.MouseLeftButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
                TaskResizeThumb.MouseRightButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
            }

            if (ProgressPercentResizeThumb != null)
            {
                ProgressPercentResizeThumb.DragStarted += new DragStartedEventHandler(ProgressPercentResizeThumb_DragStarted);
                ProgressPercentResizeThumb.DragDelta += new DragDeltaEventHandler(ProgressPercentResizeThumb_DragDelta);
                ProgressPercentResizeThumb.DragCompleted += new DragCompletedEventHandler(ProgressPercentResizeThumb_DragCompleted);
                ProgressPercentResizeThumb.MouseLeftButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
                ProgressPercentResizeThumb.MouseRightButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
            }

            if (DepConnectorThumb != null)
            {
                DepConnectorThumb.DragStarted += new DragStartedEventHandler(DepConnectorThumb_DragStarted);
                DepConnectorThumb.DragDelta += new DragDeltaEventHandler(DepConnectorThumb_DragDelta);
                DepConnectorThumb.DragCompleted += new DragCompletedEventHandler(DepConnectorThumb_DragCompleted);
                DepConnectorThumb.MouseLeftButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
                DepConnectorThumb.MouseRightButtonDown += new MouseButtonEventHandler(Common_MouseButtonDown);
            }

            // The tooltip is set up by the GanttControl with its content binding and the current
            // activity view. This is skipped when no GanttControl was found.
            ActivityToolTip = this.GetTemplateChild("ActivityToolTip") as ToolTip;
            if (GC != null)
            {
                GanttControl.InitCustomToolTip(ActivityToolTip, GC.ActivityToolTipContentBinding, ActivityView);
            }

            // Strokes come from the parent items control and are combined with any task-specific
            // look in UpdateColors.
            Binding taskItemBarStrokeBinding = new Binding("TaskItemBarStroke");
            taskItemBarStrokeBinding.Source = _parent;
            this.SetBinding(GanttChartViewItemBase.TaskItemBarStrokeProperty, taskItemBarStrokeBinding);

            Binding summaryItemBarStrokeBinding = new Binding("SummaryItemBarStroke");
            summaryItemBarStrokeBinding.Source = _parent;
            this.SetBinding(GanttChartViewItemBase.SummaryItemBarStrokeProperty, summaryItemBarStrokeBinding);

            // The base class uses this colour binding together with GetDataSourceForColorBinding
            // and GetConverterParamForColorBinding.
            Binding colorsBinding = new Binding("TaskColorsBinding");
            colorsBinding.Source = GC;
            this.SetBinding(GanttChartViewItemBase.CustomColorBindingProperty, colorsBinding);

            // The five flags below come from the parent items control. Each change goes through
            // ReadOnlyStateChangedCallback.
            Binding isReadOnlyBinding = new Binding("IsReadOnly");
            isReadOnlyBinding.Source = _parent;
            SetBinding(IsReadOnlyProperty, isReadOnlyBinding);

            Binding isStartTimesReadOnlyBinding = new Binding("IsStartTimesReadOnly");
            isStartTimesReadOnlyBinding.Source = _parent;
            SetBinding(IsStartTimesReadOnlyProperty, isStartTimesReadOnlyBinding);

            Binding isProgressPercentReadOnlyBinding = new Binding("IsProgressPercentReadOnly");
            isProgressPercentReadOnlyBinding.Source = _parent;
            SetBinding(IsProgressPercentReadOnlyProperty, isProgressPercentReadOnlyBinding);

            Binding isDepLinesReadOnlyBinding = new Binding("IsDepLinesReadOnly");
            isDepLinesReadOnlyBinding.Source = _parent;
            SetBinding(IsDepLinesReadOnlyProperty, isDepLinesReadOnlyBinding);

            Binding isEffortReadOnlyBinding = new Binding("IsEffortReadOnly");
            isEffortReadOnlyBinding.Source = _parent;
            SetBinding(IsEffortReadOnlyProperty, isEffortReadOnlyBinding);

            // Per-task read-only state comes from the activity view itself, not from the parent.
            Binding isTaskReadOnlyBinding = new Binding("ActivityView.IsReadOnly");
            isTaskReadOnlyBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(IsTaskReadOnlyProperty, isTaskReadOnlyBinding);

            Binding taskItemBarFillBinding = new Binding("TaskItemBarFill");
            taskItemBarFillBinding.Source = _parent;
            SetBinding(TaskItemBarFillProperty, taskItemBarFillBinding);

            Binding summaryItemBarFillBinding = new Binding("SummaryItemBarFill");
            summaryItemBarFillBinding.Source = _parent;
            SetBinding(SummaryItemBarFillProperty, summaryItemBarFillBinding);

            Binding taskItemProgressFillBinding = new Binding("TaskItemProgressFill");
            taskItemProgressFillBinding.Source = _parent;
            SetBinding(TaskItemProgressFillProperty, taskItemProgressFillBinding);

            // Background and selection fill follow the activity view, so selection visuals change
            // without a new layout pass.
            Binding backgroundBinding = new Binding("ActivityView.Background");
            backgroundBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(BackgroundProperty, backgroundBinding);

            Binding selectionFillOpacityBinding = new Binding("ActivityView.SelectionFillOpacity");
            selectionFillOpacityBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(SelectionFillOpacityProperty, selectionFillOpacityBinding);

            Binding selectionFillBinding = new Binding("ActivityView.SelectionFill");
            selectionFillBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(SelectionFillProperty, selectionFillBinding);

            // The blocked-for-correction flags disable the matching resize thumb and show its
            // icon. OnBoundPropertyChanged reapplies this whenever either flag changes.
            Binding isStartTimeBlockedBinding = new Binding("ActivityView.Activity.IsStartTimeBlockedForCorrection");
            isStartTimeBlockedBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(IsStartTimeBlockedForCorrectionProperty, isStartTimeBlockedBinding);

            Binding isEndTimeBlockedBinding = new Binding("ActivityView.Activity.IsEndTimeBlockedForCorrection");
            isEndTimeBlockedBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            SetBinding(IsEndTimeBlockedForCorrectionProperty, isEndTimeBlockedBinding);

            // Applies the read-only state now that the thumbs exist, since the flag callbacks may
            // have run before any thumb was found.
            UpdateThumbsReadOnlyStates();

            // Both cue buttons run the same click handler and get the same localized tooltip.
            if (BrowseToTaskCueLeft != null)
            {
                BrowseToTaskCueLeft.Click += new RoutedEventHandler(BrowseToTaskCue_Click);
                ToolTipService.SetToolTip(BrowseToTaskCueLeft, LocalizedStrings.GetLocalizedString("ScrollToTask"));
            }
            if (BrowseToTaskCueRight != null)
            {
                BrowseToTaskCueRight.Click += new RoutedEventHandler(BrowseToTaskCue_Click);
                ToolTipService.SetToolTip(BrowseToTaskCueRight, LocalizedStrings.GetLocalizedString("ScrollToTask"));
            }

            // Set before the update request so OnRecomputeLocation no longer returns early.
            IsTemplateApplied = true;
            // A value above zero means AddBottomBorder was called before the template existed, so
            // that stored request is applied now.
            if (tempBottomBorderThickness > 0)
            {
                AddBottomBorderPrivate(tempBottomBorderThickness, tempBottomBorderColor);
            }
            // Requests a layout pass and then places the browse cues for the current viewport.
            OnUpdateUI();
            GanttChart_ViewportTimeRangeChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Either cue scrolls the chart so this task's start time becomes the anchor time.
        /// </summary>
        private void BrowseToTaskCue_Click(object sender, RoutedEventArgs e)
        {
            GanttChart.AnchorTime = this.StartTime;
            GanttChart.ScrollToAnchorTime();
        }

        /// <summary>
        /// Selection requires a GanttControl ancestor, because GC is dereferenced without a check.
        /// </summary>
        private void Common_MouseButtonDown(object sender, MouseButtonEventArgs args)
        {
            GC.SelectItem(ActivityView);
        }

        /// <summary>
        /// Requires an activity view. The GanttControl decides whether the activity may be shifted.
        /// </summary>
        internal bool CanShiftTask()
        {
            return GC.CanShiftActivityInternal(ActivityView.Activity);
        }

        /// <summary>
        /// Starts a dependency connection: the Escape listener goes on first, the activity is
        /// selected, and the global tracker starts from the press offset inside the thumb. Z-index
        /// 10 draws this bar above its neighbours in the panel until the drag completes.
        /// </summary>
        private void DepConnectorThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ListenToEscape();
            GC.SelectItem(ActivityView);

            ShiftAndConnectionTracker.Global.StartTracking(this, e.HorizontalOffset, e.VerticalOffset);

            HighlightChanged = !HighlightChanged;
            currentDelta = currentDeltaY = 0;
            this.Focus();
            this.SetValue(Panel.ZIndexProperty, 10);
        }

        /// <summary>
        /// While the tracker reports shifting, each horizontal change is added to the last accepted
        /// offset. Otherwise the change replaces it. The offset is kept only when MouseMovedTo
        /// accepts the move. For example, with an offset of 30 while shifting and a change of 5, 35
        /// is proposed. If it is rejected, the cue line still uses 30.
        /// </summary>
        private void DepConnectorThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double changeX = currentDelta;
            if (ShiftAndConnectionTracker.Global.IsShifting)
            {
                changeX += e.HorizontalChange;
            }
            else
            {
                changeX = e.HorizontalChange;
            }
            currentDeltaY = e.VerticalChange;
            if (ShiftAndConnectionTracker.Global.MouseMovedTo(changeX, currentDeltaY))
            {
                currentDelta = changeX;
            }
            // The cue line's start point stays fixed, and its end follows the accepted horizontal
            // offset and the latest vertical change.
            if (ConnectorCueLine != null)
            {
                ConnectorCueLine.X2 = ConnectorCueLine.X1 + currentDelta;
                ConnectorCueLine.Y2 = ConnectorCueLine.Y1 + currentDeltaY;
            }
        }

        /// <summary>
        /// The tracker receives the cancel flag and decides whether a connection or shift is
        /// applied. Z-index returns to 0 so the bar no longer draws on top.
        /// </summary>
        private void DepConnectorThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            StopListeningToEscape();
            ShiftAndConnectionTracker.Global.EndTracking(e.Canceled);

            HighlightChanged = !HighlightChanged;

            e.Handled = true;
            this.SetValue(Panel.ZIndexProperty, 0);
        }

        /// <summary>
        /// Seeds the proposal with the current percent, so completing without movement records the
        /// unchanged value. The cue border starts at the drawn completed width from CanvasLeft. The
        /// popup goes 200 pixels left of the bar and 50 pixels above its bottom, mapped to chart
        /// coordinates. For example, CanvasLeft 300 gives a horizontal offset of 100.
        /// </summary>
        private void ProgressPercentResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ListenToEscape();
            GC.SelectItem(ActivityView);
            _proposedProgress = ProgressPercent;
            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = CompletedWidth;
                Canvas.SetLeft(ResizeCueBorder, CanvasLeft);
            }

            if (ProgressResizePopup != null)
            {
                var resizePopup = ProgressResizePopup;
                var x = CanvasLeft - 200;
                var y = -50 + this.Height;
                var pnt = this.TransformToVisual(GanttChart).Transform(new Point(0, y));
                resizePopup.HorizontalOffset = x;
                resizePopup.VerticalOffset = pnt.Y;
                resizePopup.DataContext = ActivityView.Activity.ProgressPercent.ToString() + "%";
                resizePopup.IsOpen = true;
            }

            currentDelta = 0;
            ResizeCueVisibility = Visibility.Visible;

            this.Focus();
        }

        /// <summary>
        /// Keeps two widths. The cue width starts from the drawn CompletedWidth and is clamped to 0
        /// through BarWidth. The percent starts from the unclipped OriginalCompletedWidth and is
        /// clamped to 0 through OriginalWidth. For example, OriginalWidth 200,
        /// OriginalCompletedWidth 50 and a change of +30 give 80, so 40 percent. A change of -70
        /// clamps to 0 percent.
        /// </summary>
        private void ProgressPercentResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            currentDelta = e.HorizontalChange;

            double proposedWidth = CompletedWidth + currentDelta;
            if (proposedWidth < 0)
            {
                proposedWidth = 0;
            }
            else if (proposedWidth > BarWidth)
            {
                proposedWidth = BarWidth;
            }

            double proposedCompletedWidth = OriginalCompletedWidth + currentDelta;
            if (proposedCompletedWidth > OriginalWidth)
            {
                proposedCompletedWidth = OriginalWidth;
            }
            if (proposedCompletedWidth < 0)
            {
                proposedCompletedWidth = 0;
            }
            // The percent is rounded to a whole number before being stored in the double field.
            _proposedProgress = (int)Math.Round(((proposedCompletedWidth / OriginalWidth) * 100));

            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = proposedWidth;
            }
            if (ProgressResizePopup != null)
            {
                ProgressResizePopup.DataContext = _proposedProgress.ToString() + "%";
            }
        }

        /// <summary>
        /// The new percent is handed to the action manager as a SetProgressValueAction instead of
        /// being written to ProgressPercent here. The popup closes and the cue hides whether or not
        /// the drag was canceled.
        /// </summary>
        private void ProgressPercentResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            StopListeningToEscape();
            if (!e.Canceled)
            {
                SetProgressValueAction action = new SetProgressValueAction(ActivityView.Activity, _proposedProgress, false);
                GC.ActionManager.RecordAction(action);
            }
            if (ProgressResizePopup != null)
            {
                ProgressResizePopup.IsOpen = false;
            }
            ResizeCueVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The false argument marks the start edge. The end-edge handler passes true to the same
        /// tracker. The cue border covers the visual bounds, which include the 14 pixel overhang
        /// for summaries, and the resize popup binds to the tracker for live values.
        /// </summary>
        private void TaskStartResizeThumb_DragStarted(object sender, DragStartedEventArgs args)
        {
            ListenToEscape();
            GC.SelectItem(ActivityView);
            _resizeTracker = new TaskResizeTracker(this, false);

            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = GetVisualBoundingWidth();
                Canvas.SetLeft(ResizeCueBorder, GetVisualBoundingLeft());
            }
            if (ResizeInfoPopup != null)
            {
                var resizeInfo = this.ResizeInfoPopup;
                _resizeTracker.AdjustPopupPosition();
                resizeInfo.DataContext = _resizeTracker;
                resizeInfo.IsOpen = true;
            }
            currentDelta = 0;
            ResizeCueVisibility = Visibility.Visible;
            HighlightChanged = !HighlightChanged;

            this.Focus();
        }

        /// <summary>
        /// The tracker turns the horizontal change into a proposed start and duration, which the
        /// completion handler reads.
        /// </summary>
        private void TaskStartResizeThumb_DragDelta(object sender, DragDeltaEventArgs args)
        {
            currentDelta = args.HorizontalChange;
            _resizeTracker.ResizeTo(currentDelta);
        }

        /// <summary>
        /// Returns early when there is no tracker, which happens when completion arrives without a
        /// matching start. On success the activity raises its before and after start-change
        /// notifications around the SetDurationByStartAction. The tracker is ended and released
        /// either way.
        /// </summary>
        private void TaskStartResizeThumb_DragCompleted(object sender, DragCompletedEventArgs args)
        {
            if (_resizeTracker == null)
            {
                return;
            }

            StopListeningToEscape();
            if (!args.Canceled)
            {
                ActivityView.Activity.RaiseBeforeActivityStartTimeChanging();
                // Uses the cached _gc field, while the next line goes through GC.
                SetDurationByStartAction action = new SetDurationByStartAction(_gc,
                    ActivityView.Activity, _resizeTracker.ProposedDuration, _resizeTracker.ProposedStart);
                GC.ActionManager.RecordAction(action);
                ActivityView.Activity.RaiseActivityStartTimeChanged();
            }

            if (ResizeInfoPopup != null)
            {
                ResizeInfoPopup.IsOpen = false;
            }
            ResizeCueVisibility = Visibility.Collapsed;
            HighlightChanged = !HighlightChanged;

            _resizeTracker.EndTracking();
            _resizeTracker = null;
        }

        /// <summary>
        /// Same setup as the start-edge drag, but the tracker is created for the end edge.
        /// </summary>
        private void TaskResizeThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            ListenToEscape();
            GC.SelectItem(ActivityView);
            _resizeTracker = new TaskResizeTracker(this, true);

            if (ResizeCueBorder != null)
            {
                ResizeCueBorder.Width = GetVisualBoundingWidth();
                Canvas.SetLeft(ResizeCueBorder, GetVisualBoundingLeft());
            }
            if (ResizeInfoPopup != null)
            {
                var resizeInfo = ResizeInfoPopup;
                _resizeTracker.AdjustPopupPosition();
                resizeInfo.DataContext = _resizeTracker;
                resizeInfo.IsOpen = true;
            }
            currentDelta = 0;
            ResizeCueVisibility = Visibility.Visible;
            HighlightChanged = !HighlightChanged;

            this.Focus();
        }

        /// <summary>
        /// Forwards the change to the end-edge tracker, which updates the proposed duration and
        /// end.
        /// </summary>
        private void TaskResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            currentDelta = e.HorizontalChange;
            _resizeTracker.ResizeTo(currentDelta);
        }

        /// <summary>
        /// Records a SetDurationAction with the tracker's proposed duration, then reports a
        /// DurationResized time change to the control with the proposed end. Cleanup matches the
        /// start-edge handler.
        /// </summary>
        private void TaskResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (_resizeTracker == null)
            {
                return;
            }

            StopListeningToEscape();
            if (!e.Canceled)
            {
                SetDurationAction action = new SetDurationAction(_gc, ActivityView.Activity, _resizeTracker.ProposedDuration);
                GC.ActionManager.RecordAction(action);
                GC.RaiseActivityTimeChanged(ActivityView.Activity, ActivityTimeChangeType.DurationResized,
                    _resizeTracker.ProposedEnd);

            }

            if (ResizeInfoPopup != null)
            {
                ResizeInfoPopup.IsOpen = false;
            }
            ResizeCueVisibility = Visibility.Collapsed;
            HighlightChanged = !HighlightChanged;

            _resizeTracker.EndTracking();
            _resizeTracker = null;
        }

        /// <summary>
        /// Escape is marked handled only when a drag was actually canceled. Otherwise the key goes
        /// on unhandled.
        /// </summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == Key.Escape) && CancelDrag())
            {
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Checks the thumbs in a fixed order, and the last one found dragging wins.
        /// Thumb.CancelDrag raises DragCompleted with Canceled set, so the completion handlers
        /// close popups but record no action.
        /// </summary>
        private bool CancelDrag()
        {
            Thumb draggingThumb = null;
            if (TaskStartResizeThumb != null && TaskStartResizeThumb.IsDragging)
            {
                draggingThumb = TaskStartResizeThumb;
            }
            if (TaskResizeThumb != null && TaskResizeThumb.IsDragging)
            {
                draggingThumb = TaskResizeThumb;
            }
            if (ProgressPercentResizeThumb != null && ProgressPercentResizeThumb.IsDragging)
            {
                draggingThumb = ProgressPercentResizeThumb;
            }
            if (DepConnectorThumb != null && DepConnectorThumb.IsDragging)
            {
                draggingThumb = DepConnectorThumb;
            }
            if (draggingThumb != null)
            {
                draggingThumb.CancelDrag();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks up the visual parents to the first element with keyboard focus inside it and
        /// attaches a preview handler there. Escape is then seen in the tunnelling phase even when
        /// another element has focus. If no ancestor holds focus, no listener is attached.
        /// </summary>
        private void ListenToEscape()
        {
            UIElement element = VisualTreeHelper.GetParent(this) as UIElement;
            while (element != null)
            {
                if (element.IsKeyboardFocusWithin)
                {
                    element.PreviewKeyDown += new KeyEventHandler(visualParent_PreviewKeyDown);
                    break;
                }
                element = VisualTreeHelper.GetParent(element) as UIElement;
            }
        }

        /// <summary>
        /// Cancels any drag in progress but leaves the key unhandled.
        /// </summary>
        private void visualParent_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CancelDrag();
            }
        }

        /// <summary>
        /// Repeats the same upward walk and detaches from the first ancestor that has keyboard
        /// focus within at the time of the call.
        /// </summary>
        private void StopListeningToEscape()
        {
            UIElement element = VisualTreeHelper.GetParent(this) as UIElement;
            while (element != null)
            {
                if (element.IsKeyboardFocusWithin)
                {
                    element.PreviewKeyDown -= new KeyEventHandler(visualParent_PreviewKeyDown);
                    break;
                }
                element = VisualTreeHelper.GetParent(element) as UIElement;
            }
        }

        /// <summary>
        /// Layout is requested through DelayUpdateUtil rather than computed at once.
        /// </summary>
        public override void OnUpdateUI()
        {
            DelayUpdateUtil.TryDelayedUpdate(this, null);
        }

        /// <summary>
        /// The tag is ignored, and every partial update becomes a full relayout.
        /// </summary>
        void IUIUpdateable.PartialUpdate(object tag)
        {
            //currently handled as total update
            ((IUIUpdateable)this).TotalUpdate();
        }

        /// <summary>
        /// A full update is one layout pass.
        /// </summary>
        void IUIUpdateable.TotalUpdate()
        {
            OnRecomputeLocation();
        }

        /// <summary>
        /// Routes bound property changes: time or progress changes refresh ProgressEndTime, type
        /// changes re-resolve the colours, and blocked-flag changes refresh the thumbs. The base
        /// handling then runs for every property.
        /// </summary>
        protected override void OnBoundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == StartTimeProperty || e.Property == EndTimeProperty 
                || e.Property == ProgressPercentProperty)
            {
                UpdateProgressPercent();
            }
            if (e.Property == IsParentProperty || e.Property == IsMilestoneProperty)
            {
                UpdateColors();
            }
            if (e.Property == IsStartTimeBlockedForCorrectionProperty || e.Property == IsEndTimeBlockedForCorrectionProperty)
            {
                UpdateThumbsReadOnlyStates();
            }
            base.OnBoundPropertyChanged(e);
            
        }

        /// <summary>
        /// Marks progress tracking as active and then refreshes once, so earlier property changes
        /// that were ignored do not leave a stale value.
        /// </summary>
        private void SetupAndUpdateProgressPercent()
        {
            _ppSetup = true;
            UpdateProgressPercent();
        }

        /// <summary>
        /// Does nothing until setup has run or while there is no activity view.
        /// </summary>
        private void UpdateProgressPercent()
        {
            if (_ppSetup)
            {
                if (ActivityView != null)
                {
                    ProgressEndTime = ActivityView.Activity.ProgressEndTime;
                }
            } 
        }

        /// <summary>
        /// Refreshes cue visibility first, then pins the cue positions to the visible range. A null
        /// sender is used when it is called directly rather than by the event.
        /// </summary>
        private void GanttChart_ViewportTimeRangeChanged(object sender, EventArgs e)
        {
            UpdateBrowseToTaskCuesStates();
            BrowseToCueLeft = GanttChart.ScrollViewerElement.HorizontalOffset;
            BrowseToCueRight = BrowseToCueLeft + GanttChart.ScrollViewerElement.ViewportWidth - 30;
        }

        /// <summary>
        /// The right cue shows when the task starts at or after the visible end time. The left cue
        /// shows when it ends at or before the visible start time. Each also requires one of the
        /// browse-to-cue templates to be non-null.
        /// </summary>
        private void UpdateBrowseToTaskCuesStates()
        {
            BrowseToTaskCueRightVisibility = this.TaskBarBrowseToCueLeftTemplate != null && StartTime >= GanttChart.VisualEndTime
                ? Visibility.Visible : Visibility.Collapsed;
            BrowseToTaskCueLeftVisibility = this.TaskBarBrowseToCueRightTemplate != null && EndTime <= GanttChart.VisualStartTime
                ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Without an activity view the bar's own schedule is used. Otherwise the activity chooses,
        /// given the bar's schedule.
        /// </summary>
        internal WorkTimeSchedule GetScheduleToPlotWith()
        {
            if (ActivityView == null)
            {
                return this.WorkTimeSchedule;
            }
            return ActivityView.Activity.GetScheduleToPlotWith(WorkTimeSchedule);
        }

#pragma warning disable S3776 // Cognitive Complexity of methods should not be too high

        /// <summary>
        /// Computes the whole layout for one bar. It returns without changes when there is no
        /// activity view, when the start is after the end, or before the template is applied, so
        /// earlier positions remain. It derives unclipped pixels, applies off-screen parking or
        /// render clipping, builds the shape for the bar type, places the thumbs and icons, and
        /// then sets progress width, cue bounds, template rebinds and browse cues.
        /// </summary>
        public void OnRecomputeLocation()
        {
            if (ActivityView == null || StartTime > EndTime || !IsTemplateApplied)
            {
                return;
            }

            // Scale type and unit width come from static GanttBase state, so every bar uses the
            // same pixels-per-unit.
            TimeScaleType baseTimeScaleToRenderAgainst = GanttBase.GetBTSTToRenderAgainst();
            double baseUnitWidthToRenderAgainst = GanttBase.GetBTUWToRenderAgainst();

            WorkTimeSchedule scheduleToPlotWith = GetScheduleToPlotWith();

            // Pixels are units counted by TimeComputingUtils from the view start, under the
            // plotting schedule, multiplied by the unit width. For example, a unit width of 20
            // with the start 3 units after the view start gives left 60, and a 5-unit span gives
            // width 100.
            double left = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                baseTimeScaleToRenderAgainst, ViewStartTime, StartTime, scheduleToPlotWith)
                * baseUnitWidthToRenderAgainst;
            double width = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                baseTimeScaleToRenderAgainst, StartTime, EndTime, scheduleToPlotWith)
                * baseUnitWidthToRenderAgainst;

            // The unclipped values are stored before parking or clipping so progress and
            // shift-bound calculations keep the real geometry.
            OriginalLeft = left;
            OriginalWidth = width;
            // A bar ending before pixel 0 or starting past ViewWidth is parked at -10 with width 0
            // and hidden. For example, with ViewWidth 1000, a bar at left 1200 is hidden.
            if (OriginalLeft + OriginalWidth < 0 || OriginalLeft > ViewWidth)
            {
                left = -10;
                width = 0;
                ContentVisibility = Visibility.Collapsed;
            }
            else
            {
                ContentVisibility = Visibility.Visible;

                // The chart may move the drawn start or end. Left and width are recomputed only
                // when one of them changed and they still form a non-empty range. Otherwise the
                // unclipped values stay.
                DateTime renderStart = GanttChart.GetBarRenderStartTime(StartTime);
                DateTime renderEnd = GanttChart.GetBarRenderEndTime(EndTime);
                if (renderStart != StartTime || renderEnd != EndTime)
                {
                    if (renderStart < renderEnd)
                    {
                        width = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                            baseTimeScaleToRenderAgainst, renderStart, renderEnd, scheduleToPlotWith)
                            * baseUnitWidthToRenderAgainst;
                        left = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                            baseTimeScaleToRenderAgainst, ViewStartTime, renderStart, scheduleToPlotWith)
                            * baseUnitWidthToRenderAgainst;
                    }
                }
            }

            // A summary that is also a milestone gets a fixed 14 pixel span, shifted left by 7.
            // Together with the next branch this gives a CanvasLeft 14 pixels left of the start
            // pixel. For example, left 100 becomes 93, then CanvasLeft 86.
            if (IsParent && IsMilestone)
            {
                width = 14;
                left = left - 7;
            }

            // Summaries and milestones draw with the polygon. CanvasLeft is 7 pixels left of the
            // start, so the milestone diamond centre or the summary's left tip lands exactly on
            // the start pixel.
            if (IsParent || IsMilestone)
            {
                CanvasLeft = left - 7;
                PointCollection parentBarPoints = new PointCollection();
                if (IsParent)
                {
                    // Outline with a 7 pixel overhang on each side and two bottom tips. For
                    // example, width 100 and TaskItemHeight 20 give the points (0,0) (114,0)
                    // (114,13) (107,20) (100,13) (14,13) (7,20) (0,13). The tips at 7 and 107 sit
                    // on the start and end pixels.
                    parentBarPoints.Add(new Point(0, 0));
                    parentBarPoints.Add(new Point(width + 14, 0));
                    parentBarPoints.Add(new Point(width + 14, TaskItemHeight - 7));
                    parentBarPoints.Add(new Point(width + 7, TaskItemHeight));
                    parentBarPoints.Add(new Point(width, TaskItemHeight - 7));
                    parentBarPoints.Add(new Point(14, TaskItemHeight - 7));
                    parentBarPoints.Add(new Point(7, TaskItemHeight));
                    parentBarPoints.Add(new Point(0, TaskItemHeight - 7));

                    // BarWidth holds only the span. GetVisualBoundingWidth adds the 14 pixels of
                    // overhang for summaries.
                    BarWidth = width;
                    CompletedWidth = 0;
                    OriginalCompletedWidth = 0;
                }
                else //IsMilestone
                {
                    // Milestones reuse the resolved point collection and always report a width of
                    // 14, whatever their time span.
                    parentBarPoints = ResolvedMilestonePoints;
                    BarWidth = Convert.ToDouble(14);
                    CompletedWidth = 0;
                    OriginalCompletedWidth = 0;
                }
                ParentItemPoints = parentBarPoints;

                if (BarPolygon != null)
                {
                    BarPolygon.Visibility = Visibility.Visible;
                }
                if (BarRectangle != null)
                {
                    BarRectangle.Visibility = Visibility.Collapsed;
                }

                // Summary resize thumbs show only when the control does not calculate summary
                // times itself. They are then placed at the polygon's outer edges. Milestone
                // resize thumbs are always hidden.
                if (TaskStartResizeThumb != null)
                {
                    if (IsParent)
                    {
                        if (GC.AutoCalculateSummaryTaskTimes)
                        {
                            TaskStartResizeThumb.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            Canvas.SetLeft(TaskStartResizeThumb, GetVisualBoundingLeft());
                            TaskStartResizeThumb.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        TaskStartResizeThumb.Visibility = Visibility.Collapsed;
                    }
                }

                if (TaskResizeThumb != null)
                {
                    if (IsParent)
                    {
                        if (GC.AutoCalculateSummaryTaskTimes)
                        {
                            TaskResizeThumb.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // The end thumb sits 4 pixels inside the polygon's right edge. For
                            // example, CanvasLeft 86 and width 100 give 86 + 114 - 4 = 196.
                            Canvas.SetLeft(TaskResizeThumb, GetVisualBoundingLeft() + GetVisualBoundingWidth() - 4);
                            TaskResizeThumb.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        TaskResizeThumb.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else //if (IsParent || IsMilestone)
            {
                // Regular tasks draw with the rectangle exactly over the span. The connector thumb
                // is 2 pixels smaller than the bar in each dimension.
                CanvasLeft = left;
                BarWidth = width;
                DepConnectorThumbHeight = TaskItemHeight - 2;
                DepConnectorThumbWidth = BarWidth - 2;

                if (BarPolygon != null)
                {
                    BarPolygon.Visibility = Visibility.Collapsed;
                }
                if (BarRectangle != null)
                {
                    BarRectangle.Visibility = Visibility.Visible;
                }

                if (TaskStartResizeThumb != null)
                {
                    // The start thumb sits on the left edge. The end thumb below sits 4 pixels
                    // inside the right edge.
                    Canvas.SetLeft(TaskStartResizeThumb, CanvasLeft);
                    TaskStartResizeThumb.Visibility = Visibility.Visible;
                }

                if (TaskResizeThumb != null)
                {
                    TaskResizeThumb.Visibility = Visibility.Visible;
                    Canvas.SetLeft(TaskResizeThumb, CanvasLeft + BarWidth - 4);
                }
            }

            //update blocking canvases for milestone and parent items
            if (IsMilestone && !IsParent)
            {
                // For plain milestones both blocked icons are centred on the diamond, using the
                // icons' explicit Height and Width. For example, bar height 24, a 12 by 12 icon,
                // CanvasLeft 93 and BarWidth 14 give top 6 and left 94.
                if (TaskStartResizeBlockedIcon != null)
                {
                    double top = this.Height/2 - TaskStartResizeBlockedIcon.Height/2;
                    double iconLeft = CanvasLeft + BarWidth/2 - TaskStartResizeBlockedIcon.Width/2;
                    Canvas.SetTop(TaskStartResizeBlockedIcon, top);
                    Canvas.SetLeft(TaskStartResizeBlockedIcon, iconLeft);
                }
                if (TaskResizeBlockedIcon != null)
                {
                    double top = this.Height/2 - TaskResizeBlockedIcon.Height/2;
                    double iconLeft = CanvasLeft + BarWidth/2 - TaskResizeBlockedIcon.Width/2;
                    Canvas.SetTop(TaskResizeBlockedIcon, top);
                    Canvas.SetLeft(TaskResizeBlockedIcon, iconLeft);
                }
            }
            else
            {
                // For other bars each icon is centred on its edge of the visual bounds. For
                // summaries each is moved 4 pixels inward, onto the polygon body.
                if (TaskStartResizeBlockedIcon != null)
                {
                    double top = this.Height / 2 - TaskStartResizeBlockedIcon.Height / 2;
                    double iconLeft = GetVisualBoundingLeft() - TaskStartResizeBlockedIcon.Width/2;
                    if (IsParent) iconLeft += 4;
                    Canvas.SetTop(TaskStartResizeBlockedIcon, top);
                    Canvas.SetLeft(TaskStartResizeBlockedIcon, iconLeft);
                }
                if (TaskResizeBlockedIcon != null)
                {
                    double top = this.Height / 2 - TaskResizeBlockedIcon.Height / 2;
                    double iconLeft = GetVisualBoundingLeft() + GetVisualBoundingWidth() - TaskResizeBlockedIcon.Width / 2;
                    if (IsParent) iconLeft -= 4;
                    Canvas.SetTop(TaskResizeBlockedIcon, top);
                    Canvas.SetLeft(TaskResizeBlockedIcon, iconLeft);
                }
            }

            // Enabled states and blocked icon visibility are applied again after this layout pass.
            UpdateThumbsReadOnlyStates();


            // Completed width starts from the unclipped width, then loses the pixels that clipping
            // cut from the left. For example, OriginalWidth 200 at 50 percent gives 100. If
            // clipping moved left from 40 to 70, 70 pixels are drawn. A clip past the progress end
            // gives 0.
            double completedWidth = OriginalWidth * ProgressPercent / 100;

            // A zero BarWidth, as for a parked regular bar, means no completed area at all.
            if (BarWidth == 0)
            {
                CompletedWidth = 0;
                OriginalCompletedWidth = 0;
            }
            else if (completedWidth < 0)
            {
                CompletedWidth = 0;
                OriginalCompletedWidth = 0;
            }
            else
            {
                OriginalCompletedWidth = completedWidth;
                completedWidth = completedWidth - (left - OriginalLeft);
                if (completedWidth < 0)
                {
                    completedWidth = 0;
                }
                CompletedWidth = completedWidth;
            }

            // Summaries and milestones show no progress. Regular bars show the progress thumb only
            // when wider than 10 pixels, 2 pixels left of the progress end. For example,
            // CanvasLeft 60 and CompletedWidth 70 give 128.
            if (IsParent || IsMilestone)
            {
                if (ProgressRect != null)
                {
                    ProgressRect.Visibility = Visibility.Collapsed;
                }
                if (ProgressPercentResizeThumb != null)
                {
                    ProgressPercentResizeThumb.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                if (ProgressRect != null)
                {
                    ProgressRect.Visibility = Visibility.Visible;
                }
                if (ProgressPercentResizeThumb != null)
                {
                    if (BarWidth > 10)
                    {
                        ProgressPercentResizeThumb.Visibility = Visibility.Visible;
                        Canvas.SetLeft(ProgressPercentResizeThumb, CanvasLeft + CompletedWidth - 2);
                    }
                    else
                    {
                        ProgressPercentResizeThumb.Visibility = Visibility.Collapsed;
                    }
                }
            }

            // CanvasRight is derived from the final CanvasLeft and BarWidth of this pass.
            CanvasRight = CanvasLeft + BarWidth;
            // The cue bounds are left alone while this bar is the tracker's current renderer
            // during a shift, so a relayout in the middle of a shift does not reset them.
            if (!ShiftAndConnectionTracker.Global.IsShifting || ShiftAndConnectionTracker.Global.CurrentRenderer != this)
            {
                InitCueBorderBounds();
            }

            // When the GanttControl has a template, the local binding is cleared and recreated so
            // the bar picks up the control's current template.
            if (GC.TaskBarAdornerTemplate != null)
            {
                ClearValue(TaskBarAdornerTemplateProperty);
                SetTaskBarAdornerTemplateBinding();
            }
            if (GC.TaskBarBackgroundTemplate != null)
            {
                ClearValue(TaskBarBackgroundTemplateProperty);
                SetTaskBarBackgroundTemplateBinding();
            }

            // Cue visibility depends on StartTime and EndTime, so it is refreshed after every
            // layout pass.
            UpdateBrowseToTaskCuesStates();
        }

#pragma warning restore S3776 // Cognitive Complexity of methods should not be too high

        /// <summary>
        /// Copies the shift rectangle's left edge and width into the cue border properties.
        /// </summary>
        internal void InitCueBorderBounds()
        {
            Rect newVal = GetShiftRectBounds();
            CueBorderCanvasLeft = newVal.X;
            CueBorderWidth = newVal.Width;
        }

        /// <summary>
        /// Same conversion as the left edge in OnRecomputeLocation: units from the view start under
        /// the activity's plotting schedule, times the unit width. No clipping is applied.
        /// </summary>
        public double ConvertTimeToX(DateTime time)
        {
            TimeScaleType baseTimeScaleToRenderAgainst = GanttBase.GetBTSTToRenderAgainst();
            double baseUnitWidthToRenderAgainst = GanttBase.GetBTUWToRenderAgainst();

            WorkTimeSchedule scheduleToPlotWith = GetScheduleToPlotWith();

            double left = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                baseTimeScaleToRenderAgainst, ViewStartTime, time, scheduleToPlotWith)
                * baseUnitWidthToRenderAgainst;

            return left;
        }

        /// <summary>
        /// Same conversion, but with a caller-supplied schedule instead of the activity's.
        /// </summary>
        public double ConvertTimeToX(DateTime time, WorkTimeSchedule sch)
        {
            TimeScaleType baseTimeScaleToRenderAgainst = GanttBase.GetBTSTToRenderAgainst();
            double baseUnitWidthToRenderAgainst = GanttBase.GetBTUWToRenderAgainst();

            double left = TimeComputingUtils.ConvertToUnitsOfBaseScaleType(
                baseTimeScaleToRenderAgainst, ViewStartTime, time, sch)
                * baseUnitWidthToRenderAgainst;

            return left;
        }

        /// <summary>
        /// Returns the unclipped start pixel, not the drawn CanvasLeft.
        /// </summary>
        internal double GetStartTimeCanvasLeft()
        {
            return OriginalLeft;
        }

        /// <summary>
        /// Includes the 7 pixel left overhang of summaries and milestones.
        /// </summary>
        internal double GetVisualBoundingLeft()
        {
            return CanvasLeft;
        }

        /// <summary>
        /// Inverse of the pixel conversion: CanvasLeft divided by the unit width gives units from
        /// the view start, which become a time. For example, CanvasLeft 60 with a unit width of 20
        /// is 3 units. For summaries the time is that of the overhang edge, not the start.
        /// </summary>
        public DateTime GetRenderStartTime()
        {
            TimeScaleType baseTimeScaleToRenderAgainst = GanttBase.GetBTSTToRenderAgainst();
            double baseUnitWidthToRenderAgainst = GanttBase.GetBTUWToRenderAgainst();
            return TimeComputingUtils.ConvertToEndTimeInBaseScaleType(baseTimeScaleToRenderAgainst,
                ViewStartTime, 0, (CanvasLeft / baseUnitWidthToRenderAgainst), GetScheduleToPlotWith());
        }

        /// <summary>
        /// Same inverse conversion applied to CanvasRight.
        /// </summary>
        public DateTime GetRenderEndTime()
        {
            TimeScaleType baseTimeScaleToRenderAgainst = GanttBase.GetBTSTToRenderAgainst();
            double baseUnitWidthToRenderAgainst = GanttBase.GetBTUWToRenderAgainst();
            return TimeComputingUtils.ConvertToEndTimeInBaseScaleType(baseTimeScaleToRenderAgainst,
                ViewStartTime, 0, CanvasRight / baseUnitWidthToRenderAgainst, GetScheduleToPlotWith());
        }

        /// <summary>
        /// Starts from the visual bounds. If the drawn left lies right of the unclipped start, it
        /// is extended back by the difference, capped at the chart's ActualWidth. If the right edge
        /// passes ViewWidth, the width grows by that overflow, with the same cap. For example,
        /// CanvasLeft 150, OriginalLeft 100 and width 80 give left 100 and width 130.
        /// </summary>
        internal Rect GetShiftRectBounds()
        {
            double left = GetVisualBoundingLeft();
            double width = GetVisualBoundingWidth();
            double snap = 0;
            if (CanvasLeft > OriginalLeft)
            {
                snap = CanvasLeft - OriginalLeft;
                if (snap > GanttChart.ActualWidth)
                {
                    snap = GanttChart.ActualWidth;
                }
                left -= snap;
                width += snap;
            }

            if (left + width > ViewWidth)
            {
                snap = left + width - ViewWidth;
                if (snap > GanttChart.ActualWidth)
                {
                    snap = GanttChart.ActualWidth;
                }
                width += snap;
            }
            return new Rect() { Width = width, X = left };
        }

        /// <summary>
        /// Summaries are 14 pixels wider than their span because of the 7 pixel overhang on each
        /// side.
        /// </summary>
        private double GetVisualBoundingWidth()
        {
            if (IsParent)
            {
                return BarWidth + 14;
            }
            else
            {
                return BarWidth;
            }
        }

        /// <summary>
        /// Applied at once when the template exists. Otherwise only the latest request is stored
        /// and replayed by OnApplyTemplateDelayed when its thickness is above zero. After template
        /// application, each call adds another border.
        /// </summary>
        public void AddBottomBorder(double bottomBorderThickness, System.Windows.Media.Color color)
        {
            if (IsTemplateApplied)
            {
                AddBottomBorderPrivate(bottomBorderThickness, color);
            }
            else
            {
                tempBottomBorderColor = color;
                tempBottomBorderThickness = bottomBorderThickness;
            }
        }

        /// <summary>
        /// Adds a border to the first Canvas found by GetChild. Its bottom edge is always 1 pixel
        /// and its z-index of -3 places it behind the other children. Its width follows ViewWidth
        /// and its height follows the bar's Height, so it lines the whole row width. The thickness
        /// argument does not affect the drawing.
        /// </summary>
        private void AddBottomBorderPrivate(double bottomBorderThickness, System.Windows.Media.Color color)
        {
            Canvas canvas = this.GetChild<Canvas>(true);
            Border border = new Border();
            border.BorderThickness = new Thickness(0, 0, 0, 1);
            border.BorderBrush = new SolidColorBrush(color);
            Panel.SetZIndex(border, -3);

            Binding widthBinding = new Binding("ViewWidth");
            widthBinding.Source = this;
            border.SetBinding(WidthProperty, widthBinding);

            Binding heightBinding = new Binding("Height");
            heightBinding.Source = this;
            border.SetBinding(HeightProperty, heightBinding);

            canvas.Children.Add(border);
        }

    }
}
