/*
 * Code-behind for a page that binds to itself on load and exposes a fixed list of city names.
 */
namespace Ascon.Pilot.SDK.WPFSample.Pages
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for Editors.xaml
    /// </summary>
    public partial class Editors : UserControl
    {
        public Editors()
        {
            InitializeComponent();

            Loaded += EditorsLoaded;
        }

        /// <summary>
        /// Each read returns a new list holding the same three strings.
        /// </summary>
        public List<string> Items => new List<string> { "Moscow", "London", "Paris" };

        private void EditorsLoaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
        }
    }

}
