/*
 * A TreeView that records each realized item container in two flat lists kept index-aligned:
 * FlatTreeViewItemsList holds the containers and FlatItemsSource holds a FlexyNodeData for each
 * one. Containers are added in tree order as WPF prepares them and are removed recursively,
 * together with their realized descendants, when cleared. Items come in through ItemsSourceTemp.
 * Once the template is applied, the source either goes straight to ItemsSource or, when the gantt
 * has a custom list template and no hierarchical template or selector is set, is connected to
 * FlatItemsSource. On load, the tree finds its vertical scrollbar and hands it to the gantt.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.FlexyGantt {
  public class FlexyTree : TreeView {
    
    public FlexyTree() {
      DefaultStyleKey = typeof(FlexyTree);
      _flatTreeViewItemsList = new FlexyTreeViewItemsList(this);
      FlatItemsSource = new FlatItemsSourceList(this);
      this.Loaded += new RoutedEventHandler(FlexyTree_Loaded);
      AutoExpandNodes = true;
    }

    private FlexyGantt _fg;
    /// <summary>
    /// The ancestor lookup is cached once it succeeds. While it returns null, later calls repeat
    /// the search.
    /// </summary>
    internal FlexyGantt FlexyGantt {
      get {
        if (_fg == null) {
          _fg = this.FindAncestor<FlexyGantt>();
        }
        return _fg;
      }
    }

    private bool _templateApplied;
    /// <summary>
    /// ItemsSourceTemp may be set before the template exists, and OnItemsSourceTempChanged ignores
    /// it until then. Calling it again here applies the value.
    /// </summary>
    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      
      _templateApplied = true;
      OnItemsSourceTempChanged();
    }
    public ScrollBar VerticalScrollBar {
      get;
      private set;
    }
    /// <summary>
    /// Looks for the scrollbar among the children of the Grid that hosts the
    /// ScrollContentPresenter, so the template must place that presenter directly inside a Grid.
    /// The first vertical ScrollBar found is used.
    /// </summary>
    private void FlexyTree_Loaded(object sender, RoutedEventArgs e) {
      if (this.FlexyGantt != null) {
        ScrollBar vsb = null;
        ScrollContentPresenter c = this.GetChild<ScrollContentPresenter>(false);
        if (c != null) {
          foreach (UIElement child in (c.Parent as Grid).Children) {
            if (child is ScrollBar && (child as ScrollBar).Orientation == Orientation.Vertical) {
              vsb = child as ScrollBar;
              break;
            }
          }
        }
        
        if (vsb != null) {
          VerticalScrollBar = vsb;
          this.FlexyGantt.SetupScrollBarBindings(VerticalScrollBar);
        }
      }
    }
    #region FlatTreeViewItemsList
    private FlexyTreeViewItemsList _flatTreeViewItemsList;
    internal FlexyTreeViewItemsList FlatTreeViewItemsList {
      get { return _flatTreeViewItemsList; }
    }
    #endregion

    #region ItemsSourceTemp

    public static readonly DependencyProperty ItemsSourceTempProperty =
      DependencyProperty.Register("ItemsSourceTemp", typeof(IEnumerable), typeof(FlexyTree), new PropertyMetadata(null, ItemsSourceTempChanged));

    public IEnumerable ItemsSourceTemp {
      get { return (IEnumerable)GetValue(ItemsSourceTempProperty); }
      set { SetValue(ItemsSourceTempProperty, value); }
    }

    private static void ItemsSourceTempChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) {
      (source as FlexyTree).OnItemsSourceTempChanged();
    }

    private FlatListDataConnection _flatlistConnection;
    /// <summary>
    /// A hierarchical template, a template selector or the lack of a custom list template uses the
    /// normal TreeView path. Otherwise the old connection is disposed, and a new
    /// FlatListDataConnection feeds ItemsSourceTemp into FlatItemsSource. The third test needs a
    /// FlexyGantt ancestor whenever the first two tests are false.
    /// </summary>
    private void OnItemsSourceTempChanged() {

      if (!_templateApplied) {
        return;
      }

      if ((this.ItemTemplate != null && this.ItemTemplate is HierarchicalDataTemplate) || this.ItemTemplateSelector != null 
        || this.FlexyGantt.CustomSourceListViewTemplate == null) {
        if (_flatlistConnection != null) {
          _flatlistConnection.Dispose();
          _flatlistConnection = null;
        }
        this.ItemsSource = ItemsSourceTemp;

      } else {
        if (_flatlistConnection != null) {
          _flatlistConnection.Dispose();
        }
        _flatlistConnection = new FlatListDataConnection(ItemsSourceTemp, this.FlatItemsSource);

      }


    }
    #endregion

    #region TitleContent

    public static readonly DependencyProperty TitleContentProperty =
      DependencyProperty.Register("TitleContent", typeof(object), typeof(FlexyTree), new PropertyMetadata("Title"));

    public object TitleContent {
      get { return GetValue(TitleContentProperty); }
      set { SetValue(TitleContentProperty, value); }
    }
    #endregion

    #region HeaderHeight

    public static readonly DependencyProperty HeaderHeightProperty =
      DependencyProperty.Register("HeaderHeight", typeof(double), typeof(FlexyTree), new PropertyMetadata(0d, HeaderHeightChanged));

    public double HeaderHeight {
      get { return (double)GetValue(HeaderHeightProperty); }
      set { SetValue(HeaderHeightProperty, value); }
    }

    private static void HeaderHeightChanged(DependencyObject source, DependencyPropertyChangedEventArgs args) {

    }
    #endregion

    #region FlatItemsSourceProperty
    public static readonly DependencyProperty FlatItemsSourceProperty =
      DependencyProperty.Register("FlatItemsSource", typeof(FlatItemsSourceList), typeof(FlexyTree), new PropertyMetadata(null));

    public FlatItemsSourceList FlatItemsSource {
      get { return (FlatItemsSourceList)GetValue(FlatItemsSourceProperty); }
      set { SetValue(FlatItemsSourceProperty, value); }
    }
    #endregion

    #region RowHeight
    public static readonly DependencyProperty RowHeightProperty =
      DependencyProperty.Register("RowHeight", typeof(double), typeof(FlexyTree), new PropertyMetadata(0d));

    public double RowHeight {
      get { return (double)GetValue(RowHeightProperty); }
      set { SetValue(RowHeightProperty, value); }
    }

    #endregion

    protected override DependencyObject GetContainerForItemOverride() {
      return new FlexyTreeViewItem(this, null, 0);
    }

    /// <summary>
    /// Keeps both flat lists in tree order. The first top-level container goes at index 0. Any
    /// other container goes just before its next realized sibling's flat index, or at the end when
    /// it has none. Example: with [A, C] in the list, B at generator index 1 finds C at flat index
    /// 1 and is inserted there, giving [A, B, C].
    /// </summary>
    protected override void PrepareContainerForItemOverride(DependencyObject element, object item) {
      var tvi = element as FlexyTreeViewItem;
      if (this.ItemContainerGenerator.IndexFromContainer(element) == 0) {
        FlatTreeViewItemsList.Insert(0, tvi);
        FlatItemsSource.Insert(0, new FlexyNodeData(tvi));
      } else {
        FlexyTreeViewItem next = this.GetNextItem(tvi);
        if (next != null) {
          int index = FlatTreeViewItemsList.IndexOf(next);
          FlatTreeViewItemsList.Insert(index, tvi);
          FlatItemsSource.Insert(index, new FlexyNodeData(tvi));
        } else {
          FlatTreeViewItemsList.Add(tvi);
          FlatItemsSource.Add(new FlexyNodeData(tvi));
        }
      }
      base.PrepareContainerForItemOverride(element, item);
      OnLoadingTreeViewItem(tvi);
    }

    #region LoadingTreeViewItem
    protected internal void OnLoadingTreeViewItem(FlexyTreeViewItem item) {
      if (LoadingTreeViewItem != null) {
        LoadingTreeViewItem(this, new FlexyTreeViewItemEventArgs(item));
      }
    }
    public event EventHandler<FlexyTreeViewItemEventArgs> LoadingTreeViewItem;
    #endregion

    protected override void ClearContainerForItemOverride(DependencyObject element, object item) {
      var tvi = element as FlexyTreeViewItem;

      ClearHierarchyFromList(tvi, true);
      base.ClearContainerForItemOverride(element, item);
    }

    /// <summary>
    /// Removes the realized descendants depth-first; children with no generated container are
    /// skipped. With includeTop false, the given node itself stays in both lists.
    /// </summary>
    internal void ClearHierarchyFromList(FlexyTreeViewItem tvi, bool includeTop) {
      if (includeTop) {
        FlatTreeViewItemsList.Remove(tvi);
        FlatItemsSource.RemoveSource(tvi.DataContext);
      }
      for (int i = 0; i < tvi.Items.Count; i++) {
        FlexyTreeViewItem item = tvi.ItemContainerGenerator.ContainerFromIndex(i) as FlexyTreeViewItem;
        if (item != null) {
          ClearHierarchyFromList(item, true);
        }
      }
    }

    /// <summary>
    /// Looks only at this tree's own generator, so it returns top-level siblings. It returns null
    /// when the next container has not been generated.
    /// </summary>
    public FlexyTreeViewItem GetNextItem(FlexyTreeViewItem child) {
      int index = this.ItemContainerGenerator.IndexFromContainer(child);
      return this.ItemContainerGenerator.ContainerFromIndex(index + 1) as FlexyTreeViewItem;
    }

    #region Lines
    internal void NotifyChildrenOfExpansionStateChange(FlexyTreeViewItem tvi) {
      OnNodeExpansionStateChanged(new NodeExpansionStateChangedEventArgs(tvi));

    }
    protected internal virtual void OnNodeExpansionStateChanged(NodeExpansionStateChangedEventArgs args) {
      if (NodeExpansionStateChanged != null) {
        NodeExpansionStateChanged(this, args);
      }
    }
    public event NodeExpansionStateChangedEventHandler NodeExpansionStateChanged;
    #endregion

    #region ExpandAll, CollapseAll

    /// <summary>
    /// Only realized containers are in the flat list. Count is read again on every pass, so any
    /// containers added to the list during the loop are also visited.
    /// </summary>
    public void CollapseAll() {
      for (int i = 0; i < FlatTreeViewItemsList.Count; i++) {
        FlatTreeViewItemsList[i].IsExpanded = false;
      }
    }

    public bool AutoExpandNodes {
      get; set;
    }

    public void ExpandRealizedNodes() {
      for (int i = 0; i < FlatTreeViewItemsList.Count; i++) {
        FlatTreeViewItemsList[i].IsExpanded = true;
      }
    }
    #endregion


  }


  /// <summary>
  /// Cancel is the flag that FlexyTable.OnBeforeExpand returns. Because the constructor is
  /// internal, only this library creates these arguments.
  /// </summary>
  public class BeforeExpandEventArgs : System.ComponentModel.CancelEventArgs {
    public FlexyNodeData FlexyNodeData {
      get; private set;
    }
    internal BeforeExpandEventArgs(FlexyNodeData fnd) {
      this.FlexyNodeData = fnd;
    }
  }

}
