/*
 * Sets up a progress window: applies the Telerik Windows8 theme and a custom localization manager,
 * loads the XAML, copies two resource colors into the shared palette and shows the busy cursor
 * app-wide.
 */
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.ViewModel;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Логика взаимодействия для ProgressView.xaml
    /// </summary>
    public partial class ProgressView
    {
        public ProgressView(string caption)
        {
            this.Caption = caption;
            // Theme and localization are set before InitializeComponent so controls created from
            // XAML use them; both are static and affect later windows too.
            StyleManager.ApplicationTheme = new Windows8Theme();
            LocalizationManager.Manager = new CustomLocalizationManager();
            InitializeComponent();
            // This runs after InitializeComponent because MainColor and AccentColor come from
            // resources it loads; a missing key gives null, and the cast throws.
            Windows8Palette.Palette.StrongColor =
              (System.Windows.Media.Color)Resources["MainColor"];
            Windows8Palette.Palette.AccentColor =
              (System.Windows.Media.Color)Resources["AccentColor"];
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
            // This cursor applies to the whole application until OverrideCursor is set back to
            // null.
            Mouse.OverrideCursor = Cursors.AppStarting;
        }

        public string Caption { get; }

        public Thickness ProgressViewPadding => new Thickness(7, 7, 7, 5);
    }
}
