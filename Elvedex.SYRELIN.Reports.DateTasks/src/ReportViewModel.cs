/*
 * Holds the date chosen in the view as a nullable value and copies it into DateTasksReport.Date
 * whenever one is set. IsValid reports whether a date has been chosen.
 */
#region namespaces
using System;
using Elvedex.SYRELIN.Reports.BaseReport;
using Elvedex.SYRELIN.WpfTools.Mvvm;
using Ru.SYRELIN.Localization.Properties;
#endregion

namespace Elvedex.SYRELIN.Reports.DateTasks
{
	public class ReportViewModel : BaseViewModel, IReportViewModel
	{

		#region private fields

		private readonly DateTasksReport _report;
		private DateTime? _date;

		#endregion

		#region public properties

		public DateTime? Date
		{
		get { return _date; }
		set
		{
				_date = value;
				// Clearing the date leaves the report's previous Date in place, but IsValid turns
				// false.
				if (value.HasValue)
				_report.Date = value.Value;
				// Raises the change for IsValid, because it is computed from _date and has no
				// setter of its own.
				OnPropertyChanged("IsValid");
		}
		}

		#endregion
		#region constructor

		public ReportViewModel(DateTasksReport report)
		{
			_report = report;
		}

		#endregion

		#region public methods

		public bool IsValid { get { return _date.HasValue; } }

		#endregion
	}
}
