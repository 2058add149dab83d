using System.Threading;
using System.Windows.Threading;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.View;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Shows the progress window (ProgressView) on a thread of its own, so it keeps moving while
    /// the calling UI thread is busy with the long job. Start while shown does nothing; Stop closes
    /// the window and ends its thread.
    /// </summary>
    public class ProgressBarTrickService : IGlobalProgressBarService
    {
        private readonly object _locker = new object();
        private Dispatcher _windowDispatcher;
        private ProgressView _window;

        public bool IsShown { get; private set; }

        public void Start(string caption = null)
        {
            lock (_locker)
            {
                if (IsShown)
                {
                    return;
                }
                IsShown = true;
                var shown = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    _windowDispatcher = Dispatcher.CurrentDispatcher;
                    _window = new ProgressView(caption);
                    _window.Closed += (s, e) => _windowDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    _window.Show();
                    shown.Set();
                    Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                // Stop may follow at once; it must find the window's dispatcher.
                shown.Wait();
            }
        }

        public void Stop()
        {
            lock (_locker)
            {
                if (!IsShown)
                {
                    return;
                }
                IsShown = false;
                var window = _window;
                _window = null;
                _windowDispatcher?.BeginInvoke(new System.Action(() => window?.Close()));
                _windowDispatcher = null;
            }
        }
    }
}
