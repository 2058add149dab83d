/*
 * Binds the report's settings view to a ResourceTasksReport, keeping no state of its own:
 * Resource, StartTime and EndTime read and write straight through to the report. The date setters
 * keep the range ordered. Moving the start past the end pushes the end to the close of the start's
 * day. Moving the end before the start pulls the start back to the end's midnight. Each change
 * raises notifications for the changed dates and IsValid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Reports.BaseReport;
using Elvedex.SYRELIN.WpfTools.Mvvm;

namespace Elvedex.SYRELIN.Reports.ResourceTasks
{
    public class ReportViewModel : BaseViewModel, IReportViewModel
    {
        private readonly ResourceTasksReport _report;

        public ReportViewModel(ResourceTasksReport report, IEnumerable<Resource> resources)
        {
            _report = report;
            Resources = resources;
            // Preselects the first resource, or null when the list is empty, which leaves IsValid
            // false.
            Resource = resources.FirstOrDefault();
        }

        public Resource Resource
        {
            set { _report.Resource = value; }
            get { return _report.Resource; }
        }

        public IEnumerable<Resource> Resources { get; set; }

        public DateTime? StartTime
        {
            set
            {
                // A null value is ignored, so the view cannot clear the start date once set.
                if (_report.StartTime != value && value.HasValue)
                {
                    _report.StartTime = value;
                    OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => StartTime));
                    OnPropertyChanged(@"IsValid");
                    // The end is moved to 23:59:59 after the new start, so a start of 10:00 past
                    // the current end yields an end of 09:59:59 on the next day.
                    if (_report.EndTime != null && _report.StartTime != null && _report.EndTime < _report.StartTime)
                    {
                        _report.EndTime = _report.StartTime.Value + DayDuration;
                        OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => EndTime));
                    }   
                }
            }
            get { return _report.StartTime; }
        }

        /// <summary>
        /// One second short of a full day, so an end chosen at midnight reaches the last second of
        /// that same day.
        /// </summary>
        private static readonly TimeSpan DayDuration = new TimeSpan(0, 23, 59, 59);

        public DateTime? EndTime
        {
            set
            {
                if (_report.EndTime != value && value.HasValue)
                {
                    // The picked day is stored as its final second, so a midnight value becomes
                    // 23:59:59 and works starting any time on that day still pass the report's
                    // time filter.
                    _report.EndTime = value + DayDuration;
                    OnPropertyChanged(@"IsValid");
                    OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => EndTime));
                    if (_report.StartTime != null && _report.EndTime != null && _report.StartTime > _report.EndTime)
                    {
                        // The start falls back to midnight of the end's day.
                        _report.StartTime = _report.EndTime.Value.Date;
                        OnPropertyChanged(PropertyChangedExtensions.GetPropertyName(() => StartTime));
                    }
                }
            }
            // Only the date part is returned, hiding the 23:59:59 added by the setter.
            get { return _report.EndTime?.Date; }
        }

        public bool IsValid
        {
            // Only the resource is checked; the report can run with no dates set.
            get { return _report.Resource != null; }
        }
    }
}
