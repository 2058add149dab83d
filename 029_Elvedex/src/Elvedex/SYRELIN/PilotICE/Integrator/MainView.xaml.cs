/*
 * Hosts the plugin's main view, and callers obtain it only through CreateAsync because the
 * constructor is private. The constructor applies the theme, builds the UI, asks for a license
 * through a callback and records the active window handle. InitializeAsync then either shows a
 * migration notice, or sets up services, the plan list, the menu and the main control. It binds
 * DataContext to the main control's model and rebinds it on each navigation. Dispose saves a plan
 * model behind a modal busy window, signals plugin unload, disposes the content, clears bindings
 * and releases the license.
 */
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Interop;
    using System.Windows.Navigation;
    using Microsoft.Practices.ServiceLocation;
    using Application;
    using Application.Navigation;
    using Application.View;
    using Application.ViewModel;
    using CommonInterfaces;
    using PilotIce.Migrations;
    using PilotIce.Services;
    using Ru.SYRELIN.Localization.Properties;

    public partial class MainView : IDisposable
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        private readonly IntPtr _pilotWindowPtr;
        private MainControl _mainControl;

        private MainView()
        {
            StyleManager.ApplicationTheme = new Windows8Theme();
            InitializeComponent();
            CheckLicenseStatus();
            // Captured during construction so that Dispose can make this window handle the owner
            // of the busy window.
            _pilotWindowPtr = GetActiveWindow();
        }

        public static async Task<MainView> CreateAsync()
        {
            var instance = new MainView();
            await instance.InitializeAsync();
            return instance;
        }

        public void Dispose()
        {
            NavigationManager.CancelOnCloseCancellationToken();
            var model = _mainControl?.Model as PlanViewModel;
            if (model != null)
            {
                // Installs a dispatcher context when none exists, so the save started below has a
                // context to capture.
                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new System.Windows.Threading.DispatcherSynchronizationContext());
                }

                var busyWindow = new PlanSavingBusyWindow(model.SaveProjectAsync(false));
                new WindowInteropHelper(busyWindow).Owner = _pilotWindowPtr;
                // Shows the modal window only while it still reports being open, for example when
                // the save had not already finished.
                if (!busyWindow.IsClosed)
                {
                    busyWindow.ShowDialog();
                }
            }

            PilotIceServiceInitializer.GetDataBaseService().RaisePluginUnload();
            (MainContentControl.Content as IDisposable)?.Dispose();

            BindingOperations.ClearAllBindings(this);
            NavigationContentControl.Content = null;
            MainContentControl.Content = null;

            // Uses the same value that CheckLicenseStatus passes to ConsumeLicense, so the two
            // calls must stay matched.
            PilotIceServiceInitializer.GetAsconApi().ReleaseLicense(608);
        }

        private async Task InitializeAsync()
        {
            var migrator = await PilotMigrator.CreateAsync(ServiceLocator.Current.GetInstance<IPluginDataVersionService>());
            // On this early return _mainControl stays null, so Dispose skips the save and the main
            // content stays empty.
            if (migrator.NeedUpdate)
            {
                NeedMigrateMessage.Text = Resources.DbVersionLess;
                NeedMigratePanel.Visibility = Visibility.Visible;
                return;
            }

            await PilotIceServiceInitializer.InitSyrelinServicesAsync();

            var planList = await PlanListViewModel.CreateAsync();

            var menu = new MainMenuControl();
            NavigationContentControl.Content = menu;
            _mainControl = await MainControl.CreateAsync(planList, menu);
            // Keeps DataContext pointing at the model of whichever view the main control navigates
            // to.
            _mainControl.Navigated += SyrelinOnNavigated;
            DataContext = _mainControl.Model;
            MainContentControl.Content = _mainControl;
            MenuFiltersControl.Content = new OptionCommandsView();
        }

        private void CheckLicenseStatus()
        {
            PilotIceServiceInitializer.GetAsconApi().ConsumeLicense(OnHasLicenseAccess, 608);
        }

        /// <summary>
        /// Called by ConsumeLicense with the result; only a denial changes the UI, by disabling
        /// Root and showing the license error text.
        /// </summary>
        private void OnHasLicenseAccess(bool hasAccess)
        {
            if (!hasAccess)
            {
                Root.IsEnabled = false;
                LicenseErrorText.Visibility = Visibility.Visible;
            }
        }

        private void SyrelinOnNavigated(object sender, NavigationEventArgs navigationEventArgs)
        {
            MainControl main;
            // Senders that are not a MainControl are ignored and leave DataContext unchanged.
            if ((main = sender as MainControl) != null)
            {
                DataContext = main.Model;
            }
        }
    }
}
