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
        /// Job 8.2: the language saved by the settings dialog is the one the next start sets.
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
    }
}
