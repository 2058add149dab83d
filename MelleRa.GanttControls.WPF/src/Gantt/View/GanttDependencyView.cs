/*
 * Represents one dependency between two activities as a framework element that tracks the two
 * times its connecting line runs between and decides whether that line is shown. The constructor
 * captures the dependency and its endpoint activities, derives StartTime and EndTime from the
 * dependency type, and subscribes to property and vertical-position changes on the dependency and
 * both activities; Dispose removes those same subscriptions. Bindings to each endpoint's IsVisible
 * and to the control's schedule feed UpdateVisibility and UpdateTimes through property-change
 * callbacks. Once the control's template is applied and its table has loaded, scrolling can
 * re-raise VerticalPositionChanged, and a change in the end activity's length raises
 * EndItemDurationChanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// This is the view of a dependency that appears in the gantt.
    /// </summary>
    public class GanttDependencyView : FrameworkElement, IGanttControlDependencyView, IDependencyView, IDisposable, ISortableDependency
    {
        #region Fields

        /// <summary>
        /// Visibility of the end activity, fed by a one-way binding set in the constructor; any
        /// change re-evaluates the element's own Visibility through VisibilityChangedCallback.
        /// </summary>
        internal static readonly DependencyProperty ToVisibilityProperty =
            DependencyProperty.Register("ToVisibility", typeof(Visibility), typeof(GanttDependencyView),
            new PropertyMetadata(Visibility.Visible, VisibilityChangedCallback));

        /// <summary>
        /// Visibility of the start activity, bound the same way as ToVisibility and feeding the
        /// same callback.
        /// </summary>
        internal static readonly DependencyProperty FromVisibilityProperty =
            DependencyProperty.Register("FromVisibility", typeof(Visibility), typeof(GanttDependencyView),
            new PropertyMetadata(Visibility.Visible, VisibilityChangedCallback));

        /// <summary>
        /// Defines the <see cref="IsHighlightedProperty"/> property of the <see cref="GanttDependencyView"/> class.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttDependencyView), new UIPropertyMetadata(false, IsHighlightedChanged));

        /// <summary>
        /// Defines the <see cref="IsRelatedItemHighlightedProperty"/> property of the <see cref="GanttDependencyView"/> class.
        /// </summary>
        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttDependencyView), new UIPropertyMetadata(false));

        /// <summary>
        /// Defines the <see cref="WorkTimeScheduleProperty"/> property of the <see cref="GanttDependencyView"/> class.
        /// </summary>
        public static readonly DependencyProperty WorkTimeScheduleProperty =
            DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttDependencyView),
            new PropertyMetadata(null, DepPropChanged));

        /// <summary>
        /// Defines the <see cref="StartTimeProperty"/> property of the <see cref="GanttDependencyView"/> class.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(GanttDependencyView), new PropertyMetadata(DateTime.UtcNow));

        /// <summary>
        /// Defines the <see cref="EndTimeProperty"/> property of the <see cref="GanttDependencyView"/> class.
        /// </summary>
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(GanttDependencyView), new PropertyMetadata(DateTime.UtcNow));


        /// <summary>
        /// Length of the end activity, kept so that EndItemDurationChanged fires only when the
        /// length really changes.
        /// </summary>
        private TimeSpan _cachedEndActivityDuration = TimeSpan.Zero;
        /// <summary>
        /// Vertical offsets for the two line ends, stored as given with no validation or change
        /// notification.
        /// </summary>
        private double sYPosAdj;
        private double eYPosAdj;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of <see cref="GanttDependencyView"/> with the specified view model.
        /// </summary>
        /// <param name="dependency">The underlying <see cref="IActivityDependency"/>.</param>
        /// <param name="viewsCollection">The <see cref="GanttFlatActivitiesList"/> that this belongs to.</param>
        /// <param name="chart">The <see cref="GanttControl"/> that represents the parent.</param>
        public GanttDependencyView(IActivityDependency dependency, GanttFlatActivitiesList viewsCollection, GanttControl chart)
        {
            // StartActivity and EndActivity must be set before the bindings below, because those
            // binding paths begin at these properties.
            this.Dependency = dependency;
            this.StartActivity = dependency.FromActivity;
            this.EndActivity = dependency.ToActivity;
            this.ActivityViewsCollection = viewsCollection;
            // UpdateTimes needs only Dependency, so it can run before GanttControl is assigned.
            this.UpdateTimes();

            // Each of these handlers is removed again in Dispose; until then the dependency and
            // both activities hold a reference to this view through their event lists.
            dependency.PropertyChanged += dependency_PropertyChanged;
            dependency.FromActivity.PropertyChanged += Activity_PropertyChanged;
            dependency.ToActivity.PropertyChanged += Activity_PropertyChanged;

            this.StartActivity.VerticalPositionChanged += Activity_VerticalPositionChanged;
            this.EndActivity.VerticalPositionChanged += Activity_VerticalPositionChanged;
            // Seeds the cached length; no handler can be attached yet, so the setter notifies
            // nobody here.
            this.CachedEndActivityDuration = this.EndActivity.EndTime - this.EndActivity.StartTime;

            this.GanttControl = chart;

            // The RelativeSource Self binding resolves the path against this element's own
            // StartActivity rather than a DataContext, and the converter turns the bool into a
            // Visibility.
            Binding visibilityBinding1 = new Binding(nameof(StartActivity) + "." + nameof(IActivityView.IsVisible));
            visibilityBinding1.Mode = BindingMode.OneWay;
            visibilityBinding1.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            visibilityBinding1.Converter = new BoolToVisibilityConverter();
            this.SetBinding(FromVisibilityProperty, visibilityBinding1);

            Binding visibilityBinding2 = new Binding(nameof(EndActivity) + "." + nameof(IActivityView.IsVisible));
            visibilityBinding2.Mode = BindingMode.OneWay;
            visibilityBinding2.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            visibilityBinding2.Converter = new BoolToVisibilityConverter();
            this.SetBinding(ToVisibilityProperty, visibilityBinding2);

            // Follows the control's WorkTimeSchedule; each change recomputes StartTime and EndTime
            // through DepPropChanged.
            Binding wtBinding = new Binding(nameof(GanttControl) + "." + nameof(GanttControl.WorkTimeSchedule));
            wtBinding.Mode = BindingMode.OneWay;
            wtBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(GanttDependencyView.WorkTimeScheduleProperty, wtBinding);


            // The scroll subscription is chained: template applied, then table loaded, then scroll
            // bar ValueChanged.
            this.GanttControl.TemplateApplied += new EventHandler(GanttControl_TemplateApplied);
            // Needed because a binding that yields Visible leaves the properties at their Visible
            // default and raises no change callback, so without this call the user-specified
            // visibility would never be applied.
            this.UpdateVisibility();
        }

        /// <summary>
        /// Removing before adding keeps a single Loaded handler when the template is applied more
        /// than once.
        /// </summary>
        private void GanttControl_TemplateApplied(Object sender, EventArgs e)
        {
            this.GanttControl.GanttTable.Loaded -= GanttTable_Loaded;
            this.GanttControl.GanttTable.Loaded += new RoutedEventHandler(GanttTable_Loaded);
        }

        /// <summary>
        /// Same remove-then-add pattern, so repeated Loaded events never stack scroll handlers.
        /// </summary>
        private void GanttTable_Loaded(Object sender, RoutedEventArgs e)
        {
            this.GanttControl.GanttTable.VerticalScrollBar.ValueChanged -= VerticalScrollBar_ValueChanged;
            this.GanttControl.GanttTable.VerticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
        }

        /// <summary>
        /// When true, every scroll step raises VerticalPositionChanged without the range check
        /// below.
        /// </summary>
        public bool IsShowingPartialLine { get; set; } = false;
        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsShowingPartialLine)
            {
                this.OnVerticalPositionChanged();
                return;
            }

            // Only the case where both ends report a DisplayIndex of -1 is handled; in every other
            // case scrolling raises nothing here.
            if (StartRowIndex == -1 && EndRowIndex == -1)
            {
                var topSortOrder = this.TopRowSortOrder;
                var bottomSortOrder = this.BottomRowSortOrder;
                // Raises only when the line spans the whole visible range in either direction:
                // with top and bottom sort orders 10 and 30, ends at 5 and 40 (or 40 and 5) raise,
                // while ends at 5 and 20 do not.
                if ((this.StartTaskSortOrder < topSortOrder && this.EndTaskSortOrder > bottomSortOrder) || (this.EndTaskSortOrder < topSortOrder && this.StartTaskSortOrder > bottomSortOrder))
                {
                    this.OnVerticalPositionChanged();
                }
            }
        }

        /// <summary>
        /// Activity view of the first visible row, or null when the table, its top row or a
        /// matching DataContext is missing.
        /// </summary>
        private IActivityView TopRow
        {
            get
            {
                return this.GanttControl.GanttTable?.TopRow?.DataContext as IActivityView;
            }
        }

        /// <summary>
        /// Activity view of the last visible row, read from the row's Item rather than its
        /// DataContext.
        /// </summary>
        private IActivityView BottomRow
        {
            get
            {
                return this.GanttControl.GanttTable?.GetBottomRow()?.Item as IActivityView;
            }
        }


        #endregion

        /// <summary>
        /// Order matters: the activity handlers are reached through Dependency, so they are removed
        /// before Dependency is cleared.
        /// </summary>
        public void Dispose()
        {
            this.Dependency.PropertyChanged -= dependency_PropertyChanged;
            this.Dependency.FromActivity.PropertyChanged -= Activity_PropertyChanged;
            this.Dependency.ToActivity.PropertyChanged -= Activity_PropertyChanged;
            this.Dependency = null;
            this.StartActivity.VerticalPositionChanged -= Activity_VerticalPositionChanged;
            this.EndActivity.VerticalPositionChanged -= Activity_VerticalPositionChanged;
            this.StartActivity = null;
            this.EndActivity = null;
            this.GanttControl.TemplateApplied -= GanttControl_TemplateApplied;
            if (this.GanttControl.GanttTable != null)
            {
                this.GanttControl.GanttTable.Loaded -= GanttTable_Loaded;
                if (this.GanttControl.GanttTable.VerticalScrollBar != null)
                {
                    this.GanttControl.GanttTable.VerticalScrollBar.ValueChanged -= VerticalScrollBar_ValueChanged;
                }
            }
            this.GanttControl = null;
            // GanttControl and Dependency are already null here, so any visibility or schedule
            // callback fired by ClearValue returns early in UpdateVisibility or UpdateTimes.
            this.ClearValue(FromVisibilityProperty);
            this.ClearValue(ToVisibilityProperty);
            this.ClearValue(WorkTimeScheduleProperty);
        }


        /// <summary>
        /// Both schedule lookups delegate to the matching activity, passing the caller's default
        /// schedule through unchanged.
        /// </summary>
        public WorkTimeSchedule GetStartItemScheduleToPlotWith(WorkTimeSchedule defaultSchedule)
        {
            return this.StartActivity.GetScheduleToPlotWith(defaultSchedule);
        }

        public WorkTimeSchedule GetEndItemScheduleToPlotWith(WorkTimeSchedule defaultSchedule)
        {
            return this.EndActivity.GetScheduleToPlotWith(defaultSchedule);
        }

        #region Event Handling

        private void Activity_VerticalPositionChanged(object sender, EventArgs e)
        {
            this.OnVerticalPositionChanged();
        }

        /// <summary>
        /// Single raise point shared by activity moves and by scrolling.
        /// </summary>
        private void OnVerticalPositionChanged()
        {
            if (this.VerticalPositionChanged != null) { this.VerticalPositionChanged(this, EventArgs.Empty); }
        }

        public event EventHandler VerticalPositionChanged;

        #endregion

        #region Properties

        private WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)this.GetValue(WorkTimeScheduleProperty); }
            set { this.SetValue(WorkTimeScheduleProperty, value); }
        }

        private Visibility ToVisibility
        {
            get { return (Visibility)this.GetValue(ToVisibilityProperty); }
            set { this.SetValue(ToVisibilityProperty, value); }
        }

        private Visibility FromVisibility
        {
            get { return (Visibility)this.GetValue(FromVisibilityProperty); }
            set { this.SetValue(FromVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="GanttDependencyView"/> is highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)this.GetValue(IsHighlightedProperty); }
            set { this.SetValue(IsHighlightedProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the start/end items of this <see cref="GanttDependencyView"/> is highlighted.
        /// </summary>
        public bool IsRelatedItemHighlighted
        {
            get { return (bool)this.GetValue(IsRelatedItemHighlightedProperty); }
            set { this.SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        #endregion

        #region Event Handlers
        private static void VisibilityChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttDependencyView)d).UpdateVisibility();
        }

        /// <summary>
        /// The line is Visible only when the user-level binding and both endpoint visibilities are
        /// all Visible; otherwise it is Collapsed, never Hidden, so it takes no layout space.
        /// Example: start visible, end collapsed gives Collapsed.
        /// </summary>
        private void UpdateVisibility()
        {
            if (this.GanttControl == null) { return; }
            if (this.UserSpecifiedVisibility == Visibility.Visible && ToVisibility == Visibility.Visible && FromVisibility == Visibility.Visible)
            {
                this.Visibility = Visibility.Visible;
            }
            else
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Evaluates the control's DependencyLineVisibilityBinding against this dependency on every
        /// read, through a short-lived ValueBinder disposed once the value is taken; with no
        /// binding configured the line counts as Visible.
        /// </summary>
        private Visibility UserSpecifiedVisibility
        {
            get
            {
                Visibility retVal;
                if (this.GanttControl.DependencyLineVisibilityBinding != null)
                {
                    using (ValueBinder<Visibility> b = new ValueBinder<Visibility>(this.Dependency, this.GanttControl.DependencyLineVisibilityBinding, BindingMode.OneWay))
                    {
                        retVal = b.Value;
                    }
                }
                else
                {
                    return Visibility.Visible;
                }

                return retVal;

            }
        }

        private static void IsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GanttDependencyView)d).OnIsHighlightedChanged();
        }

        /// <summary>
        /// Reports the new highlight state together with the dependency to the owning control, so
        /// GanttControl must still be set.
        /// </summary>
        internal void OnIsHighlightedChanged()
        {
            this.GanttControl.OnDependencyHighlighted(this.Dependency, this.IsHighlighted);
        }

        /// <summary>
        /// Registered for WorkTimeSchedule; UpdateTimes does not read the schedule, so this
        /// re-derives both times from the activities.
        /// </summary>
        private static void DepPropChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            (source as GanttDependencyView).UpdateTimes();
        }

        /// <summary>
        /// Only StartTime and EndTime changes matter; both activities share this handler, so sender
        /// tells which one changed, and only the end activity's length is re-cached.
        /// </summary>
        private void Activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime")
            {
                this.UpdateTimes();
                if (sender == this.EndActivity)
                {
                    this.CachedEndActivityDuration = this.EndActivity.EndTime - this.EndActivity.StartTime;
                }
            }
        }

        /// <summary>
        /// The setter raises EndItemDurationChanged only on a real change: an end activity moved
        /// from 09:00–17:00 to 10:00–18:00 keeps its 8 hours and raises nothing.
        /// </summary>
        private TimeSpan CachedEndActivityDuration
        {
            get { return _cachedEndActivityDuration; }

            set
            {
                if (_cachedEndActivityDuration != value)
                {
                    _cachedEndActivityDuration = value;
                    if (this.EndItemDurationChanged != null) { EndItemDurationChanged(this, EventArgs.Empty); }
                }
            }
        }

        private void dependency_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateTimes();
        }

        /// <summary>
        /// Picks which edge of each activity the line connects from the dependency type; after
        /// Dispose has cleared Dependency it leaves both times unchanged.
        /// </summary>
        private void UpdateTimes()
        {
            if (Dependency == null) { return; }

            switch (Dependency.Type)
            {
                // From the from-activity's end to the to-activity's end.
                case DependencyType.FinishToFinish:
                    {
                        StartTime = Dependency.FromActivity.EndTime;
                        EndTime = Dependency.ToActivity.EndTime;
                    }
                    break;
                // From the from-activity's start to the to-activity's end.
                case DependencyType.StartToFinish:
                    {
                        StartTime = Dependency.FromActivity.StartTime;
                        EndTime = Dependency.ToActivity.EndTime;
                    }
                    break;
                case DependencyType.StartToStart:
                    {
                        StartTime = Dependency.FromActivity.StartTime;
                        EndTime = Dependency.ToActivity.StartTime;
                    }
                    break;
                // FinishToStart and any unlisted type share this branch: a from-activity ending at
                // 12:00 and a to-activity starting at 14:00 give a line from 12:00 to 14:00.
                case DependencyType.FinishToStart:
                default:
                    {
                        StartTime = Dependency.FromActivity.EndTime;
                        EndTime = Dependency.ToActivity.StartTime;
                    }
                    break;
            }
        }
        #endregion

        #region IGanttViewsCollectionItem Members

        public GanttControl GanttControl { get; private set; }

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

        /// <summary>
        /// Set by the constructor and cleared by Dispose; DataSource exposes the same object.
        /// </summary>
        public IActivityDependency Dependency { get; private set; }


        public object DataSource
        {
            get { return this.Dependency; }
        }

        #endregion

        public DependencyType DependencyType
        {
            get
            {
                return this.Dependency.Type;
            }
        }

        /// <summary>
        /// A milestone at either end is reported as a fixed-shape end.
        /// </summary>
        bool IDependencyView.IsEndFixedShape
        {
            get
            {
                return this.EndActivity.IsMilestone;
            }
        }

        bool IDependencyView.IsStartFixedShape
        {
            get
            {
                return this.StartActivity.IsMilestone;
            }
        }

        /// <summary>
        /// Returns the cached length rather than reading the activity, so it matches what the last
        /// EndItemDurationChanged announced.
        /// </summary>
        TimeSpan IDependencyView.GetEndItemDuration()
        {
            return this.CachedEndActivityDuration;
        }

        public event EventHandler EndItemDurationChanged;

        public double StartItemYPosAdjustment
        {
            get
            {
                return this.sYPosAdj;
            }

            set
            {
                this.sYPosAdj = value;
            }
        }

        public double EndItemYPosAdjustment
        {
            get
            {
                return this.eYPosAdj;
            }

            set
            {
                this.eYPosAdj = value;
            }
        }

        /// <summary>
        /// Row indices come straight from each activity's DisplayIndex; the scroll handler treats
        /// -1 on both ends as its special case.
        /// </summary>
        public int StartRowIndex
        {
            get
            {
                return this.StartActivity.DisplayIndex;
            }
        }

        public int EndRowIndex
        {
            get
            {
                return this.EndActivity.DisplayIndex;
            }
        }

        public IActivity StartActivity { get; private set; }

        public IActivity EndActivity { get; private set; }

        private GanttFlatActivitiesList ActivityViewsCollection { get; set; }

        public override string ToString()
        {
            return string.Format("View Of: {0}", this.Dependency);
        }

        /// <summary>
        /// Reads through Dependency, whose endpoints the constructor also stored as StartActivity
        /// and EndActivity.
        /// </summary>
        public int StartTaskSortOrder
        {
            get { return this.Dependency.FromActivity.SortOrder; }
        }

        public int EndTaskSortOrder
        {
            get { return this.Dependency.ToActivity.SortOrder; }
        }

        /// <summary>
        /// Sort orders of the first and last visible rows, or -1 when no such row is found; the
        /// scroll handler compares them against the endpoints' sort orders.
        /// </summary>
        public int TopRowSortOrder
        {
            get { return (this.TopRow != null) ? this.TopRow.Activity.SortOrder : -1; }
        }

        public int BottomRowSortOrder
        {
            get { return (this.BottomRow != null) ? this.BottomRow.Activity.SortOrder : -1; }
        }
    }
}
