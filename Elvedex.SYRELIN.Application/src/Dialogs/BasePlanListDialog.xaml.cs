/*
 * Keeps each base plan's IsChecked flag in step with the grid's row selection, and drives a
 * three-state select-all check box from those flags. When rows are selected or unselected, the
 * plans' flags are set or cleared. The header box then shows true when every plan is checked, null
 * (indeterminate) when only some are, and false when none are. Clicking the box selects or clears
 * all rows, which comes back through the same selection handler. Every flag is cleared on load,
 * and disposing the dialog disposes its view model.
 */
using System;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.Dialogs
{
	public partial class BasePlanListDialog : IDisposable
	{
		public BasePlanListDialog(BasePlanListViewModel model)
		{
			InitializeComponent();
			DataContext = model;
			Title = Ru.SYRELIN.Localization.Properties.Resources.BasePlansHeader;
		}

		/// <summary>
		/// The cast assumes DataContext is still the view model given to the constructor; any other
		/// type throws InvalidCastException.
		/// </summary>
		private BasePlanListViewModel Model => (BasePlanListViewModel)DataContext;

		private void GridViewSelectionChanged(object sender, SelectionChangeEventArgs e)
		{
			if (e.RemovedItems.Any())
			{
				foreach (var item in e.RemovedItems)
				{
					var plan = item as BasePlanViewModel;
					if (plan != null)
					{
						plan.IsChecked = false;
					}
				}
				if (Model.BasePlans.Any(plan => plan.IsChecked))
				{
					SelectAllCheckBox.IsChecked = null;
				}
				else
				{
					SelectAllCheckBox.IsChecked = false;
				}
			}

			if (e.AddedItems.Any())
			{
				foreach (var item in e.AddedItems)
				{
					var plan = item as BasePlanViewModel;
					if (plan != null)
					{
						plan.IsChecked = true;
					}

					// Evaluated after each added item. For example, with 3 plans and 2 checked the
					// box ends up null, and once all 3 are checked it becomes true.
					if (Model.BasePlans.All(p => p.IsChecked))
					{
						SelectAllCheckBox.IsChecked = true;
					}

					if (Model.BasePlans.Any(p => p.IsChecked))
					{
						if (!Model.BasePlans.All(p => p.IsChecked))
						{
							SelectAllCheckBox.IsChecked = null;
						}
					}
				}
			}
		}

		public void Dispose()
		{
			Model.Dispose();
		}

		private void SelectAllCheckBox_OnClick(object sender, RoutedEventArgs e)
		{
			if (SelectAllCheckBox.IsChecked == true)
			{
				BasePlanListGrid.Focus();
				BasePlanListGrid.SelectAll();
			}
			else
			{
				BasePlanListGrid.UnselectAll();
			}
		}

		private void BasePlanListDialog_OnLoaded(object sender, RoutedEventArgs e)
		{
			foreach (var plan in Model.BasePlans)
			{
				plan.IsChecked = false;
			}
		}
	}
}
