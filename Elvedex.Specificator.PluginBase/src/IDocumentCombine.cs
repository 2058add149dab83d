namespace Elvedex.Specificator.PluginBase
{
    /// <summary>
    /// Плагин объединения документов
    /// </summary>
    public interface IDocumentCombine
    {
        /// <summary>
        /// Объединяет документы в один
        /// </summary>
        /// <param name="documentPaths">Пути к объединяемым файлам</param>
        /// <param name="resultFilePath">Путь и имя результирующего файла</param>
        void Combine(string[] documentPaths, string resultFilePath);
    }
}
