/*
 * A DataGrid base class for the table side of a Gantt control, kept in step with a chart through
 * IGanttTableBase. Each row gets a CombinedIsMouseOver flag that joins real hover with hover
 * simulated from chart coordinates. Cell edits become undo actions once the binding has written
 * the new value back. Under chart virtualization, scrolling, resizing and row loading give each
 * visible item a DisplayIndex, using the top row and ordered rows that TopRowProvider caches. Row
 * drag and drop runs through a RowDragDropTracker and this class's events. OnLoaded must run
 * before the row presenter, the scrollbars or the drag tracker exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Undo;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace MelleRa.Windows.Controls.Gantt
{
    public abstract class GanttTableBase : DataGrid, IGanttTableBase, IMoveRowsTarget
    {
        /// <summary>
        /// Joins several bool inputs with OR: returns true as soon as any input is true, and false
        /// when every input is false or there are none. Each value is cast to bool, so every bound
        /// input must produce a bool.
        /// </summary>
        private class CombinedMouseOverValueProvider : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType,
                    object parameter, System.Globalization.CultureInfo culture)
            {
                foreach (object valueObject in values)
                {
                    if ((bool)valueObject)
                    {
                        return true;
                    }
                }
                return false;
            }

            public object[] ConvertBack(object value, Type[] targetTypes,
                    object parameter, System.Globalization.CultureInfo culture)
            {
                // The combined flag is only read, so the converter works in one direction.
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Found in OnLoaded and null before that, which is why the methods that depend on
        /// RowsPresenter return early when it is missing.
        /// </summary>
        DataGridRowsPresenter _presenter;
        GanttBase _gc;
        /// <summary>
        /// The single row that currently carries the simulated hover flag; only the MouseOverRow
        /// setter changes it.
        /// </summary>
        DataGridRow _mouseOverRow;
        DataGridRow _aVisibleLoadedRow;
        /// <summary>
        /// Indent unit per hierarchy level used by LevelToIndentWidth.
        /// </summary>
        const double EXPANDER_WIDTH = 12;
        /// <summary>
        /// Created in the constructor so that its LoadingRow and UnloadingRow handlers are attached
        /// before any row loads.
        /// </summary>
        TopRowProvider _topRowProvider;

        internal DataGridRowsPresenter RowsPresenter
        {
            get
            {
                return _presenter;
            }
        }

        /// <summary>
        /// Private attached flag for simulated hover. It is set only through MouseOverRow and read
        /// only by the combined binding.
        /// </summary>
        private static readonly DependencyProperty IsMouseOverProperty =
            DependencyProperty.RegisterAttached("IsMouseOver", typeof(bool), typeof(GanttTableBase),
            new UIPropertyMetadata(false));

        protected abstract bool IsChangeTrackingEnabled();
        protected abstract void AddActionToManager(IAction action);
        internal abstract bool ProcessExpanderCueClick(bool curState, DataGridRow row);


        /// <summary>
        /// Public attached flag bound on every row in OnLoadingRow. It is true when either the real
        /// pointer or the simulated pointer is over the row, so row styles can trigger on either
        /// kind of hover.
        /// </summary>
        public static readonly DependencyProperty CombinedIsMouseOverProperty =
        DependencyProperty.RegisterAttached("CombinedIsMouseOver", typeof(bool), typeof(GanttTableBase),
            new UIPropertyMetadata(false));


        /// <summary>
        /// Looks into the row template: the first Border, its SelectiveScrollingGrid child, and
        /// that grid's children at index 0 (selected background) and index 1 (unselected
        /// background), both expected to be Rectangles. If any piece is missing, nothing is bound.
        /// Otherwise the pass-through element's three given properties follow the border
        /// background, the selected fill, and an OpacityConvert result of both rectangles'
        /// opacities.
        /// </summary>
        protected void SetupBackgroundBindingsCommon(DataGridRow row, FrameworkElement uiStatePassThroughElem,
         DependencyProperty elemBGProperty, DependencyProperty elemSelFillProperty, DependencyProperty elemSelFillOpacProperty)
        {
            Border rowBorder = row.GetChild<Border>(false);
            if (rowBorder != null)
            {
                SelectiveScrollingGrid child = rowBorder.Child as SelectiveScrollingGrid;
                if( child != null )
                {
                Rectangle rectSelectedBack = child.Children[0] as Rectangle;
                Rectangle rectUnselectedBack = child.Children[1] as Rectangle;
                if (rectSelectedBack != null && rectUnselectedBack != null)
                {
                    Binding unSelBindingBG = new Binding("Background");
                    unSelBindingBG.Source = rowBorder;
                    uiStatePassThroughElem.SetBinding(elemBGProperty,unSelBindingBG);

                    Binding selBindingFill = new Binding("Fill");
                    selBindingFill.Source = rectSelectedBack;
                    uiStatePassThroughElem.SetBinding(elemSelFillProperty, selBindingFill);

                    // Both opacities go into a single property, so the converter sees the selected
                    // and the unselected rectangle together.
                    MultiBinding multiBinding = new MultiBinding();
                    Binding selBindingFillOpac = new Binding("Opacity");
                    selBindingFillOpac.Source = rectSelectedBack;
                    multiBinding.Bindings.Add(selBindingFillOpac);

                    Binding unSelBindingFillOpac = new Binding("Opacity");
                    unSelBindingFillOpac.Source = rectUnselectedBack;
                    multiBinding.Bindings.Add(unSelBindingFillOpac);
                    multiBinding.Converter = new OpacityConvert();

                    uiStatePassThroughElem.SetBinding(elemSelFillOpacProperty, multiBinding);
                }
                }
            }
        }

        private static bool GetIsMouseOver(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsMouseOverProperty);
        }

        private static void SetIsMouseOver(DependencyObject obj, bool value)
        {
            obj.SetValue(IsMouseOverProperty, value);
        }

        public static bool GetCombinedIsMouseOver(DependencyObject obj)
        {
            return (bool)obj.GetValue(CombinedIsMouseOverProperty);
        }

        public static void SetCombinedIsMouseOver(DependencyObject obj, bool value)
        {
            obj.SetValue(CombinedIsMouseOverProperty, value);
        }

        /// <summary>
        /// Rebuilds the combined hover binding every time a row loads; SetBinding replaces any
        /// binding from an earlier load of the same row. A newly loaded row can change which items
        /// are on screen, so the Gantt display indices are refreshed before the base handler runs.
        /// </summary>
        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            MultiBinding multiBinding = new MultiBinding();
            Binding rowIsMouseOverBinding = new Binding("IsMouseOver");
            rowIsMouseOverBinding.Source = e.Row;
            // The path is the property identifier itself rather than a string, because the private
            // attached property is only reachable through its DependencyProperty object.
            Binding rowDataGridIsMouseOverBinding = new Binding();
            rowDataGridIsMouseOverBinding.Path = new PropertyPath(IsMouseOverProperty);
            rowDataGridIsMouseOverBinding.Source = e.Row;

            multiBinding.Converter = new CombinedMouseOverValueProvider();
            multiBinding.Bindings.Add(rowIsMouseOverBinding);
            multiBinding.Bindings.Add(rowDataGridIsMouseOverBinding);

            e.Row.SetBinding(CombinedIsMouseOverProperty, multiBinding);

            // GanttBase is null while this grid has no GanttBase ancestor, for example before it
            // joins the visual tree.
            if (GanttBase != null)
            {
                GanttBase.RefreshDisplayIndex();
            }

            base.OnLoadingRow(e);
        }


        /// <summary>
        /// Setter only. It clears the flag on the old row before marking the new one, so at most
        /// one row is simulated as hovered. Assigning the row that is already current does nothing.
        /// </summary>
        private DataGridRow MouseOverRow
        {
            set
            {
                if (_mouseOverRow != value)
                {
                    if (_mouseOverRow != null)
                    {
                        SetIsMouseOver(_mouseOverRow, false);
                    }
                    _mouseOverRow = value;
                    if (_mouseOverRow != null)
                    {
                        SetIsMouseOver(_mouseOverRow, true);
                    }
                }
            }
        }

        /// <summary>
        /// Hit-tests at pt, given in this grid's coordinates, and makes the DataGridRow that
        /// encloses the hit visual the simulated hover row. When nothing is hit, the previous row
        /// keeps its flag.
        /// </summary>
        void IGanttTableBase.SimulateMouseMoveAt(Point pt)
        {
            var hitRes = VisualTreeHelper.HitTest(this, pt);
            if (hitRes != null && hitRes.VisualHit != null)
            {
                Visual v = hitRes.VisualHit as Visual;
                this.MouseOverRow = v.FindAncestor<DataGridRow>();
            }
        }

        void IGanttTableBase.SimulateMouseLeave()
        {
            this.MouseOverRow = null;
        }

        /// <summary>
        /// The ancestor lookup is cached only once it finds something, so a null result is looked
        /// up again on the next access.
        /// </summary>
        protected GanttBase GanttBase
        {
            get
            {
                if (_gc == null)
                {
                    _gc = this.FindAncestor<GanttBase>();
                }
                return _gc;
            }
        }

        public Control AsControl
        {
            get { return this; }
        }

        /// <summary>
        /// Maps lower-cased BoundPropertyName values to columns. It is filled in OnLoaded and kept
        /// in step by Columns_CollectionChanged.
        /// </summary>
        Dictionary<string, DataGridColumn> _dtPropNameVsColumn = new Dictionary<string, DataGridColumn>();


        #region Constructor
        public GanttTableBase()
        {
            CanUserResizeRows = false;
            CanUserDeleteRows = false;
            AutoGenerateColumns = false;
            HeadersVisibility = DataGridHeadersVisibility.All;
            this.Loaded += new RoutedEventHandler(GanttTable_Loaded);
            SizeChanged += GanttTableBase_SizeChanged;
            _topRowProvider = new TopRowProvider(this);
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            SelectionUnit = DataGridSelectionUnit.FullRow;

            // Starts true so that the first display-index refresh resets every item, not only the
            // items of realized rows.
            RequiresClearingDisplayIndices = true;
        }
        #endregion Constructor
        #region Methods

        /// <summary>
        /// With zero or one selected item this returns SelectedIndex, which is -1 when nothing is
        /// selected. Otherwise it walks Items in order, matching by reference against a copy of the
        /// selection and removing each match so the scan stops once all are found. Example: Items
        /// A,B,C,D with D and B selected: i=1 matches B and sets index 1, i=3 matches D and empties
        /// the list, so the result is 1. The result is -1 if no selected item is found in Items.
        /// </summary>
        public int GetTopSelectedIndex() //O(n)
        {
            if (this.SelectedItems.Count <= 1)
            {
                return this.SelectedIndex;
            }

            List<object> selItems = new List<object>();
            foreach (var item in this.SelectedItems)
            {
                selItems.Add(item);
            }

            int index = int.MaxValue;
            for (int i = 0; i < this.Items.Count; i++)
            {
                var item = this.Items[i];
                for (int j = 0; j < selItems.Count; j++)
                {
                    var selItem = selItems[j];
                    if (item == selItem)
                    {
                        if (index > i)
                        {
                            index = i;
                        }
                        selItems.RemoveAt(j);
                        break;
                    }
                }
                if (selItems.Count == 0)
                {
                    break;
                }
            }
            if (index == int.MaxValue) index = -1;

            return index;
        }

        public virtual void UpdateLocalizedStrings()
        {

        }

        void GanttTable_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoaded();
        }

        /// <summary>
        /// Replaces automatic sizes with fixed values before printing. The row header takes its
        /// actual width, visible columns take GanttBase's print width, and an unset column header
        /// height becomes 30. UpdateLayout then forces a synchronous layout pass so the new sizes
        /// are measured before the caller reads them.
        /// </summary>
        void IGanttTableBase.SetRealWidthsAndHeightsOnGrid()
        {
            if (double.IsNaN(this.RowHeaderWidth))
            {
                this.RowHeaderWidth = RowHeaderActualWidth;
            }
            foreach (DataGridColumn col in this.Columns)
            {
                if (col.Visibility == Visibility.Visible)
                {
                    DataGridLength width = GanttBase.GetDataGridColumnPrintWidth(col);
                    // MinWidth is lowered first; otherwise an absolute print width below MinWidth
                    // would be clamped back up.
                    if (width.IsAbsolute && col.MinWidth > width.Value)
                    {
                        col.MinWidth = width.Value;
                    }
                    col.Width = width;
                }
            }

            if (double.IsNaN(this.ColumnHeaderHeight))
            {
                this.ColumnHeaderHeight = 30;
            }

            this.UpdateLayout();
        }

        /// <summary>
        /// When RowHeight is NaN (row heights vary), the chart's pre-print height is used.
        /// Otherwise the height is header plus rows times RowHeight. Both add 30. Example: header
        /// 30 and 10 rows of 20 give 30 + 200 + 30 = 260.
        /// </summary>
        double IGanttTableBase.CalculateGridDesiredHeight()
        {
            double extra = 30;
            if (double.IsNaN(this.RowHeight))
            {
                return this.GanttBase.GanttChart.GetDesiredHeightBeforePrint() + extra;
            }
            return ColumnHeaderHeight + (NumberOfDataGridRows(this) * RowHeight) + extra;
        }
        int IGanttTableBase.ColCount
        {
            get
            {
                return Columns.Count;
            }
        }
        object IGanttTableBase.GetColWidth(int colIndex)
        {
            return Columns[colIndex].Width;
        }

        void IGanttTableBase.SetColWidth(int colIndex, object width)
        {
            Columns[colIndex].Width = (DataGridLength)width;
        }

        /// <summary>
        /// Uses Count when ItemsSource is an IList; otherwise it enumerates the whole source to
        /// count the items.
        /// </summary>
        protected virtual int NumberOfDataGridRows(DataGrid grid)
        {
            System.Collections.IEnumerable sourceCollection = grid.ItemsSource;
            if (sourceCollection is System.Collections.IList)
            {
                return (sourceCollection as System.Collections.IList).Count;
            }
            else
            {
                int i = 0;

                foreach (object obj in sourceCollection)
                {
                    i += 1;
                }

                return i;
            }
        }

        /// <summary>
        /// Sums the row header width, the ActualWidth of visible columns, and the left and right
        /// border. Example: header 20, visible columns 100 and 80, borders 1 and 1 give 202.
        /// </summary>
        double IGanttTableBase.CalculateGridDesiredWidth()
        {
            double width = RowHeaderWidth;
            foreach (var col in Columns)
            {
                if (col.Visibility == Visibility.Visible)
                {
                    width += col.ActualWidth;
                }
            }
            width += this.BorderThickness.Left + this.BorderThickness.Right;
            return width;
        }

        object IGanttTableBase.ALoadedRow
        {
            get
            {
                return TopRow;
            }
        }

        private DataGridRow GetAVisibleLoadedRow()
        {
            DataGridRow anySelRow = null;
            foreach (DataGridRow row in RowsPresenter.Children)
            {
                if (row.Visibility == Visibility.Visible && row.DataContext != null)
                {
                    if (row.IsSelected)
                    {
                        anySelRow = row;
                    }
                    else
                    {
                        return row;
                    }
                }
            }
            return anySelRow;
        }

        /// <summary>
        /// Last entry of the provider's index-ordered visible rows. It is null when that list is
        /// missing or empty.
        /// </summary>
        public DataGridRow GetBottomRow()
        {
            var rows = _topRowProvider?.OrderedVisibleRows;
            if (rows == null)
            {
                return null;
            }
            return rows.LastOrDefault();
        }


        #region QRGRowBuilding

        /// <summary>
        /// These are set in OnLoaded from the scrollbars found in the template and stay null until
        /// then.
        /// </summary>
        public ScrollBar VerticalScrollBar { get; private set; }
        public ScrollBar HorizontalScrollBar { get; private set; }
        public ScrollViewer HorizontalScrollViewer { get; private set; }

        #endregion QRGRowBuilding

        object IGanttTableBase.GetHorzScrollBarVisibilityState()
        {
            return HorizontalScrollBarVisibility;
        }

        void IGanttTableBase.SetHorzScrollBarVisibilityState(object state)
        {
            this.HorizontalScrollBarVisibility = (ScrollBarVisibility)state;
        }

        void IGanttTableBase.HideHorzScrollBar()
        {
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// The change is captured before the base call commits the edit. After that, an editor that
        /// implements IRefreshable refreshes its value, either directly or as the first visual
        /// child of a ContentPresenter.
        /// </summary>
        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            OnBeforePersistingCellChanges(e);

            if (e.EditingElement is IRefreshable)
            {
                (e.EditingElement as IRefreshable).RefreshValue();
            }
            else if (e.EditingElement is ContentPresenter && VisualTreeHelper.GetChild(e.EditingElement,0) is FrameworkElement
                && (VisualTreeHelper.GetChild(e.EditingElement, 0) as FrameworkElement) is IRefreshable)
            {
                (VisualTreeHelper.GetChild(e.EditingElement, 0) as IRefreshable).RefreshValue();
            }

            base.OnCellEditEnding(e);
        }

        /// <summary>
        /// Does nothing when change tracking is off or the edit is cancelled. The column's
        /// EditingPropertyName wins over its BoundPropertyName, and if both are empty the edit is
        /// not recorded. The change info is parked in the editing element's Tag, and the action is
        /// created in TargetUpdated, after the binding has transferred the value.
        /// </summary>
        protected virtual void OnBeforePersistingCellChanges(DataGridCellEditEndingEventArgs e)
        {
            if (!IsChangeTrackingEnabled() || e.EditAction == DataGridEditAction.Cancel)
                return;

            string propertyName = GetEditingPropertyName(e.Column);
            if (string.IsNullOrEmpty(propertyName))
            {
                propertyName = GetBoundPropertyName(e.Column);
            }
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            CellChangeInfo changeInfo = new CellChangeInfo(e.Column.Header.ToString(),
                e.Row.DataContext, propertyName);

            e.EditingElement.Tag = changeInfo;
            e.EditingElement.TargetUpdated += new EventHandler<DataTransferEventArgs>(EditingElement_TargetUpdated);
        }

        /// <summary>
        /// Unsubscribes first so that one edit produces at most one action. Removing with a new
        /// delegate instance works because delegates compare equal by target and method. WPF raises
        /// TargetUpdated only for bindings that have NotifyOnTargetUpdated set.
        /// </summary>
        private void EditingElement_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            FrameworkElement elem = sender as FrameworkElement;
            elem.TargetUpdated -= new EventHandler<DataTransferEventArgs>(EditingElement_TargetUpdated);
            if (elem.Tag != null && elem.Tag is CellChangeInfo)
            {
                CellChangeInfo info = elem.Tag as CellChangeInfo;

                IAction action = CreateAction(info);

                this.AddActionToManager(action);
            }
        }

        /// <summary>
        /// Builds the undo action from the recorded source, property, old value and current value.
        /// Derived grids can override this to create a different action.
        /// </summary>
        internal virtual IAction CreateAction(CellChangeInfo changeInfo)
        {
            return new GenericCellChangeActionInGrid(changeInfo.Source, changeInfo.Property,
                        changeInfo.GetOldValue(),
                        changeInfo.GetCurrentValue(), true);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            OnTempalteApplied();
        }


        /// <summary>
        /// Runs once, guarded by _loaded. The template parts are found here, so the presenter,
        /// ScrollViewer and scrollbars stay unknown until load. If several scrollbars share an
        /// orientation, the last one found is kept. The drag tracker is set up last because
        /// UpdateRowDragDropTracker does nothing until _loaded is true.
        /// </summary>
        protected virtual void OnLoaded()
        {
            if (_loaded) return;
            _loaded = true;

            CacheColumnsByBoundPropertyName();

            _presenter = this.GetChild<System.Windows.Controls.Primitives.DataGridRowsPresenter>(false);
            System.Collections.Generic.List<ScrollBar> scrollBars = new System.Collections.Generic.List<ScrollBar>();
            this.GetChildren<ScrollBar>(ref scrollBars, false, false);
            HorizontalScrollViewer = this.GetChild<System.Windows.Controls.ScrollViewer>(false);

            ScrollBar vscrollBar = null;
            foreach (var sb in scrollBars)
            {
                if (sb.Orientation == Orientation.Vertical)
                {
                    vscrollBar = sb;
                }
                else if (sb.Orientation == Orientation.Horizontal)
                {
                    HorizontalScrollBar = sb;
                }
            }

            if (vscrollBar != null)
            {
                VerticalScrollBar = vscrollBar;
                VerticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;

            }

            //manage our own dnd
            UpdateRowDragDropTracker();
        }

        /// <summary>
        /// When true, the next display-index refresh first resets every item to -2. It becomes
        /// false when a row unloads under virtualization, and true again after each full refresh.
        /// </summary>
        bool RequiresClearingDisplayIndices { get; set; }

        /// <summary>
        /// Under chart virtualization, the unloading row's item is marked -2 so that the next
        /// refresh sets it to -1 unless it is placed again. The row's DataContext is then cleared,
        /// which detaches it from its item.
        /// </summary>
        protected override void OnUnloadingRow(DataGridRowEventArgs e)
        {
            base.OnUnloadingRow(e);
            if (this.GanttBase.UseChartVirtualization)
            {
                if (e.Row.DataContext is IHasDisplayIndexInfo)
                {
                    (e.Row.DataContext as IHasDisplayIndexInfo).DisplayIndex = -2;
                }

                RequiresClearingDisplayIndices = false;
            }
            e.Row.DataContext = null;
            if (_aVisibleLoadedRow == e.Row)
            {
                _aVisibleLoadedRow = null;
            }
        }

        /// <summary>
        /// Real pointer movement over the grid drops the simulated hover, so the row's own
        /// IsMouseOver takes over.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            this.MouseOverRow = null;
            base.OnMouseMove(e);
        }
        public event EventHandler TemplateApplied;

        /// <summary>
        /// Raises TemplateApplied after the base template has been applied, so handlers can already
        /// find template parts.
        /// </summary>
        protected virtual void OnTempalteApplied()
        {
            if (TemplateApplied != null)
            {
                TemplateApplied(this, EventArgs.Empty);
            }
        }
        bool IGanttTableBase.ValidateGridVerticalScrollBarMax
        {
            get { return true; }
        }
        bool IGanttTableBase.SyncChartByScrollPosition
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Switching to Hidden and back to Auto makes the grid decide again whether the vertical
        /// scrollbar is needed.
        /// </summary>
        public void UpdateVerticalScrollBar()
        {
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        #endregion Methods


        /// <summary>
        /// Returns level × 12, plus 12 more for a non-parent row. Examples: level 2 parent gives
        /// 24, level 2 non-parent gives 36, level 0 non-parent gives 12. Levels of zero or less add
        /// nothing.
        /// </summary>
        public static double LevelToIndentWidth(int level, bool isparent)
        {
            double indentWidth = 0;

            if (level > 0)
            {
                indentWidth = indentWidth + (level * EXPANDER_WIDTH);
            }

            if (!isparent)
            {
                indentWidth = indentWidth + EXPANDER_WIDTH;
            }

            return indentWidth;

        }

        public double GridRowHeight
        {
            get { return RowHeight; }
            set { RowHeight = value; }
        }

        /// <summary>
        /// The argument must be a DataGridRow; the cast gives null for anything else.
        /// </summary>
        public int GetRowIndex(FrameworkElement randomRow)
        {
            return (randomRow as DataGridRow).GetIndex();
        }

        /// <summary>
        /// While printing, this refreshes at once. Otherwise the refresh is debounced: a pending
        /// timer is pushed 500 ms further out, or a one-shot timer is created. Its thread-pool
        /// callback hands the work to the Dispatcher. A burst of calls therefore ends in one
        /// refresh about 500 ms after the last call.
        /// </summary>
        public void RefreshDisplayIndexOfChildren()
        {
            if (this.RowsPresenter == null) return;
            if (this.GanttBase.IsPrinting)
            {
                RefreshDisplayIndexOfChildrenPrivate();
                return;
            }

            if (_refreshTimer != null)
            {
                _refreshTimer.Change(500, System.Threading.Timeout.Infinite);
                return;
            }

            //We need something that waits 500 and executes something after that;
            _refreshTimer = new System.Threading.Timer(state =>
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    // _refreshTimer is cleared before refreshing, because
                    // ClearDisplayIndexOfChildren does nothing while a timer is pending.
                    if (_refreshTimer != null)
                    {
                        var timer = _refreshTimer;
                        _refreshTimer = null;
                        RefreshDisplayIndexOfChildrenPrivate();
                        timer.Dispose();
                    }
                })), null, 500, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Non-null while a debounced refresh is waiting to run.
        /// </summary>
        System.Threading.Timer _refreshTimer;

        /// <summary>
        /// Sets DisplayIndex to -2, meaning not yet placed. With all false, only the items of rows
        /// realized in the presenter are marked; with all true, every item in ItemsSource is
        /// marked. It does nothing while a debounced refresh is pending or before the presenter and
        /// items exist.
        /// </summary>
        internal void ClearDisplayIndexOfChildren(bool all)
        {
            if (this.RowsPresenter == null || this.ItemsSource == null || _refreshTimer != null) return;
            //go through the list
            if (!all)
            {
                System.Collections.Generic.List<DataGridRow> lvitems = new System.Collections.Generic.List<DataGridRow>();
                this.RowsPresenter.GetChildren<DataGridRow>(ref lvitems, false, true);
                foreach (DataGridRow lvitem in lvitems)
                {
                    if (lvitem.DataContext is IHasDisplayIndexInfo)
                    {
                        (lvitem.DataContext as IHasDisplayIndexInfo).DisplayIndex = -2;
                    }
                }
            }
            else
            {
                foreach (var lvitem in this.ItemsSource)
                {
                    if (lvitem is IHasDisplayIndexInfo)
                    {
                        (lvitem as IHasDisplayIndexInfo).DisplayIndex = -2;
                    }
                }
            }
        }

        /// <summary>
        /// Cached by TopRowProvider: the realized row that straddles the top edge of the rows
        /// presenter.
        /// </summary>
        public DataGridRow TopRow
        {
            get
            {
                return _topRowProvider.TopRow;
            }
        }
 
        /// <summary>
        /// Estimates the scroll offset in pixels as top-row index × RowHeight minus the top row's
        /// position relative to the presenter. Example: top index 5, RowHeight 20 and a row
        /// starting 8 px above the presenter give 100 − (−8) = 108.
        /// </summary>
        public double GetCurrentVerticalScrollOffset()
        {
            var top = this.TopRow;
            if (top == null)return 0;
            Point presenterPoint = RowsPresenter.TransformToVisual(this).Transform(new Point(0, 0));
            Point itemPoint = top.TransformToVisual(this).Transform(new Point(0, 0));
            double offset = itemPoint.Y - presenterPoint.Y;
            return (top.GetIndex()*this.RowHeight) - offset;
        }

        /// <summary>
        /// Runs inside a DelayUpdates scope and only once GanttBase is loaded. It records how far
        /// the top row is scrolled past the presenter, numbers the ordered visible rows 0, 1, 2 and
        /// so on, then turns every -2 still left into -1.
        /// </summary>
        internal void RefreshDisplayIndexOfChildrenPrivate()
        {
            if (this.RowsPresenter == null) return;
            if (this.ItemsSource == null) return;
            using (new DelayUpdates())
            {
                if (this.GanttBase.IsLoaded)
                {
                if (RequiresClearingDisplayIndices)
                {
                    ClearDisplayIndexOfChildren(true);
                }

                //find the top most row
                DataGridRow topRow = _topRowProvider.TopRow;

                // Returning here skips the -2 to -1 pass and leaves RequiresClearingDisplayIndices
                // unchanged.
                if (topRow == null) return;

                Point panelStart = RowsPresenter.TransformToVisual(this).Transform(new Point(0, 0));
                Point topRowStart = topRow.TransformToVisual(this).Transform(new Point(0, 0));

                // Zero or negative. Example: a top row scrolled 5 px under the header gives −5.
                this.GanttBase.VirtualizationHeightOffset = topRowStart.Y - panelStart.Y;

                var topRowIndex = -1;
                // Numbering starts at the top row, because TopRowProvider drops the rows before
                // it. Example: rows with indices 7, 8, 9 get DisplayIndex 0, 1, 2.
                foreach (var rawRow in _topRowProvider.OrderedVisibleRows)
                {
                    topRowIndex++;
                    var row = rawRow as DataGridRow;
                    var dta = row.DataContext as IHasDisplayIndexInfo;
                    // Numbering stops at the first row whose item does not carry display-index
                    // info.
                    if (dta == null)
                    {
                        break;
                    }

                    // A clipped row also ends the numbering.
                    if (row.Clip != null)
                    {
                        break;
                    }

                    var rowStart = row.TransformToVisual(this).Transform(new Point(0, 0));
                    // A row that starts above the top row keeps its old value but still uses up a
                    // number.
                    if (rowStart.Y >= topRowStart.Y)
                    {
                        dta.DisplayIndex = topRowIndex;
                    }
                }

                //reset all stuff that's still set to -2 to -1
                foreach (var rowObj in this.ItemsSource)
                {
                    if (rowObj is IHasDisplayIndexInfo && (rowObj as IHasDisplayIndexInfo).DisplayIndex == -2)
                    {
                        (rowObj as IHasDisplayIndexInfo).DisplayIndex = -1;
                    }
                }
                RequiresClearingDisplayIndices = true;
            }

            }

        }

        /// <summary>
        /// Only height changes matter, and only under chart virtualization. The realized rows are
        /// marked -2 at once and a debounced refresh is scheduled.
        /// </summary>
        void GanttTableBase_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (this.GanttBase.UseChartVirtualization)
            {
                if (e.NewSize.Height != e.PreviousSize.Height)
                {
                    using (new DelayUpdates())
                    {
                        ClearDisplayIndexOfChildren(false);
                        RefreshDisplayIndexOfChildren();
                    }
                }
            }
        }

        #region Event Handlers
        /// <summary>
        /// Scrolling changes which items are on screen, so the realized rows are marked again and a
        /// debounced refresh follows.
        /// </summary>
        void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.GanttBase.UseChartVirtualization)
            {
                using (new DelayUpdates())
                {
                    ClearDisplayIndexOfChildren(false);
                    RefreshDisplayIndexOfChildren();
                }
            }
        }
        #endregion Event Handlers



        public virtual bool EnableDropAsChild
        {
            get;
            set;
        }


        /// <summary>
        /// Defaults to true. A change creates or disposes the drag tracker through
        /// UpdateRowDragDropTracker.
        /// </summary>
        public static readonly DependencyProperty CanUserReorderRowsProperty =
                DependencyProperty.Register("CanUserReorderRows", typeof(bool), typeof(GanttTableBase),
                new PropertyMetadata(true, CanUserReorderRowsChanged));
        public bool CanUserReorderRows
        {
            get { return (bool)GetValue(CanUserReorderRowsProperty); }
            set { SetValue(CanUserReorderRowsProperty, value); }
        }
        static void CanUserReorderRowsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            (sender as GanttTableBase).UpdateRowDragDropTracker();
        }

        #region Attached Properties

        /// <summary>
        /// Set on columns. It is the key in the column cache and the fallback property name when
        /// edits are recorded.
        /// </summary>
        public static readonly DependencyProperty BoundPropertyNameProperty =
            DependencyProperty.RegisterAttached("BoundPropertyName", typeof(string), typeof(GanttTableBase),
            new UIPropertyMetadata(string.Empty));

        public static string GetBoundPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(BoundPropertyNameProperty);
        }

        public static void SetBoundPropertyName(DependencyObject obj, string name)
        {
            obj.SetValue(BoundPropertyNameProperty, name);
        }

        /// <summary>
        /// Set on columns. When present, it takes precedence over BoundPropertyName when an edit is
        /// recorded.
        /// </summary>
        public static readonly DependencyProperty EditingPropertyNameProperty =
    DependencyProperty.RegisterAttached("EditingPropertyName", typeof(string), typeof(GanttTableBase),
    new PropertyMetadata(string.Empty));

        public static string GetEditingPropertyName(DependencyObject obj)
        {
            return (string)obj.GetValue(EditingPropertyNameProperty);
        }

        public static void SetEditingPropertyName(DependencyObject obj, string name)
        {
            obj.SetValue(EditingPropertyNameProperty, name);
        }

        #endregion Attached Properties

        double IGanttTableBase.RowHeaderWidth
        {
            get { return RowHeaderWidth; }
            set { RowHeaderWidth = value; }
        }

        double IGanttTableBase.ColumnHeaderHeight
        {
            get { return ColumnHeaderHeight; }
            set { ColumnHeaderHeight = value; }
        }

        System.Collections.IEnumerable IGanttTableBase.ItemsSource
        {
            get { return this.ItemsSource; }
        }

        /// <summary>
        /// Subscribes before caching the existing columns, so columns added later are also cached.
        /// </summary>
        private void CacheColumnsByBoundPropertyName()
        {
            this.Columns.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Columns_CollectionChanged);

            foreach (DataGridColumn col in this.Columns)
            {
                CacheColumnByBoundPropertyName(col);

            }
        }

        /// <summary>
        /// New columns are cached first and removed columns dropped afterwards. Lookups are by each
        /// column's BoundPropertyName.
        /// </summary>
        private void Columns_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (DataGridColumn col in e.NewItems)
                {
                    CacheColumnByBoundPropertyName(col);
                }
            }

            if (e.OldItems != null)
            {
                foreach (DataGridColumn col in e.OldItems)
                {
                    ClearColumnByBoundPropertyNameCache(col);
                }
            }
        }

        /// <summary>
        /// Keys are lower-cased, so when two columns share a name in different case, the one cached
        /// last wins.
        /// </summary>
        private void CacheColumnByBoundPropertyName(DataGridColumn col)
        {
            string boundProperty = GetBoundPropertyName(col);
            if (!string.IsNullOrEmpty(boundProperty))
            {
                _dtPropNameVsColumn[boundProperty.ToLower()] = col;
            }
        }

        private void ClearColumnByBoundPropertyNameCache(DataGridColumn col)
        {
            string boundProperty = GetBoundPropertyName(col);
            if (!string.IsNullOrEmpty(boundProperty))
            {
                _dtPropNameVsColumn.Remove(boundProperty.ToLower());
            }
        }

        /// <summary>
        /// Lookup ignores case by lower-casing the name. Returns null when no column is cached
        /// under that name.
        /// </summary>
        protected DataGridColumn GetColumnFromPropertyName(string propName)
        {
            if (_dtPropNameVsColumn.Keys.Contains(propName.ToLower()))
            {
                return _dtPropNameVsColumn[propName.ToLower()];
            }

            return null;
        }

        #region Managed Drag n Drop

        /// <summary>
        /// Set once in OnLoaded. Until then, drag-tracker changes are ignored.
        /// </summary>
        internal bool _loaded = false;
        private RowDragDropTracker _dndTracker;
        /// <summary>
        /// Before load this does nothing. When reordering is allowed, it creates one tracker if
        /// none exists; when it is not, it disposes the tracker and drops it.
        /// </summary>
        protected void UpdateRowDragDropTracker()
        {
            if (!_loaded)
            {
                return;
            }

            if (CanUserReorderRows)
            {
                //only start if already is not started.
                if (_dndTracker == null)
                {
                    _dndTracker = new RowDragDropTracker(this);
                }
            }
            else
            {
                if (_dndTracker != null)
                {
                    _dndTracker.Dispose();
                    _dndTracker = null;
                }
            }
        }

        /// <summary>
        /// Empty by default. Derived grids override it to insert the moved rows as children of the
        /// destination.
        /// </summary>
        internal virtual void DoInsertRowsAsChild(int start, int count, int dest)
        {

        }

        /// <summary>
        /// The explicit interface members forward to internal virtual methods so that derived grids
        /// can supply the behaviour.
        /// </summary>
        void IMoveRowsTarget.DoInsertRowsAsChild(int start, int count, int dest)
        {
            DoInsertRowsAsChild(start, count, dest);
        }

        void IMoveRowsTarget.DoMoveRows(int start, int count, int insertBelowIndex)
        {
            DoMoveRows(start, count, insertBelowIndex);
        }

        internal virtual void DoMoveRows(int start, int count, int insertBelowIndex)
        {

        }

        public event EventHandler<SelectedRowsStartDragEventArgs> SelectedRowsStartDrag;
        /// <summary>
        /// Raises SelectedRowsStartDrag with the top selected index and count. Derived grids can
        /// override this.
        /// </summary>
        public virtual void OnBeforeDragStart(int start, int count)
        {
            if (SelectedRowsStartDrag != null)
            {
                SelectedRowsStartDrag(this, new SelectedRowsStartDragEventArgs()
                {
                    TopSelectedIndex = start,
                    Count = count
                });
            }
        }

        public virtual void PostDrag(List<object> previousSelectedItems)
        {

        }
        public event SelectedRowsDropEventHandler SelectedRowsDrop;
        public event SelectedRowsDragEventHandler SelectedRowsDrag;
        /// <summary>
        /// Raises SelectedRowsDrag, and any handler can veto the drop by setting Cancel. With no
        /// handlers, dropping is allowed.
        /// </summary>
        public bool CanDrop(int dropRowIndex, bool dropAsChildren, object dragOverItem)
        {
            SelectedRowsDragEventArgs eArgs = new SelectedRowsDragEventArgs(dropRowIndex, dropAsChildren, dragOverItem);
            if (SelectedRowsDrag != null)
            {
                this.SelectedRowsDrag(this, eArgs);
            }

            return !eArgs.Cancel;
        }

        /// <summary>
        /// Raises SelectedRowsDrop with the move details; the result is false only if a handler set
        /// Cancel.
        /// </summary>
        public bool OnDrop(int topSelIndex, int count, int dest, bool dropAsChildren, object destiantionItem)
        {
            SelectedRowsDropEventArgs eArgs = new SelectedRowsDropEventArgs(topSelIndex, count, dest, dropAsChildren, destiantionItem);
            if (this.SelectedRowsDrop != null)
            {
                this.SelectedRowsDrop(this, eArgs);
            }

            return !eArgs.Cancel;
        }
        public event SelectedRowsDroppedEventHandler SelectedRowsDropped;


        /// <summary>
        /// Notifies listeners of the items that were dropped.
        /// </summary>
        internal void OnDropped(List<object> droppedItems)
        {
            if (SelectedRowsDropped != null)
            {
                SelectedRowsDropped(this, new SelectedRowsDroppedEventArgs(droppedItems));
            }
        }
        #endregion Managed Drag n Drop



        /// <summary>
        /// Caches the top row and the index-ordered visible rows. The cache is cleared on row load
        /// and unload and on a vertical scrollbar value or size change. The grid subscribed its own
        /// Loaded handler first, so OnLoaded has found VerticalScrollBar before this provider hooks
        /// it.
        /// </summary>
        class TopRowProvider
        {
            private GanttTableBase GanttTableBase { get; set; }
            public TopRowProvider(GanttTableBase grid)

            {

                GanttTableBase = grid;

                GanttTableBase.LoadingRow += new EventHandler<DataGridRowEventArgs>(DataGrid_ClearInfoHandler);

                GanttTableBase.UnloadingRow += new EventHandler<DataGridRowEventArgs>(DataGrid_ClearInfoHandler);

                this.GanttTableBase.Loaded += GanttTableBase_Loaded;

            }



            private void GanttTableBase_Loaded(object sender, RoutedEventArgs e)

            {
                if (this.GanttTableBase.VerticalScrollBar != null)
                {
                    this.GanttTableBase.VerticalScrollBar.ValueChanged += DataGrid_ClearInfoHandler;

                    this.GanttTableBase.VerticalScrollBar.SizeChanged += DataGrid_ClearInfoHandler;
                }
            }



            private void DataGrid_ClearInfoHandler(object sender, EventArgs e)

            {

                ClearInfo();

            }



            internal void ClearInfo()

            {

                _topRow = null;

                _orderedRows = null;

            }

            private DataGridRow _topRow;
            private List<DataGridRow> _orderedRows;
            /// <summary>
            /// A cached top row that became hidden or lost its DataContext is dropped, and an empty
            /// cache is rebuilt. The result is null when no realized row straddles the presenter's
            /// top edge.
            /// </summary>
            public DataGridRow TopRow
            {
                get {
                    if (_topRow != null)
                    {
                        if (_topRow.Visibility != Visibility.Visible || _topRow.DataContext == null)
                        {
                            ClearInfo();
                        }
                    }

                    if (_topRow == null)
                    {
                        UpdateInfo();
                    }
                    return this._topRow;
                }
            }

            /// <summary>
            /// Rebuilds only when there is no top row, so while none is found, every read rebuilds
            /// the list.
            /// </summary>
            public List<DataGridRow> OrderedVisibleRows
            {
                get
                {
                    if (_topRow == null)
                    {
                        UpdateInfo();
                    }
                    return this._orderedRows;
                }
            }

            /// <summary>
            /// Gathers the realized rows, sorts them by item index, and drops rows from the front
            /// until one straddles the presenter's top edge; that row becomes the top row. If none
            /// does, the list ends up empty. Then any selected row whose index jumps more than 1
            /// past the previous kept row is removed. Example: indices 3, 4, 5, 6 and a selected
            /// 40: 40 − 6 = 34 &gt; 1, so 40 is removed.
            /// </summary>
            private void UpdateInfo()
            {
                List<DataGridRow> lvitems = new List<DataGridRow>();
                this.GanttTableBase.RowsPresenter.GetChildren<DataGridRow>(ref lvitems, false, true);
                var remainingList = lvitems.OrderBy(r => r.GetIndex()).ToList();
                if( remainingList.Count > 0 )
                {
                    while (remainingList.Count > 0)
                    {
                        var currRow = remainingList[0];
                        var rowStart = currRow.TransformToVisual(GanttTableBase.RowsPresenter).Transform(new Point(0, 0));
                        // The row starts at or above the presenter top and ends below it. Example:
                        // a row at −15 with height 20 qualifies, and so does a row starting
                        // exactly at 0.
                        if (rowStart.Y <= 0 && rowStart.Y + currRow.ActualHeight > 0)
                        {
                            this._topRow = currRow;
                            break;
                        }

                        remainingList.Remove(currRow);

                    }
                    //make sure there aren't any selected but invisible rows
                    var selRowIndex = -1;
                    var i = 0;
                    while (i < remainingList.Count)
                    {
                        var lvitem = remainingList[i];
                        var dta = lvitem.DataContext as IHasDisplayIndexInfo;
                        if (i == 0)
                        {
                            // This value is never used; it is null when the first remaining
                            // row's DataContext does not implement IHasDisplayIndexInfo.
                            var startIndex = dta?.DisplayIndex;
                        }

                        var incrementCount = true;
                        var actualIndex = lvitem.GetIndex();
                        // selRowIndex follows every kept row, not only selected ones, so a gap is
                        // measured from the previous kept row.
                        if (lvitem.IsSelected && selRowIndex != -1 && actualIndex - selRowIndex > 1)
                        {
                            remainingList.Remove(lvitem);
                            incrementCount = false;
                        }
                        else
                        {
                            selRowIndex = actualIndex;
                        }
                        // After a removal the next row has moved into slot i, so i stays where it
                        // is.
                        if (incrementCount)
                        {
                            i++;
                        }
                    }
                }
                this._orderedRows = remainingList;
            }
        }



    }
}
