using System.Windows;
using System.Windows.Controls;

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
  }
}
