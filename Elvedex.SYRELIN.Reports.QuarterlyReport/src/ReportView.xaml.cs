using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Reports.QuarterlyReport
{
  /// <summary>
  /// Логика взаимодействия для ReportView.xaml
  /// </summary>
  public partial class ReportView : UserControl
  {
    public ReportView(ReportViewModel model)
    {
      InitializeComponent();

      // Set after InitializeComponent, so the loaded child controls inherit the model.
      DataContext = model;
    }

    /// <summary>
    /// Модель отображения.
    /// </summary>
    private ReportViewModel Model
    {
      // Null when DataContext is null or is not a ReportViewModel.
      get { return DataContext as ReportViewModel; }
    }

    /// <summary>
    /// The department chosen in the list is the one the report covers, with its subdivisions.
    /// </summary>
    private void ResourceSelectionComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var resource = ResourceSelectionComboBox.SelectedItem as Resource;
      Model.SelectedResources = resource == null ? null : new[] { resource };
    }
  }
}
