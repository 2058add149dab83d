// Stand-in for Telerik UI for WPF: the parts of RadGanttView's template (Telerik.Windows.Controls.GanttView, Telerik.Windows.Rendering)
// that 023's extensions look up in the visual tree.
using System.Windows.Controls;
using Telerik.Windows.Rendering;

namespace Telerik.Windows.Rendering
{
    /// <summary>
    /// A view part that shows one data item.
    /// </summary>
    public interface IDataContainer
    {
        object DataItem { get; set; }
    }

    /// <summary>
    /// A panel whose content can be wider than the part shown. The stand-in does not scroll, so both widths are its own.
    /// </summary>
    public abstract class ScrollablePanel : Panel
    {
        public double ViewportWidth => ActualWidth;

        public double ExtentWidth => ActualWidth;
    }

    /// <summary>
    /// The time-line area panel.
    /// </summary>
    public class LogicalCanvasPanel : ScrollablePanel
    {
    }
}

namespace Telerik.Windows.Rendering.TreeContainer
{
    /// <summary>
    /// The table header panel.
    /// </summary>
    public class TreeRenderingPanel : ScrollablePanel
    {
    }

    /// <summary>
    /// Data context of a rendered tree item.
    /// </summary>
    public class TreeItemProxy
    {
        public object SourceItem { get; set; }
    }
}

namespace Telerik.Windows.Controls.GanttView
{
    /// <summary>
    /// The table cells panel.
    /// </summary>
    public class VirtualizedGridPanel : ScrollablePanel
    {
    }

    /// <summary>
    /// Header of one table column; its DataItem is the column's hierarchical item.
    /// </summary>
    public class ColumnHeaderContainer : Control, IDataContainer
    {
        public object DataItem { get; set; }
    }

    public class GanttItemsPresenter : Control
    {
    }

    /// <summary>
    /// The grid holding the table area and the time-line area side by side.
    /// </summary>
    public class GanttPresenterPanel : Grid
    {
    }
}
