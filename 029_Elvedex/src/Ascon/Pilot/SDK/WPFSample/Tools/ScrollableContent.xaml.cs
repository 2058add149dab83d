/*
 * Code-behind that only loads the control's XAML in its constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ascon.Pilot.SDK.WPFSample.Tools
{
    /// <summary>
    /// Interaction logic for ScrollableContent.xaml
    /// </summary>
    public partial class ScrollableContent : UserControl
    {
        public ScrollableContent()
        {
            InitializeComponent();
        }
    }
}
