/*
 * Value types hold one quarterly report row and a matching log row. The report row keeps counts, a
 * works-per-plan ratio, an effort figure and integer indicators, while the log row keeps plans,
 * works and strings under the same member names.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Reports.QuarterlyReport
{
    public struct QuarterlyReportRecord
    {
        public Resource Resource { get; set; }

        public int ActivePlans { get; set; }
        public int ActiveWorks { get; set; }
        public int EmptyWorks { get; set; }

        /// <summary>
        /// Divides active works by active plans, returning 0.0 when there are no plans instead of
        /// dividing by zero; for example, 7 works over 2 plans gives 3.5.
        /// </summary>
        public double AmountWorks => ActivePlans > 0 ? (double)ActiveWorks / ActivePlans : 0.0 ;

        public int AmountResources { get; set; }

        public int ActiveResources { get; set; }

        public int ReportedResources { get; set; }

        public double ResourceEffort { get; set; }

        public QuarterlyReportIndicators QuarterlyReportIndicators { get; set; }
    }

    public struct QuarterlyReportIndicators
    {
        public int GreenPercent { get; set; }
        public int YellowPercent { get; set; }
        public int RedPercent { get; set; }
        public int VinousPercent { get; set; }
        public int DesertClock { get; set; }
        public int GreenClock { get; set; }
    }

    /// <summary>
    /// Copying this struct copies only the references to its lists and dictionary, so the copies
    /// share those collections.
    /// </summary>
    public struct QuarterlyReportLogRecord
    {
        public string Resource { get; set; }
        public List<Plan> ActivePlans { get; set; }
        public List<Work> ActiveWorks { get; set; }
        public List<Work> EmptyWorks { get; set; }
        public List<string> AmountResources { get; set; }
        public List<string> ActiveResources { get; set; }
        /// <summary>
        /// Maps string keys to double values.
        /// </summary>
        public Dictionary<string, double> ReportedResources { get; set; }

        public QuarterlyReportLogIndicators QuarterlyReportIndicators { get; set; }
    }

    public struct QuarterlyReportLogIndicators
    {
        /// <summary>
        /// Each list holds plans where QuarterlyReportIndicators holds an integer of the same name.
        /// </summary>
        public List<Plan> GreenPercent { get; set; }
        public List<Plan> YellowPercent { get; set; }
        public List<Plan> RedPercent { get; set; }
        public List<Plan> VinousPercent { get; set; }
        public List<Plan> DesertClock { get; set; }
        public List<Plan> GreenClock { get; set; }
    }
}
