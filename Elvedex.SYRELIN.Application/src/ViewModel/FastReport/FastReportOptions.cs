/*
 * Holds report options that default to the current calendar year with every plan and section flag
 * turned on.
 */
using System;

namespace Elvedex.SYRELIN.Application.ViewModel.FastReport {
    public class FastReportOptions {
        /// <summary>
        /// One shared instance with public setters, so a change made through it is seen by every
        /// user of EmptyOptions.
        /// </summary>
        public static FastReportOptions EmptyOptions { get; } = new FastReportOptions();

        /// <summary>
        /// DateTime.Today is read when each instance is built, so the shared EmptyOptions keeps the
        /// year in which the type was initialized.
        /// </summary>
        public DateTime StartDate { get; set; } = new DateTime(DateTime.Today.Year, 1, 1);
        public DateTime EndDate { get; set; } = new DateTime(DateTime.Today.Year, 12, 31);
        public bool MustAddActualPlans { get; set; } = true;
        public bool MustAddArchivedPlans { get; set; } = true;
        public bool MustAddRemovedPlans { get; set; } = true;
        public bool IncludeActivities { get; set; } = true;
        public bool IncludeJournals { get; set; } = true;
        public bool IncludePayments { get; set; } = true;
        public bool IncludeAcceptanceCertificates { get; set; } = true;

        public FastReportOptions() {
        }
    }
}
