namespace Elvedex.SYRELIN.PilotIce.Importer
{
    /// <summary>
    /// PluginName doubles as the tab title, so duplicate-tab checks match on this exact string.
    /// </summary>
    internal class Constants
    {
        /// <summary>
        /// Команда плагина
        /// </summary>
        public const string PluginCommand = "SYRELIN_Importer";

        /// <summary>
        /// Название плагина
        /// </summary>
        public const string PluginName = "SYRELIN Importer";

        /// <summary>
        /// Подсказка
        /// </summary>
        public const string PluginHint = "Открыть вкладку с импортом планов";
    }
}
