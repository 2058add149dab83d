/*
 * Reorders a flat tree-backed data grid so that a chosen number of leading rows stays on screen
 * while the grid scrolls. The table binds its items, read-only state, row reordering, header
 * height and row height to the inherited DataContext. It hands row-expansion requests to a
 * cancellable BeforeExpand callback and mirrors row backgrounds onto the matching tree items. The
 * nested FrozenRowsInfo does the freezing by physically moving the first rows of the gantt's
 * FlatTreeItemsSource to the current top-row index. It rebuilds that layout whenever the scrollbar
 * moves, the frozen count changes or the list changes from outside.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.FlexyGantt {
  public class FlexyTable : GanttTableBase {

    /// <summary>
    /// The bindings carry no explicit source, so each one resolves against whatever DataContext the
    /// table inherits.
    /// </summary>
    public FlexyTable() {

      this.CanUserSortColumns = false;
      Binding myBinding = new Binding("FlatTreeItemsSource");
      this.SetBinding(ItemsControl.ItemsSourceProperty, myBinding);

      myBinding = new Binding("IsReadOnly");
      this.SetBinding(IsReadOnlyProperty, myBinding);

      myBinding = new Binding("CanUserReorderRows");
      this.SetBinding(GanttTableBase.CanUserReorderRowsProperty, myBinding);

      myBinding = new Binding("ComputedGridHeaderHeight");
      this.SetBinding(ColumnHeaderHeightProperty, myBinding);

      myBinding = new Binding("RowHeight");
      this.SetBinding(DataGrid.RowHeightProperty, myBinding);

      // Created last, because FrozenRowsInfo only keeps the table reference here and reads the
      // gantt's flat list later, when FrozenRowCount is set.
      _frozenRowsInfo = new FrozenRowsInfo(this);
    }

    #region RowHeightInternal

    public static readonly DependencyProperty RowHeightInternalProperty =
      DependencyProperty.Register("RowHeightInternal", typeof(double), typeof(FlexyTable), new PropertyMetadata(0d));

    private double RowHeightInternal {
      get { return (double)GetValue(RowHeightInternalProperty); }
      set { SetValue(RowHeightInternalProperty, value); }
    }

    #endregion

    #region FlexyGantt
    protected internal FlexyGantt FlexyGantt {
      get { return GanttBase as FlexyGantt; }
    }
    #endregion

    #region OnApplyTemplate

    /// <summary>
    /// After the template is in place, the nearest FlexyGantt ancestor is told about this table;
    /// with no such ancestor nothing is notified.
    /// </summary>
    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      
      var fg = this.FindAncestor<FlexyGantt>();
      if (fg != null) {
        fg.NotifyFlexyTableTemplateApplied(this);
      }
    }

    #endregion

    /// <summary>
    /// Holds the freeze state for one table. It works by moving FlexyNodeData items inside the
    /// shared flat list, not by keeping separate rows, so every change it makes raises the list's
    /// own change events, and _isUpdatingItemsInternally has to mask those.
    /// </summary>
    public class FrozenRowsInfo : DispatcherObject {
      public FrozenRowsInfo(FlexyTable flexyTable) {
        FlexyTable = flexyTable;
      }
      public bool IsRowsFrozen {
        get; private set;
      }
      private FlexyTable FlexyTable {
        get; set;
      }

      /// <summary>
      /// Starts at -1, so the first assignment of any other value always gets past the equality
      /// check.
      /// </summary>
      private int _frozenRowCount = -1;
      public int FrozenRowCount {
        get {
          return _frozenRowCount;
        }
        // The first effective assignment runs Initialize, which also attaches the list and
        // scrollbar handlers. Later assignments made while rows are frozen only rebuild the
        // layout.
        set {
          if (this._frozenRowCount == value) {
            return;
          }
          _frozenRowCount = value;
          if (IsRowsFrozen) {
            UpdateFrozenRows();
            return;
          }
          Initialize();
        }
      }

      private int TopRowIndex {
        get; set;
      }

      private FlatItemsSourceList FlatTreeItemsSource {
        get { return this.FlexyTable.FlexyGantt.FlatTreeItemsSource; }
      }

      private List<FlexyNodeData> FrozenFlexyNodeDatas {
        get; set;
      }

      private void Initialize() {
        IsRowsFrozen = true;
        CreateFrozenRows();
        FlatTreeItemsSource.BeforeCollectionChange += new EventHandler<BeforeCollectionChangeEventArgs>(FlatTreeItemsSource_BeforeCollectionChange);
        FlatTreeItemsSource.CollectionChanged += new NotifyCollectionChangedEventHandler(FlatTreeItemsSource_CollectionChanged);
        // Deferred to the dispatcher because the table's VerticalScrollBar may not exist yet. If
        // it is still null when the callback runs, no scroll handler is attached.
        Dispatcher.BeginInvoke(new Action(delegate {
          if (FlexyTable.VerticalScrollBar != null) {
            FlexyTable.VerticalScrollBar.ValueChanged += new RoutedPropertyChangedEventHandler<double>(VerticalScrollBar_ValueChanged);
          }
        }));
      }

      /// <summary>
      /// Only removals by index undo the freeze, and they do it before the list changes, so the
      /// frozen items go back to the top while the indices the caller relies on still describe the
      /// old order.
      /// </summary>
      private void FlatTreeItemsSource_BeforeCollectionChange(object sender, BeforeCollectionChangeEventArgs e) {
        if (_isUpdatingItemsInternally) {
          return;
        }
        if (!e.IsItemRemovedByIndex) {
          return;
        }
        RemoveFrozenRows();
      }

      /// <summary>
      /// Moves min(FrozenRowCount, list count) items from the head of the list so that they sit at
      /// TopRowIndex. Example: with 10 items, TopRowIndex 5 and FrozenRowCount 3, destIndex is 7.
      /// Items a, b and c each go from index 0 to index 7 in turn, which leaves them at indices 5,
      /// 6 and 7.
      /// </summary>
      private void CreateFrozenRows() {
        _isUpdatingItemsInternally = true;
        FrozenFlexyNodeDatas = new List<FlexyNodeData>();
        for (int i = 0; i < FrozenRowCount; i++) {
          if (i >= FlatTreeItemsSource.Count) {
            break;
          }
          int destIndex = TopRowIndex;
          if (TopRowIndex > 0) {
            destIndex = TopRowIndex + FrozenRowCount - 1;
          }
          FreezeRow(destIndex);                
        }
        _isUpdatingItemsInternally = false;
        IsRowsFrozen = true;
        _isFrozenRowsUpdated = true;
      }

      /// <summary>
      /// The insert index is counted after the removal, which is why the caller adds FrozenRowCount
      /// - 1 to the top index. An index past the end falls back to Add.
      /// </summary>
      private void FreezeRow(int destIndex) {    
        var fnd = FlatTreeItemsSource[0] as FlexyNodeData;
        FlatTreeItemsSource.Remove(fnd);
        if (destIndex >= FlatTreeItemsSource.Count) {
          FlatTreeItemsSource.Add(fnd);
        } else {
          FlatTreeItemsSource.Insert(destIndex, fnd);
        }
        if (!FrozenFlexyNodeDatas.Contains(fnd)) {
          FrozenFlexyNodeDatas.Add(fnd);
        }
      }

      private void UpdateFrozenRows() {
        _isUpdatingItemsInternally = true;
        RemoveFrozenRows();
        CreateFrozenRows();
        _isUpdatingItemsInternally = false;
      }

      /// <summary>
      /// Walks the frozen items from last to first. Because i - Count is always negative, destIdx
      /// is always 0, so each item goes back to index 0 and the original order is restored. Items
      /// already dropped from the list are skipped.
      /// </summary>
      private void RemoveFrozenRows() {
        if (!IsRowsFrozen) {
          return;
        }
        _isUpdatingItemsInternally = true;
        for (int i = FrozenFlexyNodeDatas.Count - 1; i >= 0; i--) {
          FlexyNodeData fnd = FrozenFlexyNodeDatas[i];
          if (FlatTreeItemsSource.Contains(fnd)) {
            int destIdx = i - FrozenFlexyNodeDatas.Count;
            if (destIdx < 0) {
              destIdx = 0;
            }
            FlatTreeItemsSource.Remove(fnd);
            FlatTreeItemsSource.Insert(destIdx, fnd);
          }          
        }
        FrozenFlexyNodeDatas = new List<FlexyNodeData>();
        IsRowsFrozen = false;
        _isUpdatingItemsInternally = false;
      }

      private bool _isFrozenRowsUpdated {
        get; set;
      }
      private bool _isUpdatingItemsInternally {
        get;
        set;
      }

      /// <summary>
      /// Outside changes are not handled at once. The rebuild is queued at Background priority, and
      /// _isFrozenRowsUpdated makes any further queued callbacks skip, because CreateFrozenRows
      /// sets it to true after the first rebuild.
      /// </summary>
      private void FlatTreeItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
        if (_isUpdatingItemsInternally) {
          return;
        }
        _isFrozenRowsUpdated = false;
        Dispatcher.BeginInvoke(new Action(delegate {
          if (!_isFrozenRowsUpdated) {
            UpdateFrozenRows();
          }
        }), DispatcherPriority.Background);
      }

      /// <summary>
      /// The scroll value is cast to int, so a value of 4.7 gives a top row of 4. The first frozen
      /// item is then scrolled into view so that the rebuilt layout is visible.
      /// </summary>
      private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
        if (_isUpdatingItemsInternally) {
          return;
        }
        _isUpdatingItemsInternally = true;
        TopRowIndex = (int)e.NewValue;
        UpdateFrozenRows();

        if (FrozenFlexyNodeDatas.Count > 0) {
          FlexyTable.ScrollIntoView(FrozenFlexyNodeDatas[0]);
        }

        _isUpdatingItemsInternally = false;
      }

    }

    private FrozenRowsInfo _frozenRowsInfo;
    public int FrozenRowCount {
      get {
        return _frozenRowsInfo.FrozenRowCount;
      }
      set {
        _frozenRowsInfo.FrozenRowCount = value;
      }
    }

    protected override bool IsChangeTrackingEnabled() {
      return false;
    }

    /// <summary>
    /// The body is empty, so any action passed here is dropped instead of being recorded.
    /// </summary>
    protected override void AddActionToManager(Undo.IAction action) {
    }

    /// <summary>
    /// curState is not used. The result is the Cancel flag set by a BeforeExpand handler, and it is
    /// false when no handler is assigned. If the row's DataContext is not a FlexyNodeData, the
    /// handler receives null.
    /// </summary>
    internal override bool ProcessExpanderCueClick(bool curState, DataGridRow row) {
      FlexyNodeData fnd = row.DataContext as FlexyNodeData;
      return OnBeforeExpand(fnd);
    }

    protected virtual bool OnBeforeExpand(FlexyNodeData fnd) {
      if (BeforeExpand != null) {
        BeforeExpandEventArgs args = new BeforeExpandEventArgs(fnd);
        BeforeExpand(this, args);
        return args.Cancel;
      }
      return false;
    }

    public BeforeExpandEventHandler BeforeExpand;

    /// <summary>
    /// Both row-move operations have empty bodies, so reorder and insert-as-child requests do
    /// nothing in this table.
    /// </summary>
    internal override void DoMoveRows(int start, int count, int insertBelowIndex) {
    }
    internal override void DoInsertRowsAsChild(int start, int count, int dest) {
    }

    protected override void OnLoaded() {
      base.OnLoaded();
      FlexyGantt fg = this.FindAncestor<FlexyGantt>();
      if (fg != null) {
        fg.NotifyFlexyTableLoad(this);
      }

    }

    /// <summary>
    /// Rows are bold when their item's IsParentType is true. When the gantt supplies a
    /// RowHeightBinding, the table-wide RowHeight binding from the constructor is cleared and each
    /// row binds its own Height to a copy of it.
    /// </summary>
    protected override void OnLoadingRow(DataGridRowEventArgs e) {
      DataGridRow row = e.Row;
      Binding b1 = new Binding("IsParentType");
      b1.Converter = new BoolToBoldConverter();
      row.SetBinding(Control.FontWeightProperty, b1);

      if (FlexyGantt.RowHeightBinding != null) {
        this.ClearValue(DataGrid.RowHeightProperty);
        BindingBase bb = BindingUtils.CreateBindingCopy(FlexyGantt.RowHeightBinding, false);
        row.SetBinding(FrameworkElement.HeightProperty, bb);
      }
      if (GanttBase.SyncRowBackgrounds) {
        DataGridCell cell = row.GetChild<DataGridCell>(false);
        // A row that has no cell yet cannot take the background bindings, so they are set up in
        // its Loaded event instead.
        if (cell == null) {
          row.Loaded += row_Loaded;
        } else {
          SetupBackgroundBindings(row);
        }
      }

      base.OnLoadingRow(e);
    }

    /// <summary>
    /// Reverses what OnLoadingRow and SetupBackgroundBindings set, so a row container that is
    /// reused does not carry over values from its previous item. Detaching the Loaded handler is
    /// harmless when it was never attached.
    /// </summary>
    protected override void OnUnloadingRow(DataGridRowEventArgs e) {
      DataGridRow row = e.Row;
      var src = row.DataContext as FlexyNodeData;
      if (src != null) {
        src.TreeViewItem.ClearValue(FlexyTreeViewItem.BackgroundProperty);
        src.TreeViewItem.ClearValue(FlexyTreeViewItem.SelectionFillProperty);
        src.TreeViewItem.ClearValue(FlexyTreeViewItem.SelectionFillOpacityProperty);
      }
      row.ClearValue(FrameworkElement.HeightProperty);
      row.ClearValue(FontWeightProperty);
      row.Loaded -= row_Loaded;
      base.OnUnloadingRow(e);
    }

    private void row_Loaded(object sender, RoutedEventArgs e) {
      var row = sender as DataGridRow;
      SetupBackgroundBindings(row);
    }
    /// <summary>
    /// Requires the row's DataContext to be a FlexyNodeData, because its TreeViewItem is
    /// dereferenced directly.
    /// </summary>
    private void SetupBackgroundBindings(DataGridRow row) {
      SetupBackgroundBindingsCommon(row, (row.DataContext as FlexyNodeData).TreeViewItem, FlexyTreeViewItem.BackgroundProperty, 
        FlexyTreeViewItem.SelectionFillProperty, FlexyTreeViewItem.SelectionFillOpacityProperty);
    }
  }
}
