/*
 * WPF control that binds its XAML to the ReportViewModel it is given and exposes that model back.
 */
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Reports.AllTasksForResources
{
    public partial class ReportView : UserControl
    {
        public ReportView(ReportViewModel model)
        {
            InitializeComponent();
            DataContext = model;
        }

        /// <summary>
        /// Yields null if DataContext is later replaced by something other than a ReportViewModel.
        /// </summary>
        public ReportViewModel ViewModel => DataContext as ReportViewModel;
    }
}
