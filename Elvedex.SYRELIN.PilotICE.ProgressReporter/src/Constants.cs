/*
 * Holds the command id that the tab button sends back on click, along with the localized plugin
 * name and hint read from resources.
 */
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotIce.ProgressReporter
{
    internal class Constants
    {
        public const string PluginCommand = "SYRELIN Progress Reporter";

        public static string PluginName => Resources.ProgressReporter;

        public static string PluginHint => Resources.OpenProgressReporterTab;
    }
}
