using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Threading;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    /// <summary>
    /// Логика взаимодействия для MainView.xaml
    /// </summary>
    public partial class MainView : IDisposable
    {
        private readonly IServiceCollection _serviceCollection;
        public IServiceProvider ServiceProvider { get; private set; }
        private readonly IntPtr _pilotWindowPtr;
        
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();
        
        /// <summary>
        /// Обработчик навигации в представлении
        /// </summary>
        private MainControl _mainControl;
        
        /// <summary>
        /// Фабричный метод создания экземпляра представления.
        /// Используется для создания объекта с асинхронной логикой в конструкторе.
        /// </summary>
        public static async Task<MainView> CreateAsync(IServiceCollection serviceCollection)
        {
            var newInstance = new MainView(serviceCollection);
            await newInstance.InitializeAsync();
            return newInstance;
        }
        
        /// <summary>
        /// Private so that callers go through CreateAsync, which runs InitializeAsync before
        /// handing the view out.
        /// </summary>
        private MainView(IServiceCollection serviceCollection)
        {
            _serviceCollection = serviceCollection;
            // Built here so that Dispose and the license check have a provider even when
            // InitializeAsync returns early; InitializeAsync replaces it with the full SYRELIN service
            // provider.
            ServiceProvider = serviceCollection.BuildServiceProvider();

            var theme = new Telerik.Windows.Controls.Windows8Theme();
            Telerik.Windows.Controls.StyleManager.ApplicationTheme = theme;

            InitializeComponent();

            // Needs InitializeComponent first, because the callback writes to Root and
            // LicenseErrorText.
            CheckLicenseStatus();

            // Read while the host window is still active, so it has to be taken in the
            // constructor.
            _pilotWindowPtr = GetActiveWindow(); //Нужен для отображения диалоговых окон модально к ascon.pilot
        }

        public void Dispose()
        {
            // Cancelled before the save so that pending navigation work stops while the open plan
            // is written.
            NavigationManager.CancelOnCloseCancellationToken();
            if (_mainControl?.Model is PlanViewModel planViewModel)
            {
                // Dispose can run without a context, and the busy window awaits the save task, so
                // a dispatcher context is installed to resume on this thread.
                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(
                        new DispatcherSynchronizationContext());
                }

                var win = new PlanSavingBusyWindow(planViewModel.SaveProjectAsync());
                var window = new WindowInteropHelper(win);
                // Makes the busy window modal to the host window, whose handle was captured at
                // construction.
                window.Owner = _pilotWindowPtr;

                // The save may already have finished and closed the window, and ShowDialog would
                // then fail.
                if (!win.IsClosed)
                {
                    win.ShowDialog();
                }
            }

            //Уведомляем плагин о выгрузке плагина из пилота
            PilotIceServiceInitializer.GetDataBaseService(ServiceProvider)?.RaisePluginUnload();
            (MainContentControl.Content as IDisposable)?.Dispose();
            (_mainControl?.Model as IDisposable)?.Dispose();
            // Bindings and content are cleared after the models are disposed so that the view no
            // longer holds on to them.
            BindingOperations.ClearAllBindings(this);
            NavigationContentControl.Content = null;
            MainContentControl.Content = null;

            //Освобождаем лицензию Pilot ICE
            // Through a provider of its own, as the check does: NavigationManager.Dispose has disposed ServiceProvider.
            PilotIceServiceInitializer.GetAsconApi(_serviceCollection.BuildServiceProvider()).ReleaseLicense(608);
        }

        /// <summary>
        /// Метод инициализации контекста представления
        /// </summary>
        private async Task InitializeAsync()
        {
            // The migration check runs before any SYRELIN services are created; if it says an update
            // is needed, the plan UI is never built.
            var pluginDataVersionService = ServiceProvider.GetService<IPluginDataVersionService>();
            var pilotMigrator = await PilotMigrator.CreateAsync(PilotIceServiceInitializer.GetAsconApi(ServiceProvider), pluginDataVersionService);
            if (pilotMigrator.NeedUpdate)
            {
                NeedMigrateMessage.Text = Ru.SYRELIN.Localization.Properties.Resources.DbVersionLess;
                NeedMigratePanel.Visibility = Visibility.Visible;
                // With this early return _mainControl stays null, and Dispose skips the save.
                return;
            }

            //Создаем сервисы и кэши
            ServiceProvider = await PilotIceServiceInitializer.InitSyrelinServicesAsync(_serviceCollection);

            var planListViewModel = await PlanListViewModel.CreateAsync(ServiceProvider);
            var mainMenuControl = new MainMenuControl();
            NavigationContentControl.Content = mainMenuControl;
            // The menu control is put in place before MainControl is created, which receives it.
            var mainControl = await MainControl.CreateAsync(planListViewModel, mainMenuControl, ServiceProvider);
            _mainControl = mainControl;
            _mainControl.Navigated += SyrelinOnNavigated;
            // Kept in step with later navigation by SyrelinOnNavigated.
            DataContext = _mainControl.Model;
            MainContentControl.Content = _mainControl;
            MenuFiltersControl.Content = new OptionCommandsView();
        }

        private void CheckLicenseStatus()
        {
            // Uses a separate provider because the check runs inside the constructor; the callback
            // may come from another thread, so the UI is touched only through the Dispatcher.
            PilotIceServiceInitializer.GetAsconApi(_serviceCollection.BuildServiceProvider())
                .ConsumeLicense(hasAccess =>
                {
                    // On any status other than Ok the main grid is disabled; statuses not
                    // matched below leave the error text empty.
                    if (hasAccess != LicenseStatus.Ok)
                        Dispatcher?.Invoke(() =>
                        {
                            Root.IsEnabled = false;
                            LicenseErrorText.Visibility = Visibility.Visible;
                            switch (hasAccess)
                            {
                                case LicenseStatus.IsCheated:
                                    LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.TooManyConnectionsLicenseError;
                                    break;
                                case LicenseStatus.IsExpired:
                                    LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.LicenseIsExpiredLicenseError;
                                    break;
                                case LicenseStatus.LicenseHasNotFound:
                                    LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.LicenseHasNotFoundLicenseError;
                                    break;
                                case LicenseStatus.LicenseOwerflowCount:
                                    LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.LicenseCountOverflowLicenseError;
                                    break;
                            }
                        });
                }, 608);
        }

        /// <summary>
        /// Keeps DataContext on the model of the page that is currently shown.
        /// </summary>
        private void SyrelinOnNavigated(object sender, NavigationEventArgs navigationEventArgs)
        {
            if (sender is MainControl mainControl)
                DataContext = mainControl.Model;
        }
    }
}
