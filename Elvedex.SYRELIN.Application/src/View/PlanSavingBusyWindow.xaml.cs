/*
 * Shows a window while a given task runs and closes it when the task completes. Waiting starts
 * from the constructor. If the task fails, the error goes to ErrorHandler and the window stays
 * open with IsClosed false.
 */
namespace Elvedex.SYRELIN.Application.View
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using Elvedex.SYRELIN.Common;

    /// <summary>
    /// Interaction logic for PlanSavingBusyWindow.xaml
    /// </summary>
    public partial class PlanSavingBusyWindow : Window
    {
        private readonly Task _task;

        public PlanSavingBusyWindow(Task task)
        {
            this.InitializeComponent();
            this._task = task;
            this.WaitTask();
        }

        public bool IsClosed { get; private set; }

        private async void WaitTask()
        {
            try
            {
                // Makes the code after the await resume through the dispatcher, where Close can be
                // called.
                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }

                await this._task;
                this.IsClosed = true;

                this.Close();
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleError(ex);
            }
        }
    }
}
