/*
 * Hosts several report view models in one dialog window, with a constructor overload for each
 * report type. Each overload loads the XAML, sets the title, makes the given view model the data
 * context and caps the window height. The all-tasks overload takes its title from localized
 * resources. Every other overload uses the description of the view model's active report. The OK
 * button closes the dialog with a positive result.
 */
using System.Windows;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Application.ViewModel;
using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;
using Elvedex.SYRELIN.Application.ViewModel.Reports;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Interaction logic for AllTasksReportDialog.xaml
    /// </summary>
    public partial class AllTasksReportDialog
    {
        public AllTasksReportDialog(AllTasksReportViewModel viewModel)
        {
            InitializeComponent();
            // The all-tasks report has no active report description, so its title is the localized
            // header passed through PlanToProject together with its network variant.
            Title = LocalizationResources.WorksForAllPlansHeader.PlanToProject(LocalizationResources.WorksForAllPlansHeaderNetwork);
            DataContext = viewModel;
            // Limits the window to 90% of the primary screen height, for example 972 pixels on a
            // 1080-pixel screen, so a long report scrolls instead of growing past the screen.
            MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
        }

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window, and ShowDialog then returns true to
            // the caller.
            DialogResult = true;
        }

        public AllTasksReportDialog(HoursWorkedForResourcesReportViewModel viewModel)
        {
            InitializeComponent();
            // The title comes from the view model's ActiveReport, so that report must already be
            // set when the dialog is built.
            Title = viewModel.ActiveReport.Description;
            DataContext = viewModel;
            MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
        }

        public AllTasksReportDialog(FinancialReportViewModel viewModel)
        {
            InitializeComponent();
            Title = viewModel.ActiveReport.Description;
            DataContext = viewModel;
            MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
        }
        public AllTasksReportDialog(TimeSheetRecordsReportViewModel viewModel)
        {
            InitializeComponent();
            Title = viewModel.ActiveReport.Description;
            DataContext = viewModel;
            MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
        }

        public AllTasksReportDialog(QuarterlyResourcesReportViewModel viewModel)
        {
            InitializeComponent();
            Title = viewModel.ActiveReport.Description;
            DataContext = viewModel;
            MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
        }

        public AllTasksReportDialog(PlanListPlansReportViewModel viewModel)
        {
            InitializeComponent();
            Title = viewModel.ActiveReport.Description;
            DataContext = viewModel;
            MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
        }
    }
}
