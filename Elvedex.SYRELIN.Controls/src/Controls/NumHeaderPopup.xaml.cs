/*
 * Ascending or descending sort popup for a numeric column; IsClick stays false unless one of the
 * two sort items was clicked before closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Elvedex.SYRELIN.Controls.Controls
{
    public partial class NumHeaderPopup
    {
        public NumHeaderPopup()
        {
            IsAscending = true;
            IsClick = false;

            InitializeComponent();
            
            // The offset shifts the popup left by MinWidth minus 15, for example -185 when
            // MinWidth is 200.
            HorizontalOffset = -(PopupBorder.MinWidth - 15);
        }

	    public bool IsAscending { get; private set; }

        public bool IsClick { get; private set; }

        private void NumSortAz(object sender, RoutedEventArgs e)
        {
            IsAscending = true;
            IsClick = true;
            IsOpen = false;
        }

        private void NumSortZa(object sender, RoutedEventArgs e)
        {
            IsAscending = false;
            IsClick = true;
            IsOpen = false;
        }
    }
}
