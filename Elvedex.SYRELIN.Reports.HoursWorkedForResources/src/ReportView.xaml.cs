/*
 * Code-behind that binds the view to its model and passes checkbox and toggle clicks on to it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Reports.HoursWorkedForResources {
  /// <summary>
  /// Interaction logic for ReportView.xaml.
  /// </summary>
  public partial class ReportView : UserControl {
    public ReportView(ReportViewModel model) {
      InitializeComponent();
      DataContext = model;
    }

    private ReportViewModel Model {
      // Reads the model back from DataContext, so it depends on the constructor's assignment.
      get { return (ReportViewModel)DataContext; }
    }

    private void CheckBoxClick(object sender, RoutedEventArgs e) {
      Model.UpdateSelectAllProperty();

    }

    private void PlanCheckBoxClick(object sender, RoutedEventArgs e) {
      Model.UpdateSelectAllPlanProperty();

    }

    private void ToggleButton_OnChecked(object sender, RoutedEventArgs e) {
      // The flag is set before the update call, so the update runs after the new value is in
      // place.
      Model.SelectAllPlans = true;
      Model.UpdateSelectAllPlanProperty();
    }

    private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e) {
      // Same order as the checked handler.
      Model.SelectAllPlans = false;
      Model.UpdateSelectAllPlanProperty();
    }
  }
}
