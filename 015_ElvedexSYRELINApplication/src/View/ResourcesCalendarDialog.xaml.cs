using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Логика взаимодействия для ResourcesCalendarDialog.xaml
    /// </summary>
    public partial class ResourcesCalendarDialog
    {
        public ResourcesCalendarDialog()
        {
            InitializeComponent();
        }

        private ResourcesCalendarDialogViewModel ViewModel => DataContext as ResourcesCalendarDialogViewModel;

        /// <summary>
        /// The chosen resource becomes the dialog's selection; its calendar row is made anew.
        /// </summary>
        private void ResourceSelectionComboBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel != null && ViewModel.CanChangeResource)
            {
                ViewModel.Resources = e.AddedItems.OfType<Resource>().ToList();
            }
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void WageRateValidation(object sender, TextCompositionEventArgs e)
        {
            double a;
            // Only the text of each keystroke is checked, not the resulting box content; rejected
            // input is dropped.
            if (!double.TryParse(e.Text, out a))
            {
                e.Handled = true;
            }
        }

        private void WageRateTextBoxOnKeyUp(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next control instead of being typed.
            if (e.Key == Key.Return)
            {
                MoveToNextUiElement(e);
            }
        }

        private static void MoveToNextUiElement(KeyEventArgs e)
        {
            var request = new TraversalRequest(FocusNavigationDirection.Next);
            // If focus is not a UIElement or cannot move, the key event stays unhandled.
            if (Keyboard.FocusedElement is UIElement keyboardFocus)
                if (keyboardFocus.MoveFocus(request))
                {
                    // mark event as handled, so TextBox(with AcceptsReturn=False) 
                    // doesn't get new line     
                    e.Handled = true;
                }
        }
    }
}
