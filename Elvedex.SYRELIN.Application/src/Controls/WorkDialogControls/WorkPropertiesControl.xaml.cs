using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.Controls.WorkDialogControls
{
    /// <summary>
    /// The "Properties" page of the work dialog, bound to WorkEditViewModel.WorkPropertiesViewModel.
    /// </summary>
    public partial class WorkPropertiesControl : UserControl
    {
        public WorkPropertiesControl()
        {
            InitializeComponent();
        }
    }
}
