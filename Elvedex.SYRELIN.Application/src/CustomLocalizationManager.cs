using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application
{
    /// <summary>
    /// Texts of the Telerik controls (grid filter, calendar...) taken from the SYRELIN localization
    /// resources, under the controls' own keys. A key the resources lack gives null, so the control
    /// keeps its built-in text.
    /// </summary>
    public class CustomLocalizationManager : LocalizationManager
    {
        public override string GetStringOverride(string key)
        {
            return Ru.SYRELIN.Localization.Properties.Resources.ResourceManager.GetString(key,
                Ru.SYRELIN.Localization.Properties.Resources.Culture);
        }
    }
}
