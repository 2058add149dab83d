using System;
using System.Collections.Generic;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Editable main data of a plan as the plan properties dialog sees it. ShortPlanViewModel fills
    /// it from the plan (GetPlanMainDataAsync) and writes it back (SetPlanMainDataAsync). For a new
    /// plan, Mode tells whether it starts empty or from one of BasePlans.
    /// </summary>
    public class PlanMainData
    {
        public PlanDialogMode Mode { get; set; }

        public PlanState State { get; set; }

        public string Name { get; set; }

        public DateTime? BaseStartTime { get; set; }

        public DateTime? BaseEndTime { get; set; }

        public double BaseEffort { get; set; }

        public Resource Responsible { get; set; }

        public Resource Iniciator { get; set; }

        public ProjectViewModel Project { get; set; }

        public int Priority { get; set; }

        public double PlannedCost { get; set; }

        public List<Payment> Payments { get; set; }

        public List<AcceptanceCertificate> AcceptanceCertificates { get; set; }

        public PlanShedule PlanSchedule { get; set; }

        public TaskReportType TaskReportType { get; set; }

        public bool AutocalcRealEffortAndProgress { get; set; }

        public bool IsAutoCalculateSummaryTask { get; set; }

        /// <summary>
        /// Which works may be added to the plan: any, or only from the work dictionary.
        /// </summary>
        public TaskType TaskType { get; set; }

        /// <summary>
        /// Plans or templates a new plan can be made from.
        /// </summary>
        public IEnumerable<PlanInfoViewModel> BasePlans { get; set; }

        /// <summary>
        /// The plan or template whose works a new plan takes.
        /// </summary>
        public PlanInfoViewModel SelectedBasePlan { get; set; }
    }
}
