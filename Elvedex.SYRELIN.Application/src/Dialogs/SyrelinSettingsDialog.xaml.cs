/*
 * Edits application settings: the notification flag is read and written directly on the shared
 * settings object, and the culture choice is kept locally until saved. Save applies the culture
 * and persists settings. Cancel reloads stored values to undo unsaved edits. Both buttons close
 * the dialog.
 */
using System;
using System.Windows;
using System.Globalization;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Application.Helpers;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Interaction logic for SyrelinSettingsDialog.xaml
    /// </summary>
    public partial class SyrelinSettingsDialog
    {
        public SyrelinSettingsDialog()
        {
            InitializeComponent();
        }

        public bool IsNotificationsEnabled
        {
            get { return Properties.Settings.Default.ShowNotifications; }

            // The value goes straight into the shared settings, so the change is visible app-wide
            // before Save and stays unless Cancel reloads.
            set { Properties.Settings.Default.ShowNotifications = value; }
        }

        public CultureInfo SelectedCulture
        {
            get
            {
                // The first read, or a read after a null was set, falls back to the current
                // configured culture.
                _selectedCulture = _selectedCulture ?? ConfigHelper.CurrentCulture;
                return _selectedCulture;
            }
            set { _selectedCulture = value; }
        }

        private void CancelOnClick(object sender, RoutedEventArgs args)
        {
            // Reload discards in-memory setting edits.
            Properties.Settings.Default.Reload();
            Close();
        }

        private void SaveOnClick(object sender, RoutedEventArgs args)
        {
            try
            {
                // Cultures are compared by name, so the notice appears only on a real change.
                if (SelectedCulture.Name != ConfigHelper.CurrentCulture.Name)
                {
                    MessageBox.Show(Ru.SYRELIN.Localization.Properties.Resources.SaveSettingsMessage, Ru.SYRELIN.Localization.Properties.Resources.Warning, 
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                // The culture is applied even when it is unchanged.
                ConfigHelper.SetCultureSettings(SelectedCulture);

                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(Ru.SYRELIN.Localization.Properties.Resources.SaveSettingsException, e);
            }

            // The dialog closes whether or not saving failed.
            Close();
        }

        private System.Globalization.CultureInfo _selectedCulture;
    }
}
