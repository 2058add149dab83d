using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Reports.BaseReport;
using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Выбор отчёта по плану и его настроек.
    /// </summary>
    public partial class PlanReportDialog
    {
        private readonly PlanReportViewModel _viewModel;

        public PlanReportDialog(PlanReportViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            Title = LocalizationResources.PlanReport.PlanToProject(LocalizationResources.PlanReportNetwork);
            DataContext = viewModel;
            MaxHeight = SystemParameters.PrimaryScreenHeight * 0.9;
        }

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            // Без выбранного отчёта или с неверными настройками отчёта (IsValid модели его
            // представления) формировать нечего: окно остаётся открытым.
            if (_viewModel.ActiveReport == null
                || (_viewModel.ActiveReport.ReportView as FrameworkElement)?.DataContext is IReportViewModel { IsValid: false })
            {
                return;
            }

            DialogResult = true;
        }
    }
}
