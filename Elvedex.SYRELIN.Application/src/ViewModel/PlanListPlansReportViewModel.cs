/*
 * Plans-list report view model. It gets its description from ResourceHelper.PlanToProject over two
 * localized strings and passes the plans to the composition container as they are.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class PlanListPlansReportViewModel : AbstractPlansReportViewModel
    {
        #region Ctor
        public PlanListPlansReportViewModel(IEnumerable<ShortPlanViewModel> plans)
            : base(plans)
        {
        }
        #endregion

        #region Properties
        public override string ReportDescription
        {
            get
            {
                return ResourceHelper.PlanToProject(
                        Resources.PlansReport,
                        Resources.PlansReportNetwork);
            }
        }
        #endregion

        protected override void InitializeReport(CompositionContainer container, IEnumerable<ShortPlanViewModel> plans)
        {
            // Exports the plan view models themselves under the IEnumerable<ShortPlanViewModel>
            // contract, not their Model values.
            container.ComposeExportedValue(plans);
        }
    }
}
