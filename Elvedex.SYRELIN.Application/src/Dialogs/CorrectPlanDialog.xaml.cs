/*
 * Shows the plan or template correction dialog over the given view model, with a title chosen by
 * its IsTemplate flag. OK closes it with a positive result.
 */
using System.Windows;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Application.ViewModel;
using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Interaction logic for CorrectPlanDialog.xaml
    /// </summary>
    public partial class CorrectPlanDialog
    {
        public CorrectPlanDialog(CorrectDialogViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
            // Templates get their own header, while plans take the plan header passed through
            // PlanToProject with its network variant.
            Title = viewModel.IsTemplate ? LocalizationResources.TemplateCorrectionHeader : LocalizationResources.PlanCorrectionHeader.PlanToProject(LocalizationResources.PlanCorrectionHeaderNetwork);
        }

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
