/*
 * Shows a modal progress dialog while a report action runs, and collects the action's exceptions
 * in Errors. Start runs the action on a BackgroundWorker thread once the dialog has rendered,
 * while StartAsync awaits it on the dialog's thread. In both, ShowDialog blocks the caller until
 * the window's Complete closes it with the current IsCancel. SetOwner only takes effect for
 * dialogs opened after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

using Elvedex.Common.Annotations;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.WpfTools.ReportServices;

namespace Elvedex.SYRELIN.Application.ProgressReporters
{
    public class SingleProgressReporter : IProgressReporter, IHaveOwnerWindow
    {
        private BackgroundWorker _backgroundWorker;

        private SingleProgressReporterWindow _window;

        /// <summary>
        /// IntPtr.Zero leaves the dialog without an owner.
        /// </summary>
        private IntPtr _ownerHandle;

        public SingleProgressReporter(string title, bool canBeCanceled = true)
        {
            Title = title;
            CanBeCanceled = canBeCanceled;
            Errors = new List<Exception>();
        }

        public string Title { get; }

        public bool CanBeCanceled { get; }

        public bool HasErrors => Errors.Count != 0;

        [NotNull]
        public List<Exception> Errors { get; }

        public bool IsCancel { get; private set; }

        [CanBeNull]
        public object Result { get; set; }

        public void SetOwner(IntPtr handle){
            _ownerHandle = handle;
        }

        public void SetOwner([NotNull] Window ownerWindow){
            _ownerHandle = new WindowInteropHelper(ownerWindow).Handle;
        }

        /// <summary>
        /// IsCancel is set even when the window ignores the request because CanBeCanceled is false.
        /// </summary>
        public void Cancel(){
            _window.Cancel();
            IsCancel = true;
        }

        public void Start([NotNull] Action<IProgressReporter, IReportInfo> reportAction){
            Start<object>((reporter, info, arg) => reportAction(reporter, info), null);
        }

        public void Start<TArg>([NotNull] Action<IProgressReporter, IReportInfo, TArg> reportAction,
                                [CanBeNull] TArg arg){
            // The worker and its completion handler are created once and reused; the handler runs
            // on the dialog's thread because RunWorkerAsync is called from ContentRendered.
            if (_backgroundWorker == null){
                _backgroundWorker = new BackgroundWorker();
                _backgroundWorker.RunWorkerCompleted += (sender, args) => { _window?.Complete(IsCancel); };
            }
            // A busy worker means a dialog is already running work, for example when Start is
            // called from inside an action; the new action then runs synchronously on the calling
            // thread against the open dialog.
            if (!_backgroundWorker.IsBusy){
                DoWorkEventHandler handler = (sender, args) => {
                    try{
                        _window.DoWork(reportAction, arg);
                    }
                    catch (Exception exc){
                        Errors.Add(exc);
                    }
                };
                _backgroundWorker.DoWork += handler;
                IsCancel = false;
                _window = new SingleProgressReporterWindow(this);
                if (_ownerHandle != IntPtr.Zero)
                    new WindowInteropHelper(_window).Owner = _ownerHandle;
                _window.ContentRendered += (sender, args) => { _backgroundWorker.RunWorkerAsync(arg); };
                _window.ShowDialog();
                // Removing the handler keeps the next Start from running this action again.
                _backgroundWorker.DoWork -= handler;
                _window = null;
            }
            else{
                _window.DoWork(reportAction, arg);
            }
        }

        public void StartAsync([NotNull] Func<IProgressReporter, IReportInfo, Task> reportAction){
            StartAsync<object>((reporter, info, arg) => reportAction(reporter, info), null);
        }

        public void StartAsync<TArg>([NotNull] Func<IProgressReporter, IReportInfo, TArg, Task> reportAction,
                                     [CanBeNull] TArg arg){
            // No worker is used: the action runs on the dialog's thread and yields only at its
            // awaits.
            IsCancel = false;
            _window = new SingleProgressReporterWindow(this);
            if (_ownerHandle != IntPtr.Zero)
                new WindowInteropHelper(_window).Owner = _ownerHandle;
            _window.ContentRendered += async (sender, args) => {
                try{
                    await _window.DoWorkAsync(reportAction, arg);
                }
                catch (Exception exception){
                    Errors.Add(exception);
                }
                // This runs after both success and failure, so the dialog closes in either case.
                _window?.Complete(IsCancel);
            };
            _window.ShowDialog();
            _window = null;
        }
    }
}
