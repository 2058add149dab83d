/*
 * Code-behind for the report settings dialog. The view model is set as DataContext before the XAML
 * is loaded, the file name text is selected once the dispatcher reaches input priority, and on
 * load the list selects the first enabled plugin.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Elvedex.Common.WpfTools;
using Elvedex.Specificator.Manager.ViewModels;

namespace Elvedex.Specificator.Manager.Views {
  /// <summary>
  /// Окно конфигурации сервиса отчетов
  /// </summary>
  public partial class ConfigurationWindow {
    internal ConfigurationWindow(ReportConfigurationViewModel viewModel) {
      DataContext = viewModel;
      ControlHelper.InitializeControlDefaults(this);

      InitializeComponent();

      Dispatcher.BeginInvoke(new Action(() => { FileNameTextBox.SelectAll(); }), DispatcherPriority.Input);
    }

    private void WindowLoaded(object sender, RoutedEventArgs e) {
      var vm = DataContext as ReportConfigurationViewModel;
      if (vm == null)
        return;

      // When no plugin is enabled, FirstOrDefault gives null and nothing is selected.
      listBoxPlugins.SelectedItem = vm.Plugins.FirstOrDefault(pluginInfo => pluginInfo.IsEnabled);
    }
  }
}
