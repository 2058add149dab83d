/*
 * Shows a grid of layouts bound to a LayoutsDialogViewModel and turns the view model's events into
 * grid actions: a text filter on the layout name column and the selection of a given layout.
 * Handlers move from the old view model to the new one whenever the data context changes, and are
 * removed when the window closes. Closing is refused while the view model is busy. A double-click
 * on a row makes it current and selected, then runs the apply command if it can execute.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.ViewModel.Layouts;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using FilterOperator = Telerik.Windows.Data.FilterOperator;

namespace Elvedex.SYRELIN.Application.Dialogs
{
	public partial class LayoutsDialog : Window
	{
		private LayoutsDialogViewModel _viewModel;

		public LayoutsDialog()
		{
			InitializeComponent();
			Closing += (sender, args) =>
			{
				if (_viewModel?.IsBusy == true)
				{
					args.Cancel = true;
				}
				else
				{
					RemoveViewModelEvents(_viewModel);
				}
			};
		}

		private void LayoutsDialog_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
		{
			RemoveViewModelEvents(_viewModel);
			// The cast throws if the new context is another type; a null context leaves no
			// handlers attached.
			_viewModel = (LayoutsDialogViewModel) DataContext;
			SetViewModelEvents(_viewModel);
		}

		private void SetViewModelEvents(LayoutsDialogViewModel viewModel)
		{
			if (viewModel != null)
			{
				viewModel.FilterLayouts += ViewModelOnFilterLayouts;
				viewModel.NeedSelectLayout += ViewModelOnNeedSelectLayout;
			}
		}

		private void RemoveViewModelEvents(LayoutsDialogViewModel viewModel)
		{
			if (viewModel != null)
			{
				viewModel.FilterLayouts -= ViewModelOnFilterLayouts;
				viewModel.NeedSelectLayout -= ViewModelOnNeedSelectLayout;
			}
		}

		private void ViewModelOnFilterLayouts(object sender, Common.EventArg<string> args)
		{
			var filterDescriptor = LayoutNameColumn.ColumnFilterDescriptor;
			// Suspending notifications lets the operator, case flag and value be set as one
			// change, so the grid filters once with the final settings rather than after each
			// assignment.
			filterDescriptor.SuspendNotifications();
			var descriptor = filterDescriptor.FieldFilter.Filter1;
			descriptor.Operator = FilterOperator.Contains;
			descriptor.IsCaseSensitive = false;
			descriptor.Value = args.Data;
			filterDescriptor.ResumeNotifications();
			LayoutsGridView.ExpandAllGroups();
		}

		private void ViewModelOnNeedSelectLayout(object sender, Common.EventArg<LayoutViewModel> args)
		{
			LayoutsGridView.SelectedItem = args.Data;
		}

		private async void LayoutsGridView_OnLoaded(object sender, RoutedEventArgs args)
		{
			await _viewModel.RefreshLayoutsAsync(false);
		}

		private void LayoutsGridView_OnMouseDoubleClick(object sender, MouseButtonEventArgs args)
		{
			var parent = (args.OriginalSource as FrameworkElement)?.ParentOfType<GridViewRow>();
			if (parent == null)
				return;
			parent.IsCurrent = true;
			parent.IsSelected = true;
			if (_viewModel.ApplySelectedLayoutCommand.CanExecute(null))
				_viewModel.ApplySelectedLayoutCommand.Execute(null);
		}
	}
}
