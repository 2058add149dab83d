/*
 * Helpers for WPF context menus and the visual tree. They report whether a context menu has any
 * usable item and collapse separators that would border hidden items. They also walk up the visual
 * tree to the nearest ancestor of a type, or down it to collect or find descendants by type or by
 * data context. GetFirstVisibleDataGridRow uses GetChild to reach the grid's rows presenter, then
 * ranks the realized rows by where their data item sits in ItemsSource. The downward searches are
 * depth-first in child index order, so "first" means first in that order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Returns true at the first MenuItem that is both enabled and Visible. Entries that are
        /// not MenuItem objects, such as separators or plain data items, never count, and an empty
        /// menu gives false.
        /// </summary>
        public static bool IsOpenable(ContextMenu cm)
        {
            foreach (var item in cm.Items)
            {
                if (item is MenuItem && ((MenuItem)item).IsEnabled && ((MenuItem)item).Visibility == Visibility.Visible)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// assumes that separators are always surrored by <see cref="MenuItem"/>s.
        /// </summary>
        /// <param name="cm"></param>
        public static void RefreshSeparatorVisibility(ContextMenu cm)
        {
            // Every separator is reset to Visible first, so one collapsed on an earlier call shows
            // again once its neighbours become visible.
            foreach (var item in cm.Items)
            {
                if (item is Separator)
                {
                    ((Separator)item).Visibility = Visibility.Visible;
                }
            }

            // Starting at true makes a separator that comes before any visible MenuItem collapse.
            bool lastContiguousItemsAreInvisible = true;
            Separator lastSeparator = null;

            foreach (var item in cm.Items)
            {
                // Only a Visible MenuItem clears the flag; Hidden or Collapsed items, and entries
                // of other types, leave it as it is.
                if (item is MenuItem)
                {
                    if (((MenuItem)item).Visibility == Visibility.Visible)
                    {
                        lastContiguousItemsAreInvisible = false;
                    }
                }
                else if (item is Separator)
                {
                    // A separator with no visible MenuItem since the start or since the previous
                    // separator is collapsed, and the flag stays true. For example, [A visible,
                    // S1, B hidden, S2, C visible] keeps S1 (the flag is false, then reset) and
                    // collapses S2, giving A | C.
                    if (lastContiguousItemsAreInvisible)
                    {
                        ((Separator)item).Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        lastContiguousItemsAreInvisible = true;
                    }
                    lastSeparator = (Separator) item;
                }
            }

            // A trailing separator with no visible MenuItem after it is collapsed. For example, [A
            // visible, S1, B hidden] ends with the flag true, so S1 is collapsed.
            if (lastContiguousItemsAreInvisible && lastSeparator != null)
                lastSeparator.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Anomaly : DataGridRows aren't always visible in order they appear in ItemsSource.
        /// </summary>
        /// <param name="grid"></param>
        /// <returns></returns>
        public static DataGridRow GetFirstVisibleDataGridRow(DataGrid grid)
        {
            // Only a Visible presenter, and only one reached through Visible ancestors, is found,
            // because onlyVisible is true.
            DataGridRowsPresenter rowsPresenter = Extensions.GetChild<DataGridRowsPresenter>(grid, true);
            if (grid.ItemsSource != null)
            {
                var ie = grid.ItemsSource;
                int firstSrno = int.MaxValue;
                DataGridRow firstRow = null;
                // Only rows realized under the presenter are examined. For each row, its data
                // item's position in ItemsSource is found by a linear scan with reference
                // equality, and the row with the smallest position wins. For example, rows holding
                // items at positions 7, 5 and 6 return the row for 5. A row that is not Visible
                // never matches.
                foreach (DataGridRow row in rowsPresenter.Children)
                {
                    var dataContextOfRow = row.DataContext;
                    int srno = 0;
                    foreach (var item in ie)
                    {
                        if (item == dataContextOfRow && row.Visibility == Visibility.Visible)
                        {
                            if (srno < firstSrno)
                            {
                                firstSrno = srno;
                                firstRow = row;
                            }
                            break;
                        }
                        ++srno;
                    }
                }
                return firstRow;
            }
            // Null when ItemsSource is not set, even if the grid has items added directly to
            // Items.
            return null;
        }


        /// <summary>
        /// obj itself is tested first, so an element that already is a T is returned unchanged. The
        /// walk follows visual parents only and gives null if it reaches the root without a match.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                T o = obj as T;
                if (o != null)
                    return o;

                obj = VisualTreeHelper.GetParent(obj);
            }

            return null;
        }

        public static T FindAncestor<T>(this UIElement obj) where T : UIElement
        {
            // The cast selects the DependencyObject overload, so this call does not recurse into
            // itself.
            return FindAncestor<T>((DependencyObject)obj);
        }

        #region Visual Tree Utilities
        /// <summary>
        /// Collects matches without descending into them, then returns the first one in depth-first
        /// order, or null. The whole tree is still walked after the first match is found.
        /// </summary>
        public static T GetChild<T>(this DependencyObject parent, bool onlyVisible = false) where T : UIElement
        {
            List<T> children = new List<T>();
            GetChildren<T>(parent, ref children, false, onlyVisible);
            if (children.Count > 0)
                return children[0];
            return null;
        }

        /// <summary>
        /// Appends to the caller's list and never clears it; a parent that is not a Visual adds
        /// nothing. With onlyVisible, a UIElement that is not Visible is skipped together with its
        /// whole subtree, while children that are not UIElements always pass. With
        /// recurseThroughMatches false, the descendants of a match are not searched.
        /// </summary>
        public static void GetChildren<T>(this DependencyObject parent, ref List<T> children, bool recurseThroughMatches, bool onlyVisible) where T : UIElement
        {
            if (parent == null || !(parent is Visual))
                return;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    var uiElement = child as UIElement;
                    if (uiElement == null || !onlyVisible || uiElement.Visibility == Visibility.Visible)
                    {
                        if (child is T)
                        {
                            T t = (child as T);
                            children.Add(t);
                            if (!recurseThroughMatches)
                                continue;
                        }

                        GetChildren<T>(child, ref children, recurseThroughMatches, onlyVisible);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that tests children, never the parent itself. It compares
        /// DataContext by reference and returns the first match or null.
        /// </summary>
        internal static T GetMatchingChildWithDataContext<T>(DependencyObject parent, object dataContextOfChild) where T : FrameworkElement
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            if (childrenCount > 0)
            {
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    if (child is T)
                    {
                        T t = (child as T);
                        if (t.DataContext == dataContextOfChild)
                            return t;
                    }

                    T match = GetMatchingChildWithDataContext<T>(child, dataContextOfChild);
                    if (match != null)
                        return match;
                }
            }
            return null;
        }
        #endregion Visual Tree Utilities
    }
}
