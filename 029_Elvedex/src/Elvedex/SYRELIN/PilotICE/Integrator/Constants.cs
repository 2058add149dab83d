/*
 * Defines string constants for the plugin: its command, its localized name and hint, a
 * plan-opening identifier, and the identifiers and display name of its menu items.
 */
namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    using Ru.SYRELIN.Localization.Properties;

    internal class Constants
    {
        public const string PluginCommand = "SYRELIN";
        /// <summary>
        /// Static readonly rather than const because the value is read from the localized resources
        /// at run time.
        /// </summary>
        public static readonly string PluginName = Resources.SYRELIN;
        public static readonly string PluginHint = Resources.OpenSyrelinTab;
        public static readonly string OpenLinkedPlan = "OpenLinkedPlan";

        public static class Menu
        {
            public const string MainItem = "SYRELINMain";
            public const string MainItemDisplayName = "SYRELIN";

            public const string HelpItem = "SYRELINHelp";

            public const string AboutItem = "SYRELINAbout";
        }
    }
}
