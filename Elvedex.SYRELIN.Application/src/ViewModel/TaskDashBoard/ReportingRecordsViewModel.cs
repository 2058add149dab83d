/*
 * Holds one reported-time row (record, plan, user, date, activity, hours and comment) as plain
 * auto-properties, which raise no change notifications despite the notifying base class.
 */
using System;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    public class ReportingRecordsViewModel : BaseViewModel
    {
        public Id RecordId { get; set; }

        public Id PlanId { get; set; }

        public DateTime RecordDate { get; set; }

        public string UserName { get; set; }

        public string PlanName { get; set; }

        public string Activity { get; set; }

        public double Hours { get; set; }

        public string Comment { get; set; }
    }
}
