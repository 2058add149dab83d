// Stand-in for Telerik UI for WPF: drag visuals (Telerik.Windows.DragDrop.Behaviors) as 015's RolesReorderBehavior builds them.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>
    /// What is being dragged: the items, their containers and the element the drag started from.
    /// </summary>
    public class DragVisualProviderState
    {
        public DragVisualProviderState(Point relativeStartPoint, IEnumerable<object> draggedItems, IEnumerable<DependencyObject> containers, FrameworkElement host)
        {
            RelativeStartPoint = relativeStartPoint;
            DraggedItems = draggedItems;
            Containers = containers;
            Host = host;
        }

        public Point RelativeStartPoint { get; }

        public IEnumerable<object> DraggedItems { get; }

        public IEnumerable<DependencyObject> Containers { get; }

        public FrameworkElement Host { get; }
    }

    /// <summary>
    /// Makes the element shown under the pointer while dragging: the first dragged item, shown through its template.
    /// </summary>
    public class ScreenshotDragVisualProvider
    {
        public FrameworkElement CreateDragVisual(DragVisualProviderState state)
        {
            return new ContentControl { Content = state.DraggedItems?.FirstOrDefault() };
        }
    }
}
