/*
 * Code-behind for the timesheet report settings: the model becomes the DataContext, and each tick
 * click asks it to refresh its select-all box.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Reports.TimeSheetRecords
{
    /// <summary>
    /// Settings of the timesheet records report: period, resources and plans.
    /// </summary>
    public partial class ReportView : UserControl
    {
        public ReportView(ReportViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        /// <summary>
        /// Hard cast, so a DataContext of another type makes both click handlers throw.
        /// </summary>
        private ReportViewModel Model => (ReportViewModel)DataContext;

        private void CheckBoxClick(object sender, RoutedEventArgs e)
        {
            Model.UpdateSelectAllProperty();
        }

        private void PlanCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // This also rebuilds the selected plans and their summary text.
            Model.UpdateSelectAllPlanProperty();
        }
    }
}
