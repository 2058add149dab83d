using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels;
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

        /// <summary>
        /// A journal record may be changed only by the user who made it, the finish record by
        /// nobody (TaskJournalViewModel.CanEdit); a new row is the user's own once added.
        /// </summary>
        private void TaskJournal_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            e.Cancel = _viewModel.TaskJournalViewModel?.CanEdit(e.Row.Item as TaskJournalRecordViewModel) != true;
        }

        /// <summary>
        /// Deleting rows follows the same rule: not while a selected record may not be changed.
        /// </summary>
        private void TaskJournal_OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command == DataGrid.DeleteCommand && ((DataGrid)sender).SelectedItems.OfType<TaskJournalRecordViewModel>()
                    .Any(r => _viewModel.TaskJournalViewModel?.CanEdit(r) != true))
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        private async void TabTaskChat_OnGotFocus(object sender, RoutedEventArgs e)
        {
        }
    }
}
