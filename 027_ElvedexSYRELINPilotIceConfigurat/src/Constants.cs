/*
 * Keeps the command identifiers for the Configurator and ObjectManager plugins as fixed strings,
 * while their display names and hints are read from the localized Resources class on every access
 * instead of being stored here.
 */
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotIce.Configurator
{
    internal class Constants
    {
        public const string ConfiguratorPluginCommand = "SYRELIN Configurator";

        public const string ObjectManagerPluginCommand = "SYRELIN ObjectManager";

        public static string ConfiguratorPluginName { get { return Resources.SyrelinConfigurator; } }

        public static string ConfiguratorPluginHint { get { return Resources.OpenSyrelinConfiguratorTab; } }

        public static string ObjectManagerPluginName { get { return Resources.SyrelinObjectManager; } }

        public static string ObjectManagerPluginHint { get { return Resources.OpenSyrelinObjectManager; } }
    }
}
