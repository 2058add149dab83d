using System.Windows.Controls;
using Resource = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.PilotIce.Common.Views
{
    /// <summary>
    /// Shown in a second tab of a plug-in whose tab is already open: only one instance of each runs.
    /// </summary>
    public partial class InstanceErrorView : UserControl
    {
        public InstanceErrorView(string pluginName)
        {
            InitializeComponent();
            MessageText.Text = $"{pluginName}: {Resource.InvalidOperationExceptionInstanse}";
        }
    }
}
