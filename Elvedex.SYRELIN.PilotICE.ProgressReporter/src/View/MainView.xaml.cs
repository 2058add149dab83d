/*
 * Hosts the reporter in a view that first checks the license and the plugin data version. The
 * constructor applies the theme, builds the XAML and requests a license. CreateAsync then runs
 * InitializeAsync, which either shows a migration notice or builds the full services and places a
 * MainControl in the content area. The license request, the version check, Dispose and
 * InitSyrelinServicesAsync all work from the same service collection, and each of the first three
 * builds its own provider from it. Dispose cancels navigation, signals unload to the database
 * service, disposes the content and releases the license.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Extensions.DependencyInjection;
using Resource = Ru.SYRELIN.Localization.Properties.Resources;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Elvedex.SYRELIN.PilotIce.ProgressReporter.View;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.PilotICE.ProgressReporter.View
{
    public partial class MainView : IDisposable
    {
        /// <summary>
        /// A Win32 call that returns the active window attached to the calling thread's message
        /// queue; it is read once, at construction.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        private readonly IntPtr _pilotWindowPtr;

        private IServiceProvider _serviceProvider;
        private readonly IServiceCollection _serviceCollection;
        private MainControl _mainControl;

        private const int _progressReporterLicenseId = 612;

        private MainView(IServiceCollection serviceCollection)
        {
            _serviceCollection = serviceCollection;

            // Set before InitializeComponent so the controls created from XAML pick up the theme.
            StyleManager.ApplicationTheme = new Windows8Theme();

            InitializeComponent();

            // The license is requested at construction, so it is taken even when InitializeAsync
            // stops at the migration notice. Dispose releases it in both cases.
            CheckLicenseStatus();

            _pilotWindowPtr = GetActiveWindow();
        }

        public static async Task<MainView> CreateAsync(IServiceCollection serviceCollection)
        {
            var mainView = new MainView(serviceCollection);
            
            await mainView.InitializeAsync();

            return mainView;
        }
    
        public void Dispose()
        {
            FileLogger.Log("Закрытие MainView - начало", "ProgressReporter");

            NavigationManager.CancelOnCloseCancellationToken();
            // The null-conditionals cover the migration case, where InitializeAsync returned
            // before _serviceProvider was set. The content, a MainControl when initialization
            // completed, is then disposed before the bindings are cleared and the content is
            // removed.
            _serviceProvider?.GetDataBaseService()?.RaisePluginUnload();

            (MainContentControl.Content as IDisposable)?.Dispose();
            BindingOperations.ClearAllBindings(this);
            MainContentControl.Content = null;

            // Uses the same license id as ConsumeLicense in CheckLicenseStatus, so the license
            // taken at start is given back on close; the facade is taken as there, because the
            // services are not built when the data needed migrating.
            _serviceCollection.BuildServiceProvider().GetAsconApi().ReleaseLicense(_progressReporterLicenseId);

            FileLogger.Log("Закрытие MainView - окончание", "ProgressReporter");
        }

        private async Task InitializeAsync()
        {
            // A temporary provider is enough for the version check. The full services are built by
            // InitSyrelinServicesAsync only when no update is needed.
            var tempServiceProvider = _serviceCollection.BuildServiceProvider();
            var versionService = tempServiceProvider.GetService<IPluginDataVersionService>();
            var tempMigrator = await PilotMigrator.CreateAsync(tempServiceProvider.GetService<IAsconApiFacade>(), versionService);
            
            // On an outdated data version the method stops here, leaving the content empty and
            // _serviceProvider null.
            if (tempMigrator.NeedUpdate)
            {
                NeedMigrateMessage.Text = Resource.DbVersionLess;
                NeedMigratePanel.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            _serviceProvider = await PilotIceServiceInitializer.InitSyrelinServicesAsync(_serviceCollection);
            _mainControl = await MainControl.CreateAsync(_serviceProvider);
            MainContentControl.Content = _mainControl;
        }
    
        private void CheckLicenseStatus()
        {
            _serviceCollection
                .BuildServiceProvider()
                .GetAsconApi()
                .ConsumeLicense(hasAccess =>
                {
                    // Only a status other than Ok changes the view.
                    if (hasAccess == LicenseStatus.Ok)
                        return;

                    // Invoke runs the changes on the view's own thread, so the callback works
                    // whichever thread calls it. If Dispatcher is null, nothing is changed.
                    this.Dispatcher?.Invoke(() =>
                    {
                        Root.IsEnabled = false;
                        LicenseErrorText.Visibility = System.Windows.Visibility.Visible;

                        // The root is disabled and the error text shown for every status other
                        // than Ok. A status with no case here leaves the text as it was.
                        switch (hasAccess)
                        {
                            case LicenseStatus.IsCheated:
                                LicenseErrorText.Text = Resource.TooManyConnectionsLicenseError;
                                break;
                            case LicenseStatus.IsExpired:
                                LicenseErrorText.Text = Resource.LicenseIsExpiredLicenseError;
                                break;
                            case LicenseStatus.LicenseHasNotFound:
                                LicenseErrorText.Text = Resource.LicenseHasNotFoundLicenseError;
                                break;
                            case LicenseStatus.LicenseOwerflowCount:
                                LicenseErrorText.Text = Resource.LicenseCountOverflowLicenseError;
                                break;
                        }
                    });
                    
                }, _progressReporterLicenseId);
        }
    }
}
