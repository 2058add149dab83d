using Resource = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.PilotICE.TaskJournal
{
    /// <summary>
    /// Holds the plugin name, passed to EventSubscriber as the only entry of GetPluginNames, and
    /// the menu item name.
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// Имя плагина.
        /// </summary>
        public static readonly string PluginName = Resource.SYRELINTaskJournal;
        
        /// <summary>
        /// Константы контекстного меню плагина.
        /// </summary>
        public static class TaskContextMenu
        {
            /// <summary>
            /// Название контекстного меню для открытия журнала задачи.
            /// </summary>
            public const string OpenJournalItem = "SYRELINTaslJournal";
        }
    }
}
