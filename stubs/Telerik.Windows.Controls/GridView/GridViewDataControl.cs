// Stand-in for Telerik UI for WPF: the data grids RadGridView and RadTreeListView (Telerik.Windows.Controls) and their base
// GridViewDataControl (Telerik.Windows.Controls.GridView), with the members that 015, 019 and 042 use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>
    /// A grid of rows over ItemsSource. The stand-in draws no rows; it keeps the items, columns, selection and
    /// descriptors that the code reads back.
    /// </summary>
    public abstract class GridViewDataControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(GridViewDataControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(GridViewDataControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly DependencyProperty RowStyleProperty =
            DependencyProperty.Register("RowStyle", typeof(Style), typeof(GridViewDataControl), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectionModeProperty =
            DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(GridViewDataControl), new PropertyMetadata(SelectionMode.Single));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(false));

        public static readonly DependencyProperty CanUserInsertRowsProperty =
            DependencyProperty.Register("CanUserInsertRows", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));

        public static readonly DependencyProperty NewRowPositionProperty =
            DependencyProperty.Register("NewRowPosition", typeof(GridViewNewRowPosition), typeof(GridViewDataControl), new PropertyMetadata(GridViewNewRowPosition.None));

        public static readonly DependencyProperty AutoGenerateColumnsProperty =
            DependencyProperty.Register("AutoGenerateColumns", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowGroupPanelProperty =
            DependencyProperty.Register("ShowGroupPanel", typeof(bool), typeof(GridViewDataControl), new PropertyMetadata(true));

        public static readonly DependencyProperty RowIndicatorVisibilityProperty =
            DependencyProperty.Register("RowIndicatorVisibility", typeof(Visibility), typeof(GridViewDataControl), new PropertyMetadata(Visibility.Visible));

        public static readonly RoutedEvent SelectionChangedEvent = Register<SelectionChangeEventHandler>("SelectionChanged");
        public static readonly RoutedEvent DeletingEvent = Register<EventHandler<GridViewDeletingEventArgs>>("Deleting");
        public static readonly RoutedEvent BeginningEditEvent = Register<EventHandler<GridViewBeginningEditRoutedEventArgs>>("BeginningEdit");
        public static readonly RoutedEvent CellEditEndedEvent = Register<EventHandler<GridViewCellEditEndedEventArgs>>("CellEditEnded");
        public static readonly RoutedEvent CellValidatingEvent = Register<EventHandler<GridViewCellValidatingEventArgs>>("CellValidating");
        public static readonly RoutedEvent RowEditEndedEvent = Register<EventHandler<GridViewRowEditEndedEventArgs>>("RowEditEnded");
        public static readonly RoutedEvent AddingNewDataItemEvent = Register<EventHandler<GridViewAddingNewEventArgs>>("AddingNewDataItem");
        public static readonly RoutedEvent DistinctValuesLoadingEvent = Register<EventHandler<GridViewDistinctValuesLoadingEventArgs>>("DistinctValuesLoading");
        public static readonly RoutedEvent FilterOperatorsLoadingEvent = Register<EventHandler<FilterOperatorsLoadingEventArgs>>("FilterOperatorsLoading");
        public static readonly RoutedEvent RowLoadedEvent = Register<EventHandler<RowLoadedEventArgs>>("RowLoaded");

        private bool _syncingSelection;
        private List<object> _lastSelection = new List<object>();

        protected GridViewDataControl()
        {
            Items = new DataItemCollection(this);
            Columns = new GridViewColumnCollection(this);
            SelectedItems = new ObservableCollection<object>();
            SelectedItems.CollectionChanged += OnSelectedItemsChanged;
            FilterDescriptors = new FilterDescriptorCollection();
            SortDescriptors = new ObservableCollection<ColumnSortDescriptor>();
        }

        private static RoutedEvent Register<THandler>(string name)
        {
            return EventManager.RegisterRoutedEvent(name, RoutingStrategy.Bubble, typeof(THandler), typeof(GridViewDataControl));
        }

        #region Properties

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// The items of ItemsSource; changes go to ItemsSource.
        /// </summary>
        public DataItemCollection Items { get; }

        public GridViewColumnCollection Columns { get; }

        public GridViewColumn CurrentColumn { get; set; }

        public object CurrentItem { get; set; }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public ObservableCollection<object> SelectedItems { get; }

        /// <summary>
        /// The style of the rows.
        /// </summary>
        public Style RowStyle
        {
            get { return (Style)GetValue(RowStyleProperty); }
            set { SetValue(RowStyleProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool CanUserInsertRows
        {
            get { return (bool)GetValue(CanUserInsertRowsProperty); }
            set { SetValue(CanUserInsertRowsProperty, value); }
        }

        public GridViewNewRowPosition NewRowPosition
        {
            get { return (GridViewNewRowPosition)GetValue(NewRowPositionProperty); }
            set { SetValue(NewRowPositionProperty, value); }
        }

        public bool AutoGenerateColumns
        {
            get { return (bool)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        public bool ShowGroupPanel
        {
            get { return (bool)GetValue(ShowGroupPanelProperty); }
            set { SetValue(ShowGroupPanelProperty, value); }
        }

        public Visibility RowIndicatorVisibility
        {
            get { return (Visibility)GetValue(RowIndicatorVisibilityProperty); }
            set { SetValue(RowIndicatorVisibilityProperty, value); }
        }

        public FilterDescriptorCollection FilterDescriptors { get; }

        public ObservableCollection<ColumnSortDescriptor> SortDescriptors { get; }

        #endregion

        #region Events

        public event SelectionChangeEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public event EventHandler<GridViewDeletingEventArgs> Deleting
        {
            add { AddHandler(DeletingEvent, value); }
            remove { RemoveHandler(DeletingEvent, value); }
        }

        public event EventHandler<GridViewBeginningEditRoutedEventArgs> BeginningEdit
        {
            add { AddHandler(BeginningEditEvent, value); }
            remove { RemoveHandler(BeginningEditEvent, value); }
        }

        public event EventHandler<GridViewCellEditEndedEventArgs> CellEditEnded
        {
            add { AddHandler(CellEditEndedEvent, value); }
            remove { RemoveHandler(CellEditEndedEvent, value); }
        }

        public event EventHandler<GridViewCellValidatingEventArgs> CellValidating
        {
            add { AddHandler(CellValidatingEvent, value); }
            remove { RemoveHandler(CellValidatingEvent, value); }
        }

        public event EventHandler<GridViewRowEditEndedEventArgs> RowEditEnded
        {
            add { AddHandler(RowEditEndedEvent, value); }
            remove { RemoveHandler(RowEditEndedEvent, value); }
        }

        public event EventHandler<GridViewAddingNewEventArgs> AddingNewDataItem
        {
            add { AddHandler(AddingNewDataItemEvent, value); }
            remove { RemoveHandler(AddingNewDataItemEvent, value); }
        }

        public event EventHandler<GridViewDistinctValuesLoadingEventArgs> DistinctValuesLoading
        {
            add { AddHandler(DistinctValuesLoadingEvent, value); }
            remove { RemoveHandler(DistinctValuesLoadingEvent, value); }
        }

        public event EventHandler<FilterOperatorsLoadingEventArgs> FilterOperatorsLoading
        {
            add { AddHandler(FilterOperatorsLoadingEvent, value); }
            remove { RemoveHandler(FilterOperatorsLoadingEvent, value); }
        }

        public event EventHandler<RowLoadedEventArgs> RowLoaded
        {
            add { AddHandler(RowLoadedEvent, value); }
            remove { RemoveHandler(RowLoadedEvent, value); }
        }

        #endregion

        #region Editing

        /// <summary>
        /// The stand-in has no cells to edit, so no edit starts.
        /// </summary>
        public bool BeginEdit()
        {
            return false;
        }

        /// <summary>
        /// With no edit pending, this and CancelEdit only report success. Telerik's commit or
        /// cancel the current cell and row edit and raise the matching edit events.
        /// </summary>
        public bool CommitEdit()
        {
            return true;
        }

        public bool CancelEdit()
        {
            return true;
        }

        #endregion

        #region Selection

        public void SelectAll()
        {
            // Each Add raises its own SelectionChanged through OnSelectedItemsChanged, so
            // selecting five new items gives five events here, while Telerik's SelectAll raises
            // one event for the whole change.
            foreach (var item in Items.Cast<object>().Where(item => !SelectedItems.Contains(item)).ToList())
            {
                SelectedItems.Add(item);
            }
        }

        public void UnselectAll()
        {
            SelectedItems.Clear();
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (GridViewDataControl)d;
            if (grid._syncingSelection)
            {
                return;
            }
            grid.SelectedItems.Clear();
            if (e.NewValue != null)
            {
                grid.SelectedItems.Add(e.NewValue);
            }
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var selection = SelectedItems.ToList();
            var added = selection.Where(item => !_lastSelection.Contains(item)).ToList();
            var removed = _lastSelection.Where(item => !selection.Contains(item)).ToList();
            _lastSelection = selection;

            _syncingSelection = true;
            try
            {
                SelectedItem = selection.FirstOrDefault();
            }
            finally
            {
                _syncingSelection = false;
            }

            if (added.Count > 0 || removed.Count > 0)
            {
                RaiseEvent(new SelectionChangeEventArgs(SelectionChangedEvent, this, removed, added));
            }
        }

        #endregion

        /// <summary>
        /// The row shown for the item, or null while it has none.
        /// </summary>
        public GridViewRow GetRowForItem(object item)
        {
            return this.ChildrenOfType<GridViewRow>().FirstOrDefault(row => Equals(row.Item, item));
        }

        /// <summary>
        /// The distinct values of the column's bound member over the items.
        /// </summary>
        public IEnumerable GetDistinctValues(GridViewColumn column, bool filter)
        {
            // The filter argument is ignored: values always come from every item, so other
            // columns' filters never narrow them, unlike Telerik, where passing true applies those
            // filters first.
            var path = (column as GridViewDataColumn)?.DataMemberBinding?.Path?.Path;
            if (string.IsNullOrEmpty(path))
            {
                return Enumerable.Empty<object>();
            }
            return Items.Cast<object>().Select(item => GetMemberValue(item, path)).Distinct().ToList();
        }

        /// <summary>
        /// The stand-in draws no rows, so every item is in view already.
        /// </summary>
        public void ScrollIntoView(object item)
        {
        }

        /// <summary>
        /// The stand-in shows no groups, so all of them are expanded already.
        /// </summary>
        public void ExpandAllGroups()
        {
        }

        private static object GetMemberValue(object item, string path)
        {
            var value = item;
            foreach (var name in path.Split('.'))
            {
                if (value == null)
                {
                    return null;
                }
                value = value.GetType().GetProperty(name)?.GetValue(value);
            }
            return value;
        }
    }

    /// <summary>
    /// The items of a grid's ItemsSource; adding and removing change ItemsSource when it is a list.
    /// </summary>
    public class DataItemCollection : IList
    {
        private readonly GridViewDataControl _owner;

        internal DataItemCollection(GridViewDataControl owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Items come straight from ItemsSource in its own order. FilterDescriptors and
        /// SortDescriptors neither hide nor reorder them, unlike Telerik, whose Items follow the
        /// grid's filtering and sorting.
        /// </summary>
        private IEnumerable Source => _owner.ItemsSource ?? Enumerable.Empty<object>();

        private IList SourceList => _owner.ItemsSource as IList ?? throw new InvalidOperationException("ItemsSource is not a list.");

        public int Count => Source.Cast<object>().Count();

        public object this[int index]
        {
            get { return Source.Cast<object>().ElementAt(index); }
            set { SourceList[index] = value; }
        }

        public bool IsReadOnly => !(_owner.ItemsSource is IList list) || list.IsReadOnly;

        public bool IsFixedSize => !(_owner.ItemsSource is IList list) || list.IsFixedSize;

        public object SyncRoot => this;

        public bool IsSynchronized => false;

        /// <summary>
        /// Adds the item to ItemsSource and returns it.
        /// </summary>
        public object AddNewItem(object item)
        {
            SourceList.Add(item);
            return item;
        }

        public int Add(object value)
        {
            return SourceList.Add(value);
        }

        public void Clear()
        {
            SourceList.Clear();
        }

        public bool Contains(object value)
        {
            return Source.Cast<object>().Contains(value);
        }

        public int IndexOf(object value)
        {
            var index = 0;
            foreach (var item in Source)
            {
                if (Equals(item, value))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        public void Insert(int index, object value)
        {
            SourceList.Insert(index, value);
        }

        public void Remove(object value)
        {
            SourceList.Remove(value);
        }

        public void RemoveAt(int index)
        {
            SourceList.RemoveAt(index);
        }

        public void CopyTo(Array array, int index)
        {
            foreach (var item in Source)
            {
                array.SetValue(item, index++);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Source.GetEnumerator();
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadGridView : GridViewDataControl
    {
    }

    /// <summary>
    /// A grid whose rows have child rows, found through ChildTableDefinitions.
    /// </summary>
    public class RadTreeListView : GridViewDataControl
    {
        public RadTreeListView()
        {
            ChildTableDefinitions = new ObservableCollection<TreeListViewTableDefinition>();
        }

        public ObservableCollection<TreeListViewTableDefinition> ChildTableDefinitions { get; }

        /// <summary>
        /// The stand-in shows no hierarchy, so there is nothing to expand.
        /// </summary>
        public void ExpandAllHierarchyItems()
        {
        }
    }
}
