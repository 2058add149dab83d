/*
 * Popup for a single text filter: OK sets Filtered and stores the text as Filter, while Cancel
 * clears Filtered and leaves Filter as it was.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Elvedex.SYRELIN.Controls.Controls
{
    public partial class PopupTextFilter
    {
        public PopupTextFilter(string filter)
        {
            InitializeComponent();

            text.Text = filter;
        }

        public bool Filtered { get; private set; }

        public string Filter { get; private set; }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Filtered = true;
            // Empty or whitespace-only input such as "  " becomes null, meaning no filter; any
            // other text is kept as typed.
            Filter = string.IsNullOrWhiteSpace(text.Text) ? null : text.Text;
            IsOpen = false;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Filtered = false;
            IsOpen = false;
        }
    }
}
