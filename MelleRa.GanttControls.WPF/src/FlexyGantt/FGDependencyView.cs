/*
 * Turns one dependency data object into a view element whose properties follow the dependency's
 * type, its start and end task items and their rows in the flattened tree. The constructor copies
 * the gantt control's binding templates onto this element, so changes in the data flow through
 * dependency property callbacks. Those callbacks rebind the start and end times, look the rows up
 * again and raise VerticalPositionChanged or EndItemDurationChanged for whoever draws the line.
 * The view keeps handlers on the gantt control's table, scrollbar and flat item list until Dispose
 * removes them. A converter wraps a dependency list into a view list, and a multi-value converter
 * derives a task's duration.
 */
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public class FGDependencyView : FrameworkElement, IDependencyView, IDisposable, ISortableDependency
    {
        /// <summary>
        /// Owning gantt control; supplies the binding templates, the flat tree items used to find
        /// rows, and the table whose scrollbar is watched.
        /// </summary>
        private FlexyGantt _fg;

        private GanttChart GanttChart => _fg.GanttChart;

        public IFlexyNodeData StartFlexyNodeData { get; private set; }

        public IFlexyNodeData EndFlexyNodeData { get; private set; }

        /// <summary>
        /// Data node of the table's first visible row, or null when the control, its table or that
        /// row is not there yet.
        /// </summary>
        public IFlexyNodeData TopRowFlexyNodeData
        {
            get
            {
                if (_fg != null && _fg.FlexyTable != null && _fg.FlexyTable.TopRow != null)
                {
                    return _fg.FlexyTable.TopRow.Item as IFlexyNodeData;
                }
                return null;
            }
        }

        /// <summary>
        /// Data node of the row GetBottomRow reports, with the same null fallbacks as the top row.
        /// </summary>
        public IFlexyNodeData BottomRowFlexyNodeData
        {
            get
            {
                if (_fg != null && _fg.FlexyTable != null)
                {
                    var row = _fg.FlexyTable.GetBottomRow();
                    if (row != null)
                    {
                        return row.Item as IFlexyNodeData;
                    }
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// When true, every vertical scroll raises VerticalPositionChanged; when false, the scroll
        /// handler raises it only for lines that cross the whole viewport.
        /// </summary>
        public bool IsShowingPartialLine { get; set; }

        public TimeSpan GetEndItemDuration()
        {
            return EndItemDuration;
        }

        /// <summary>
        /// DataContext is set first because every template binding below is copied without a source
        /// and so resolves against the dependency data object. DependencyType is bound before
        /// StartItem and EndItem because their change callbacks read it to choose start or end time
        /// paths.
        /// </summary>
        public FGDependencyView(object dataSource, FlexyGantt fg)
        {
            DataContext = dataSource;
            _fg = fg;
            if (fg.DependencyLineTypeBinding != null)
            {
                SetupBinding(fg.DependencyLineTypeBinding, DependencyTypeProperty);
            }
            if (fg.DependencyLineStartItemBinding != null)
            {
                SetupBinding(fg.DependencyLineStartItemBinding, StartItemProperty);
            }
            if (fg.DependencyLineEndItemBinding != null)
            {
                SetupBinding(fg.DependencyLineEndItemBinding, EndItemProperty);
            }
            if (fg.DependencyLineIsStartFixedShapeBinding != null)
            {
                SetupBinding(fg.DependencyLineIsStartFixedShapeBinding, IsStartFixedShapeProperty);
            }
            if (fg.DependencyLineIsEndFixedShapeBinding != null)
            {
                SetupBinding(fg.DependencyLineIsEndFixedShapeBinding, IsEndFixedShapeProperty);
            }

            if (fg.DependencyLineStartRowItemBinding != null)
            {
                SetupBinding(fg.DependencyLineStartRowItemBinding, StartRowItemProperty);
            }

            if (fg.DependencyLineEndRowItemBinding != null)
            {
                SetupBinding(fg.DependencyLineEndRowItemBinding, EndRowItemProperty);
            }

            if (fg.DependencyLineStartItemYPosAdjustmentBinding != null)
            {
                SetupBinding(fg.DependencyLineStartItemYPosAdjustmentBinding, StartItemYPosAdjustmentProperty);
            }

            if (fg.DependencyLineEndItemYPosAdjustmentBinding != null)
            {
                SetupBinding(fg.DependencyLineEndItemYPosAdjustmentBinding, EndItemYPosAdjustmentProperty);
            }

            // Called explicitly because the item callbacks fire only when a value actually
            // changes; if an item binding is absent or yields null, these calls still clear the
            // time values.
            SetupStartTimeBinding();
            SetupEndTimeBinding();
            SetupEndItemDurationBinding();
            // Re-check the scrollbar wiring whenever the table is rebuilt, and follow additions
            // and removals in the flat list so the row nodes can be resolved again.
            _fg.FlexyTableCreated += OnFlexyTableCreated;
            _fg.FlatTreeItemsSource.CollectionChanged += FlatTreeItemsSource_CollectionChanged;
        }

        /// <summary>
        /// Queued on the dispatcher at normal priority, so it runs after the current work and then
        /// reads the new table's scrollbar. The handler is added only when the chart virtualizes,
        /// because only then does scrolling need to move lines here.
        /// </summary>
        private void OnFlexyTableCreated(object a, EventArgs b)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (GanttChart.UseChartVirtualization)
                {
                    _fg.FlexyTable.VerticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;
                }
            }));
        }

        /// <summary>
        /// With a partial line, each scroll moves it. Otherwise both row indexes being -1 means
        /// neither end row was resolved, and the line is redrawn only when it spans the visible
        /// rows. Example: top sort order 10 and bottom 30, with start 5 and end 40, gives 5 &lt; 10
        /// and 40 &gt; 30, so the event is raised. With start 5 and end 8, the event is not raised.
        /// </summary>
        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (IsShowingPartialLine)
            {
                OnVerticalPositionChanged();
            }
            else
            {
                if (StartRowIndex == -1 && EndRowIndex == -1)
                {
                    int topRowSortOrder = TopRowSortOrder;
                    int bottomRowSortOrder = BottomRowSortOrder;
                    if ((StartTaskSortOrder < topRowSortOrder && EndTaskSortOrder > bottomRowSortOrder)
                        || (EndTaskSortOrder < topRowSortOrder && StartTaskSortOrder > bottomRowSortOrder))
                    {
                        OnVerticalPositionChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the three subscriptions made in the constructor and the table callback; the
        /// scrollbar one is guarded because no table or scrollbar may exist.
        /// </summary>
        public void Dispose()
        {
            _fg.FlexyTableCreated -= OnFlexyTableCreated;
            if (_fg.FlexyTable != null && _fg.FlexyTable.VerticalScrollBar != null)
            {
                _fg.FlexyTable.VerticalScrollBar.ValueChanged -= VerticalScrollBar_ValueChanged;
            }
            _fg.FlatTreeItemsSource.CollectionChanged -= FlatTreeItemsSource_CollectionChanged;

            // Clearing these properties removes their binding expressions, which hold the task and
            // row objects as sources, and sets each value back to its registered default.
            ClearValue(DependencyTypeProperty);
            ClearValue(StartTimeProperty);
            ClearValue(EndTimeProperty);
            ClearValue(EndItemDurationProperty);
            ClearValue(IsStartFixedShapeProperty);
            ClearValue(IsEndFixedShapeProperty);
            ClearValue(StartRowItemProperty);
            ClearValue(EndRowItemProperty);
        }

        /// <summary>
        /// Chooses which template feeds StartTime from the start item. FinishToFinish and
        /// StartToFinish use the task end-time path, and every other type uses the start-time path.
        /// With the default FinishToStart, StartTime follows the start item's start time.
        /// </summary>
        private void SetupStartTimeBinding()
        {
            Binding b = null;
            if (DependencyType == DependencyType.StartToFinish || DependencyType == DependencyType.FinishToFinish)
            {
                b = _fg.TaskEndTimeBinding;
            }
            else
            {
                b = _fg.TaskStartTimeBinding;
            }
            // With no start item, any earlier time binding is removed and StartTime falls back to
            // DateTime.MinValue.
            if (StartItem != null)
            {
                SetupBinding(b, StartTimeProperty, StartItem);
            }
            else
            {
                ClearValue(StartTimeProperty);
            }
        }

        /// <summary>
        /// The mirror of the start case for EndTime on the end item. StartToFinish and StartToStart
        /// use the start-time path; FinishToStart and FinishToFinish use the end-time path.
        /// </summary>
        private void SetupEndTimeBinding()
        {
            Binding b = null;
            if (DependencyType == DependencyType.StartToFinish || DependencyType == DependencyType.StartToStart)
            {
                b = _fg.TaskStartTimeBinding;
            }
            else
            {
                b = _fg.TaskEndTimeBinding;
            }
            if (EndItem != null)
            {
                SetupBinding(b, EndTimeProperty, EndItem);
            }
            else
            {
                ClearValue(EndTimeProperty);
            }
        }

        /// <summary>
        /// Binds EndItemDuration to the end item's own end minus its start, whatever the dependency
        /// type. Both inner bindings copy only path, converter and parameter from the templates and
        /// are forced one-way, since the duration is derived and never written back. Example: start
        /// 09:00 and end 17:00 give 8 hours.
        /// </summary>
        private void SetupEndItemDurationBinding()
        {
            if (EndItem != null)
            {
                var mb = new MultiBinding();
                var b1 = new Binding();
                b1.Path = _fg.TaskStartTimeBinding.Path;
                b1.Converter = _fg.TaskStartTimeBinding.Converter;
                b1.Mode = BindingMode.OneWay;
                b1.ConverterParameter = _fg.TaskStartTimeBinding.ConverterParameter;
                b1.Source = EndItem;
                mb.Bindings.Add(b1);

                var b2 = new Binding();
                b2.Path = _fg.TaskEndTimeBinding.Path;
                b2.Converter = _fg.TaskEndTimeBinding.Converter;
                b2.Mode = BindingMode.OneWay;
                b2.ConverterParameter = _fg.TaskEndTimeBinding.ConverterParameter;
                b2.Source = EndItem;
                mb.Bindings.Add(b2);
                mb.Converter = new StartToEndDurationConverter();
                SetBinding(EndItemDurationProperty, mb);
            }
            else
            {
                ClearValue(EndItemDurationProperty);
            }
        }

        /// <summary>
        /// When flat-list entries whose Data is one of this line's row items are added or removed,
        /// both nodes are looked up again, so the row indexes and visibility follow the list. An
        /// entry matching both row items triggers two updates.
        /// </summary>
        private void FlatTreeItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    var n = item as FlexyNodeData;
                    if (n.Data == StartRowItem)
                    {
                        OnStartRowItemChanged();
                    }
                    if (n.Data == EndRowItem)
                    {
                        OnEndRowItemChanged();
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    var n = item as FlexyNodeData;
                    if (n.Data == StartRowItem)
                    {
                        OnStartRowItemChanged();
                    }
                    if (n.Data == EndRowItem)
                    {
                        OnEndRowItemChanged();
                    }
                }
            }
        }

        /// <summary>
        /// WPF refuses changes to a Binding once it is in use, so a fresh Binding copies the
        /// template's path, converter, parameter and mode; other template settings are not carried
        /// over. Without an explicit source it resolves against this element's DataContext. A
        /// converter with no parameter receives the dependency data object as its parameter.
        /// </summary>
        private void SetupBinding(Binding binding, DependencyProperty prop, object dataContext)
        {
            var b = new Binding();
            b.Path = binding.Path;
            b.Converter = binding.Converter;
            b.ConverterParameter = binding.ConverterParameter;
            b.Mode = binding.Mode;
            if (dataContext != null)
            {
                b.Source = dataContext;
            }
            if (b.Converter != null && b.ConverterParameter == null)
            {
                b.ConverterParameter = DataContext;
            }
            SetBinding(prop, b);
        }

        private void SetupBinding(Binding binding, DependencyProperty prop)
        {
            SetupBinding(binding, prop, null);
        }

        /// <summary>
        /// The object given to the constructor, read back through DataContext.
        /// </summary>
        public object DataSource
        {
            get
            {
                return DataContext;
            }
        }

        /// <summary>
        /// Row position of the start node, bound to its DisplayIndex; -1 (the default) when no node
        /// is found. Any change raises VerticalPositionChanged.
        /// </summary>
        public static readonly DependencyProperty StartRowIndexProperty =
            DependencyProperty.Register("StartRowIndex", typeof(int), typeof(FGDependencyView), new PropertyMetadata(-1, DisplayIndexChanged));

        public int StartRowIndex
        {
            get { return (int)GetValue(StartRowIndexProperty); }
            set { SetValue(StartRowIndexProperty, value); }
        }

        public static readonly DependencyProperty EndRowIndexProperty =
            DependencyProperty.Register("EndRowIndex", typeof(int), typeof(FGDependencyView), new PropertyMetadata(-1, DisplayIndexChanged));

        public int EndRowIndex
        {
            get { return (int)GetValue(EndRowIndexProperty); }
            set { SetValue(EndRowIndexProperty, value); }
        }

        /// <summary>
        /// Task object the line starts from; changing it rebinds StartTime to the new item.
        /// </summary>
        public static readonly DependencyProperty StartItemProperty =
            DependencyProperty.Register("StartItem", typeof(object), typeof(FGDependencyView), new PropertyMetadata(null, StartItemChanged));

        private static void StartItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView myself = d as FGDependencyView;
            myself.SetupStartTimeBinding();
        }

        public object StartItem
        {
            get { return GetValue(StartItemProperty); }
            set { SetValue(StartItemProperty, value); }
        }

        /// <summary>
        /// Time at the line's start; DateTime.MinValue when there is no start item.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.Register("StartTime", typeof(DateTime), typeof(FGDependencyView), new PropertyMetadata(DateTime.MinValue));

        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// Task object the line ends at; changing it rebinds both EndTime and the end item's
        /// duration.
        /// </summary>
        public static readonly DependencyProperty EndItemProperty =
            DependencyProperty.Register("EndItem", typeof(object), typeof(FGDependencyView), new PropertyMetadata(null, EndItemChanged));

        private static void EndItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView myself = d as FGDependencyView;
            myself.SetupEndTimeBinding();
            myself.SetupEndItemDurationBinding();
        }

        public object EndItem
        {
            get { return GetValue(EndItemProperty); }
            set { SetValue(EndItemProperty, value); }
        }

        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(DateTime), typeof(FGDependencyView), new PropertyMetadata(DateTime.MinValue));

        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        /// <summary>
        /// Length of the end task, from the multibinding; TimeSpan.Zero when there is no end item.
        /// Each change is forwarded as EndItemDurationChanged.
        /// </summary>
        public static readonly DependencyProperty EndItemDurationProperty =
            DependencyProperty.Register("EndItemDuration", typeof(TimeSpan), typeof(FGDependencyView), new PropertyMetadata(TimeSpan.Zero, EndItemDurationChangedListen));

        private static void EndItemDurationChangedListen(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView myself = d as FGDependencyView;
            if (myself.EndItemDurationChanged != null)
            {
                myself.EndItemDurationChanged.Invoke(myself, EventArgs.Empty);
            }
        }

        public event EventHandler EndItemDurationChanged;

        public TimeSpan EndItemDuration
        {
            get { return (TimeSpan)GetValue(EndItemDurationProperty); }
            set { SetValue(EndItemDurationProperty, value); }
        }

        /// <summary>
        /// Defaults to FinishToStart. A change rebinds both time properties, because the start and
        /// end paths depend on the type, but leaves the duration binding as it is.
        /// </summary>
        public static readonly DependencyProperty DependencyTypeProperty =
            DependencyProperty.Register("DependencyType", typeof(DependencyType), typeof(FGDependencyView), new PropertyMetadata(DependencyType.FinishToStart, DependencyTypeChanged));

        public DependencyType DependencyType
        {
            get { return (DependencyType)GetValue(DependencyTypeProperty); }
            set { SetValue(DependencyTypeProperty, value); }
        }

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(FGDependencyView), new UIPropertyMetadata(false));

        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        public static readonly DependencyProperty IsRelatedItemHighlightedProperty =
            DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(FGDependencyView), new UIPropertyMetadata(false));

        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }

        private static void DependencyTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView myself = d as FGDependencyView;
            myself.SetupStartTimeBinding();
            myself.SetupEndTimeBinding();
        }

        /// <summary>
        /// Flags bound from the control's templates and only stored here for the drawing code;
        /// nothing in this class reacts to them.
        /// </summary>
        public static readonly DependencyProperty IsEndFixedShapeProperty =
            DependencyProperty.Register("IsEndFixedShape", typeof(bool), typeof(FGDependencyView), new PropertyMetadata(false));

        public bool IsEndFixedShape
        {
            get { return (bool)GetValue(IsEndFixedShapeProperty); }
            set { SetValue(IsEndFixedShapeProperty, value); }
        }

        public static readonly DependencyProperty IsStartFixedShapeProperty =
            DependencyProperty.Register("IsStartFixedShape", typeof(bool), typeof(FGDependencyView), new PropertyMetadata(false));

        public bool IsStartFixedShape
        {
            get { return (bool)GetValue(IsStartFixedShapeProperty); }
            set { SetValue(IsStartFixedShapeProperty, value); }
        }

        /// <summary>
        /// Data object of the row holding the start task. A change looks up the node in the flat
        /// tree and rebinds StartRowIndex.
        /// </summary>
        public static readonly DependencyProperty StartRowItemProperty = DependencyProperty.Register("StartRowItem", typeof(object), typeof(FGDependencyView), new PropertyMetadata(StartRowItemChanged));

        public object StartRowItem
        {
            get { return GetValue(StartRowItemProperty); }
            set { SetValue(StartRowItemProperty, value); }
        }

        public static readonly DependencyProperty EndRowItemProperty = DependencyProperty.Register("EndRowItem", typeof(object), typeof(FGDependencyView), new PropertyMetadata(EndRowItemChanged));

        public object EndRowItem
        {
            get { return GetValue(EndRowItemProperty); }
            set { SetValue(EndRowItemProperty, value); }
        }

        /// <summary>
        /// Vertical offsets for the line's ends. They share the display-index callback, so a change
        /// raises VerticalPositionChanged just as a row move does.
        /// </summary>
        public static readonly DependencyProperty StartItemYPosAdjustmentProperty = DependencyProperty.Register("StartItemYPosAdjustment", typeof(double), typeof(FGDependencyView), new PropertyMetadata(DisplayIndexChanged));

        public double StartItemYPosAdjustment
        {
            get { return (double)GetValue(StartItemYPosAdjustmentProperty); }
            set { SetValue(StartItemYPosAdjustmentProperty, value); }
        }

        public static readonly DependencyProperty EndItemYPosAdjustmentProperty = DependencyProperty.Register("EndItemYPosAdjustment", typeof(double), typeof(FGDependencyView), new PropertyMetadata(DisplayIndexChanged));

        public double EndItemYPosAdjustment
        {
            get { return (double)GetValue(EndItemYPosAdjustmentProperty); }
            set { SetValue(EndItemYPosAdjustmentProperty, value); }
        }

        private static void StartRowItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FGDependencyView).OnStartRowItemChanged();
        }

        /// <summary>
        /// Start and end row changes take the same path, which resolves both nodes again, not only
        /// the one that changed.
        /// </summary>
        private void OnStartRowItemChanged()
        {
            UpdateStartAndEndFlexyNodeData();
        }

        /// <summary>
        /// Unlike UpdateStartAndEndFlexyNodeData, this reuses an already cached start node, looks
        /// one up only when none is cached, and leaves Visibility alone.
        /// </summary>
        private void SetupStartIndexBinding()
        {
            if (StartRowItem != null)
            {
                if (StartFlexyNodeData == null)
                {
                    var nd = _fg.FlatTreeItemsSource.GetItemFromDataSource(StartRowItem);
                    StartFlexyNodeData = nd;
                }

                if (StartFlexyNodeData == null)
                {
                    // Setting the local -1 takes the place of any earlier DisplayIndex binding, so
                    // the index no longer follows a node that is gone.
                    StartRowIndex = -1;
                }
                else
                {
                    var b = new Binding("DisplayIndex");
                    b.Source = StartFlexyNodeData;
                    // Drops the binding to the previous node before attaching the new node's
                    // DisplayIndex.
                    BindingOperations.ClearBinding(this, StartRowIndexProperty);
                    SetBinding(StartRowIndexProperty, b);
                }
            }
        }

        private static void EndRowItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FGDependencyView).OnEndRowItemChanged();
        }

        private void OnEndRowItemChanged()
        {
            UpdateStartAndEndFlexyNodeData();
        }

        /// <summary>
        /// End-side twin of SetupStartIndexBinding, with the same caching and -1 fallback.
        /// </summary>
        private void SetupEndIndexBinding()
        {
            if (EndRowItem != null)
            {
                if (EndFlexyNodeData == null)
                {
                    var nd = _fg.FlatTreeItemsSource.GetItemFromDataSource(EndRowItem);
                    EndFlexyNodeData = nd;
                }

                if (EndFlexyNodeData == null)
                {
                    EndRowIndex = -1;
                }
                else
                {
                    var b = new Binding("DisplayIndex");
                    b.Source = EndFlexyNodeData;
                    BindingOperations.ClearBinding(this, EndRowIndexProperty);
                    SetBinding(EndRowIndexProperty, b);
                }
            }
        }

        /// <summary>
        /// Shared by both row indexes and both Y adjustments; every change in vertical placement
        /// becomes one VerticalPositionChanged event.
        /// </summary>
        private static void DisplayIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FGDependencyView div = d as FGDependencyView;
            div.OnVerticalPositionChanged();
        }

        /// <summary>
        /// Always looks up again from FlatTreeItemsSource and overwrites the cached nodes. A node
        /// that is found is followed through a DisplayIndex binding; a missing one gets index -1. A
        /// null row item leaves its side's node and index as they were. Visibility is recomputed
        /// last, from the nodes just resolved.
        /// </summary>
        private void UpdateStartAndEndFlexyNodeData()
        {
            if (StartRowItem != null)
            {
                StartFlexyNodeData = _fg.FlatTreeItemsSource.GetItemFromDataSource(StartRowItem);
                if (StartFlexyNodeData == null)
                {
                    StartRowIndex = -1;
                }
                else
                {
                    var b = new Binding("DisplayIndex");
                    b.Source = StartFlexyNodeData;
                    BindingOperations.ClearBinding(this, StartRowIndexProperty);
                    SetBinding(StartRowIndexProperty, b);
                }
            }
            if (EndRowItem != null)
            {
                EndFlexyNodeData = _fg.FlatTreeItemsSource.GetItemFromDataSource(EndRowItem);
                if (EndFlexyNodeData == null)
                {
                    EndRowIndex = -1;
                }
                else
                {
                    var b = new Binding("DisplayIndex");
                    b.Source = EndFlexyNodeData;
                    BindingOperations.ClearBinding(this, EndRowIndexProperty);
                    SetBinding(EndRowIndexProperty, b);
                }
            }
            UpdateVisibility();
        }

        /// <summary>
        /// The line shows only when both ends have a node in the flat tree; if either is missing,
        /// it collapses and takes no layout space.
        /// </summary>
        private void UpdateVisibility()
        {
            if (StartFlexyNodeData != null && EndFlexyNodeData != null)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }

        protected virtual void OnVerticalPositionChanged()
        {
            if (VerticalPositionChanged != null)
            {
                VerticalPositionChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler VerticalPositionChanged;

        /// <summary>
        /// Uses the resource schedule of the start row's tree item, falling back to the caller's
        /// default when there is no start node or no schedule. The node is cast to FlexyNodeData to
        /// reach TreeViewItem.
        /// </summary>
        public MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule GetStartItemScheduleToPlotWith(MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule defaultSchedule)
        {
            if (StartFlexyNodeData != null)
            {
                MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule wd = (StartFlexyNodeData as FlexyNodeData).TreeViewItem.ResourceSchedule;
                if (wd != null)
                {
                    return wd;
                }
            }
            return defaultSchedule;
        }

        /// <summary>
        /// Same lookup for the end row, with the same fallback to the given default.
        /// </summary>
        public MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule GetEndItemScheduleToPlotWith(MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule defaultSchedule)
        {
            if (EndFlexyNodeData != null)
            {
                MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule wd = (EndFlexyNodeData as FlexyNodeData).TreeViewItem.ResourceSchedule;
                if (wd != null)
                {
                    return wd;
                }
            }
            return defaultSchedule;
        }

        /// <summary>
        /// Sort order of the start row, or -1 without a node; the scroll handler compares it with
        /// the top and bottom row orders.
        /// </summary>
        public int StartTaskSortOrder
        {
            get
            {
                if (StartFlexyNodeData == null)
                {
                    return -1;
                }
                return StartFlexyNodeData.SortOrder;
            }
        }

        public int EndTaskSortOrder
        {
            get
            {
                if (EndFlexyNodeData == null)
                {
                    return -1;
                }
                return EndFlexyNodeData.SortOrder;
            }
        }

        /// <summary>
        /// Sort orders of the visible edge rows, each -1 when no such row can be found.
        /// </summary>
        public int TopRowSortOrder
        {
            get
            {
                if (TopRowFlexyNodeData == null)
                {
                    return -1;
                }
                return TopRowFlexyNodeData.SortOrder;
            }
        }

        public int BottomRowSortOrder
        {
            get
            {
                if (BottomRowFlexyNodeData == null)
                {
                    return -1;
                }
                return BottomRowFlexyNodeData.SortOrder;
            }
        }
    }

    /// <summary>
    /// Used to turn a dependency collection into a list of views for the control. It returns null
    /// until the flat tree items exist or when the value is null. ConvertBack throws, so only
    /// one-way bindings can use it.
    /// </summary>
    public class DepListToDepViewListConverter : IValueConverter
    {
        private FlexyGantt _fg;

        public DepListToDepViewListConverter(FlexyGantt fg)
        {
            _fg = fg;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (_fg.FlatTreeItemsSource == null || value == null)
            {
                return null;
            }
            return new FGDependencyViewList(value as IEnumerable, _fg);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Subtracts the first value, the start, from the second, the end; an end before the start
    /// gives a negative span. Both values are cast directly to DateTime.
    /// </summary>
    class StartToEndDurationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var start = (DateTime)values[0];
            return (DateTime)values[1] - start;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
