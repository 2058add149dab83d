/*
 * Edits one plan's settings in a dialog backed by an EditPlanViewModel that the second constructor
 * builds and installs as DataContext. Every handler reaches that model through Model. The handlers
 * forward grid events into it: they run its edit command, veto deletions, mirror the selection and
 * recalculate totals after a cell edit. The two combo boxes restore and save their column layout
 * through PlanListSettings. Dispose disposes the view model, which the dialog itself created.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.Controls;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Controls;
using Elvedex.SYRELIN.Controls.Controls;
using Telerik.Windows.Controls;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Data.Properties;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для PlanSettingsDialog.xaml
    /// </summary>
    public partial class PlanSettingsDialog : System.IDisposable
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public PlanSettingsDialog()
        {
            InitializeComponent();
            // Both tabs start hidden whichever constructor is used.
            this.CalendarTab.Visibility = System.Windows.Visibility.Collapsed;
            this.SourcesTab.Visibility = System.Windows.Visibility.Collapsed;
        }

        public PlanSettingsDialog(PlanMainData data, ShortPlanViewModel currentPlan, bool isReadOnly)
            : this()
        {
            // The shortlist entry is marked as opened before the edit view model is built from it.
            currentPlan.IsOpened = true;
            this.DataContext = new EditPlanViewModel(data, currentPlan, NavigationManager.Instance.Services, isReadOnly);
            // A template gets its own title; otherwise both plan-title resources go to
            // ResourceHelper.PlanToProject, which returns the title.
            this.Title = this.Model.IsTemplate ? Ru.SYRELIN.Localization.Properties.Resources.TemplateProperties : ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanProperties, Ru.SYRELIN.Localization.Properties.Resources.PlanPropertiesNetwork);
        }

        public EditPlanViewModel Model
        {
            get
            {
                // A plain cast: this returns null while DataContext is unset, so handlers that use
                // Model need the second constructor to have run, and any other DataContext type
                // throws InvalidCastException.
                return (EditPlanViewModel)this.DataContext;
            }
        }

        /// <summary>
        /// The saved layout is applied on every open, so changes saved when the list was last
        /// closed carry over to the next open, in this dialog or a later one.
        /// </summary>
        private void ResourceComboBox_OnDropDownOpened(object sender, System.EventArgs e)
        {
            (sender as ExtendedComboBox)?.ApplySettings(GridViewSettings.Deserialize(PlanListSettings.Default.ResourceComboBoxSettings));
        }
        private void ResourceComboBox_OnDropDownClosed(object sender, System.EventArgs e)
        {
            // The layout is written back to PlanListSettings.Default on close; the next open
            // restores it.
            if (sender is ExtendedComboBox)
                PlanListSettings.Default.ResourceComboBoxSettings = GridViewSettings.Serialize(((ExtendedComboBox)sender).Settings());
        }
        private void InitiatorComboBox_OnDropDownOpened(object sender, System.EventArgs e)
        {
            (sender as ExtendedComboBox)?.ApplySettings(GridViewSettings.Deserialize(PlanListSettings.Default.InitiatorComboBoxSettings));
        }
        private void InitiatorComboBox_OnDropDownClosed(object sender, System.EventArgs e)
        {
            if (sender is ExtendedComboBox)
                PlanListSettings.Default.InitiatorComboBoxSettings = GridViewSettings.Serialize(((ExtendedComboBox)sender).Settings());
        }

        private void ResourceDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on a row edits; other senders do nothing.
            if (!(sender is DataGridRow)) { return; }

            var command = Model.PlanScheduleViewModel.EditResourceCommand;

            // The command is run only when it allows it.
            if (command.CanExecute(System.EventArgs.Empty))
            {
                command.Execute(System.EventArgs.Empty);
            }
        }
        private void OnResourceScheduleDeleting(object sender, GridViewDeletingEventArgs e)
        {
            // The grid's own delete is cancelled when the schedule model forbids removing
            // resources.
            if (!Model.PlanScheduleViewModel.CanDeleteResources())
                e.Cancel = true;
        }

        private void OnResourceScheduleSelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // Removals are applied before additions, so an item listed in both ends up selected.
            foreach (ResourcePlanSheduleViewModel item in e.RemovedItems.OfType<ResourcePlanSheduleViewModel>())
                Model.PlanScheduleViewModel.SelectedItems.Remove(item);

            foreach (ResourcePlanSheduleViewModel item in e.AddedItems.OfType<ResourcePlanSheduleViewModel>())
                Model.PlanScheduleViewModel.SelectedItems.Add(item);
        }

        public void Dispose()
        {
            ((System.IDisposable)DataContext).Dispose();
        }

        private void PaidList_OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            Model.Payments.UpdatePaidCost?.Invoke();
        }

        private void CertificatesList_OnCellEditEnded(object sender, GridViewCellEditEndedEventArgs e)
        {
            // Totals are recalculated after each finished cell edit in the certificates grid.
            Model.AcceptanceCertificates.UpdateTotalAmount();
        }

        private void RadGrid_OnPreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        private void OkOnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // A read-only dialog only shows the plan; it is closed without applying anything.
            DialogResult = !Model.IsReadOnly;
        }

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void EditPaidListClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Forces any cell still in edit mode to commit, so its value reaches the view model.
            PaidList.CommitEdit();
        }
        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        private void EditCertListClick(object sender, System.Windows.RoutedEventArgs e)
        {
            CertificatesList.CommitEdit();
        }

        private void PlanSettingsDialog_OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The project tree is loaded when the dialog is loaded, and the name box is focused
            // only then, because WPF focus takes effect only on loaded elements.
            this.projectControl.ProjectList = PlanListViewModel.GetProjectsTreeItems(NavigationManager.Instance.Services);
            this.txtName.Focus();
        }
    }
}
