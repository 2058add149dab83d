// Stand-in for Telerik UI for WPF: menus, context menu and tree view of Telerik.Windows.Controls as 015 and 019 use them.
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows;

namespace Telerik.Windows.Controls
{
    public class RadMenu : ItemsControl
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(RadMenu), new PropertyMetadata(Orientation.Horizontal));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
    }

    public class RadMenuItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool), typeof(RadMenuItem),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(RadMenuItem), new PropertyMetadata(null));

        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Nothing in this stub raises Click or runs Command on a mouse click, as Telerik's
        /// RadMenuItem does.
        /// </summary>
        public event RadRoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
    }

    /// <summary>
    /// A context menu that raises Opening before it opens.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly RoutedEvent OpeningEvent =
            EventManager.RegisterRoutedEvent("Opening", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        /// <summary>
        /// Nothing in this stub raises Opening, which Telerik's context menu raises before it
        /// opens.
        /// </summary>
        public event RadRoutedEventHandler Opening
        {
            add { AddHandler(OpeningEvent, value); }
            remove { RemoveHandler(OpeningEvent, value); }
        }
    }

    public class RadTreeView : ItemsControl
    {
        public static readonly RoutedEvent PreviewSelectedEvent =
            EventManager.RegisterRoutedEvent("PreviewSelected", RoutingStrategy.Tunnel, typeof(RadRoutedEventHandler), typeof(RadTreeView));

        /// <summary>
        /// Nothing in this stub raises PreviewSelected, which Telerik's tree view raises when an
        /// item is being selected.
        /// </summary>
        public event RadRoutedEventHandler PreviewSelected
        {
            add { AddHandler(PreviewSelectedEvent, value); }
            remove { RemoveHandler(PreviewSelectedEvent, value); }
        }
    }
}
