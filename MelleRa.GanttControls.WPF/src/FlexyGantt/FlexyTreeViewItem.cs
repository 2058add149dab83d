/*
 * A TreeViewItem that keeps its FlexyTree's two flat lists, the list of containers and the list of
 * FlexyNodeData, in step with which child containers exist. Both lists are changed at the same
 * index, so a position in one matches the same position in the other. A prepared child of an
 * expanded item goes in at once. Children of an item expanded after initialization go in on the
 * next layout pass through PrepareChildren. A cleared container has its hierarchy removed by the
 * tree. Applying the template binds the header height to the tree's RowHeight and may auto-expand
 * the item. Expanding and collapsing notify the tree.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Media;
namespace MelleRa.Windows.Controls.FlexyGantt
{

    public class FlexyTreeViewItem : TreeViewItem
    {
        FlexyTree _parent;
        FlexyTreeViewItem _parentItem;

        /// <summary>
        /// The parent and the owning tree may both be null, as for detached items. Children made by
        /// GetContainerForItemOverride get Level + 1.
        /// </summary>
        public FlexyTreeViewItem(FlexyTree parent, FlexyTreeViewItem parentItem, int level)
        {
            this.Level = level;
            this._parent = parent;
            this._parentItem = parentItem;
            this.IsInit = false;

            // The DataContext may not be set yet here, so OnApplyTemplate sets up this binding
            // again.
            if (parent != null && parent.FlexyGantt.RowRenderingScheduleBinding != null)
                this.SetupBinding(parent.FlexyGantt.RowRenderingScheduleBinding, ResourceScheduleProperty, null);
        }

        /// <summary>
        /// Builds a new Binding per item from the shared one, so the parameter can be this item's
        /// own data without changing the shared binding. With no explicit source, the binding
        /// resolves against this item's DataContext.
        /// </summary>
        private void SetupBinding(Binding binding, DependencyProperty prop, object dataContext)
        {
            Binding b = new Binding();
            b.Path = binding.Path;
            b.Converter = binding.Converter;
            b.ConverterParameter = binding.ConverterParameter;
            b.Mode = binding.Mode;

            if (dataContext != null)
                b.Source = dataContext;

            // Takes the DataContext as it is at the moment of the call, not as a live value. A
            // parameter the caller set is kept.
            if (b.Converter != null && b.ConverterParameter == null)
                b.ConverterParameter = this.DataContext;
            this.SetBinding(prop, b);
        }

        internal FlexyTree FlexyTree { get { return this._parent; } }

        private Grid TopGrid { get; set; }

        FrameworkElement HeaderElement { get; set; }

        public FlexyTreeViewItem ParentItem { get { return this._parentItem; } }

        public override void OnApplyTemplate()
        {
            // If the grid exists, the current HeaderHeight is applied now, because the change
            // callback may have fired before there was a grid to size.
            this.TopGrid = this.GetChild<Grid>(true);
            if (TopGrid != null)
                this.OnHeaderHeightChanged();

            // DataContext is set by now, so the converter parameter gets this item's data.
            if (_parent != null && _parent.FlexyGantt.RowRenderingScheduleBinding != null)
                this.SetupBinding(_parent.FlexyGantt.RowRenderingScheduleBinding, ResourceScheduleProperty, null);

            // Header sizing is wired only for the built-in template, which is used when no custom
            // source list view template is set.
            if(this.FlexyTree != null && this.FlexyTree.FlexyGantt.CustomSourceListViewTemplate == null)
            {
                this.HeaderElement = this.GetTemplateChild("Header") as FrameworkElement;

                //If there is a Selection object keep the header rectangle's Height in sync with its ActualHeight
                if (HeaderElement != null)
                {
                    Rectangle r = this.GetTemplateChild("Selection") as Rectangle;
                    if (r != null)
                        r.SizeChanged += new SizeChangedEventHandler(selection_SizeChanged);
                }

                // The header height follows the tree's RowHeight less this item's vertical margin.
                // For example, RowHeight 24 with top and bottom margins of 2 gives 20.
                Binding b = new Binding("RowHeight");
                b.Source = this._parent;
                b.Converter = new RowHeightToItemHeightConverter();
                b.ConverterParameter = this;

                this.SetBinding(HeaderHeightProperty, b);
            }


            base.OnApplyTemplate();

            // Auto-expansion happens while IsInit is still false, so the flat list does not queue
            // it for layout-time preparation.
            if (_parent != null && _parent.AutoExpandNodes)
                this.IsExpanded = true;

            // Set last; the flat container list only queues expansions of items that are
            // initialized.
            this.IsInit = true;
        }



        /// <summary>
        /// Copies the Selection rectangle's ActualHeight to the first Rectangle in the header and
        /// centers the header's ContentPresenter vertically.
        /// </summary>
        void selection_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Rectangle r = sender as Rectangle;
            Rectangle headerRec = HeaderElement.GetChild<Rectangle>(false);


            if (headerRec != null)
                headerRec.Height = r.ActualHeight;


            ContentPresenter cp = HeaderElement.GetChild<ContentPresenter>(false);
            if (cp != null)
                cp.VerticalAlignment = VerticalAlignment.Center;



        }

        public static readonly DependencyProperty ResourceScheduleProperty = DependencyProperty.Register("ResourceSchedule",
            typeof(WorkTimeSchedule), typeof(FlexyTreeViewItem),
            new PropertyMetadata(null));

        public static readonly DependencyProperty HeaderHeightProperty =
        DependencyProperty.Register("HeaderHeight", typeof(double), typeof(FlexyTreeViewItem),
            new PropertyMetadata(0d, HeaderHeightChanged));

        public WorkTimeSchedule ResourceSchedule
        {
            get { return (WorkTimeSchedule)GetValue(ResourceScheduleProperty); }
            set { SetValue(ResourceScheduleProperty, value); }
        }

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            private set { SetValue(HeaderHeightProperty, value); }
        }

        static void HeaderHeightChanged(DependencyObject depObject, DependencyPropertyChangedEventArgs args)
        {
            ((depObject as FlexyTreeViewItem)).OnHeaderHeightChanged();
        }

        /// <summary>
        /// Sizes the first row of the top grid to HeaderHeight, and does nothing until the template
        /// has supplied the grid.
        /// </summary>
        void OnHeaderHeightChanged()
        {
            if (this.TopGrid != null)
                this.TopGrid.RowDefinitions[0].Height = new GridLength(this.HeaderHeight);
        }

        class RowHeightToItemHeightConverter : IValueConverter
        {

            #region IValueConverter Members

            /// <summary>
            /// For example, a value of 30 with a top margin of 3 and a bottom margin of 2 gives 25.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter,
              System.Globalization.CultureInfo culture)
            {
                double itemHeight = (double)value;
                var margin = ((FlexyTreeViewItem)parameter).Margin;
                return itemHeight - margin.Top - margin.Bottom;
            }

            public object ConvertBack(object value, Type targetType,
              object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }

            #endregion
        }


        /// <summary>
        /// Recursive: a root item is always visible, and any other item is visible only if every
        /// ancestor is expanded.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                if (this._parentItem == null)
                    return true;
                else
                    return this._parentItem.IsExpanded && this._parentItem.IsVisible;
            }
        }

        /// <summary>
        /// Both lists belong to the owning tree, so these members need a non-null tree.
        /// </summary>
        FlexyTreeViewItemsList FlatTreeViewItemsList { get { return this._parent.FlatTreeViewItemsList; } }
        FlatItemsSourceList FlatItemsSource { get { return this._parent.FlatItemsSource; } }

        /// <summary>
        /// Each generated child shares this item's tree, has this item as parent and sits one level
        /// deeper.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FlexyTreeViewItem(this._parent, this, this.Level + 1);
        }

        /// <summary>
        /// Only children of an expanded parent are put into the flat lists here. Doing so also
        /// cancels any pending layout-time preparation of that parent, so its children are not
        /// inserted twice. The tree is told about the loaded container only after base preparation.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            FlexyTreeViewItem container = element as FlexyTreeViewItem;

            if (container.ParentItem.IsExpanded)
            {
                FlatTreeViewItemsList.ExpandedProcessed(container.ParentItem);
                this.PrepareNewFlexyTreeViewItem(container);
            }

            base.PrepareContainerForItemOverride(element, item);

            FlexyTree.OnLoadingTreeViewItem(element as FlexyTreeViewItem);
        }

        /// <summary>
        /// Depth-first: each child is inserted before its own children, which keeps the flat lists
        /// in tree order.
        /// </summary>
        internal void PrepareChildren()
        {
            List<FlexyTreeViewItem> children = new List<FlexyTreeViewItem>();
            this.GetChildren(ref children, false, true);
            foreach (var child in children)
            {
                this.PrepareNewFlexyTreeViewItem(child);
                child.PrepareChildren();
            }
        }

        /// <summary>
        /// Finds where tvi belongs in the flat order. A first child goes directly after this item.
        /// For example, a parent at flat index 3 puts its first child at 4. Any other child goes
        /// before the next item in tree order that is already in the flat list, or is appended if
        /// none is found.
        /// </summary>
        internal void PrepareNewFlexyTreeViewItem(FlexyTreeViewItem tvi)
        {
            int index;

            if (ItemContainerGenerator.IndexFromContainer(tvi) == 0)
            {
                index = FlatTreeViewItemsList.IndexOf(this);
                FlatTreeViewItemsList.Insert(index + 1, tvi);
                // Both lists take the new entry at the same index, so they stay aligned.
                FlatItemsSource.Insert(index + 1, new FlexyNodeData(tvi));
                return;
            }

            // The walk moves to the following item in tree order. When a candidate is not in the
            // flat list, it climbs to that candidate's parent and looks past it. At root level it
            // asks the tree, and it stops with null if the tree's successor is missing from the
            // list.
            FlexyTreeViewItem n = tvi;
            int nIndex = -1;
            do
            {
                nIndex = -1;
                if (n.ParentItem != null)
                {
                    FlexyTreeViewItem p = n.ParentItem;
                    n = n.ParentItem.GetNextItem(n);

                    if (n != null)
                    {
                        nIndex = FlatTreeViewItemsList.IndexOf(n);
                        if (nIndex == -1)
                            n = n.ParentItem;
                    }
                    else
                        n = p;
                }
                else
                {
                    n = this._parent.GetNextItem(n);
                    if (n != null)
                    {
                        nIndex = FlatTreeViewItemsList.IndexOf(n);
                        if (nIndex == -1)
                            n = null;
                    }
                }
            }
            while (n != null && nIndex == -1);

            if (n != null)
            {
                FlatTreeViewItemsList.Insert(nIndex, tvi);
                FlatItemsSource.Insert(nIndex, new FlexyNodeData(tvi));
            }
            else
            {
                FlatTreeViewItemsList.Add(tvi);
                FlatItemsSource.Add(new FlexyNodeData(tvi));
            }
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            FlexyTreeViewItem container = element as FlexyTreeViewItem;

            // The container's hierarchy leaves the flat lists before base clearing releases the
            // container.
            this._parent.ClearHierarchyFromList(container, true);

            base.ClearContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Returns the next sibling container by generator index. When there is none, either
        /// because this is the last child or the next one is not generated, it asks the parent for
        /// the item after this one, and at root level the tree.
        /// </summary>
        public FlexyTreeViewItem GetNextItem(FlexyTreeViewItem child)
        {
            int i = this.ItemContainerGenerator.IndexFromContainer(child);
            FlexyTreeViewItem ret = null;

            if (i != -1)
                ret = this.ItemContainerGenerator.ContainerFromIndex(i + 1) as FlexyTreeViewItem;

            if (ret != null)
                return ret;


            if (this._parentItem != null)
                return this._parentItem.GetNextItem(this);
            else
                return this._parent.GetNextItem(this);
        }


        /// <summary>
        /// Base handling runs first, so the tree sees the updated IsExpanded; collapsing below uses
        /// the same order.
        /// </summary>
        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            this._parent.OnNodeExpansionStateChanged(new NodeExpansionStateChangedEventArgs(this));
        }

        protected override void OnCollapsed(RoutedEventArgs e)
        {
            base.OnCollapsed(e);
            this._parent.OnNodeExpansionStateChanged(new NodeExpansionStateChangedEventArgs(this));
        }


        /// <summary>
        /// -1 is used for detached items made for flat data sources.
        /// </summary>
        public int Level { get; set; }

        internal bool IsInit { get; private set; }

        public static readonly DependencyProperty BackgroundProperty =
 DependencyProperty.Register("Background", typeof(Brush), typeof(FlexyTreeViewItem), new PropertyMetadata(null));


        /// <summary>
        /// A full fill opacity of 1 is the default.
        /// </summary>
        public static readonly DependencyProperty SelectionFillOpacityProperty =
 DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(FlexyTreeViewItem), new PropertyMetadata(1d));

        public static readonly DependencyProperty SelectionFillProperty =
        DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(FlexyTreeViewItem), new PropertyMetadata(null));
    }
}
