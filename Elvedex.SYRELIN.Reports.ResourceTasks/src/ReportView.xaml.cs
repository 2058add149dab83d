/*
 * Code-behind for the report's settings view: once the control has loaded, it looks up the
 * template element named SaveButon and collapses it if found.
 */
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Reports.ResourceTasks
{
    public partial class ReportView
    {
        public ReportView()
        {
            InitializeComponent();
            Loaded += (sender, o) =>
            {
                var button = Template.FindName(@"SaveButon", this) as Button;
                if (button != null)
                {
                    button.Visibility = Visibility.Collapsed;
                }
            };
        }
    }
}
