/*
 * Dismisses a resource through the resource sheet view model at a date the user picks, and reports
 * save or cancel through DialogResult.
 */
using System;
using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel.ResourceSheet;

namespace Elvedex.SYRELIN.Application.Dialogs
{
	// ReSharper disable once RedundantExtendsListEntry
	public partial class DismissResourceDialog : Window
	{
		private ResourceSheetViewModel _viewModel => DataContext as ResourceSheetViewModel;

		public DismissResourceDialog(ResourceSheetViewModel viewModel)
		{
			InitializeComponent();
			DataContext = viewModel;
		}

		private void SaveOnClick(object sender, RoutedEventArgs e)
		{
			// With no date picked, DateTime.Now is used, which keeps the current time of day
			// instead of midnight.
			_viewModel.DismissResource(DatePicker.SelectedValue?.Date ?? DateTime.Now);
			DialogResult = true;
			Close();
		}

		private void CancelOnClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}
	}
}
