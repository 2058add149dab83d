// Stand-in for Telerik UI for WPF: drag visuals (Telerik.Windows.DragDrop.Behaviors) as 015's RolesReorderBehavior builds them.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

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
    /// Makes the drag visual from a picture of the first dragged container.
    /// </summary>
    public class ScreenshotDragVisualProvider
    {
        public FrameworkElement CreateDragVisual(DragVisualProviderState state)
        {
            var container = state.Containers?.OfType<FrameworkElement>().FirstOrDefault();
            var visual = new Rectangle();
            if (container == null || container.ActualWidth <= 0 || container.ActualHeight <= 0)
            {
                return visual;
            }
            var bitmap = new RenderTargetBitmap((int)container.ActualWidth, (int)container.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(container);
            visual.Width = container.ActualWidth;
            visual.Height = container.ActualHeight;
            visual.Fill = new ImageBrush(bitmap);
            return visual;
        }
    }
}
