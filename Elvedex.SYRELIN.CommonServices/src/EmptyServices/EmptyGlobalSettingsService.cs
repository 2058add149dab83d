/*
 * Returns a newly constructed GlobalSettings on every read and discards every save, so no change
 * made through this service is kept.
 */
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Settings;

namespace Elvedex.SYRELIN.CommonServices.EmptyServices
{
    public class EmptyGlobalSettingsService : IGlobalSettingsService
    {
        public GlobalSettings GetGlobalSettings()
        {
            return new GlobalSettings();
        }

        public void SaveGlobalSettings(GlobalSettings setting)
        {
            
        }
    }
}
