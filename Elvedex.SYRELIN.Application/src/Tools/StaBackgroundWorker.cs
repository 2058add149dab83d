using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Фоновый исполнитель, как BackgroundWorker, но работа идёт в отдельном STA-потоке со своим
    /// диспетчером, чтобы в ней можно было создавать элементы WPF. Ход работы и её завершение
    /// сообщаются в потоке, который её запустил.
    /// </summary>
    public class StaBackgroundWorker : IDisposable
    {
        private SynchronizationContext _callerContext;
        private Dispatcher _dispatcher;
        private volatile bool _aborted;

        public event Func<object, DoWorkEventArgs, Task> DoWork;

        public event ProgressChangedEventHandler ProgressChanged;

        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        public bool WorkerReportsProgress { get; set; }

        public bool IsBusy { get; private set; }

        public void RunWorkerAsync(object argument)
        {
            if (IsBusy)
            {
                throw new InvalidOperationException("The worker is already running.");
            }

            IsBusy = true;
            _aborted = false;
            _callerContext = SynchronizationContext.Current ?? new SynchronizationContext();
            var thread = new Thread(() => Run(argument)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public void ReportProgress(int percentProgress, object userState)
        {
            if (!WorkerReportsProgress)
            {
                throw new InvalidOperationException("The worker does not report progress.");
            }

            _callerContext.Post(state => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percentProgress, userState)), null);
        }

        /// <summary>
        /// Прерывает работу: диспетчер потока останавливается, завершение приходит с Cancelled.
        /// </summary>
        public void Abort()
        {
            _aborted = true;
            _dispatcher?.BeginInvokeShutdown(DispatcherPriority.Send);
        }

        public void Dispose()
        {
            if (IsBusy)
            {
                Abort();
            }
        }

        private void Run(object argument)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            var args = new DoWorkEventArgs(argument);
            Exception error = null;
            _dispatcher.BeginInvoke(new Action(async () =>
            {
                try
                {
                    if (DoWork != null)
                    {
                        await DoWork(this, args);
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    _dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
                }
            }));
            Dispatcher.Run();

            bool cancelled = _aborted || args.Cancel;
            var completedArgs = new RunWorkerCompletedEventArgs(cancelled || error != null ? null : args.Result, error, cancelled);
            _callerContext.Post(state =>
            {
                IsBusy = false;
                RunWorkerCompleted?.Invoke(this, completedArgs);
            }, null);
        }
    }
}
