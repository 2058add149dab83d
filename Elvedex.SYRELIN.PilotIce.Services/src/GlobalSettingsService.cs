/*
 * Serves global settings through IGlobalSettingsService on top of StoreBase. GetGlobalSettings
 * constructs a new GlobalSettings with its default values on every call, so callers get separate
 * instances.
 */
using System.Xml.Serialization;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Settings;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public sealed class GlobalSettingsService:StoreBase,IGlobalSettingsService
    {

        public GlobalSettingsService(IAsconApiFacade _asconApi) : base(_asconApi)
        {
        }

        public GlobalSettings GetGlobalSettings()
        {
            return new GlobalSettings();
        }

        public void SaveGlobalSettings(GlobalSettings setting)
        {
        }
    }
}
