/*
 * Builds the column-selection view and binds it to the given view model.
 */
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Reports.PlanList
{
    public partial class ReportView
    {
        public ReportView(ReportViewModel reportViewModel)
        {
            InitializeComponent();
            DataContext = reportViewModel;
        }
    }
}
