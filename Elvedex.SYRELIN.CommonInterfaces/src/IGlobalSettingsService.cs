/*
 * Reads and saves the GlobalSettings object synchronously.
 */
using Elvedex.SYRELIN.Data.Settings;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IGlobalSettingsService
    {
        GlobalSettings GetGlobalSettings();

        void SaveGlobalSettings(GlobalSettings setting);
    }
}
