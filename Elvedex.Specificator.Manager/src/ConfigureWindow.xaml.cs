/*
 * Code-behind for a plugin selection dialog bound to a PluginArgument. On load it preselects the
 * first enabled plugin; OK writes the selected plugin into PluginType and closes with a true
 * dialog result, and Cancel closes with false.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Elvedex.Specificator.Manager {
  /// <summary>
  /// Логика взаимодействия для ConfigureWindow.xaml
  /// </summary>
  public partial class ConfigureWindow {
    public ConfigureWindow() {
      InitializeComponent();

      // Queued through the dispatcher at Input priority, so the text is selected after the
      // constructor has finished and the window is built.
      Dispatcher.BeginInvoke(new Action(() => { FileNameTextBox.SelectAll(); }), DispatcherPriority.Input);
    }

    private void ButtonCancelClick(object sender, RoutedEventArgs e) {
      DialogResult = false;
      Close();
    }

    private void ButtonOkClick(object sender, RoutedEventArgs e) {
      var pluginArgument = (PluginArgument) DataContext;
      if (pluginArgument != null) {
        // If no item is selected, the cast yields null and PluginType is cleared.
        pluginArgument.PluginType = (PluginInfo)listBoxPlugins.SelectedItem;
      }
      DialogResult = true;
      Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e) {
      var pluginArgument = (PluginArgument)DataContext;
      if (pluginArgument != null) {
        foreach(var plugin in pluginArgument.Plugins) {
          if (plugin.IsEnabled) {
            listBoxPlugins.SelectedItem = plugin;
            break;
          }
        }
      }
    }
  }
}
