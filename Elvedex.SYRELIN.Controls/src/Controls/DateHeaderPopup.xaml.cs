/*
 * Sort-direction popup for a date column: the owner reads IsAscending after it closes, and IsClick
 * tells whether a sort item was actually chosen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Elvedex.SYRELIN.Controls.Controls
{
    public partial class DateHeaderPopup
    {
        public DateHeaderPopup()
        {
            IsAscending = true;
            IsClick = false;

            InitializeComponent();

            // Moves the popup left by the border's minimum width less 15; for example, MinWidth
            // 100 gives an offset of -85.
            HorizontalOffset = -(PopupBorder.MinWidth - 15);
        }

	    public bool IsAscending { get; private set; }

        public bool IsClick { get; private set; }

        private void DateSortAz(object sender, RoutedEventArgs e)
        {
            IsAscending = true;
            IsClick = true;
            IsOpen = false;
        }

        private void DateSortZa(object sender, RoutedEventArgs e)
        {
            IsAscending = false;
            IsClick = true;
            IsOpen = false;
        }
    }
}
