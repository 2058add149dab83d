/*
 * Page that shows two lists of 100 generated strings and lets menu items control the left scroll
 * viewer: its scrollbars, its context menu, and showing the right scroll viewer. Both lists are
 * built in the Loaded handler before the control binds to itself. The click handlers change named
 * XAML elements directly.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Ascon.Pilot.SDK.WPFSample.Pages
{
    /// <summary>
    /// Interaction logic for LayoutAndMenus.xaml
    /// </summary>
    public partial class LayoutAndMenus : UserControl
    {
        public LayoutAndMenus()
        {
            InitializeComponent();

            Loaded += LayoutAndMenusLoaded;
        }

        public List<string> LeftItems { get; set; }

        public List<string> RightItems { get; set; }

        private void LayoutAndMenusLoaded(object sender, RoutedEventArgs e)
        {
            LeftItems = PopulateItems();
            RightItems = PopulateItems();
            DataContext = this;
        }

        /// <summary>
        /// Returns a new list from "Item #0" to "Item #99". Each call builds its own list, so
        /// LeftItems and RightItems are separate objects.
        /// </summary>
        private List<string> PopulateItems()
        {
            var items = new List<string>();
            
            for (var i = 0; i < 100; i++)
            {
                items.Add("Item #" + i);
            }

            return items;
        }

        private void ShowVerticalScrollbarMenuItemOnClick(object sender, RoutedEventArgs e)
        {
            // The cast assumes this handler is attached only to a MenuItem; any other sender
            // throws InvalidCastException.
            var menu = (MenuItem)sender;

            // Checked shows the bar. Unchecked uses Hidden, which hides the bar but still lets the
            // content scroll, unlike Disabled.
            LeftScrollViewer.VerticalScrollBarVisibility = menu.IsChecked
                                                           ? ScrollBarVisibility.Visible
                                                           : ScrollBarVisibility.Hidden;
        }

        private void ShowHorizontalScrollbarMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            var menu = (MenuItem)sender;
            
            LeftScrollViewer.HorizontalScrollBarVisibility = menu.IsChecked
                                                             ? ScrollBarVisibility.Visible
                                                             : ScrollBarVisibility.Hidden;
        }

        private void ShowContextMenu(object sender, RoutedEventArgs e)
        {
            // Opening the menu from code needs an explicit target and placement. Here the menu is
            // centred over the left scroll viewer.
            LeftScrollViewer.ContextMenu.PlacementTarget = LeftScrollViewer;
            LeftScrollViewer.ContextMenu.Placement = PlacementMode.Center;
            LeftScrollViewer.ContextMenu.IsOpen = true;
        }

        private void ShowCompactScrollbar(object sender, RoutedEventArgs e)
        {
            // This only shows the right viewer; nothing here hides it again.
            RightScrollViewer.Visibility = Visibility.Visible;
        }
    }
}
