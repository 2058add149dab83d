/*
 * A UserControl that forms the progress-reporter tab: it takes a license, checks whether the
 * plugin data needs migrating and, if not, hosts a MainControl. CreateAsync runs the private
 * constructor, which sets the Telerik Windows8 theme, loads the XAML, requests the license and
 * records the active window handle, and then runs InitializeAsync. When the license callback
 * reports any status other than Valid, the UI is disabled and an error text chosen by that status
 * is shown. Dispose cancels navigation, signals plugin unload to the database service, disposes
 * the hosted content and releases the same license.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.PilotIce.Common;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Elvedex.SYRELIN.PilotIce.ProgressReporter.View;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using System.Threading.Tasks;
using Ru.SYRELIN.Localization.Properties;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.PilotICE.ProgressReporter.View
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : UserControl, IDisposable
    {
        /// <summary>
        /// This is the handle of the window that was active when the view was constructed, taken
        /// from the Win32 GetActiveWindow call.
        /// </summary>
        private readonly IntPtr _pilotWindowPtr;
        private MainControl _mainControl;
        /// <summary>
        /// The same license id is consumed in CheckLicenseStatus and released in Dispose.
        /// </summary>
        private const int _progressReporterLicenseId = 612;

        private MainView() : base()
        {
            StyleManager.ApplicationTheme = new Windows8Theme();
            InitializeComponent();
            
            // The license request starts in the constructor, before InitializeAsync runs, and its
            // callback can disable the view at any point after that.
            CheckLicenseStatus();
            _pilotWindowPtr = GetActiveWindow();

        }
        public static async Task<MainView> CreateAsync()
        {
            var newInstance = new MainView();
            await newInstance.InitializeAsync();

            return newInstance;
        }

        public void Dispose()
        {
            FileLogger.Log("Закрытие MainView - начало", "ProgressReporter");
            // The navigation token is cancelled before the hosted content below is disposed.
            Application.Navigation.NavigationManager.CancelOnCloseCancellationToken();

            var databaseService = PilotIceServiceInitializer.GetDataBaseService();
            // The null-conditional allows for no database service being available to notify.
            databaseService?.RaisePluginUnload();

            (MainContentControl.Content as IDisposable)?.Dispose();
            BindingOperations.ClearAllBindings(this);
            // Content is cleared after disposal so the visual tree no longer holds the disposed
            // MainControl.
            MainContentControl.Content = null;
            // The license is released even when only the migration panel was shown and no
            // MainControl exists.
            PilotIceServiceInitializer.GetAsconApi().ReleaseLicense(_progressReporterLicenseId);
            FileLogger.Log("Закрытие MainView - окончание", "ProgressReporter");
        }

        private async Task InitializeAsync()
        {
            // The migrator is built from the IPluginDataVersionService that the global service
            // locator resolves.
            var pilotMigrator = await PilotMigrator.CreateAsync(Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<IPluginDataVersionService>());
            // When a migration is needed, the SYRELIN services are not initialised and no main control
            // is created. Only the message panel is shown.
            if (pilotMigrator.NeedUpdate)
            {
                NeedMigrateMessage.Text = Ru.SYRELIN.Localization.Properties.Resources.DbVersionLess;
                NeedMigratePanel.Visibility = Visibility.Visible;
                return;
            }

            // SYRELIN services are initialised only after the version check passes, and before
            // MainControl is created.
            await PilotIceServiceInitializer.InitSyrelinServicesAsync();

            _mainControl = await MainControl.CreateAsync();
            MainContentControl.Content = _mainControl;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        private void CheckLicenseStatus()
        {
            var asconApi = PilotIceServiceInitializer.GetAsconApi();
            var asconApiLicenseId = _progressReporterLicenseId;
            // The callback receives the license status, and a Valid status leaves the view
            // unchanged.
            asconApi.ConsumeLicense((hasAccess) =>
            {
                if (hasAccess != LicenseStatus.Valid)
                {
                    // Dispatcher.Invoke runs the UI changes on this control's dispatcher thread,
                    // whichever thread the callback arrives on.
                    Dispatcher.Invoke(() =>
                    {
                        Root.IsEnabled = false;
                        LicenseErrorText.Visibility = Visibility.Visible;
                        // A status with no case here still disables Root and shows
                        // LicenseErrorText, but leaves its text unchanged.
                        switch (hasAccess)
                        {
                            case LicenseStatus.ExceedingMaximumConnectionCount:
                                LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.TooManyConnectionsLicenseError;
                                break;

                            case LicenseStatus.Expired:
                                LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.LicenseIsExpiredLicenseError;
                                break;

                            case LicenseStatus.NotFound:
                                LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.LicenseHasNotFoundLicenseError;
                                break;
                            case LicenseStatus.ReachedLicenseCount:
                                LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.LicenseCountOverflowLicenseError;
                                break;
                        }
                    });
                }
            }, asconApiLicenseId);
        }
    }
}
