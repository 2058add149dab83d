using System.Windows.Controls;
using Elvedex.SYRELIN.Application.Navigation;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Home dashboard: plans, works and resources of the chosen period by state; each count opens
    /// the plans, works or resources behind it.
    /// </summary>
    public partial class DashBoardView : Page, ISyrelinPage
    {
        public DashBoardView()
        {
            InitializeComponent();
        }

        public NavigationTargetViewModel GetViewModel()
        {
            return DataContext as NavigationTargetViewModel;
        }
    }
}
