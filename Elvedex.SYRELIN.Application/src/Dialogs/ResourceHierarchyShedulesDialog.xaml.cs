/*
 * Edits resource schedules over a ResourceShedulesViewModel set as DataContext, where users add,
 * delete and pick schedules. OK rebuilds every schedule's exception schedule from its temporary
 * periods. When a new schedule was added for the selected resource, OK first attaches that
 * schedule to the resource. Cancel calls Restore before closing. Deletion is confirmed by a
 * message box hooked to the view model's delete event when the dialog loads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Telerik.Windows.Controls;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Common;
using WinContainer = System.Windows.Controls.Grid;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    public partial class ResourceHierarchyShedulesDialog
    {
        public ResourceHierarchyShedulesDialog(ResourceShedulesViewModel data)
        {
            InitializeComponent();
            DataContext = data;
            // This replaces Telerik's process-wide localization manager, so the change reaches
            // beyond this dialog.
            LocalizationManager.Manager = new CustomLocalizationManager();           
        }

        private ResourceShedulesViewModel Model => DataContext as ResourceShedulesViewModel;

        private void NameDockPanel_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var dockPanel = sender as DockPanel;
            // The drop-down gets what is left after the label, both buttons and 20 units of
            // spacing. For example, a 300-wide panel with an 80-wide label and 24-wide buttons
            // gives 300-80-24-24-20 = 152. A result of zero or less becomes 1, and the text box
            // gets the panel width minus the label and 8, clamped at 0.
            var width = dockPanel.ActualWidth - NameTextBlock.ActualWidth - AddNewButton.ActualWidth - DeleteButton.ActualWidth - 20;

            NameDropDownButton.Width = width > 0 ? width : 1;
            NameTextBox.Width = Math.Max(0, dockPanel.ActualWidth - NameTextBlock.ActualWidth - 8);
        }

        private void AddNewButton_OnClick(object sender, RoutedEventArgs e)
        {
            var addNewSheduleDialog = new AddNewSheduleDialog(Model)
            {
                Owner = Window.GetWindow(this)
            };
            addNewSheduleDialog.ShowDialog();
        }

        /// <summary>
        /// This applies the pending changes to the model and closes the dialog as accepted; the
        /// caller saves them.
        /// </summary>
        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (Model.IsNewSelectedResourceScheduleAdded)
            {
                if (Model.SelectedResource.Calendar.IsIndividualCalendar)
                {
                    // The resource's previous individual calendar is removed only when more than
                    // one other resource holds a different individual calendar.
                    if (Model.SelectedResource.Calendar.Id != default(Guid) &&
                        Model.Resources.Count(x => x.Resource.Calendar.Id != Model.SelectedResource.Calendar.Id && x.Resource.Calendar.IsIndividualCalendar) > 1)
                    {
                        var oldShedule = Model.Shedules.FirstOrDefault(s => s.Id == Model.SelectedResource.Calendar.Id);
                        Model.Shedules.Remove(oldShedule);
                    }
                }

                // The selected schedule's exception schedule is rebuilt before SetCalendar, so the
                // resource receives the current periods.
                Model.SelectedShedule.ExceptionSchedule = Model.SelectedShedule.TemporaryPeriods.CreateExceptionSchedule();

                Model.SelectedResource.SetCalendar(Model.SelectedShedule, Model.SelectedResourceParent);
            }

            foreach (var shedule in Model.Shedules)
            {
                shedule.ExceptionSchedule = shedule.TemporaryPeriods.CreateExceptionSchedule();
            }
            DialogResult = true;
        }

        private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            Model.OnDeleteShedule();
            // After the delete, the first remaining schedule becomes selected, or null if none
            // remain.
            Model.SelectedShedule = Model.Shedules.FirstOrDefault();
        }

        private void ResourceShedulesDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            Model.DeleteSheduleEvent += (s, args) =>
            {
                string message = string.Format(Ru.SYRELIN.Localization.Properties.Resources.RemovingCalendarQuestion, Model.SelectedShedule.Name);
                string title = Ru.SYRELIN.Localization.Properties.Resources.RemovingCalendar;
                // The user's Yes/No answer is passed back to the view model through args.Data.
                args.Data = ConfirmAction(title, message);
            };
        }

        private bool ConfirmAction(string title, string message)
        {
            return MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Model.Restore();
            DialogResult = false;
        }

        private void NameDropDownButton_OnDropDownOpened(object sender, EventArgs e)
        {
            if (Model.Shedules.Any(s => s.Name == ""))
            {
                // Closes the list again at once, so no other schedule can be picked while the
                // check above matches.
                NameDropDownButton.IsDropDownOpen = false;
            }
        }
    }
}
