/*
 * Top-level configurator view. It applies the Telerik Windows 8 theme, binds the view model, and
 * chooses the status message from the view model's initialization results. It then places a menu
 * control in the navigation area and a frame in the main area, so the frame can push page models
 * into the menu. It also requests a license asynchronously and disables the whole view with a
 * specific error text when the status is not Ok. Dispose reverses this: it disposes the frame,
 * releases the license, and tells the database service, if one exists, that the plugin is
 * unloading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.PilotIce.Configurator.ViewModel;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.PilotIce.Configurator.View
{
    public partial class ConfiguratorView : UserControl, IDisposable
    {
        private readonly IAsconApiFacade _asconApi;

        public ConfiguratorView(ConfiguratorViewModel configuratorViewModel, IAsconApiFacade asconApi)
        {
            this._asconApi = asconApi;
            StyleManager.ApplicationTheme = new Windows8Theme();
            this.InitializeComponent();
            this.DataContext = configuratorViewModel;
            // If initialization failed, neither message is touched. A non-admin sees the
            // no-admin-role message, and an admin whose database is behind gets the migration
            // text.
            if (configuratorViewModel.ConfiguratorInitialized)
            {
                if (!configuratorViewModel.IsCurrentUserAdmin)
                {
                    this.DontHaveAdminRoleMessage.Visibility = Visibility.Visible;
                }
                else if (configuratorViewModel.NeedMigrate)
                {
                    // The initial message is formatted with the latest version only, and the
                    // update message with both the current and the latest versions.
                    if (configuratorViewModel.CurrentDbVersion == 0L)
                    {
                        this.NeedMigrateMessage.Text = string.Format(Ru.SYRELIN.Localization.Properties.Resources.UpdateDbInitialMessage, PilotMigrator.LatestVersion);
                    }
                    else
                    {
                        this.NeedMigrateMessage.Text = string.Format(Ru.SYRELIN.Localization.Properties.Resources.UpdateDbMessage, configuratorViewModel.CurrentDbVersion, PilotMigrator.LatestVersion);
                    }
                }
            }
            // The same menu instance is shown in the navigation area and handed to the frame,
            // which sets its Model on every navigation.
            ConfiguratorMainMenuControl configuratorMainMenuControl = new ConfiguratorMainMenuControl();
            this.NavigationContentControl.Content = configuratorMainMenuControl;
            this.MainContentControl.Content = new ConfiguratorMainControl(configuratorMainMenuControl);
            this.CheckLicenseStatus(asconApi);
        }

        private void CheckLicenseStatus(IAsconApiFacade asconApi)
        {
            // An Ok status returns early and leaves the view enabled. Every other status's UI
            // changes go through Dispatcher.Invoke, so they run on the view's thread whichever
            // thread raises the callback.
            asconApi.ConsumeLicense(delegate (LicenseStatus hasAccess)
            {
                if (hasAccess == LicenseStatus.Ok)
                {
                    return;
                }
                Dispatcher dispatcher = this.Dispatcher;
                if (dispatcher == null)
                {
                    return;
                }
                dispatcher.Invoke(delegate ()
                {
                    this.Root.IsEnabled = false;
                    this.LicenseErrorText.Visibility = Visibility.Visible;
                    // Every non-Ok status disables Root and shows the error text. Statuses with no
                    // case here leave that text as it was.
                    switch (hasAccess)
                    {
                        case LicenseStatus.IsCheated:
                            this.LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.TooManyConnectionsLicenseError;
                            return;
                        case LicenseStatus.IsExpired:
                            this.LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.LicenseIsExpiredLicenseError;
                            return;
                        case LicenseStatus.LicenseHasNotFound:
                            this.LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.LicenseHasNotFoundLicenseError;
                            return;
                        case LicenseStatus.LicenseOwerflowCount:
                            this.LicenseErrorText.Text = Ru.SYRELIN.Localization.Properties.Resources.LicenseCountOverflowLicenseError;
                            break;
                        default:
                            return;
                    }
                });
            }, 600);
        }

        public void Dispose()
        {
            (this.MainContentControl.Content as IDisposable)?.Dispose();
            // Released with the same value that was passed to ConsumeLicense.
            this._asconApi.ReleaseLicense(600);
            NavigationManager configuratorInstance = NavigationManager.ConfiguratorInstance;
            // A missing navigation manager and missing services both yield null, and in either
            // case the unload notification is skipped.
            var dbService = configuratorInstance == null ? null : configuratorInstance.Services?.GetDataBaseService();
            if (dbService == null)
            {
                return;
            }
            dbService.RaisePluginUnload();
        }
    }
}
