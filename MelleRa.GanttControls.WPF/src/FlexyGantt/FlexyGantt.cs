/*
 * Defines a Gantt control that pairs a tree part taken from its template with a table that reports
 * itself to the control, and keeps display indexes, chart rows and vertical scrolling in step with
 * them. OnApplyTemplate binds FlatTreeItemsSource to the tree's FlatItemsSource, and every change
 * to that list refreshes display indexes. DependencyListSource reaches DependencyViews only
 * through a self binding with a converter, and each replaced view list is disposed. Proposed task
 * times go through ConvertToValidTimes, which fits them to an optional work schedule and lets
 * TaskTimeChanging handlers override them, and NotifyTimeChange then raises TaskTimeChanged. The
 * event argument classes at the end carry the data for these events.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections;


namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// Dispose detaches the items sources and bindings of the table, the tree and the control
    /// itself, then drops the references to both parts.
    /// </summary>
    public class FlexyGantt : MelleRa.Windows.Controls.Gantt.GanttBase, IDisposable
    {
        public static readonly DependencyProperty CanUserReorderRowsProperty =
            DependencyProperty.Register("CanUserReorderRows",
            typeof(bool),
            typeof(FlexyGantt),
            new PropertyMetadata(false));


        public static readonly DependencyProperty CustomSourceListViewTemplateProperty =
            DependencyProperty.Register("CustomSourceListViewTemplate",
            typeof(ControlTemplate),
            typeof(FlexyGantt),
            new PropertyMetadata(null));


        /// <summary>
        /// The constructor sets this to the control itself, so bindings can reach the instance
        /// through an ordinary dependency property.
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self",
            typeof(FlexyGantt),
            typeof(FlexyGantt),
            new PropertyMetadata(null));


        /// <summary>
        /// The default header is the string "Name" until a caller sets other content.
        /// </summary>
        public static readonly DependencyProperty TreeHeaderContentProperty =
            DependencyProperty.Register("TreeHeaderContent",
            typeof(object),
            typeof(FlexyGantt),
            new PropertyMetadata("Name"));

        public static readonly DependencyProperty TaskItemTemplateProperty =
            DependencyProperty.Register("TaskItemTemplate",
            typeof(DataTemplate),
            typeof(FlexyGantt),
            new PropertyMetadata(null));

        public static readonly DependencyProperty TaskItemTemplateSelectorProperty =
            DependencyProperty.Register("TaskItemTemplateSelector",
            typeof(DataTemplateSelector),
            typeof(FlexyGantt),
            new PropertyMetadata(null));

        public static readonly DependencyProperty TaskItemAdornerTemplateProperty =
            DependencyProperty.Register("TaskItemAdornerTemplate",
            typeof(DataTemplate),
            typeof(FlexyGantt),
            new PropertyMetadata(null));



        public static readonly DependencyProperty TasksListRowBackgroundTemplateProperty =
           DependencyProperty.Register("TasksListRowBackgroundTemplate",
           typeof(ControlTemplate),
           typeof(FlexyGantt),
           new PropertyMetadata(null));

        public static readonly DependencyProperty TasksListRowForegroundTemplateProperty =
            DependencyProperty.Register("TasksListRowForegroundTemplate",
            typeof(ControlTemplate),
            typeof(FlexyGantt),
            new PropertyMetadata(null));

        public static readonly DependencyProperty ParentTaskItemTemplateProperty =
          DependencyProperty.Register("ParentTaskItemTemplate",
          typeof(DataTemplate),
          typeof(FlexyGantt),
          new PropertyMetadata(null));


        /// <summary>
        /// The change callback moves the CollectionChanged subscription from the old list to the
        /// new one and rebuilds the dependency view binding.
        /// </summary>
        public static readonly DependencyProperty FlatTreeItemsSourceProperty =
            DependencyProperty.Register("FlatTreeItemsSource",
            typeof(FlatItemsSourceList),
            typeof(FlexyGantt),
            new PropertyMetadata(new PropertyChangedCallback(FlatTreeItemsSourceChanged)));



        public static readonly DependencyProperty OverlappedTasksRenderingOptimizationProperty =
            DependencyProperty.Register("OverlappedTasksRenderingOptimization",
            typeof(OverlappedTasksRenderingOptimization),
            typeof(FlexyGantt),
            new PropertyMetadata(OverlappedTasksRenderingOptimization.None));



        public static readonly DependencyProperty DependencyListSourceProperty =
            DependencyProperty.Register("DependencyListSource",
            typeof(IEnumerable),
            typeof(FlexyGantt),
            new PropertyMetadata(null));




        /// <summary>
        /// Normally filled by the converter binding from SetUpFGDepdencyViewBinding rather than set
        /// directly; the change callback disposes whichever list is replaced.
        /// </summary>
        public static readonly DependencyProperty DependencyViewsProperty =
            DependencyProperty.Register("DependencyViews",
            typeof(FGDependencyViewList),
            typeof(FlexyGantt),
            new PropertyMetadata(null, new PropertyChangedCallback(DependencyViewsChanged)));

        /// <summary>
        /// Backing field for FlexyTable, whose setter hides the tree and raises FlexyTableCreated
        /// the first time a given non-null table is assigned.
        /// </summary>
        private FlexyTable _flexyTable;

        static FlexyGantt()
        {
            // Makes WPF look up the default style keyed by FlexyGantt instead of the base
            // control's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlexyGantt), new FrameworkPropertyMetadata(typeof(FlexyGantt)));
        }

        public FlexyGantt()
        {
            this.Self = this;
            this.ForceParentTemplateEvenIfChildless = true;
            // With no schedule, the ConvertToValidTimes overload without a schedule argument uses
            // plain addition or subtraction of the duration.
            WorkTimeSchedule = null;
            UpdateEndTimeOnMove = true;
            // Set up at construction so DependencyViews follows DependencyListSource even before
            // any template or tree list exists.
            this.SetUpFGDepdencyViewBinding();
            this.UseTimeRangeFilteredTasksInRows = false;
        }

        public bool UpdateEndTimeOnMove { get; set; }

        public bool CanUserReorderRows
        {
            get { return (bool)GetValue(CanUserReorderRowsProperty); }
            set { SetValue(CanUserReorderRowsProperty, value); }
        }

        public ControlTemplate CustomSourceListViewTemplate
        {
            get { return (ControlTemplate)GetValue(CustomSourceListViewTemplateProperty); }
            set { SetValue(CustomSourceListViewTemplateProperty, value); }
        }

        FlexyGantt Self
        {
            get { return (FlexyGantt)GetValue(SelfProperty); }
            set { SetValue(SelfProperty, value); }
        }

        public Binding TaskListBinding { get; set; }

        public Binding ParentTaskListBinding { get; set; }

        public Binding TaskStartTimeBinding { get; set; }

        public Binding TaskEndTimeBinding { get; set; }

        public BindingBase RowHeightBinding { get; set; }

        public bool UseTimeRangeFilteredTasksInRows { get; set; }

        public TimeSpan TimeRangeFilteredTasksTimeBuffer { get; set; }

        public event EventHandler<FilterTasksByTimeRangeEventArgs> FilterTasksByTimeRange;

        /// <summary>
        /// Returns null when no handler is attached, and otherwise whatever the handlers left in
        /// FilteredList, which is also null if none assigned it. All handlers share one args
        /// object, so the last assignment wins. The range comes from the chart's computed start and
        /// end, so GanttChart must already exist.
        /// </summary>
        internal IEnumerable RaiseFilterTasksByTimeRange(IEnumerable sourceList)
        {
            if (this.FilterTasksByTimeRange != null)
            {
                FilterTasksByTimeRangeEventArgs args = new FilterTasksByTimeRangeEventArgs(sourceList, this.GanttChart.ComputedStartTime, this.GanttChart.ComputedEndTime);

                this.FilterTasksByTimeRange(this, args);

                return args.FilteredList;
            }
            return null;
        }


        public object TreeHeaderContent
        {
            get { return GetValue(TreeHeaderContentProperty); }
            set { SetValue(TreeHeaderContentProperty, value); }
        }


        public DataTemplate TaskItemTemplate
        {
            get { return (DataTemplate)GetValue(TaskItemTemplateProperty); }
            set { SetValue(TaskItemTemplateProperty, value); }
        }

        public DataTemplateSelector TaskItemTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(TaskItemTemplateSelectorProperty); }
            set { SetValue(TaskItemTemplateSelectorProperty, value); }
        }


        public DataTemplate TaskItemAdornerTemplate
        {
            get { return (DataTemplate)GetValue(TaskItemAdornerTemplateProperty); }
            set { SetValue(TaskItemAdornerTemplateProperty, value); }
        }


        public ControlTemplate TasksListRowBackgroundTemplate
        {
            get { return (ControlTemplate)GetValue(TasksListRowBackgroundTemplateProperty); }
            set { SetValue(TasksListRowBackgroundTemplateProperty, value); }
        }




        public ControlTemplate TasksListRowForegroundTemplate
        {
            get { return (ControlTemplate)GetValue(TasksListRowForegroundTemplateProperty); }
            set { SetValue(TasksListRowForegroundTemplateProperty, value); }
        }


        public Binding ParentTaskStartTimeBinding { get; set; }

        public Binding ParentTaskEndTimeBinding { get; set; }

        public DataTemplate ParentTaskItemTemplate
        {
            get { return (DataTemplate)GetValue(ParentTaskItemTemplateProperty); }
            set { SetValue(ParentTaskItemTemplateProperty, value); }
        }




        public FlatItemsSourceList FlatTreeItemsSource
        {
            get { return (FlatItemsSourceList)GetValue(FlatTreeItemsSourceProperty); }
            set { SetValue(FlatTreeItemsSourceProperty, value); }
        }

        /// <summary>
        /// Steps run in a fixed order: rebind the dependency views, unsubscribe from the old list,
        /// then subscribe to the new one. Either value may be null, for example when the tree has
        /// no list yet or when bindings are cleared, and each step is skipped for a null value.
        /// </summary>
        static void FlatTreeItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FlexyGantt gantt = d as FlexyGantt;
            gantt.SetUpFGDepdencyViewBinding();

            if (e.OldValue != null)
            {
                gantt.OnFlatTreeItemsSourceCleared(e.OldValue as FlatItemsSourceList);
            }

            if (e.NewValue != null)
            {
                gantt.OnFlatTreeItemsSourceSet(e.NewValue as FlatItemsSourceList);
            }
        }

        private void OnFlatTreeItemsSourceCleared(FlatItemsSourceList oldList)
        {
            // Without this, the old list would keep the control reachable and keep triggering
            // refreshes for rows it no longer shows.
            oldList.CollectionChanged -= flatList_CollectionChanged;
        }

        void OnFlatTreeItemsSourceSet(FlatItemsSourceList newList)
        {
            newList.CollectionChanged += flatList_CollectionChanged;

            // Refreshes once right away, because the items already in the new list never raise
            // CollectionChanged.
            RefreshDisplayIndex();
        }

        void flatList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshDisplayIndex();
        }

        /// <summary>
        /// Does nothing while no flat list exists, for example before the template supplies a tree.
        /// </summary>
        protected override void RefreshDisplayIndexOfChildren()
        {
            if (FlatTreeItemsSource != null)
            {
                FlatTreeItemsSource.RefreshDisplayIndexOfChildren();
            }
        }


        public OverlappedTasksRenderingOptimization OverlappedTasksRenderingOptimization
        {
            get { return (OverlappedTasksRenderingOptimization)GetValue(OverlappedTasksRenderingOptimizationProperty); }
            set { SetValue(OverlappedTasksRenderingOptimizationProperty, value); }
        }




        public Binding DependencyLineStartRowItemBinding { get; set; }

        public Binding DependencyLineEndRowItemBinding { get; set; }

        public Binding DependencyLineStartItemBinding { get; set; }

        public Binding DependencyLineEndItemBinding { get; set; }

        public Binding DependencyLineTypeBinding { get; set; }

        public Binding DependencyLineIsStartFixedShapeBinding { get; set; }

        public Binding DependencyLineIsEndFixedShapeBinding { get; set; }

        public Binding DependencyLineStartItemYPosAdjustmentBinding { get; set; }

        public Binding DependencyLineEndItemYPosAdjustmentBinding { get; set; }

        public IEnumerable DependencyListSource
        {
            get { return (IEnumerable)GetValue(DependencyListSourceProperty); }
            set { SetValue(DependencyListSourceProperty, value); }
        }

        private void SetUpFGDepdencyViewBinding()
        {
            // The converter is given this control, and the binding source is the control itself
            // via RelativeSource Self.
            Binding b = new Binding("DependencyListSource");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new DepListToDepViewListConverter(this);
            // Assigning DependencyViews directly replaces this binding, and it comes back only
            // when this method runs again, which happens on every FlatTreeItemsSource change.
            this.SetBinding(DependencyViewsProperty, b);
        }

        public FGDependencyViewList DependencyViews
        {
            get { return (FGDependencyViewList)GetValue(DependencyViewsProperty); }
            set { SetValue(DependencyViewsProperty, value); }
        }

        static void DependencyViewsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only the outgoing list is disposed; the new one stays live, and a null old value is
            // skipped.
            FGDependencyViewList oldValue = e.OldValue as FGDependencyViewList;
            if (oldValue != null)
            {
                oldValue.Dispose();
            }
        }


        /// <summary>
        /// Raises DeleteDependencyClicked only when handlers are attached; subclasses can override
        /// to intercept the click.
        /// </summary>
        protected internal virtual void OnDeleteDependencyClicked(DeleteDependencyClickedEventArgs args)
        {
            if (this.DeleteDependencyClicked != null)
            {
                this.DeleteDependencyClicked(this, args);
            }
        }
        public event EventHandler<DeleteDependencyClickedEventArgs> DeleteDependencyClicked;

        public Binding RowRenderingScheduleBinding { get; set; }
        public FlexyTree FlexyTree { get; private set; }

        /// <summary>
        /// The setter ignores repeated assignment of the same table, so
        /// NotifyFlexyTableTemplateApplied and NotifyFlexyTableLoad can both pass one table and the
        /// event fires once. Null just clears the field without side effects. A new non-null table
        /// requires FlexyTree to be set already, because its Opacity is written without a check.
        /// </summary>
        public FlexyTable FlexyTable
        {
            get { return _flexyTable; }
            private set
            {
                if (_flexyTable != value)
                {
                    _flexyTable = value;
                    if (value == null)
                        return;
                    // Hides the tree visually while leaving it in the layout and still bound.
                    this.FlexyTree.Opacity = 0;
                    this.OnFlexyTableCreated();
                }
            }
        }



        protected override bool CanRaiseTemplateApplied()
        {
            return true;
        }

        /// <summary>
        /// Cached on the first GanttChart Loaded; GetMatchingChartRow throws while this is still
        /// null.
        /// </summary>
        private FlexyGanttChartRows FlexyGanttChartRows { get; set; }

        protected internal override MelleRa.Windows.Controls.Gantt.IGanttTableBase GetGanttTable()
        {
            return this.FlexyTable;
        }

        public event EventHandler FlexyTableCreated;
        protected virtual void OnFlexyTableCreated()
        {
            if (this.FlexyTableCreated != null)
            {
                this.FlexyTableCreated(this, EventArgs.Empty);
            }
        }

        public override void OnApplyTemplate()
        {
            // The part is found by the name "FlexyTree"; if the template lacks it, no flat list
            // binding or expansion handler is set up.
            this.FlexyTree = this.GetTemplateChild("FlexyTree") as FlexyTree;
            if (this.FlexyTree != null)
            {
                Binding b = new Binding("FlatItemsSource");
                b.Source = this.FlexyTree;

                // Setting this binding triggers FlatTreeItemsSourceChanged whenever the tree
                // publishes a new flat list.
                this.SetBinding(FlatTreeItemsSourceProperty, b);
                this.FlexyTree.NodeExpansionStateChanged += new NodeExpansionStateChangedEventHandler(FlexyTree_NodeExpansionStateChanged);
            }

            base.OnApplyTemplate();

            // Runs after base.OnApplyTemplate, which GanttChart depends on, and each template
            // application adds another Loaded handler.
            this.GanttChart.Loaded += (sender, e) =>
            {
                // Keep this code here so we avoid repeatedly executing query.
                if (this.FlexyGanttChartRows == null)
                {
                    this.FlexyGanttChartRows = this.GanttChart.GetChild<FlexyGanttChartRows>(true);
                }
            };
        }

        /// <summary>
        /// Besides storing the table, this wires both scroll paths: scrollbar ValueChanged for
        /// immediate scrolling and ScrollChanged for deferred scrolling.
        /// </summary>
        internal void NotifyFlexyTableLoad(FlexyTable flexyTable)
        {
            this.FlexyTable = flexyTable;

            if (flexyTable.VerticalScrollBar != null)
            {
                this.SetupScrollBarBindings(flexyTable.VerticalScrollBar);
            }

            this.FlexyTable.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ScrollChangedEventHandler));
        }

        /// <summary>
        /// Stores the table as soon as its template exists, so FlexyTableCreated can fire before
        /// the table loads.
        /// </summary>
        internal void NotifyFlexyTableTemplateApplied(FlexyTable flexyTable)
        {
            this.FlexyTable = flexyTable;
        }


        /// <summary>
        /// Uses the control's own WorkTimeSchedule; null means plain time arithmetic.
        /// </summary>
        public void ConvertToValidTimes(object dataSource, DateTime startOrEndTime, TimeSpan duration, out DateTime adjustedStartOrEnd, out DateTime computedStartOrEnd, TaskTimeChangingType type)
        {
            this.ConvertToValidTimes(dataSource, startOrEndTime, duration, out adjustedStartOrEnd, out computedStartOrEnd, type, this.WorkTimeSchedule);
        }

        /// <summary>
        /// For ResizeAtStart the input is treated as an end time and the start is derived from it.
        /// Without a schedule, 10:00 with a 2-hour duration gives adjusted 10:00 and computed
        /// 08:00. For every other type the input is a start, so the same values give 10:00 and
        /// 12:00. With a schedule, the base model's adjust and compute helpers fit both values to
        /// it.
        /// </summary>
        public void ConvertToValidTimes(object dataSource, DateTime startOrEndTime, TimeSpan duration, out DateTime adjustedStartOrEnd, out DateTime computedStartOrEnd, TaskTimeChangingType type, WorkTimeSchedule schedule)
        {
            if (type == TaskTimeChangingType.ResizeAtStart)
            {
                if (schedule == null)
                {
                    adjustedStartOrEnd = startOrEndTime;
                    computedStartOrEnd = adjustedStartOrEnd - duration;
                }
                else
                {
                    adjustedStartOrEnd = startOrEndTime;
                    adjustedStartOrEnd = MelleRa.Windows.Controls.Gantt.Model.BaseGanttModel.AdjustEndTime(adjustedStartOrEnd, schedule);
                    computedStartOrEnd = MelleRa.Windows.Controls.Gantt.Model.BaseGanttModel.ComputeStartTime(adjustedStartOrEnd, duration, schedule);
                }
            }
            else
            {
                if (schedule == null)
                {
                    adjustedStartOrEnd = startOrEndTime;
                    computedStartOrEnd = adjustedStartOrEnd + duration;
                }
                else
                {
                    adjustedStartOrEnd = startOrEndTime;
                    adjustedStartOrEnd = MelleRa.Windows.Controls.Gantt.Model.BaseGanttModel.AdjustStartTime(adjustedStartOrEnd, duration, schedule);
                    computedStartOrEnd = MelleRa.Windows.Controls.Gantt.Model.BaseGanttModel.ComputeEndTime(adjustedStartOrEnd, duration, schedule);
                }
            }
            // Handlers may overwrite both out values through the ref parameters, so callers must
            // use the values as they stand after this call.
            this.OnTaskTimeChanging(dataSource, ref adjustedStartOrEnd, ref computedStartOrEnd, type);
        }

        internal void NotifyTimeChange(object dataSource, DateTime startTime, DateTime endTime, TaskTimeChangingType type)
        {
            this.OnTaskTimeChanged(dataSource, startTime, endTime, type);
        }

        /// <summary>
        /// For ResizeAtStart the caller passes the adjusted end as start and the computed start as
        /// end, so handlers see the values in that order. The values are copied back from the
        /// settable StartTime and EndTime of TimesChangingEventArgs; with no handler attached, both
        /// pass through unchanged.
        /// </summary>
        protected virtual void OnTaskTimeChanging(object dataSource, ref DateTime start, ref DateTime end, TaskTimeChangingType type)
        {
            if (TaskTimeChanging != null)
            {
                TimesChangingEventArgs args = new TimesChangingEventArgs(dataSource, start, end, type);
                TaskTimeChanging(this, args);

                start = args.StartTime;
                end = args.EndTime;
            }
        }

        public event EventHandler<TimesChangingEventArgs> TaskTimeChanging;


        public event EventHandler<TimesChangeEventArgs> TaskTimeChanged;
        /// <summary>
        /// Raised after a change with the final times; unlike TaskTimeChanging, handlers cannot
        /// alter anything here.
        /// </summary>
        protected virtual void OnTaskTimeChanged(object dataSource, DateTime start, DateTime end, TaskTimeChangingType type)
        {
            if (this.TaskTimeChanged != null)
            {
                TimesChangeEventArgs args = new TimesChangeEventArgs(dataSource, start, end, type);
                TaskTimeChanged(this, args);
            }
        }

        /// <summary>
        /// In Extended mode with either Ctrl key held, the item's membership in SelectedItems is
        /// toggled and the method returns. Otherwise the item is assigned as SelectedItem. Nothing
        /// happens before the table exists.
        /// </summary>
        internal void SelectItem(Object item)
        {
            if (this.FlexyTable != null)
            {
                if (this.FlexyTable.SelectionMode == DataGridSelectionMode.Extended)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (this.FlexyTable.SelectedItems.Contains(item))
                        {
                            this.FlexyTable.SelectedItems.Remove(item);
                        }
                        else
                        {
                            this.FlexyTable.SelectedItems.Add(item);
                        }
                        return;
                    }
                }

                this.FlexyTable.SelectedItem = item;
            }
        }

        void FlexyTree_NodeExpansionStateChanged(object sender, NodeExpansionStateChangedEventArgs e)
        {
            if (this.FlexyTable != null)
            {
                // Expanding or collapsing nodes changes how many rows are visible, so the table
                // recalculates its vertical scrollbar.
                this.FlexyTable.UpdateVerticalScrollBar();
            }
        }

        void ScrollChangedEventHandler(object sender, ScrollChangedEventArgs e)
        {
            // With deferred scrolling, the scrollbar value moves during a thumb drag but the
            // content only moves on release, so the chart syncs here. Horizontal-only changes are
            // ignored.
            if (ScrollViewer.GetIsDeferredScrollingEnabled(this.FlexyTable) && e.VerticalChange != 0)
            {
                this.VerticalScrollBarChangedCommon(this.FlexyTable.VerticalScrollBar, e.VerticalOffset);
            }
        }

        internal void SetupScrollBarBindings(ScrollBar vertScrollBar)
        {
            vertScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
        }

        void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Handles the non-deferred case immediately, and also syncs while no table is known,
            // since the deferred setting cannot be read then.
            if (this.FlexyTable == null ||
                !ScrollViewer.GetIsDeferredScrollingEnabled(this.FlexyTable))
            {
                this.VerticalScrollBarChangedCommon(sender as ScrollBar, e.NewValue);
            }
        }


        /// <summary>
        /// Returning true selects synchronization by row position, which uses GetMatchingChartRow.
        /// </summary>
        protected override bool ShouldSyncChartToTableByRowPosition()
        {
            return true;
        }

        /// <summary>
        /// Finds the TasksListControl under the cached chart rows, takes its parent panel, and
        /// returns that panel's child at index, so index 0 gives its first child. The index must be
        /// within the panel's Children count.
        /// </summary>
        protected override Visual GetMatchingChartRow(int index)
        {
            if (this.FlexyGanttChartRows == null)
            {
                throw new Exception("FlexyGanttChartRows is found to be null. This could happen if the FlexyGantt's template was customized in an unsupported way.");
            }

            TasksListControl tasksList = this.FlexyGanttChartRows.GetChild<TasksListControl>(false);
            Panel tasksListPanel = VisualTreeHelper.GetParent(tasksList) as Panel;

            if (tasksListPanel == null)
            {
                throw new Exception("Could not find the StackPanel that contains the TasksListControl. This could happen if the FlexyGantt's template was customized in an unsupported way.");
            }

            return tasksListPanel.Children[index];

        }

        /// <summary>
        /// The constructor defaults this to true.
        /// </summary>
        public bool ForceParentTemplateEvenIfChildless { get; set; }


        /// <summary>
        /// The table and tree are detached first, then the control's own bindings, including the
        /// FlatTreeItemsSource and DependencyViews bindings. Assigning null to FlexyTable goes
        /// through the setter, which raises no event for null.
        /// </summary>
        public void Dispose()
        {
            if (this.FlexyTable != null)
            {
                this.FlexyTable.ItemsSource = null;
                BindingOperations.ClearAllBindings(this.FlexyTable);
            }

            if (this.FlexyTree != null)
            {
                this.FlexyTree.ItemsSource = null;
                BindingOperations.ClearAllBindings(this.FlexyTree);
            }

            BindingOperations.ClearAllBindings(this);

            this.ItemsSource = null;
            this.FlexyTable = null;
            this.FlexyTree = null;
        }

    }

    /// <summary>
    /// These settable StartTime and EndTime hide the base's read-only ones, so handlers can change
    /// the times. Reading through a TimesChangeEventArgs reference still returns the originally
    /// proposed values.
    /// </summary>
    public class TimesChangingEventArgs : TimesChangeEventArgs
    {
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public TimesChangingEventArgs(object dataSource, DateTime start, DateTime end, TaskTimeChangingType type)
            : base(dataSource, start, end, type)
        {
            StartTime = start;
            EndTime = end;
        }
    }

    /// <summary>
    /// All properties are set once in the constructor and are read-only from outside.
    /// </summary>
    public class TimesChangeEventArgs : EventArgs
    {
        public object DataSource { get; private set; }

        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public TaskTimeChangingType Type { get; private set; }

        public TimesChangeEventArgs(object dataSource, DateTime start, DateTime end, TaskTimeChangingType type)
        {
            this.DataSource = dataSource;
            this.StartTime = start;
            this.EndTime = end;
            this.Type = type;
        }


    }

    public class DeleteDependencyClickedEventArgs : EventArgs
    {
        public Object DependencyInfo { get; set; }

        public DeleteDependencyClickedEventArgs(object depInfo)
        {
            this.DependencyInfo = depInfo;
        }
    }

    /// <summary>
    /// A handler must assign FilteredList; if it stays null, RaiseFilterTasksByTimeRange returns
    /// null to its caller.
    /// </summary>
    public class FilterTasksByTimeRangeEventArgs : EventArgs
    {
        public IEnumerable SourceList { get; private set; }

        public IEnumerable FilteredList { get; set; }

        public DateTime TimeRangeStart { get; private set; }

        public DateTime TimeRangeEnd { get; private set; }

        public FilterTasksByTimeRangeEventArgs(IEnumerable source, DateTime timeRangeStart, DateTime timeRangeEnd)
        {
            this.SourceList = source;
            this.TimeRangeStart = timeRangeStart;
            this.TimeRangeEnd = timeRangeEnd;
        }
    }
}
