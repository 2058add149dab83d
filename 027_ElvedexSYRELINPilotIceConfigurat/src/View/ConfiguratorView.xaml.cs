/*
 * The configurator tab content. It checks the license, shows admin or migration messages based on
 * the view model, and places the menu and navigation frame side by side. Dispose releases what it
 * acquired.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Elvedex.SYRELIN.PilotIce.Configurator.ViewModel;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using LocalizedResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.PilotIce.Configurator.View
{
   public partial class ConfiguratorView : UserControl, IDisposable
   {
      /// <summary>
      /// The theme is set before InitializeComponent, so the controls load with it. No message is
      /// shown when the view model is not initialized. A non-admin sees the admin-role notice. An
      /// admin with a pending migration sees update text.
      /// </summary>
      public ConfiguratorView(ConfiguratorViewModel configuratorViewModel)
      {
         StyleManager.ApplicationTheme = new Windows8Theme();
         InitializeComponent();
         CheckLicenseStatus();
         DataContext = configuratorViewModel;

         if (configuratorViewModel.ConfiguratorInitialized)
         {
            if (!configuratorViewModel.IsCurrentUserAdmin)
            {
               DontHaveAdminRoleMessage.Visibility = Visibility.Visible;
            }
            else if (configuratorViewModel.NeedMigrate)
            {
               // A current version of 0 uses the initial-update message with only the target
               // value. Any other version also shows the current version in the message.
               if (configuratorViewModel.CurrentDbVersion == 0)
               {
                  NeedMigrateMessage.Text = string.Format(LocalizedResources.UpdateDbInitialMessage, 2017062101L);
               }
               else
               {
                  NeedMigrateMessage.Text = string.Format(LocalizedResources.UpdateDbMessage, configuratorViewModel.CurrentDbVersion, 2017062101L);
               }
            }
         }

         ConfiguratorMainMenuControl menuControl = new ConfiguratorMainMenuControl();
         NavigationContentControl.Content = menuControl;

         // The menu control is passed in, so each navigation in the main control updates the
         // menu's model.
         var configuratorMainControl = new ConfiguratorMainControl(menuControl);
         MainContentControl.Content = configuratorMainControl;
      }

      /// <summary>
      /// Disposing the main control disposes its navigation manager. The license is released with
      /// the same value passed to ConsumeLicense. The unload is raised only when the database
      /// service is not null.
      /// </summary>
      public void Dispose()
      {
         (MainContentControl.Content as IDisposable)?.Dispose();
         PilotIceServiceInitializer.GetAsconApi().ReleaseLicense(608);
         PilotIceServiceInitializer.GetDataBaseService()?.RaisePluginUnload();
      }

      /// <summary>
      /// Dispatcher.Invoke runs the UI changes on this control's thread, whichever thread calls
      /// back. Any status other than success disables Root and shows the error text. A status not
      /// listed in the switch leaves that text unchanged.
      /// </summary>
      private void CheckLicenseStatus()
      {
         PilotIceServiceInitializer.GetAsconApi().ConsumeLicense(hasAccess =>
         {
            if (hasAccess != LicenseStatus.Succeded)
            {
               Dispatcher.Invoke(() =>
               {
                  Root.IsEnabled = false;
                  LicenseErrorText.Visibility = Visibility.Visible;
                  switch (hasAccess)
                  {
                     case LicenseStatus.LicenseUserOverflow:
                        LicenseErrorText.Text = LocalizedResources.TooManyConnectionsLicenseError;
                        break;
                     case LicenseStatus.LicenseExpired:
                        LicenseErrorText.Text = LocalizedResources.LicenseIsExpiredLicenseError;
                        break;
                     case LicenseStatus.LicenseNotFound:
                        LicenseErrorText.Text = LocalizedResources.LicenseHasNotFoundLicenseError;
                        break;
                     case LicenseStatus.LicenseCountOverflow:
                        LicenseErrorText.Text = LocalizedResources.LicenseCountOverflowLicenseError;
                        break;
                  }
               });
            }
         }, 608);
      }
   }
}
