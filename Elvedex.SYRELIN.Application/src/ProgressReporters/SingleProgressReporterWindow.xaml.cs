/*
 * Modal dialog that hands its own ReportInfo to a reporter's action and stays open until Complete
 * sets DialogResult. Cancel requests are marshalled to the dialog's thread and flag
 * Report.IsCancel for the action.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.WpfTools;
using Elvedex.SYRELIN.WpfTools.ReportServices;

using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ProgressReporters
{
    /// <summary>
    /// Interaction logic for SingleProgressReporterWindow.xaml
    /// </summary>
    internal partial class SingleProgressReporterWindow
    {
        private readonly SingleProgressReporter _progressReporter;

        public SingleProgressReporterWindow(SingleProgressReporter progressReporter){
            _progressReporter = progressReporter;
            ControlHelper.InitializeControlDefaults(this, this);
            // Report is assigned before InitializeComponent, so it already exists while the XAML
            // content is built.
            Report = new ReportInfo(Dispatcher);
            InitializeComponent();
            Title = progressReporter.Title;
        }

        public ReportInfo Report { get; private set; }

        public bool CanBeCanceled => _progressReporter.CanBeCanceled;

        public void Cancel(){
            // When canceling is not allowed, the request changes neither the button nor Report.
            if (!CanBeCanceled)
                return;
            SelfUpdate(
                () => {
                    CancelButton.IsEnabled = false;
                    CancelButton.Content = Ru.SYRELIN.Localization.Properties.Resources.Cancelation;
                    Report.IsCancel = true;
                });
        }

        public void DoWork<TArg>(Action<IProgressReporter, IReportInfo, TArg> reportAction, TArg arg){
            reportAction(_progressReporter, Report, arg);
        }

        public async Task DoWorkAsync<TArg>(Func<IProgressReporter, IReportInfo, TArg, Task> reportAction, TArg arg){
            await reportAction(_progressReporter, Report, arg);
        }

        public void Complete(bool isCancel){
            // Setting DialogResult closes the modal window: a canceled run gives false, a finished
            // one gives true.
            DialogResult = !isCancel;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs args){
            // Closing an unfinished, uncanceled run is refused and turned into a cancel request;
            // the dialog then closes later through Complete.
            if (!_progressReporter.IsCancel && !(DialogResult == true)){
                args.Cancel = true;
                if (!CanBeCanceled)
                    return;
                _progressReporter.Cancel();
            }
            base.OnClosing(args);
        }

        private void SelfUpdate(Action action){
            // From another thread, Dispatcher.Invoke blocks the caller until the action has run on
            // the dialog's thread.
            if (Dispatcher.CheckAccess()){
                action();
                return;
            }
            Dispatcher.Invoke(action);
        }
    }
}
