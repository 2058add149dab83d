/*
 * Builds a report view model from the given options and binds it as the data context; the button
 * closes the dialog with a true result.
 */
using System;
using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel.FastReport;

namespace Elvedex.SYRELIN.Application.Dialogs
{
	// ReSharper disable once RedundantExtendsListEntry
	public partial class FastReportDialog : Window, IDisposable
	{
		private readonly FastReportViewModel _viewModel;

		public FastReportDialog(FastReportOptions options)
		{
			InitializeComponent();
			_viewModel = new FastReportViewModel(options);
			DataContext = _viewModel;
		}

		public void Dispose()
		{

		}

		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}
	}
}
