using System;
using System.ComponentModel;
using System.Windows.Threading;
using Elvedex.Common.ReportServices;

namespace Elvedex.SYRELIN.WpfTools.ReportServices
{
	/// <summary>
	/// Progress of one action in the ProgressReporterWindow. The action reports from the worker
	/// thread; the values change on the window's dispatcher, where the bindings read them.
	/// </summary>
	public class ReportInfo : IReportInfo, INotifyPropertyChanged
	{
		private readonly Dispatcher _dispatcher;

		private int _completed;

		private string _info;

		private bool _isIndeterminate;

		public ReportInfo(Dispatcher dispatcher)
		{
			_dispatcher = dispatcher;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Percent done, 0 to 100
		/// </summary>
		public int Completed
		{
			get { return _completed; }
			private set
			{
				_completed = value;
				OnPropertyChanged("Completed");
			}
		}

		public string Info
		{
			get { return _info; }
			private set
			{
				_info = value;
				OnPropertyChanged("Info");
			}
		}

		/// <summary>
		/// Set by the window's Cancel; the action reads it and stops.
		/// </summary>
		public bool IsCancel { get; set; }

		public bool IsIndeterminate
		{
			get { return _isIndeterminate; }
			set
			{
				Update(() =>
				{
					_isIndeterminate = value;
					OnPropertyChanged("IsIndeterminate");
				});
			}
		}

		public void ReportProgress(int completed)
		{
			Update(() => Completed = completed);
		}

		public void ReportProgress(string info)
		{
			Update(() => Info = info);
		}

		public void ReportProgress(int completed, string info)
		{
			Update(() =>
			{
				Completed = completed;
				Info = info;
			});
		}

		public override string ToString()
		{
			return IsIndeterminate ? Info : string.Format("{0} ({1}%)", Info, Completed);
		}

		private void Update(Action action)
		{
			if (_dispatcher == null || _dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				_dispatcher.Invoke(action);
			}
		}

		private void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
