using System.Globalization;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Properties;
using Ru.SYRELIN.Localization.Properties;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// Sets the process's default culture and the resources' culture: runs alone.
    /// </summary>
    [CollectionDefinition(nameof(ConfigHelperTests), DisableParallelization = true)]
    [Collection(nameof(ConfigHelperTests))]
    public class ConfigHelperTests
    {
        /// <summary>
        /// The language saved by the settings dialog is the one the next start sets.
        /// </summary>
        [Fact]
        public void SavedCultureIsSetAtTheNextStart()
        {
            // The other tests keep the culture they run in.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture;
            string saved = Settings.Default.CurrentCulture;
            CultureInfo resourcesCulture = Resources.Culture;
            try
            {
                ConfigHelper.SetCultureSettings(new CultureInfo("ru-RU"));
                Settings.Default.Reload();
                ConfigHelper.SetCultureInThread();

                Assert.Equal("ru-RU", Resources.Culture.Name);
            }
            finally
            {
                Settings.Default.CurrentCulture = saved;
                Settings.Default.Save();
                Resources.Culture = resourcesCulture;
            }
        }

        /// <summary>
        /// With no language saved, the settings dialog offers the one in use, so saving its
        /// other settings keeps that language at the next start.
        /// </summary>
        [Fact]
        public void SettingsDialogOffersTheCultureInUseWhenNoneIsSaved()
        {
            string saved = Settings.Default.CurrentCulture;
            CultureInfo uiCulture = CultureInfo.CurrentUICulture;
            try
            {
                Settings.Default.CurrentCulture = string.Empty;
                CultureInfo.CurrentUICulture = new CultureInfo("ru-RU");

                Assert.Equal("ru-RU", ConfigHelper.CurrentCulture.Name);
            }
            finally
            {
                Settings.Default.CurrentCulture = saved;
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }
    }
}
