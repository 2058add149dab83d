/*
 * Code-behind for a sample page that binds to itself once loaded and opens an extra window from a
 * click handler.
 */
using System.Windows;

namespace Ascon.Pilot.SDK.WPFSample.Pages
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CommandControls.xaml
    /// </summary>
    public partial class CommandControls : UserControl
    {
        public CommandControls()
        {
            InitializeComponent();

            Loaded += CommandControlsLoaded;
        }

        private void CommandControlsLoaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
        }

        private void ShowAnotherWindow(object sender, RoutedEventArgs e)
        {
            // Each call creates and shows a separate, non-modal window, and nothing keeps a
            // reference to it.
            new Window{Content = "New window is"}.Show();
        }
    }
}
