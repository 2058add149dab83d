/*
 * Sets the bound view model's Result to true on save and closes; any other way of closing leaves
 * Result untouched.
 */
using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.Dialogs
{
	public partial class MessageBoxDialog
	{
		public MessageBoxDialog(MessageBoxViewModel model)
		{
			InitializeComponent();
			DataContext = model;
		}

		private void SaveOnClick(object sender, RoutedEventArgs e)
		{
			(DataContext as MessageBoxViewModel).Result = true;
			Close();
		}
	}
}
