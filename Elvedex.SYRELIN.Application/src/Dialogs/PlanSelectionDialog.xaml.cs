/*
 * Shows a selection dialog for a plan or a template, chosen by the view model's IsTemplate flag.
 * It keeps the grid layout of the plan combo box's drop-down in the
 * AddSubplanDialogGridViewSettings application setting. The layout is restored when the drop-down
 * opens and stored back when it closes, so column changes carry over to the next opening.
 */
using System;
using System.Windows;
using Elvedex.SYRELIN.Application.Controls;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Controls;
using Telerik.Windows.Controls;
using Elvedex.SYRELIN.Common.Helpers;
using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;
using Elvedex.SYRELIN.Application.Properties;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Interaction logic for PlanSelectionDialog.xaml
    /// </summary>
    public partial class PlanSelectionDialog
    {
        public PlanSelectionDialog(PlanSelectionViewModel model)
        {
            InitializeComponent();
            DataContext = model;
            Title = model.IsTemplate ? LocalizationResources.SelectTemplateHeader : LocalizationResources.SelectPlanHeader.PlanToProject(LocalizationResources.SelectPlanHeaderNetwork);
        }

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ComboBox_OnDropDownOpened(object sender, EventArgs e)
        {
            // Only a PlanComboBox has grid settings to apply, so other senders are ignored.
            if (sender is PlanComboBox ctrl)
            {
                ctrl.ApplySettings(GridViewSettings.Deserialize(Properties.Settings.Default.AddSubplanDialogGridViewSettings));
            }
        }

        private void ComboBox_OnDropDownClosed(object sender, EventArgs e)
        {
            if (sender is PlanComboBox ctrl)
            {
                // Serializes the current layout of the drop-down grid into the setting read on the
                // next opening.
                Properties.Settings.Default.AddSubplanDialogGridViewSettings = GridViewSettings.Serialize(ctrl.Settings());
            }
        }
    }
}
