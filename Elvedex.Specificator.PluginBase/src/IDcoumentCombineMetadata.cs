namespace Elvedex.Specificator.PluginBase
{
    /// <summary>
    /// Метаданные плагина объединения документов
    /// </summary>
    public interface IDcoumentCombineMetadata
    {
        /// <summary>
        /// Расширения файлов (без точки), которые умеет объединять плагин
        /// </summary>
        string[] Extensions { get; }
    }
}
