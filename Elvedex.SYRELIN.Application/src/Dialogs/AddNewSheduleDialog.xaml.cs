/*
 * Creates a new schedule in the dialog's view model. The schedule is either empty or a clone of
 * the model of BasedOnShedule, chosen by the radio button. It is then added to Shedules and made
 * the selected schedule. The data constructor fills in a default unique name and sets the
 * DataContext that Model reads, then shares the view model's Shedules with the name validation
 * rule.
 */
using System;
using System.Linq;
using System.Windows;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.ViewModel.ResourceSheet;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    public partial class AddNewSheduleDialog
    {
        public AddNewSheduleDialog()
        {
            InitializeComponent();
        }

        public AddNewSheduleDialog(ResourceShedulesViewModel data)
        {
            InitializeComponent();

            data.SheduleName = data.SetUniqNameForSelectedShedule(Ru.SYRELIN.Localization.Properties.Resources.NewCalendar);

            DataContext = data;
            // Model is read from DataContext, so this line must come after the assignment above.
            SheduleNameValidationRule.Shedules = Model.Shedules;
        }

        private ResourceShedulesViewModel Model => DataContext as ResourceShedulesViewModel;

        /// <summary>
        /// Этот обработчик служит для создания расписания
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Only an explicit false copies the base schedule. A true or null (indeterminate)
            // state produces an empty schedule.
            var newShedule = (NewSheduleRadioButton.IsChecked == false ? new SheduleViewModel((ResourceShedule)Model.BasedOnShedule.Model.Clone()) : new SheduleViewModel());
            newShedule.Id = Guid.NewGuid();
            newShedule.Name = string.Copy(NameTextBox.Text);
            newShedule.IsBaseCalendar = false;
            Model.Shedules.Add(newShedule);
            // Clearing the selection first makes the next assignment a change from null.
            Model.SelectedShedule = null;
            Model.SelectedShedule = Model.Shedules.LastOrDefault();
            DialogResult = true;

        }
    }
}
