/*
 * Holds one resource's load for a single date as per-work hour entries, totals them, and raises
 * notifications for the totals whenever the list changes.
 */
using System;
using System.Collections.ObjectModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class WorkDay : BaseViewModel, IDisposable
    {
        public WorkDay()
        {
            EmploymentData = new ObservableCollection<WorkDayLoadData>();
            // Fires on any change, including the Clear in Dispose.
            EmploymentData.CollectionChanged += (sender, args) =>
            {
                OnPropertyChanged("Hours");
                OnPropertyChanged("WorkHours");
            };
        }

        public Resource Resource { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// The last millisecond of Date: 00:00 gives 23:59:59.999 of the same day.
        /// </summary>
        public DateTime EndDate => Date.AddDays(1).AddMilliseconds(-1);

        public decimal Hours
        {
            get
            {
                decimal hourNumber = 0;
                foreach (var employmentData in EmploymentData)
                    hourNumber += employmentData.Hours;

                return hourNumber;
            }
        }

        public decimal WorkHours
        {
            get
            {
                // A day with no entries reports a fixed 8; otherwise the resource's working time
                // for Date.
                if (EmploymentData.Count == 0)
                    return (decimal)8;
                return Resource.GetWorkingTimes(Date);
            }
        }

        public ObservableCollection<WorkDayLoadData> EmploymentData { get; set; }

        public override string ToString()
        {
            return string.Format("{0} - {1}{2}", Date.ToShortDateString(), Hours, Ru.SYRELIN.Localization.Properties.Resources.Hour);
        }

        /// <summary>
        /// Disposes each entry's work before clearing the list.
        /// </summary>
        public void Dispose()
        {
            foreach (var employmentData in EmploymentData)
            {
                employmentData.Work?.Dispose();
            }
            EmploymentData.Clear();
        }
    }

    /// <summary>
    /// Hours one work item adds to one day, as computed in AddLoad.
    /// </summary>
    public class WorkDayLoadData
    {
        public ResourceWorkViewModel Work { get; set;}

        public decimal Hours { get; set; }
    }
}
