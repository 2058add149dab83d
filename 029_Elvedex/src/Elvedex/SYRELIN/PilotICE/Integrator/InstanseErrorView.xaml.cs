/*
 * Code-behind for the instance error view; its constructor only loads the content defined in XAML.
 */
namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    using System.Windows.Controls;

    public partial class InstanceErrorView
    {
        public InstanceErrorView()
        {
            InitializeComponent();
        }
    }
}
