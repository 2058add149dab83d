/*
 * A dialog limits typing in a wage rate box to digits and the current culture's decimal separator,
 * and makes Enter move focus to the next control.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Input;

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

        private void WageRateValidation(object sender, TextCompositionEventArgs e)
        {
            double a;
            // Each typed piece of text is checked alone: "7" parses and passes, and "," passes
            // where the decimal separator is a comma; "a" fails both tests and is blocked.
            if (!double.TryParse(e.Text, out a) && e.Text != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
            {
                e.Handled = true;
            }
        }

        private void WageRateTextBoxOnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                MoveToNextUiElement(e);
            }
        }

        /// <summary>
        /// The event is marked handled only if focus actually moved; otherwise Enter is left to
        /// reach the text box.
        /// </summary>
        private static void MoveToNextUiElement(KeyEventArgs e)
        {
            var request = new TraversalRequest(FocusNavigationDirection.Next);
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
