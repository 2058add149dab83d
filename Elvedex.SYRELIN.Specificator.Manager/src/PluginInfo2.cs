using System.IO;
using System.Linq;

namespace Elvedex.SYRELIN.Specificator.Manager
{
    
    /// <summary>
    /// Класс представляющий собой параметры плагина для формирования выходной документации
    /// </summary>
    public class PluginInfo2 : PluginInfo
    {

        #region Свойства

        /// <summary>
        /// Найденные шаблоны для плагина
        /// </summary>
        public string[] Templates { get; set; } 
        #endregion

        /// <summary>
        /// Загружает шаблоны для плагина
        /// </summary>
        /// <param name="templatesPath">Путь к папке с шаблонами</param>
        public void LoadTemplates(string templatesPath)
        {
            
            // Only the top folder is searched and names are returned without extension, so
            // "A.docx" and "A.xlsx" both give "A" and appear twice.
            Templates =
                Extensions.SelectMany(s => Directory.GetFiles(templatesPath, "*" + s, SearchOption.TopDirectoryOnly)).Select(Path.GetFileNameWithoutExtension).ToArray();
        }
    }

}
