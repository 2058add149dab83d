namespace Ascon.Pilot.SDK.WPFSample.Pages
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Labels.xaml
    /// </summary>
    public partial class Labels : UserControl
    {
        /// <summary>
        /// Markup-only page.
        /// </summary>
        public Labels()
        {
            InitializeComponent();
        }
    }
}
