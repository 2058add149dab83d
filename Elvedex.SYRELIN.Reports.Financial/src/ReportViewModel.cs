using System;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.WpfTools.Mvvm;

namespace Elvedex.SYRELIN.Reports.Financial
{
    public class ReportViewModel : BaseViewModel
    {
        private readonly FinancialReport _report;

        public ReportViewModel(FinancialReport report)
        {
            _report = report;
        }

        public DateTime StartDate
        {
            get { return _report.StartDate; }
            set
            {
                if (_report.StartDate != value)
                {
                    // The start is snapped to the 1st of its month, so month keys and the total
                    // start on a month boundary.
                    _report.StartDate = new DateTime(value.Year, value.Month, 1);
                    OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => StartDate));
                    // When the period would be inverted, the finish is pulled up to the last day of
                    // the new start's month so that StartDate ≤ FinishDate holds.
                    if (_report.FinishDate < _report.StartDate)
                    {
                        _report.FinishDate = new DateTime(_report.StartDate.Year, _report.StartDate.Month,
                            DateTime.DaysInMonth(_report.StartDate.Year, _report.StartDate.Month));
                        OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => FinishDate));
                    }
                }
            }
        }

        public DateTime FinishDate
        {
            get { return _report.FinishDate; }
            set
            {
                if (_report.FinishDate != value)
                {
                    // The finish is snapped to the last day of its month, so that month is counted
                    // in full.
                    _report.FinishDate = new DateTime(value.Year, value.Month,
                        DateTime.DaysInMonth(value.Year, value.Month));
                    OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => FinishDate));
                    // Setting the start to the 1st of the finish month keeps the bounds ordered, and
                    // the start still falls on the 1st.
                    if (_report.StartDate > _report.FinishDate)
                    {
                        _report.StartDate = new DateTime(_report.FinishDate.Year, _report.FinishDate.Month, 1);
                        OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => StartDate));
                    }
                }
            }
        }
    }
}
