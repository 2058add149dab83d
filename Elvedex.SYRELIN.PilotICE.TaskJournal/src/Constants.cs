/*
 * Holds the plugin's display name, read from localized resources, and the identifier of its task
 * context-menu item.
 */
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotICE.TaskJournal
{
    class Constants
    {
        public static readonly string PluginName = Resources.SYRELINTaskJournal;

        public static class TaskContextMenu
        {
            public const string OpenJournalItem = @"SYRELINTaslJournal";
        }
    }
}
