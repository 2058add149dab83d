/*
 * Exposes a quarterly report's date range and resource choices to a view, reading and writing
 * StartTime, EndTime and SelectedResources directly on the wrapped report object. The two date
 * setters keep the start from falling after the end by moving the other bound and raising change
 * notifications for it. The constructor sets the range to the current month, then builds the
 * resource tree from the cache with employee nodes removed.
 */
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Data.Models;
using System;
using System.Collections.Generic;
using Elvedex.SYRELIN.WpfTools.Mvvm;

namespace Elvedex.SYRELIN.Reports.QuarterlyReport
{
    public class ReportViewModel : BaseViewModel
    {
        private readonly QuarterlyResourceReport _report;
        /// <summary>
        /// Added to a date so the stored end covers that whole day, e.g. day 30 at midnight becomes
        /// day 30 at 23:59:59.
        /// </summary>
        private static readonly TimeSpan _dayDuration = new TimeSpan(0, 23, 59, 59);

        public ReportViewModel(QuarterlyResourceReport report)
        {
            _report = report;

            var date = DateTime.Now;

            StartTime = new DateTime(date.Year, date.Month, 1);
            // First day of next month minus one day gives this month's last day, e.g. day 1
            // through day 30 for a 30-day month.
            EndTime = StartTime.AddMonths(1).AddDays(-1);
            
            InitResources();
        }

        public List<Resource> Resources { get; set; }

        public IEnumerable<Resource> SelectedResources
        {
            get => _report.SelectedResources;
            set => _report.SelectedResources = value;
        }

        public DateTime StartTime
        {
            get => _report.StartTime;
            set
            {
                if (_report.StartTime == value)
                    return;

                _report.StartTime = value;
                OnPropertyChanged(nameof(StartTime));

                if (_report.EndTime < _report.StartTime)
                {
                    _report.EndTime = _report.StartTime + _dayDuration;
                    OnPropertyChanged(nameof(EndTime));
                }
            }
        }

        public DateTime EndTime
        {
            // Only the date part is returned, so the 23:59:59 stored by the setter stays hidden
            // from the view.
            get => _report.EndTime.Date;
            set
            {
                if (_report.EndTime == value) 
                    return;

                _report.EndTime = value + _dayDuration;
                OnPropertyChanged(nameof(EndTime));

                if (_report.StartTime > _report.EndTime)
                {
                    _report.StartTime = _report.EndTime.Date;
                    OnPropertyChanged(nameof(StartTime));
                }
            }
        }

        private void InitResources()
        {
            Resources = FilterByEmploees(ResourceCache.AllowedResourcesTree);
        }

        private List<Resource> FilterByEmploees(IEnumerable<Resource> resources)
        {
            var result = new List<Resource>();

            foreach (var source in resources)
            {
                // Skipping an employee node also drops its whole subtree, since recursion only
                // runs for added nodes.
                if (source.IsEmployee)
                    continue;

                // The clone gets the filtered children, so the cached tree is left unchanged.
                var resource = source.DeepClone();

                result.Add(resource);

                if (source.HasChild)
                    resource.Resources = FilterByEmploees(source.Resources);
            }

            return result;
        }
    }
}
