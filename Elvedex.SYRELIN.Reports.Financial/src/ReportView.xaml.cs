/*
 * Makes the given view model the DataContext after the XAML components are built, so the view's
 * bindings resolve against it.
 */
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Reports.Financial
{
    /// <summary>
    /// Interaction logic for ReportView.xaml
    /// </summary>
    public partial class ReportView
    {
        private readonly ReportViewModel _model;
        public ReportView(ReportViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
        }
    }
}
