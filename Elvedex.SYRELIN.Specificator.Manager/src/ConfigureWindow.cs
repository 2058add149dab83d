/*
 * A WPF dialog for choosing a plugin from a PluginArgument data context: loading preselects the
 * first enabled plugin, OK writes the chosen plugin back into the context and returns true, and
 * Cancel returns false without changing it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Specificator.Manager
{
    /// <summary>
    /// Interaction logic for ConfigureWindow.xaml
    /// </summary>
    public partial class ConfigureWindow : Window
    {
        public ConfigureWindow()
        {
            InitializeComponent();
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // DataContext must be a PluginArgument or null; any other type makes this cast throw.
            PluginArgument context = (PluginArgument)DataContext;
            if(context != null)
            {
                // With nothing selected, PluginType is set to null.
                context.PluginType = (PluginInfo)listBoxPlugins.SelectedItem;
            }
            DialogResult = true;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PluginArgument context = (PluginArgument)DataContext;
            if (context == null)
                return;

            FileNameTextBox.SelectAll();
            // Stops at the first enabled plugin; if none is enabled, the list selection is left
            // unchanged.
            foreach( PluginInfo info in context.Plugins)
            {
                if( info.IsEnabled)
                {
                    listBoxPlugins.SelectedItem = info;
                    break;
                }
            }
        }
    }
}
