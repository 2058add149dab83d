/*
 * Shows a task's journal in a dialog window, with a view model built from the task name, journal,
 * current user and task set as DataContext. Grid edits and deletions are vetoed per row through
 * the journal view model's CanEdit. When closing goes ahead, GetTaskJournalForSave is called on
 * the journal.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.PilotICE.Common.Dialogs
{
    /// <summary>
    /// Interaction logic for TaskJournalDialog.xaml
    /// </summary>
    public partial class TaskJournalDialog : Window
    {
        public TaskJournalDialog(TaskJournalDialogViewModel viewModel)
        {
            // Theme and localization are set before InitializeComponent so that the controls the
            // XAML creates pick them up.
            StyleManager.ApplicationTheme = new Windows8Theme();
            LocalizationManager.Manager = new CustomLocalizationManager();
            InitializeComponent();
            DataContext = viewModel;
        }

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            // For a window opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        /// <summary>
        /// A journal record may be changed only by the user who made it, the finish record by
        /// nobody (TaskJournalViewModel.CanEdit); a new row is the user's own once added.
        /// </summary>
        private void TaskJournal_OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // The check fails, and the edit is cancelled, when DataContext is not this view model
            // or CanEdit returns false; comparing with true treats a null result as not allowed.
            e.Cancel = (DataContext as TaskJournalDialogViewModel)?.TaskJournalViewModel.CanEdit(e.Row.Item as TaskJournalRecordViewModel) != true;
        }

        /// <summary>
        /// Deleting rows follows the same rule: not while a selected record may not be changed.
        /// </summary>
        private void TaskJournal_OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var journal = (DataContext as TaskJournalDialogViewModel)?.TaskJournalViewModel;
            // A single non-editable record in the selection disables deleting the whole selection;
            // if there is no journal, every selected record counts as non-editable.
            if (e.Command == DataGrid.DeleteCommand && ((DataGrid)sender).SelectedItems.OfType<TaskJournalRecordViewModel>()
                    .Any(r => journal?.CanEdit(r) != true))
            {
                e.CanExecute = false;
                e.Handled = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // This skips the call when an earlier handler has already cancelled the closing.
            if (!e.Cancel)
            {
                (DataContext as TaskJournalDialogViewModel)?.TaskJournalViewModel.GetTaskJournalForSave();
            }
        }
    }

    public class TaskJournalDialogViewModel
    {
        private string _taskName;
        private TaskJournalViewModel _taskJournalViewModel;
        public TaskJournalViewModel TaskJournalViewModel => _taskJournalViewModel;

        public string TaskName => _taskName;
        public bool IsReadOnly { get; set; }

        public TaskJournalDialogViewModel(string taskName, TaskJournal taskJournal, SyrelinUserInfo currentUser, TaskInfo task)
        {
            // The localization manager is set here too, so it is in place when the view model is
            // built before the dialog.
            LocalizationManager.Manager = new CustomLocalizationManager();
            _taskName = taskName;
            _taskJournalViewModel = new TaskJournalViewModel(taskJournal, currentUser, task);
        }


    }


}
