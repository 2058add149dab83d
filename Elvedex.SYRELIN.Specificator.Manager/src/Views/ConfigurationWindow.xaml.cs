/*
 * Binds the report configuration window to its view model and, on load, selects the file name text
 * and the first enabled plugin.
 */
using System.Windows;
using System.Linq;
using Elvedex.SYRELIN.Specificator.Manager.ViewModels;
using Elvedex.SYRELIN.WpfTools;

namespace Elvedex.SYRELIN.Specificator.Manager.Views
{
	public partial class ConfigurationWindow
	{
		internal ConfigurationWindow( ReportConfigurationViewModel viewModel )
		{
			this.DataContext = viewModel;
			ControlHelper.InitializeControlDefaults( this, null );
			InitializeComponent();
		}

        private void WindowLoaded( object sender, RoutedEventArgs e )
        {
            var viewModel = this.DataContext as ReportConfigurationViewModel;
            if ( viewModel == null )
                return;

            this.FileNameTextBox.SelectAll();

            // When no plugin is enabled, FirstOrDefault yields null and the list is left with
            // nothing selected.
            this.listBoxPlugins.SelectedItem = viewModel.Plugins.FirstOrDefault( pluginInfo => pluginInfo.IsEnabled );
        }
    }
}
