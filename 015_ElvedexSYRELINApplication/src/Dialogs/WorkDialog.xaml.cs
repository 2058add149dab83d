using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels;
using Elvedex.SYRELIN.CommonInterfaces;
using Xceed.Wpf.Toolkit;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для WorkDialog.xaml
    /// </summary>
    public partial class WorkDialog : Window
    {
        public WorkDialog(WorkEditViewModel work)
        {
            // The DataContext is set before InitializeComponent so XAML bindings resolve against
            // the work view model from the start.
            this.DataContext = work;
            InitializeComponent();

            // The chat and user-rights tabs are hidden regardless of the work item.
            this.tabTaskChat.Visibility = Visibility.Collapsed;
            this.tabUserRights.Visibility = Visibility.Collapsed;
        }

        private WorkEditViewModel _viewModel => (WorkEditViewModel)this.DataContext;

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private async void TabTaskChat_OnGotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
