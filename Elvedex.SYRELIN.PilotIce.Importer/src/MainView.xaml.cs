/*
 * Lets the user choose an export container file and a conversion log, passes both paths to the
 * view model, and runs its import inside a progress reporter. The click handler shows the two file
 * dialogs in turn, and cancelling either one ends the handler without touching the view model. The
 * import lambda disables the import button, awaits the view model's import, and re-enables the
 * button whether the import succeeded or threw. Exceptions are logged and rethrown. The handler
 * then joins any errors the reporter holds into one message, logs it and shows it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;  // OpenFileDialog
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Application.ProgressReporters;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.PilotIce.Importer.ViewModel;
using Resource = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.PilotIce.Importer
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView
    {
        #region [c-tor]

        public MainView()
        {
            this.InitializeComponent();

            // The click handler casts DataContext back to MainViewModel, so setting a DataContext
            // of another type would make that cast throw.
            this.DataContext = new MainViewModel();
        }

        #endregion

        // ------------------------------------------------------------


        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Kept as a field so the error check after StartAsync reads the reporter the import ran
        /// in; each click replaces it with a new one.
        /// </summary>
        private SingleProgressReporter _progressReporter;

        // ------------------------------------------------------------
        private void OnImportButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (MainViewModel)DataContext;

            var exportFileDialog = new OpenFileDialog
            {
                Title = Resource.SelectExportFile,
                Filter = "SYRELIN | *.rpmx"
                
            };

            var result =   exportFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as no file chosen.
            if (result != true)
            {
                return;
            }

            // The log dialog starts in a Logs folder built under the user's local application data
            // directory.
            var reportFileDialog = new OpenFileDialog
            {
                Title = Resource.SelectLoodsmanConvertionReport,
                InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"ASCON\Pilot-Converter\Logs"),
                Filter = "Log | *.log"
            };


            var reportResult = reportFileDialog.ShowDialog();

            if (reportResult != true)
            {
                return;
            }

            // Both paths are assigned only after both dialogs succeed, so a cancel leaves any
            // earlier paths unchanged.
            viewModel.ExportContainerFileName = exportFileDialog.FileName;
            viewModel.ConvertReportFileName = reportFileDialog.FileName;

            _progressReporter = new SingleProgressReporter(Resource.ImportFromLoodsman, true);
            // GetActiveWindow returns the calling thread's active window handle, which becomes the
            // owner of the progress window.
            _progressReporter.SetOwner(GetActiveWindow());

            _progressReporter.StartAsync(
                async (reporter, info) =>
                    {
                        try
                        {
                            FileLogger.Log($"Импорт данных - начало", "Importer");

                            // The button is changed through Dispatcher.Invoke so the change runs
                            // on the UI thread.
                            this.Dispatcher.Invoke(() => this.ImportButton.IsEnabled = false);

                            await viewModel.DoImportAsync(reporter, info);

                            MessageBox.Show("Импорт успешно завершен!", Resource.Information, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        catch (Exception ex)
                        {
                            FileLogger.Log(ex.Message, "Importer");
                            FileLogger.Log(ex.StackTrace, "Importer");

                            // Rethrow after logging so that the reporter collects it in Errors.
                            throw;
                        }
                        finally
                        {
                            // Runs on success and on failure alike, so a failed import never
                            // leaves the button disabled.
                            this.Dispatcher.Invoke(() => this.ImportButton.IsEnabled = true);

                            FileLogger.Log($"Импорт данных - завершение", "Importer");

                        }
                        
                    }
                );

            // Errors collected by the reporter are read once StartAsync returns, after the import.
            if (_progressReporter.HasErrors)
            {
                var sb = new StringBuilder();

                foreach (var error in _progressReporter.Errors)
                {
                    // Only each error's message is joined here, one per line, because stack traces
                    // were already logged in the catch block.
                    sb.AppendLine(error.Message);
                }

                var message = sb.ToString();

                FileLogger.Log(message, "Importer");

                MessageBox.Show(message, Resource.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

     
    }
}
