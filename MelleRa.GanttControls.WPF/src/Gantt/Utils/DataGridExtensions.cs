/*
 * Drives a WPF DataGrid through its UI Automation peer. Each helper fetches the grid's existing
 * peer or creates one, asks it for the scroll or table pattern, and reads or changes the scroll
 * position through it. Scrolling moves by small steps or jumps to a percentage on one axis, and
 * only when that axis can scroll. IndexOf works on the items source by equality rather than
 * through the peer.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;


namespace MelleRa.Windows.Controls.Gantt.Utils
{
	internal static class DataGridExtensions
    {
        /// <summary>
        /// FromElement returns the peer already attached to the grid, or null; only then is a new
        /// one created, so repeated calls reuse the same peer. The result is null if the peer
        /// offers no scroll pattern.
        /// </summary>
        internal static IScrollProvider GetScrollProvider(this DataGrid grid)
        {
            AutomationPeer peer = UIElementAutomationPeer.FromElement(grid) ??
                                         UIElementAutomationPeer.CreatePeerForElement(grid);
            return peer.GetPattern(PatternInterface.Scroll) as IScrollProvider;
        }

        internal static AutomationPeer GetDataGridPeer(this DataGrid grid)
        {
            AutomationPeer peer = UIElementAutomationPeer.FromElement(grid) ??
                                  UIElementAutomationPeer.CreatePeerForElement(grid);
            return peer;
        }

        /// <summary>
        /// Same peer lookup as GetScrollProvider, but asks for the table pattern, which exposes
        /// rows, columns and headers.
        /// </summary>
        internal static ITableProvider GetTableProvider(this DataGrid grid)
        {
            AutomationPeer peer = UIElementAutomationPeer.FromElement(grid) ??
                                  UIElementAutomationPeer.CreatePeerForElement(grid);
            return peer.GetPattern(PatternInterface.Table) as ITableProvider;
        }

        /// <summary>
        /// Each call moves one small step along the axis the direction names, while the other axis
        /// gets NoAmount so it stays put. A direction on an axis that can't scroll does nothing.
        /// </summary>
        internal static void Scroll(this DataGrid grid, ScrollDirection direction)
        {
            IScrollProvider provider = GetScrollProvider(grid);
            switch (direction)
            {
                case ScrollDirection.Up:
                    if (provider.VerticallyScrollable)
                    {
                        provider.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
                    }
                    break;
                case ScrollDirection.Down:
                    if (provider.VerticallyScrollable)
                    {
                        provider.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
                    }
                    break;
                case ScrollDirection.Right:
                    if (provider.HorizontallyScrollable)
                    {
                        provider.Scroll(ScrollAmount.SmallIncrement, ScrollAmount.NoAmount);
                    }
                    break;
                case ScrollDirection.Left:
                    if (provider.HorizontallyScrollable)
                    {
                        provider.Scroll(ScrollAmount.SmallDecrement, ScrollAmount.NoAmount);
                    }
                    break;
                default:
                    break;
            }
        }
 
        /// <summary>
        /// Same effect as Scroll with ScrollDirection.Up, one small step toward the top.
        /// </summary>
        internal static void ScrollUp(this DataGrid grid)
        {
            IScrollProvider provider = GetScrollProvider(grid);
            if (provider.VerticallyScrollable)
            {
                provider.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallDecrement);
            }
        }

        internal static void ScrollDown(this DataGrid grid)
        {
            IScrollProvider provider = GetScrollProvider(grid);
            if (provider.VerticallyScrollable)
            {
                provider.Scroll(ScrollAmount.NoAmount, ScrollAmount.SmallIncrement);
            }
        }

        /// <summary>
        /// The view size is the visible share of the content as a percentage, e.g. 25 when a
        /// quarter of the width fits on screen.
        /// </summary>
        internal static double GetHorizontalViewSize(this DataGrid grid)
        {
            IScrollProvider provider = GetScrollProvider(grid);
            return provider.HorizontalViewSize;
        }

        /// <summary>
        /// HorizontalScrollPercent runs from 0 to 100, and UI Automation reports -1 when the axis
        /// can't scroll.
        /// </summary>
        internal static double GetHorizontalScrollPosition(this DataGrid grid)
        {
            IScrollProvider provider = GetScrollProvider(grid);
            return provider.HorizontalScrollPercent;
        }

        internal static double GetVerticalViewSize(this DataGrid grid)
        {
            IScrollProvider provider = GetScrollProvider(grid);
            return provider.VerticalViewSize;
        }

        /// <summary>
        /// Unlike the other getters, this one checks for a missing scroll provider and returns 0,
        /// the top position, in that case.
        /// </summary>
        internal static double GetVerticalScrollPosition(this DataGrid grid)
        {
            IScrollProvider provider = GetScrollProvider(grid);
            if (provider == null)
            {
                return 0;
            }
            return provider.VerticalScrollPercent;
        }

        /// <summary>
        /// Searches ItemsSource, not the grid's Items view, so the result is the position in the
        /// source collection whatever the sorting or filtering, matched with Equals. It returns -1
        /// when the source or item is null or nothing matches; e.g. for source {a, b, c} and item c
        /// it returns 2.
        /// </summary>
        internal static int IndexOf(this DataGrid grid, object dataItem)
        {
            IEnumerable enumerable = grid.ItemsSource;
            if (enumerable != null && dataItem != null)
            {
                int index = 0;
                foreach (object item in enumerable)
                {
                    if (((dataItem == null) && (item == null)) || dataItem.Equals(item))
                    {
                        return index;
                    }
                    index++;
                }
            }
            return -1;
        }

        /// <summary>
        /// percent is clamped to 0..100 first, so 150 scrolls to the end and -5 to the start.
        /// </summary>
        internal static void ScrollToPercent(this DataGrid grid, ScrollDirection direction, double percent)
        {
            if (percent < 0)
                percent = 0;
            else if (percent > 100)
                percent = 100;

            IScrollProvider provider = GetScrollProvider(grid);
            switch (direction)
            {
                case ScrollDirection.Up:
                case ScrollDirection.Down:
                    if (provider.VerticallyScrollable)
                    {
                        // -1 leaves the horizontal position unchanged. Up and Down both mean the
                        // vertical axis here, so the direction only selects the axis.
                        provider.SetScrollPercent(-1, percent);
                    }
                    break;
                case ScrollDirection.Right:
                case ScrollDirection.Left:
                    if (provider.HorizontallyScrollable)
                    {
                        provider.SetScrollPercent(percent, -1);
                    }
                    break;
                default:
                    break;
            }
        }
        
    }
}
