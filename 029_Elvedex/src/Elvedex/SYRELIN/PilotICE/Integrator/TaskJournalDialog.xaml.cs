/*
 * Shows a task journal in a WPF window and exposes the task name and journal view model to its
 * bindings. The dialog model builds the journal view model from the given journal and the current
 * user's info. When the window closes without being cancelled, the journal is prepared for saving.
 */
using System.ComponentModel;
using System.Windows;
using Elvedex.SYRELIN.PilotIce.Services;

namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    /// <summary>
    /// Логика взаимодействия для TaskJournalDialog.xaml
    /// </summary>
    public partial class TaskJournalDialog : Window
    {
        public TaskJournalDialog(TaskJournalDialogViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // This runs only if no earlier handler has cancelled the close, and it relies on
            // DataContext still being the view model set in the constructor.
            if (!e.Cancel)
                (this.DataContext as TaskJournalDialogViewModel).TaskJournalViewModel
                    .GetTaskJournalForSave();
        }
    }

    public class TaskJournalDialogViewModel
    {
        #region ---private fields---

        private string _taskName;
        private global::SYRELIN.ViewModel.TaskJournalViewModels.TaskJournalViewModel _taskJournalViewModel;

        #endregion

        #region ---constructor---

        public TaskJournalDialogViewModel(string taskName, Data.Models.TaskJournal taskJournal)
        {
            _taskName = taskName;
            // The current user's info is read once here and passed to the journal view model when
            // it is built.
            var userService = PilotIceServiceInitializer.GetUserService();
            _taskJournalViewModel =
                new global::SYRELIN.ViewModel.TaskJournalViewModels.TaskJournalViewModel(taskJournal, userService.GetCurrentUserInfo());
        }

        #endregion

        #region ---public gettes---

        public global::SYRELIN.ViewModel.TaskJournalViewModels.TaskJournalViewModel TaskJournalViewModel => _taskJournalViewModel;
        public string TaskName => _taskName;

        #endregion
    }
}
