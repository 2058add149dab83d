/*
 * Runs report actions on a background worker while a modal progress window is shown, optionally
 * owned by a given window handle. Start creates the window, starts the worker once the window has
 * rendered, and blocks in ShowDialog until the worker completes and closes the window. Exceptions
 * from the action are collected in Errors rather than thrown. A Start call made while the worker
 * is busy runs its action directly through the open window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Elvedex.Common.ReportServices;

namespace Elvedex.SYRELIN.WpfTools.ReportServices
{
	public class ProgressReporter : IProgressReporter, IHaveOwnerWindow
	{
		#region Fields

		private readonly BackgroundWorker _backgroundWorker;

		private ProgressReporterWindow _window;

		private IntPtr _ownerHandle;

		#endregion

		#region Constructors

		public ProgressReporter()
		{
			_backgroundWorker = new BackgroundWorker();
			// On completion the window closes with a result that tells whether the run was
			// cancelled.
			_backgroundWorker.RunWorkerCompleted += (sender, args) => _window?.Complete(IsCancel);

			Errors = new List<Exception>();
		}

		#endregion

		#region Properties

		public List<Exception> Errors { get; private set; }

		public bool HasErrors => Errors.Any();

		public bool IsCancel { get; private set; }

		public object Result { get; set; }

		[Obsolete("Используйте метод SetOwner()")]
		public Window Owner
		{
			set { SetOwner(value); }
		}

		#endregion

		#region Public Methods

		public void SetOwner(IntPtr handle)
		{
			_ownerHandle = handle;
		}

		public void SetOwner(Window ownerWindow)
		{
			_ownerHandle = new WindowInteropHelper(ownerWindow).Handle;
		}

		public void Cancel()
		{
			_window.Cancel();
			IsCancel = true;
		}

		public void Start(Action<IProgressReporter, IReportInfo> reportAction)
		{
			Start((reporter, info, tag) => reportAction(reporter, info), (object) null);
		}

		public void Start<TArg>(Action<IProgressReporter, IReportInfo, TArg> reportAction, TArg argument)
		{
			if (!_backgroundWorker.IsBusy)
			{
				DoWorkEventHandler doWork = (sender, args) =>
				{
					try
					{
						_window.DoWork(reportAction, argument);
					}
					catch (Exception exception)
					{
						Errors.Add(exception);
					}
				};
				// The handler is attached for this run only and detached after the dialog closes,
				// so a later Start does not run earlier actions.
				_backgroundWorker.DoWork += doWork;

				IsCancel = false;
				_window = new ProgressReporterWindow(this);

				if (_ownerHandle != IntPtr.Zero)
				{
					new WindowInteropHelper(_window).Owner = _ownerHandle;
				}

				_window.ContentRendered += 
					(sender, args) => _backgroundWorker.RunWorkerAsync(argument);
				_window.ShowDialog();

				_backgroundWorker.DoWork -= doWork;
				_window = null;
			}
			else
			{
				_window.DoWork(reportAction, argument);
			}
		}

		#endregion
	}

}
