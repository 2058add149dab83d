using System.Windows.Controls;
using Elvedex.SYRELIN.PilotIce.Common.ViewModels;

namespace Elvedex.SYRELIN.PilotIce.Common.Views
{
    /// <summary>
    /// The object manager's tab: lists the SYRELIN root objects for administrators.
    /// </summary>
    public partial class RootExplorerView : UserControl
    {
        public RootExplorerView(RootExplorerViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
