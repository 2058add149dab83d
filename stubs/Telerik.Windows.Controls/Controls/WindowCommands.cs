// Stand-in for Telerik UI for WPF: Telerik.Windows.Controls.WindowCommands, the routed commands of the window buttons.
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    public static class WindowCommands
    {
        public static RoutedUICommand Minimize { get; } = new RoutedUICommand("Minimize", "Minimize", typeof(WindowCommands));

        public static RoutedUICommand Restore { get; } = new RoutedUICommand("Restore", "Restore", typeof(WindowCommands));

        public static RoutedUICommand Maximize { get; } = new RoutedUICommand("Maximize", "Maximize", typeof(WindowCommands));

        public static RoutedUICommand Close { get; } = new RoutedUICommand("Close", "Close", typeof(WindowCommands));

        public static RoutedUICommand Confirm { get; } = new RoutedUICommand("Confirm", "Confirm", typeof(WindowCommands));

        public static RoutedUICommand Cancel { get; } = new RoutedUICommand("Cancel", "Cancel", typeof(WindowCommands));
    }
}
