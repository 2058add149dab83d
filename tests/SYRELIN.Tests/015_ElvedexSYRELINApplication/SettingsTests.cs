using Elvedex.SYRELIN.Application.Properties;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class SettingsTests
    {
        /// <summary>
        /// Job 8.2: what the settings dialog and ConfigHelper.SetCultureSettings write is saved to
        /// user.config and read back after Reload, and a value set without Save is rolled back.
        /// </summary>
        [Fact]
        public void SavedUserSettingsComeBackAfterReloadAndUnsavedOnesDoNot()
        {
            var settings = Settings.Default;
            string culture = settings.CurrentCulture;
            bool notifications = settings.ShowNotifications;
            try
            {
                settings.CurrentCulture = "ru";
                settings.ShowNotifications = false;
                settings.EffortTimeSheetReportGridColumnOrder = "Name;Date";
                settings.Save();

                settings.CurrentCulture = "en";
                settings.Reload();

                Assert.Equal("ru", settings.CurrentCulture);
                Assert.False(settings.ShowNotifications);
                Assert.Equal("Name;Date", settings.EffortTimeSheetReportGridColumnOrder);
            }
            finally
            {
                settings.CurrentCulture = culture;
                settings.ShowNotifications = notifications;
                settings.EffortTimeSheetReportGridColumnOrder = string.Empty;
                settings.Save();
            }
        }
    }
}
