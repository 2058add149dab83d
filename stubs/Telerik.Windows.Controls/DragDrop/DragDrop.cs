// Stand-in for Telerik UI for WPF: the drag-and-drop manager and its event arguments (Telerik.Windows.DragDrop) as 015's
// RolesReorderBehavior attaches to them.
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.DragDrop
{
    public delegate void DragInitializeEventHandler(object sender, DragInitializeEventArgs e);

    public delegate void GiveFeedbackEventHandler(object sender, GiveFeedbackEventArgs e);

    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public class DragInitializeEventArgs : RadRoutedEventArgs
    {
        public DragInitializeEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        /// <summary>
        /// Where the drag started, relative to the element that raised it.
        /// </summary>
        public Point RelativeStartPoint { get; set; }

        public object DragVisual { get; set; }

        public DragDropEffects AllowedEffects { get; set; }
    }

    public class GiveFeedbackEventArgs : RadRoutedEventArgs
    {
        public GiveFeedbackEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }

        public Cursor Cursor { get; private set; }

        public void SetCursor(Cursor cursor)
        {
            // Only stores the cursor, and nothing here applies it, unlike Telerik, where the
            // cursor set during GiveFeedback is the one shown while the drag goes on.
            Cursor = cursor;
        }
    }

    public class DragEventArgs : RadRoutedEventArgs
    {
        private readonly Point _position;

        public DragEventArgs(RoutedEvent routedEvent, object source, Point position)
            : base(routedEvent, source)
        {
            _position = position;
        }

        public DragDropEffects Effects { get; set; }

        /// <summary>
        /// The drag position relative to the element (the position is kept relative to the source element).
        /// </summary>
        public Point GetPosition(IInputElement relativeTo)
        {
            // The point is fixed at construction and is relative to Source. It is translated only
            // when both relativeTo and Source are UIElements; otherwise it comes back unchanged.
            // Telerik instead gives the current drag position relative to the element asked for.
            if (relativeTo is UIElement target && Source is UIElement source && !ReferenceEquals(target, source))
            {
                return source.TranslatePoint(_position, target);
            }
            return _position;
        }
    }

    /// <summary>
    /// Attaches drag-and-drop handlers to elements as routed event handlers.
    /// </summary>
    public static class DragDropManager
    {
        public static readonly RoutedEvent DragInitializeEvent =
            EventManager.RegisterRoutedEvent("DragInitialize", RoutingStrategy.Bubble, typeof(DragInitializeEventHandler), typeof(DragDropManager));

        public static readonly RoutedEvent GiveFeedbackEvent =
            EventManager.RegisterRoutedEvent("GiveFeedback", RoutingStrategy.Bubble, typeof(GiveFeedbackEventHandler), typeof(DragDropManager));

        public static readonly RoutedEvent DragOverEvent =
            EventManager.RegisterRoutedEvent("DragOver", RoutingStrategy.Bubble, typeof(DragEventHandler), typeof(DragDropManager));

        public static readonly RoutedEvent DragLeaveEvent =
            EventManager.RegisterRoutedEvent("DragLeave", RoutingStrategy.Bubble, typeof(DragEventHandler), typeof(DragDropManager));

        public static readonly RoutedEvent DropEvent =
            EventManager.RegisterRoutedEvent("Drop", RoutingStrategy.Bubble, typeof(DragEventHandler), typeof(DragDropManager));

        public static void AddDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            (element as UIElement)?.AddHandler(DragInitializeEvent, handler);
        }

        public static void RemoveDragInitializeHandler(DependencyObject element, DragInitializeEventHandler handler)
        {
            (element as UIElement)?.RemoveHandler(DragInitializeEvent, handler);
        }

        public static void AddGiveFeedbackHandler(DependencyObject element, GiveFeedbackEventHandler handler)
        {
            (element as UIElement)?.AddHandler(GiveFeedbackEvent, handler);
        }

        public static void RemoveGiveFeedbackHandler(DependencyObject element, GiveFeedbackEventHandler handler)
        {
            (element as UIElement)?.RemoveHandler(GiveFeedbackEvent, handler);
        }

        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            (element as UIElement)?.AddHandler(DragOverEvent, handler);
        }

        public static void RemoveDragOverHandler(DependencyObject element, DragEventHandler handler)
        {
            (element as UIElement)?.RemoveHandler(DragOverEvent, handler);
        }

        public static void AddDragLeaveHandler(DependencyObject element, DragEventHandler handler)
        {
            (element as UIElement)?.AddHandler(DragLeaveEvent, handler);
        }

        public static void AddDropHandler(DependencyObject element, DragEventHandler handler)
        {
            (element as UIElement)?.AddHandler(DropEvent, handler);
        }

        public static void RemoveDropHandler(DependencyObject element, DragEventHandler handler)
        {
            (element as UIElement)?.RemoveHandler(DropEvent, handler);
        }
    }
}
