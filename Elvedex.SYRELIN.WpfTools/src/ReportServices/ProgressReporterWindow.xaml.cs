/*
 * Modal progress window that runs report actions on behalf of a ProgressReporter and shows a
 * ReportInfo row for each action while it runs. UI changes go through the window's dispatcher,
 * because the actions run on the worker thread.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Elvedex.Common.ReportServices;

namespace Elvedex.SYRELIN.WpfTools.ReportServices
{
	public partial class ProgressReporterWindow
	{
		#region Fields

		private readonly ProgressReporter _progressReporter;

		#endregion

		#region Constructors

		internal ProgressReporterWindow(ProgressReporter progressReporter)
		{
			_progressReporter = progressReporter;

			ControlHelper.InitializeControlDefaults(this, this);
			InitializeComponent();

			Reports = new ObservableCollection<ReportInfo>();
		}

		#endregion

		#region Properties

		public ObservableCollection<ReportInfo> Reports { get; private set; }

		#endregion

		#region Public Methods

		public void Cancel()
		{
			SelfUpdate(() =>
			{
				buttonCancel.IsEnabled = false;
				buttonCancel.Content = "Отмена...";
				foreach (var reportInfo in Reports)
				{
					reportInfo.IsCancel = true;
				}
			});
		}

		#endregion

		#region Event Handling

		protected override void OnClosing(CancelEventArgs e)
		{
			// A close while the work is still running becomes a cancel request, and the window
			// stays open. For example, the Cancel button sets DialogResult to false, this branch
			// cancels, and when the worker then finishes, Complete sets DialogResult to false
			// again with IsCancel true, so the window closes.
			if (!_progressReporter.IsCancel && DialogResult != true)
			{
				_progressReporter.Cancel();
				e.Cancel = true;
			}
			base.OnClosing(e);
		}

		private void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		#endregion

		#region Internal Methods

		public void DoWork<TArg>(Action<IProgressReporter, IReportInfo, TArg> reportAction, TArg argument)
		{
			var reportInfo = new ReportInfo(Dispatcher);
			SelfUpdate(() => Reports.Add(reportInfo));
			reportAction(_progressReporter, reportInfo, argument);
			SelfUpdate(() => Reports.Remove(reportInfo));
		}

		private void SelfUpdate(Action action)
		{
			if (Dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				Dispatcher.Invoke(action);
			}
		}

		public void Complete(bool isCancel)
		{
			// The result is true when the work finished normally, which lets OnClosing pass.
			DialogResult = !isCancel;
		}

		#endregion
	}

}
