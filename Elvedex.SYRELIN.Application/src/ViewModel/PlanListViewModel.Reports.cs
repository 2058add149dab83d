/*
 * Each report command is built lazily on first read and then reused. When run, it builds a report
 * view model from the list's data: ActualPlans, FiltredProjects, FlexyTable, or the list itself.
 * It then passes that model's ActiveReport to RunReportAsync, together with a factory for the
 * report dialog and a delegate that reads ShowWhenDone. RunReportAsync shows the report dialog
 * through AllTasksReport, then a save dialog through ShowSaveFileDialog. It prepares the data and
 * writes the Excel file only after both dialogs return true. Every command is disabled while
 * IsDisableReportsRibbon is set, and the financial and time-sheet reports also need a read
 * permission.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Win32;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.ViewModel.Reports;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Reports.BaseReport;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Отчёты по списку планов: команда открывает окно отчёта и выгружает выбранный отчёт в Excel.
    /// </summary>
    public partial class PlanListViewModel
    {
        #region Поля команд отчётов

        /// <summary>
        /// Backing fields for the report commands; each is filled on the first read of its property
        /// and returned unchanged afterwards.
        /// </summary>
        private CommandViewModel _allTasksReportCommand;
        private CommandViewModel _hoursWorkedReportCommand;
        private CommandViewModel _financialReportCommand;
        private CommandViewModel _timeSheetRecordsReportCommand;
        private CommandViewModel _quarterlyReportCommand;
        private CommandViewModel _plansReportCommand;

        #endregion

        #region Команды отчётов

        /// <summary>
        /// The ?? assignment builds the command only once. The type name and property name passed
        /// to the factory identify this command among those the factory creates.
        /// </summary>
        public CommandViewModel AllTasksReportCommand => _allTasksReportCommand ?? (_allTasksReportCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(() =>
            {
                // The works of every shown plan are gathered into one list when the command runs,
                // not when it is created, so the report sees the plans as they are at that moment.
                var reportVm = new AllTasksReportViewModel(ActualPlans.SelectMany(plan => plan.Model.TaskItems.Select(work =>
                {
                    // The report's Project and Plan columns are read from the work, which is given them here from its plan.
                    work.ProjectName = plan.ProjectShowabeName;
                    work.PlanName = plan.PlanName;
                    return work;
                })).ToList());
                // The dialog is passed as a factory, so it is built only after RunReportAsync has
                // checked that a report exists. ShowWhenDone is read through a lambda after the
                // dialogs close, so a change the user makes in the report window still counts.
                return RunReportAsync(reportVm.ActiveReport, () => new AllTasksReportDialog(reportVm), () => reportVm.ShowWhenDone);
            }, () => !IsDisableReportsRibbon, GetType().FullName, nameof(AllTasksReportCommand)),
            Resources.AllWorksForSelectedResources, "AllTasksReport"));

        public CommandViewModel HoursWorkedReportCommand => _hoursWorkedReportCommand ?? (_hoursWorkedReportCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(() =>
            {
                // ToList takes a snapshot of the shown plans at the time the command runs.
                var reportVm = new HoursWorkedForResourcesReportViewModel(ActualPlans.ToList());
                return RunReportAsync(reportVm.ActiveReport, () => new AllTasksReportDialog(reportVm), () => reportVm.ShowWhenDone);
            }, () => !IsDisableReportsRibbon, GetType().FullName, nameof(HoursWorkedReportCommand)),
            Resources.EmployeesLoad, "HoursWorkedReport"));

        /// <summary>
        /// Финансовый отчёт по показанным планам; период по умолчанию — текущий год, в окне отчёта
        /// его можно изменить.
        /// </summary>
        public CommandViewModel FinancialReportCommand => _financialReportCommand ?? (_financialReportCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(() =>
            {
                var reportVm = new FinancialReportViewModel(FiltredProjects, new DateTime(DateTime.Today.Year, 1, 1), new DateTime(DateTime.Today.Year, 12, 31));
                // The financial command is disabled while _financePermission is null, because
                // null?.CanReadFinances gives null and null == true is false.
                return RunReportAsync(reportVm.ActiveReport, () => new AllTasksReportDialog(reportVm), () => reportVm.ShowWhenDone);
            }, () => !IsDisableReportsRibbon && _financePermission?.CanReadFinances == true, GetType().FullName, nameof(FinancialReportCommand)),
            Resources.FinancialReport, "FinancialReport"));

        public CommandViewModel TimeSheetRecordsReportCommand => _timeSheetRecordsReportCommand ?? (_timeSheetRecordsReportCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(() =>
            {
                // Plan infos and projects are taken from the same ActualPlans. Distinct keeps one
                // entry per project, so several plans of one project give one project.
                var reportVm = new TimeSheetRecordsReportViewModel(ActualPlans.Select(plan => plan.Model.PlanInfo).ToList(),
                    ActualPlans.Select(plan => plan.Project).Distinct().ToList());
                // Like the financial report, this command is disabled while _timeSheetsPermission
                // is null or denies reading effort reports.
                return RunReportAsync(reportVm.ActiveReport, () => new AllTasksReportDialog(reportVm), () => reportVm.ShowWhenDone);
            }, () => !IsDisableReportsRibbon && _timeSheetsPermission?.CanReadEffortReports == true, GetType().FullName, nameof(TimeSheetRecordsReportCommand)),
            Resources.EmployeesTimeSheets, "TimeSheetRecordsReport"));

        public CommandViewModel QuarterlyReportCommand => _quarterlyReportCommand ?? (_quarterlyReportCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(() =>
            {
                // This report receives the list view model itself rather than a list of plans.
                var reportVm = new QuarterlyResourcesReportViewModel(this);
                return RunReportAsync(reportVm.ActiveReport, () => new AllTasksReportDialog(reportVm), () => reportVm.ShowWhenDone);
            }, () => !IsDisableReportsRibbon, GetType().FullName, nameof(QuarterlyReportCommand)),
            Resources.QuarterlyReport, "QuarterlyReport"));

        /// <summary>
        /// Отчёт по показанным планам с колонками таблицы списка.
        /// </summary>
        public CommandViewModel PlansReportCommand => _plansReportCommand ?? (_plansReportCommand = new CommandViewModel(
            _commandsFactory.CreateAsyncRelayCommand(() =>
            {
                // The report takes its columns from FlexyTable, which is why the command is
                // disabled while FlexyTable is null.
                var reportVm = new PlanListPlansReportViewModel(FlexyTable, FiltredProjects);
                return RunReportAsync(reportVm.ActiveReport, () => new AllTasksReportDialog(reportVm), () => reportVm.ShowWhenDone);
            }, () => !IsDisableReportsRibbon && FlexyTable != null, GetType().FullName, nameof(PlansReportCommand)),
            ResourceHelper.PlanToProject(Resources.PlansReport, Resources.PlansReportNetwork), "PlansReport"));

        #endregion

        /// <summary>
        /// Окно отчёта открывается, только если отчёт с нужным описанием загружен (заголовок окна
        /// берётся из него). Данные собираются после выбора файла, по настройкам из окна.
        /// </summary>
        private async Task RunReportAsync(IReport report, Func<AllTasksReportDialog> createDialog, Func<bool> showWhenDone)
        {
            // Short-circuit order matters here: createDialog runs only when a report exists. With
            // no AllTasksReport subscriber, ?.Invoke gives null, which is not true, so nothing is
            // exported. A cancelled dialog stops the export in the same way.
            if (report == null || AllTasksReport?.Invoke(createDialog()) != true)
            {
                return;
            }
            // A horizontal report is given the dispatcher of the thread running this method,
            // captured here before the first await.
            if (report is HorizontalReportBase horizontalReport)
            {
                horizontalReport.Dispatcher = Dispatcher.CurrentDispatcher;
            }
            // The save dialog proposes the report's description as the file name. AddExtension
            // appends .xlsx when the user types a name without it.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                AddExtension = true,
                Filter = "Excel Workbook (*.xlsx)|*.xlsx",
                FileName = report.Description,
                CheckPathExists = true,
                OverwritePrompt = true
            };
            // As with the report dialog, a missing subscriber or a cancelled save dialog ends the
            // method without preparing any data.
            if (ShowSaveFileDialog?.Invoke(saveFileDialog) == true)
            {
                // The data is collected only after a file is chosen, and the awaited preparation
                // finishes before Report writes to that file.
                await report.PrepareReportData();
                report.Report(OutputPluginType.Excel, saveFileDialog.FileName, showWhenDone());
            }
        }
    }
}
