/*
 * Grid overlay that adds itself to a GanttBase's TopGridContainer across two columns and removes
 * itself when its continue button is clicked. A modal showing disables that button, so the overlay
 * then stays. The purchase handler starts a process on a fixed web address, passed through a
 * Hyperlink only to obtain its string form.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Documents;
using System;

namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public partial class LicenseWarning : Grid
    {
        public LicenseWarning()
        {
            InitializeComponent();
        }


        public void Invoke(GanttBase gc, bool modal)
        {
            ShowOverGantt(gc, modal);
        }

        private void ShowOverGantt(GanttBase gc, bool modal)
        {
            // A WPF element can have only one parent, so it is detached from any earlier container
            // before being added again.
            if (this.Parent != null)
                Hide();

            //Disable continue trial if its a modal dialog
            if (modal)
                continueTrial.IsEnabled = false;

            Grid.SetColumnSpan(this, 2);
            gc.TopGridContainer.Children.Add(this);
        }

        private void Hide()
        {
            if (this.Parent == null)
                return;

            Grid containerGrid = this.Parent as Grid;

            Panel.SetZIndex(this, 100);
            containerGrid.Children.Remove(this);
        }

        private void continueTrial_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hide();
        }

        private void PurchaseLiceance_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(new Hyperlink() { NavigateUri = new Uri("http://www.vendor.example/order_details.php") }.NavigateUri.ToString()));
        }
    }
}
