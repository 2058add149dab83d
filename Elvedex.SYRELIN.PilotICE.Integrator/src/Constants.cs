/*
 * Holds the command identifiers, localized display names and hints for the SYRELIN, Configurator
 * and ObjectManager commands, plus one more key.
 */
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    class Constants
    {
        public const string PluginCommand = "SYRELIN";
        /// <summary>
        /// Read from resources once, when the class is first used; the Configurator and
        /// ObjectManager names and hints below are properties that read the resource on every
        /// access.
        /// </summary>
        public static readonly string PluginName = Resources.SYRELIN;
        public static readonly string PluginHint = Resources.OpenSyrelinTab;

        public const string ConfiguratorPluginCommand = "SYRELIN Configurator";
        public static string ConfiguratorPluginName => Resources.SyrelinConfigurator;
        public static string ConfiguratorPluginHint => Resources.OpenSyrelinConfiguratorTab;

        public const string ObjectManagerPluginCommand = "SYRELIN ObjectManager";
        public static string ObjectManagerPluginName => Resources.SyrelinObjectManager;
        public static string ObjectManagerPluginHint => Resources.OpenSyrelinObjectManager;

        public static readonly string OpenLinkedPlan = nameof(OpenLinkedPlan);
    }
}
